/*
 * Wraps a System.Web HttpContext in a SystemWebHttpContextFacade and returns null for any other
 * object, null included. UsesReflection is false, so FrameworkFacade's sort would place it ahead
 * of reflection-based factories.
 */
using System.Web;

namespace com.melsabex.introscope.agent.trace.facade
{
    public class SystemWebHttpContextFacadeFactory : IFrameworkFacadeFactory<IHttpContextFacade>
    {
        public IHttpContextFacade NewInstance(object frameworkObject)
        {
            if (frameworkObject is HttpContext)
            {
                return new SystemWebHttpContextFacade(frameworkObject as HttpContext);
            }

            return null;
        }

        public bool UsesReflection
        {
            get
            {
                return false;
            }
        }

    }
}
