/*
 * Gives read and write access to the AutoProbe's compiler settings and its intelligent
 * instrumentation service.
 */
using DGCompilerSettings = com.melsabex.diagnos.cmp.directives.DGCompilerSettings;
using IIntelligentInstrumentationService = com.melsabex.introscope.agent.trace.IIntelligentInstrumentationService;
namespace com.melsabex.introscope.autoprobe
{
	public interface IAutoProbeConfig
	{
		/// <summary> Returns the compiler settings used to configure the AutoProbe</summary>
		DGCompilerSettings getCompilerSettings();
		
		/// <summary>
		/// Takes the previous settings as well as the new ones and reports the outcome as a bool.
		/// </summary>
		bool setDGCompilerSettings(DGCompilerSettings newSettings, DGCompilerSettings oldSettings);
		
		IIntelligentInstrumentationService getIntelligentInstrumentationService();
		
		void setIntelligentInstrumentationService(IIntelligentInstrumentationService svc);
	}
}
