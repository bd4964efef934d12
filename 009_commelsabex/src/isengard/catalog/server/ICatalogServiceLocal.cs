/*
 * Extends the catalog contract with in-process calls that register a bean class and passivate
 * every catalogued bean.
 */
namespace com.melsabex.isengard.catalog.server
{
	public interface ICatalogServiceLocal : ICatalogService
	{
	    void  addClassBean(System.Type beanClazz);
        
	    void  passivateBeans();
  }

	public struct ICatalogServiceLocal_Fields
	{
		public readonly static int kInterfaceVersion = 1;
		public readonly static System.String kControllerContainerName = "controller";
	}
}
