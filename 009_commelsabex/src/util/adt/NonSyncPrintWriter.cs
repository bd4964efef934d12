/*
 * A print writer that catches IOExceptions from substring writes and records them in fTrouble
 * instead of throwing; checkError returns that flag.
 */
using System;
using System.IO;
using com.melsabex.dotnetglue.java.io;

namespace com.melsabex.util.adt
{
	public partial class NonSyncPrintWriter:PrintWriterGlue
	{
		public NonSyncPrintWriter(System.IO.Stream out_Renamed): base(out_Renamed) { }
		public NonSyncPrintWriter(StreamWriter out_Renamed)
			: base(out_Renamed)
		{
		}
		public bool checkError()
		{
			return fTrouble;
		}
		public void  Write(System.String s, int off, int len)
		{
			try
			{
				// Converts the whole string to a char array, then writes len characters starting
				// at off.
				this.Write(s.ToCharArray(), off, len);
			}
			catch (System.IO.IOException)
			{
				fTrouble = true;
            }

        }
	}
}
