namespace com.melsabex.diagnos.personality.dotnet.perwapi.lib
{
	using System;

	/// <summary>
	/// The low two bits encode the code kind, IL 0 through Runtime 3, so mask with 0x3. IL being 0
	/// means the flag cannot be tested alone. Synchronized is an alias of Synchronised.
	/// </summary>
	[Flags]
	public enum ImplAttr
	{
	  IL = 0x0000, // Method impl details
	  Native = 0x0001,
	  OPTIL = 0x0002,
	  Runtime = 0x0003,
	  Unmanaged = 0x0004,
	  ForwardRef = 0x0010, // Method impl
	  PreserveSig = 0x0080,
	  InternalCall = 0x1000, // method impl characteristics
	  Synchronised = 0x0020,
	  Synchronized = Synchronised,
	  NoInLining = 0x0008
	}
}
