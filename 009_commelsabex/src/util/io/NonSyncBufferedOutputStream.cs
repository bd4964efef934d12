/*
 * A nested StreamWriter adapter that turns characters into bytes on the enclosing stream: one low
 * byte per character, or the high byte then the low byte when fSupportDoubleByte is set.
 */
using System.IO;
using com.melsabex.dotnetglue.java.io;
namespace com.melsabex.util.io
{
	public partial class NonSyncBufferedOutputStream:FilterOutputStreamGlue
	{
		public partial class WriterAdapter:StreamWriter
		{
			private void  InitBlock(NonSyncBufferedOutputStream enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}
			public NonSyncBufferedOutputStream Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}
			public override void  Write(int thechar)
			{
				// Outside double-byte mode, a nonzero high byte throws. For example, 0x41 writes
				// 0x41, but 0x263A throws; in double-byte mode 0x263A writes 0x26 then 0x3A.
				if ((!fSupportDoubleByte) && ((SupportClass.URShift(thechar, 8) & 0xFF) != 0))
					throw new System.IO.IOException("Can't write double byte characters! Please run in double byte mode");
				if (fSupportDoubleByte)
					Enclosing_Instance.write((SupportClass.URShift(thechar, 8) & 0xFF));
				Enclosing_Instance.write((thechar & 0xFF));
			}
			public void  Write(string str, int off, int len)
			{
				for (int i = 0; i < len; i++)
				{
					Write((int) str[off++]);
				}
			}
			/// <summary>
			/// Each character goes through Write(int), so the same byte rules and exception apply.
			/// </summary>
			public override void  Write(char[] cbuf, int off, int len)
			{
				while ((len--) > 0)
				{
					int b = cbuf[off++];
					Write(b);
				}
            }
            public override void Flush()
			{
				Enclosing_Instance.flush();
			}
			/// <summary>
			/// Only flushes the enclosing stream and never closes it.
			/// </summary>
			public void  Close()
			{
				Enclosing_Instance.flush();
			}
		}
	}
}
