/*
 * Starts a second service on the agent's behalf when this service starts. The delegate's service
 * name, class name and class loader are fixed at construction. If the subclass's
 * doShouldAttemptDelegateLoad hook allows it, they are passed with the start parameters to the
 * agent's service administrator for synchronous registration. An exception thrown during that
 * registration goes to the subclass's doHandleDelegateLoadException.
 */
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
namespace com.melsabex.introscope.agent.service
{

	using IAgent = com.melsabex.introscope.agent.IAgent;

	public abstract class AReflectionDelegatingService : ASimpleService
	{
		private string fDelegateServiceName;
		private string fDelegateClassName;
		private com.melsabex.dotnetglue.java.lang.ClassLoaderGlue fDelegateClassLoader;
		protected internal abstract bool doShouldAttemptDelegateLoad(IAgent agent);


		/// <summary>
		/// This service takes the delegate's name with " Delegator" appended, so a delegate named
		/// "Audit" yields "Audit Delegator" and the two names stay distinct.
		/// </summary>
		protected internal AReflectionDelegatingService(string delegateName, string delegateClassName, ClassLoaderGlue delegateClassLoader) : base(delegateName + " Delegator")
		{
			fDelegateServiceName = delegateName;
			fDelegateClassName = delegateClassName;
			fDelegateClassLoader = delegateClassLoader;
		}

		private string DelegateServiceName
		{
			get
			{
				return fDelegateServiceName;
			}
		}

		private string DelegateServiceClassName
		{
			get
			{
				return fDelegateClassName;
			}
		}

		private com.melsabex.dotnetglue.java.lang.ClassLoaderGlue DelegateServiceClassLoader
		{
			get
			{
				return fDelegateClassLoader;
			}
		}

		protected internal override void doStartService(IAgent agent, com.melsabex.dotnetglue.java.util.MapGlue parameters)
		{
			if (environmentProbeAllowsDelegateLoad(agent))
			{
				try
				{
					agent.IAgent_getServiceAdministrator().registerServiceSync(agent, DelegateServiceName, DelegateServiceClassName, DelegateServiceClassLoader, parameters);
				}
				catch (System.Exception t)
				{
					// Every exception type is caught here, so a failed registration is handed to
					// doHandleDelegateLoadException instead of escaping doStartService.
					handleInvocationException(agent, t);
				}
			}
		}



		private bool environmentProbeAllowsDelegateLoad(IAgent agent)
		{
			return doShouldAttemptDelegateLoad(agent);
		}

		protected internal abstract void doHandleDelegateLoadException(IAgent agent, System.Exception t);

		private void handleInvocationException(IAgent agent, System.Exception t)
		{
			doHandleDelegateLoadException(agent, t);
		}
	}

}
