/*
 * Part of a print writer that records an IOException from Write instead of throwing it, for
 * checkError to report later.
 */
using System;
using System.IO;
using com.melsabex.dotnetglue.java.io;

namespace com.melsabex.util.adt
{
	public partial class NonSyncPrintWriter : PrintWriterGlue
	{

		private bool fTrouble = false;

		public NonSyncPrintWriter(System.IO.Stream out_Renamed) : base(out_Renamed)
		{
		}

		public NonSyncPrintWriter(StreamWriter out_Renamed) : base(out_Renamed)
		{
		}

		public bool checkError() 
		{
			return fTrouble;
		}
		
		public void Write(String s, int off, int len)
		{
			try 
			{
				Write(s.ToCharArray(), off, len);
			}
			catch (IOException)
			{
				// The flag stays set once raised.
				fTrouble = true;
			}
		}

	}
}
