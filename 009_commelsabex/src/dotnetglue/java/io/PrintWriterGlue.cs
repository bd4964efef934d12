using System;
using System.IO;
using System.Text;

namespace com.melsabex.dotnetglue.java.io
{
	/// <summary>
	/// Mirrors java.io.PrintWriter as a TextWriter over another writer or a stream. With
	/// autoFlush, each WriteLine flushes, as Java's println does.
	/// </summary>
	public class PrintWriterGlue : TextWriter
	{
		private readonly TextWriter fOut;
		private readonly bool fAutoFlush;

		public PrintWriterGlue(Stream output) : this(output, false)
		{
		}

		public PrintWriterGlue(Stream output, bool autoFlush) : this(new StreamWriter(output), autoFlush)
		{
		}

		public PrintWriterGlue(TextWriter output) : this(output, false)
		{
		}

		public PrintWriterGlue(TextWriter output, bool autoFlush)
		{
			fOut = output;
			fAutoFlush = autoFlush;
		}

		public override Encoding Encoding
		{
			get { return fOut.Encoding; }
		}

		public override void Write(char value)
		{
			fOut.Write(value);
		}

		public override void Write(char[] buffer, int index, int count)
		{
			fOut.Write(buffer, index, count);
		}

		public override void Write(String value)
		{
			fOut.Write(value);
		}

		public override void WriteLine()
		{
			base.WriteLine();
			if (fAutoFlush)
			{
				fOut.Flush();
			}
		}

		public override void WriteLine(String value)
		{
			base.WriteLine(value);
			if (fAutoFlush)
			{
				fOut.Flush();
			}
		}

		public override void Flush()
		{
			fOut.Flush();
		}

		/// <summary>
		/// Close closes the wrapped writer, and with it the stream under it.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				fOut.Close();
			}
			base.Dispose(disposing);
		}
	}
}
