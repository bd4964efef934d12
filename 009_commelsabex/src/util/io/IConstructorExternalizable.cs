using com.melsabex.dotnetglue.java.io;

namespace com.melsabex.util.io
{
	/// <summary>
	/// An object that writes its own fields, and is read back by a constructor that takes an
	/// ObjectInputGlue and reads them in the same order.
	/// </summary>
	public interface IConstructorExternalizable
	{
		void writeExternal(ObjectOutputGlue out_Renamed);
	}
}
