using com.melsabex.util;

namespace com.melsabex.introscope.agent.trace.asp
{


	/// <summary> Handles naming conventions when the metric has an 'Application' or 'URL' placeholder to replace with a real value.
	/// </summary>
	/// <seealso cref="INameFormatter">
	/// </seealso>
	public sealed class ApplicationNameFormatter : INameFormatter
	{
        

		/// <summary>Constant to use for looking up the application name property name key.</summary>
		public const string kApplicationNameKey = "introscope.agent.application.name";

		/// <summary>Constant to use for replacing the application placeholder in a metric.</summary>
		public const string kApplicationPlaceHolder = "{application}";
        
        /// <summary>Constant to use for replacing the url placeholder in a metric.</summary>
        public const string kURLPlaceHolder = "{url}";

		/// <summary>Agent object to use for looking up information</summary>
		private readonly IAgent fAgent;
        
		public ApplicationNameFormatter(IAgent agent)
		{
			fAgent = agent;
		}
		/// <summary>Looks up the correct application name from various sources and replaces the application placeholder in the metric name
		/// with the applciation name.
		/// First looks to the indexed properties (Agent.config) for the name to use.  If there is no name in that file (or the name
		/// is an empty string) then the formatter will attempt to get the ASP application path name.  If that too is not available
		/// it places the string 'Unknown Application' in the metric
		/// </summary>
		/// <param name="name">The metric name with placeholders
		/// </param>
		/// <param name="data">The data object this class will use to find the application name
		/// </param>
		/// <returns> The correct metric name with application name loaded
		/// </returns>
		public string INameFormatter_format(string name, InvocationData data)
		{
			if (name != null)
			{
				// Replace the Application and URL strings if necessary
				if (name.IndexOf(kApplicationPlaceHolder, 0) >= 0)
				{
					// Each replacement runs only when its placeholder is present. This avoids the
					// request lookups for names that don't need them.
					name = StringUtils.replace(name, kApplicationPlaceHolder, getApplicationName(data));
				}
				if (name.IndexOf(kURLPlaceHolder, 0) >= 0)
				{
					name = StringUtils.replace(name, kURLPlaceHolder, getURL(data));
				}
			}
            return name;
		}
		/// <summary>Helper method to load the application name. </summary>
		private string getApplicationName(InvocationData data)
		{
            // A non-empty configured name always wins over the request-derived path. An empty
            // string counts as not configured.
            string applicationName = fAgent.IAgent_getIndexedProperties().getProperty(ApplicationNameFormatter.kApplicationNameKey);
            
			if (applicationName != null && applicationName.Length > 0)
			{
				return applicationName;
			}

			if (data.hasInvocationParametersAvailable())
			{
				if (data.getInvocationParameterCount() > 0)
				{
					// Parameter 0 is expected to be an HttpContext. Any other type makes this cast
					// throw InvalidCastException rather than fall back.
					System.Web.HttpContext invocationContext = (System.Web.HttpContext) data.getInvocationParameterAsObject(0);
					if (invocationContext != null)
					{
						System.Web.HttpRequest request = invocationContext.Request;
						if (request != null)
						{
                            string appPath = request.ApplicationPath;
                            if (appPath != null)
                            {
                                return appPath;
                            }
                            else
                            {
                                fAgent.IAgent_getModuleFeedback().debug("[ApplicationNameFormatter::getApplicationName] application path is null");
                            }
						}
						else
						{
							fAgent.IAgent_getModuleFeedback().debug("[ApplicationNameFormatter::getApplicationName] HttpRequest is null");
						}
					}
					else
					{
						fAgent.IAgent_getModuleFeedback().debug("[ApplicationNameFormatter::getApplicationName] HttpContext is null");
					}
				}
				else
				{
					fAgent.IAgent_getModuleFeedback().debug("[ApplicationNameFormatter::getApplicationName] method has no parameters");
				}
			}
			else
			{
				fAgent.IAgent_getModuleFeedback().debug("[ApplicationNameFormatter::getApplicationName] parameters are not available");
			}

			// This fallback is returned whenever some link in the parameter, context, request or
			// path chain is missing. Each case is logged at debug level.
			return "Unknown Application";
		}

        /// <summary>Helper method to load the URL. </summary>
        private string getURL(InvocationData data)
        {
            if (data.hasInvocationParametersAvailable())
            {
                if (data.getInvocationParameterCount() > 0)
                {
                    System.Web.HttpContext invocationContext = (System.Web.HttpContext)data.getInvocationParameterAsObject(0);
                    if (invocationContext != null)
                    {
                        System.Web.HttpRequest request = invocationContext.Request;
                        if (request != null)
                        {
                            System.Uri url = request.Url;
                            if (url != null)
                            {
                                // Only the path part of the URL is used, so query strings and the
                                // host never end up in metric names.
                                return url.AbsolutePath;
                            }
                            else
                            {
                                fAgent.IAgent_getModuleFeedback().debug("[ApplicationNameFormatter::getURL] Uri is null");
                            }
                        }
                        else
                        {
                            fAgent.IAgent_getModuleFeedback().debug("[ApplicationNameFormatter::getURL] HttpRequest is null");
                        }
                    }
                    else
                    {
                        fAgent.IAgent_getModuleFeedback().debug("[ApplicationNameFormatter::getURL] HttpContext is null");
                    }
                }
                else
                {
                    fAgent.IAgent_getModuleFeedback().debug("[ApplicationNameFormatter::getURL] method has no parameters");
                }
            }
            else
            {
                fAgent.IAgent_getModuleFeedback().debug("[ApplicationNameFormatter::getURL] parameters are not available");
            }

            return "Unknown URL";
        }
    }
}
