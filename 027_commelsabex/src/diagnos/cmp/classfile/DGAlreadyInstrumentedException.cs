/*
 * Abstract base for already-instrumented errors; it passes the subclass's internal message and a
 * fixed localizable key up to the class-modification exception.
 */
namespace com.melsabex.diagnos.cmp.classfile
{
	using com.melsabex.util.text;
	
	
	public abstract class DGAlreadyInstrumentedException:DGClassModificationException
	{
		private const long serialVersionUID = -6605808157540253798L;
		
		public DGAlreadyInstrumentedException(System.String message):base(message, new SimpleLocalizableMessage("Diagnos_Exception_Already_Instrumented"))
		{
		}
	}
}
