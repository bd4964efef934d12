/*
 * Wraps an object implementing the type named by kAspNetCoreHttpRequestClassName in
 * DefaultAspNetCoreHttpContextFacade.RequestFacade, which reads its values by reflection, and
 * returns null for anything else. UsesReflection is true, so a FrameworkFacade-style sort ranks it
 * after non-reflection factories.
 */
namespace com.melsabex.introscope.agent.trace.facade
{
    public class DefaultAspNetCoreHttpRequestFacadeFactory : IFrameworkFacadeFactory<IHttpRequestFacade>
    {

        public const string kAspNetCoreHttpRequestClassName = "Microsoft.AspNetCore.Http.HttpRequest";

        public IHttpRequestFacade NewInstance(object frameworkObject)
        {
            if (com.melsabex.util.ReflectionUtil.ImplementsNamedType(
                    frameworkObject, kAspNetCoreHttpRequestClassName))
            {
                return new DefaultAspNetCoreHttpContextFacade.RequestFacade(
                        frameworkObject);
            }
            return null;
        }

        public bool UsesReflection
        {
            get
            {
                return true;
            }
        }

    }
}
