/*
 * Holds a tracer encoding string together with a flag marking it as parameterized. The
 * single-argument constructor sets the flag to false.
 */
namespace com.melsabex.introscope.agent.trace{
	public class TracerEncoding {
		
		private string fEncoding;
		private bool fIsParameterized;
		
		//--
		
		public TracerEncoding(string encoding): this(encoding, false) {

		}
		
		//--
		
		public TracerEncoding(string encoding, bool params_Renamed) {
		
			fEncoding = encoding;
			fIsParameterized = params_Renamed;
		}
		
		public virtual string getEncoding() {
			return fEncoding;
		}
		
		public virtual bool isParameterized() {
			return fIsParameterized;
		}
	}
}
