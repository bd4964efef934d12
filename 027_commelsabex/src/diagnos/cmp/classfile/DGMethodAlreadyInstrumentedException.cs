/*
 * Already-instrumented error for a single method, built from a fixed English message and the
 * localized key it shares with the class variant.
 */
namespace com.melsabex.diagnos.cmp.classfile
{
	
	public class DGMethodAlreadyInstrumentedException:DGAlreadyInstrumentedException
	{
		private const long serialVersionUID = -484117045456023460L;
		private const System.String kAlreadyInstrumentedMessage = "The Method has already been instrumented";
		
		public DGMethodAlreadyInstrumentedException():base(kAlreadyInstrumentedMessage)
		{
		}
	}
}
