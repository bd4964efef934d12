/*
 * Already-instrumented error for a whole class, built without arguments from a fixed English
 * message and the shared localized key.
 */
namespace com.melsabex.diagnos.cmp.classfile
{
	
	public class DGClassAlreadyInstrumentedException:DGAlreadyInstrumentedException
	{
		private const long serialVersionUID = 239546534473811811L;
		private const System.String kAlreadyInstrumentedMessage = "The class has already been instrumented";
		
		public DGClassAlreadyInstrumentedException():base(kAlreadyInstrumentedMessage)
		{
		}
	}
}
