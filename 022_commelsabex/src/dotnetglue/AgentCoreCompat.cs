using System;
using System.Reflection;
using System.Web;
using System.Web.Hosting;
using System.Web.UI;

namespace com.melsabex.dotnetglue
{
/// <summary>
/// A set of workaround methods to encapsulate AgentCore methods.
/// </summary>
public static class AgentCoreCompat
{
	/// <summary>
     /// Determine if the method that was invoked should trigger agent initialization:
	 /// ISAPIRuntime.ProcessRequest(),
	 /// IHttpHandler.processRequest(),
	 /// IHttpAsyncHandler.beginProcessRequest(),
	 /// HttpRuntime.FirstRequestInit()
	 /// </summary>
	 public static bool IsAgentInitializationTrigger(MethodBase m)
	 {
         // Methods with no declaring type, such as global module functions, can never be a
         // trigger.
         Type c = m.DeclaringType;
         if (c != null)
         {
             // Don't need to worry about any of these methods being in a nest
             if (m.Name.Equals("ProcessRequest"))
             {
                 // Use IsAssignableFrom to avoid forced class loading
                 if (typeof(ISAPIRuntime).Equals(c) ||
                         typeof(IHttpHandler).IsAssignableFrom(c) ||
                         (c.Name == "CorIsapi" && c.Namespace == "System.Web")) // error page processing
                 {
                     return true;
                 }
             }

			// Explicit interface implementations carry the interface-qualified name, so both
			// spellings are matched.
			if (m.Name.Equals("BeginProcessRequest") ||
					m.Name.Equals("System.Web.IHttpAsyncHandler.BeginProcessRequest"))
			{
				// Use IsAssignableFrom to avoid forced class loading
				if (typeof(IHttpAsyncHandler).IsAssignableFrom(c) ||
                        (c.Name == "CorIsapi" && c.Namespace == "System.Web"))   // error page processing
				{
                    return true;
				}
			}

			// Unlike the other checks, this one needs no specific method signature beyond the name
			// and the HttpRuntime hierarchy.
			if (m.Name.Equals("FirstRequestInit") && typeof(HttpRuntime).IsAssignableFrom(c))
			{
				// Use IsAssignableFrom to avoid forced class loading
				return true;
			}
            
        }
		 
        // Anything not matched above, including overloads of these names on unrelated types, is
        // not a trigger.
        return false;
    }
	}
}
