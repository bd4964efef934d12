/*
 * Variant of BackendMethod that reads the method body as soon as it is built and reports
 * instructions only when that body exists.
 */
namespace com.melsabex.diagnos.personality.dotnet.perwapi.lib
{
	internal class AlwaysParseBackendMethod : BackendMethod {
		public AlwaysParseBackendMethod(ILReader reader, MethodDef method) : base(reader, method) {
            this.faultInInstructions();
		}

        public override bool HasInstructions() {
            return GetInstructions() != null;
        }
	}
}
