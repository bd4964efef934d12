using System;
using System.Reflection;

namespace com.melsabex.introscope.agent.trace.cas
{
	/// <summary>
	/// Which web service stacks the process has loaded: WCF (System.ServiceModel) or ASMX
	/// (System.Web.Services). Asked each time, since the application may load them late.
	/// </summary>
	public sealed class ProcessLoadingDllCheck
	{
		private ProcessLoadingDllCheck()
		{
		}

		public static bool IsWcfServiceDllLoaded
		{
			get
			{
				return isLoaded("System.ServiceModel");
			}
		}

		public static bool IsWebServiceDllLoaded
		{
			get
			{
				return isLoaded("System.Web.Services");
			}
		}

		private static bool isLoaded(string assemblyName)
		{
			Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
			for (int i = 0; i < assemblies.Length; i++)
			{
				if (string.Equals(assemblies[i].GetName().Name, assemblyName, StringComparison.OrdinalIgnoreCase))
				{
					return true;
				}
			}
			return false;
		}
	}
}
