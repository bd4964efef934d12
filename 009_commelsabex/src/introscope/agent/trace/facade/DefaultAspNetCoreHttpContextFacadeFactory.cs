/*
 * Wraps an object implementing the type named by kAspNetCoreHttpContextClassName in an ASP.NET
 * Core context facade and returns null for anything else. Reporting UsesReflection as true makes
 * FrameworkFacade try this factory after non-reflection factories.
 */
namespace com.melsabex.introscope.agent.trace.facade
{
    public class DefaultAspNetCoreHttpContextFacadeFactory : IFrameworkFacadeFactory<IHttpContextFacade>
    {

        public const string kAspNetCoreHttpContextClassName = "Microsoft.AspNetCore.Http.HttpContext";

        public IHttpContextFacade NewInstance(object frameworkObject)
        {
            if (com.melsabex.util.ReflectionUtil.ImplementsNamedType(frameworkObject, kAspNetCoreHttpContextClassName))
            {
                return new DefaultAspNetCoreHttpContextFacade(frameworkObject);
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
