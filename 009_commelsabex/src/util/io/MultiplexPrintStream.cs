/*
 * Duplicates text output onto two StreamWriter fields, fOriginalStream and fSniffStream, so that
 * whatever is written to this writer reaches both. Each write, flush and close method reads both
 * field references together under a lock on this instance. It then releases the lock and calls the
 * same method, with the same arguments, on fOriginalStream first and fSniffStream second. The
 * properties read and set fOriginalStream alone, so the second writer keeps its own settings. Both
 * fields are assigned outside this file and must be non-null before any method here is called.
 */
using System;
using System.IO;
using System.Text;

namespace com.melsabex.util.io
{
	public partial class MultiplexPrintStream : StreamWriter
	{
		/// <summary>
		/// Turning on AutoFlush here affects only fOriginalStream; fSniffStream keeps whatever
		/// AutoFlush value it already had.
		/// </summary>
		public override bool AutoFlush
		{
			get => fOriginalStream.AutoFlush;

			set => fOriginalStream.AutoFlush = value;
		}

		/// <summary>
		/// BaseStream, Encoding and FormatProvider all describe fOriginalStream alone, even though
		/// the text also goes to fSniffStream.
		/// </summary>
		public override Stream BaseStream => fOriginalStream.BaseStream;

		public override Encoding Encoding => fOriginalStream.Encoding;

		public override IFormatProvider FormatProvider => fOriginalStream.FormatProvider;

		/// <summary>
		/// Setting NewLine changes only fOriginalStream, so the WriteLine methods below can end
		/// lines differently on the two writers: "\r\n" on one and "\n" on the other, if the two
		/// were set that way.
		/// </summary>
		public override string NewLine { get => fOriginalStream.NewLine; set => fOriginalStream.NewLine = value; }

		/// <summary>
		/// Flushes both writers in order, so buffered text reaches both underlying streams. If the
		/// first Flush throws, the second is never flushed.
		/// </summary>
		public override void Flush()
		{
			StreamWriter stream, stream2;
			// The lock only guards reading the pair of references; the I/O calls run after it is
			// released. Because of that, concurrent writes from two threads can interleave
			// differently on the two writers.
			lock (this)
			{
				stream = this.fOriginalStream;
				stream2 = this.fSniffStream;
			}
			// The original writer is always handled first; the same order is kept by every method
			// below.
			stream.Flush();
			stream2.Flush();
		}

		/// <summary>
		/// Closes fOriginalStream and then fSniffStream, using the same snapshot-then-call pattern
		/// as the write methods.
		/// </summary>
		public void Close()
		{
			StreamWriter stream, stream2;
			lock (this)
			{
				stream = this.fOriginalStream;
				stream2 = this.fSniffStream;
			}
			// An exception from the first Close skips the second, leaving fSniffStream open.
			stream.Close();
			stream2.Close();
		}

		/// <summary>
		/// Single-character writes go to both writers, one call each; no buffering of its own
		/// happens in this class.
		/// </summary>
		public override void Write(char value)
		{
			StreamWriter stream, stream2;
			lock (this)
			{
				stream = this.fOriginalStream;
				stream2 = this.fSniffStream;
			}
			// Once the first write has succeeded, an exception from the second leaves the two
			// outputs out of step by this one value.
			stream.Write(value);
			stream2.Write(value);
		}

		public override void Write(char[] buffer)
		{
			StreamWriter stream, stream2;
			lock (this)
			{
				stream = this.fOriginalStream;
				stream2 = this.fSniffStream;
			}
			stream.Write(buffer);
			stream2.Write(buffer);
		}

		public override void Write(string value)
		{
			StreamWriter stream, stream2;
			lock (this)
			{
				stream = this.fOriginalStream;
				stream2 = this.fSniffStream;
			}
			stream.Write(value);
			stream2.Write(value);
		}

		/// <summary>
		/// The index and count are passed unchanged to both writers, so each checks the range
		/// itself. With a buffer of 4 chars, index 2 and count 3, the first call throws and nothing
		/// reaches the second.
		/// </summary>
		public override void Write(char[] buffer, int index, int count)
		{
			StreamWriter stream, stream2;
			lock (this)
			{
				stream = this.fOriginalStream;
				stream2 = this.fSniffStream;
			}
			// The same char array is read twice, so changes made to it between the two calls by
			// another thread would show up only in the second output.
			stream.Write(buffer, index, count);
			stream2.Write(buffer, index, count);
		}

		public override void Write(bool value)
		{
			StreamWriter stream, stream2;
			lock (this)
			{
				stream = this.fOriginalStream;
				stream2 = this.fSniffStream;
			}
			stream.Write(value);
			stream2.Write(value);
		}

		public override void Write(decimal value)
		{
			StreamWriter stream, stream2;
			lock (this)
			{
				stream = this.fOriginalStream;
				stream2 = this.fSniffStream;
			}
			stream.Write(value);
			stream2.Write(value);
		}

		/// <summary>
		/// Numeric values are formatted separately by each writer with its own FormatProvider. For
		/// example, 1.5 prints as "1.5" under an invariant culture but "1,5" under a comma-decimal
		/// culture.
		/// </summary>
		public override void Write(double value)
		{
			StreamWriter stream, stream2;
			lock (this)
			{
				stream = this.fOriginalStream;
				stream2 = this.fSniffStream;
			}
			stream.Write(value);
			stream2.Write(value);
		}

		public override void Write(int value)
		{
			StreamWriter stream, stream2;
			lock (this)
			{
				stream = this.fOriginalStream;
				stream2 = this.fSniffStream;
			}
			stream.Write(value);
			stream2.Write(value);
		}

		public override void Write(long value)
		{
			StreamWriter stream, stream2;
			lock (this)
			{
				stream = this.fOriginalStream;
				stream2 = this.fSniffStream;
			}
			stream.Write(value);
			stream2.Write(value);
		}

		/// <summary>
		/// The object's ToString may be called once per writer, so a value whose text changes
		/// between calls can print differently on each.
		/// </summary>
		public override void Write(object value)
		{
			StreamWriter stream, stream2;
			lock (this)
			{
				stream = this.fOriginalStream;
				stream2 = this.fSniffStream;
			}
			stream.Write(value);
			stream2.Write(value);
		}

		public override void Write(float value)
		{
			StreamWriter stream, stream2;
			lock (this)
			{
				stream = this.fOriginalStream;
				stream2 = this.fSniffStream;
			}
			stream.Write(value);
			stream2.Write(value);
		}

		public override void Write(uint value)
		{
			StreamWriter stream, stream2;
			lock (this)
			{
				stream = this.fOriginalStream;
				stream2 = this.fSniffStream;
			}
			stream.Write(value);
			stream2.Write(value);
		}

		public override void Write(ulong value)
		{
			StreamWriter stream, stream2;
			lock (this)
			{
				stream = this.fOriginalStream;
				stream2 = this.fSniffStream;
			}
			stream.Write(value);
			stream2.Write(value);
		}

		/// <summary>
		/// Composite formatting runs twice, once inside each writer, and any argument's formatting
		/// code executes twice as well.
		/// </summary>
		public override void Write(string format, object arg0)
		{
			StreamWriter stream, stream2;
			lock (this)
			{
				stream = this.fOriginalStream;
				stream2 = this.fSniffStream;
			}
			stream.Write(format, arg0);
			stream2.Write(format, arg0);
		}

		/// <summary>
		/// The params array is handed to both writers as is; a null format throws in the first
		/// writer before the second is reached.
		/// </summary>
		public override void Write(string format, params object[] args)
		{
			StreamWriter stream, stream2;
			lock (this)
			{
				stream = this.fOriginalStream;
				stream2 = this.fSniffStream;
			}
			stream.Write(format, args);
			stream2.Write(format, args);
		}

		public override void Write(string format, object arg0, object arg1)
		{
			StreamWriter stream, stream2;
			lock (this)
			{
				stream = this.fOriginalStream;
				stream2 = this.fSniffStream;
			}
			stream.Write(format, arg0, arg1);
			stream2.Write(format, arg0, arg1);
		}

		public override void Write(string format, object arg0, object arg1, object arg2)
		{
			StreamWriter stream, stream2;
			lock (this)
			{
				stream = this.fOriginalStream;
				stream2 = this.fSniffStream;
			}
			stream.Write(format, arg0, arg1, arg2);
			stream2.Write(format, arg0, arg1, arg2);
		}

		/// <summary>
		/// Each writer appends its own NewLine, which can differ because only fOriginalStream's
		/// NewLine is set through this class.
		/// </summary>
		public override void WriteLine()
		{
			StreamWriter stream, stream2;
			lock (this)
			{
				stream = this.fOriginalStream;
				stream2 = this.fSniffStream;
			}
			stream.WriteLine();
			stream2.WriteLine();
		}

		public override void WriteLine(char value)
		{
			StreamWriter stream, stream2;
			lock (this)
			{
				stream = this.fOriginalStream;
				stream2 = this.fSniffStream;
			}
			stream.WriteLine(value);
			stream2.WriteLine(value);
		}

		public override void WriteLine(char[] buffer)
		{
			StreamWriter stream, stream2;
			lock (this)
			{
				stream = this.fOriginalStream;
				stream2 = this.fSniffStream;
			}
			stream.WriteLine(buffer);
			stream2.WriteLine(buffer);
		}

		/// <summary>
		/// A null string writes just the line terminator on both writers.
		/// </summary>
		public override void WriteLine(string value)
		{
			StreamWriter stream, stream2;
			lock (this)
			{
				stream = this.fOriginalStream;
				stream2 = this.fSniffStream;
			}
			stream.WriteLine(value);
			stream2.WriteLine(value);
		}

		/// <summary>
		/// As with the ranged Write, both writers validate index and count against the buffer
		/// independently.
		/// </summary>
		public override void WriteLine(char[] buffer, int index, int count)
		{
			StreamWriter stream, stream2;
			lock (this)
			{
				stream = this.fOriginalStream;
				stream2 = this.fSniffStream;
			}
			stream.WriteLine(buffer, index, count);
			stream2.WriteLine(buffer, index, count);
		}

		public override void WriteLine(bool value)
		{
			StreamWriter stream, stream2;
			lock (this)
			{
				stream = this.fOriginalStream;
				stream2 = this.fSniffStream;
			}
			stream.WriteLine(value);
			stream2.WriteLine(value);
		}

		public override void WriteLine(decimal value)
		{
			StreamWriter stream, stream2;
			lock (this)
			{
				stream = this.fOriginalStream;
				stream2 = this.fSniffStream;
			}
			stream.WriteLine(value);
			stream2.WriteLine(value);
		}

		public override void WriteLine(double value)
		{
			StreamWriter stream, stream2;
			lock (this)
			{
				stream = this.fOriginalStream;
				stream2 = this.fSniffStream;
			}
			stream.WriteLine(value);
			stream2.WriteLine(value);
		}

		public override void WriteLine(int value)
		{
			StreamWriter stream, stream2;
			lock (this)
			{
				stream = this.fOriginalStream;
				stream2 = this.fSniffStream;
			}
			stream.WriteLine(value);
			stream2.WriteLine(value);
		}

		public override void WriteLine(long value)
		{
			StreamWriter stream, stream2;
			lock (this)
			{
				stream = this.fOriginalStream;
				stream2 = this.fSniffStream;
			}
			stream.WriteLine(value);
			stream2.WriteLine(value);
		}

		public override void WriteLine(object value)
		{
			StreamWriter stream, stream2;
			lock (this)
			{
				stream = this.fOriginalStream;
				stream2 = this.fSniffStream;
			}
			stream.WriteLine(value);
			stream2.WriteLine(value);
		}

		public override void WriteLine(float value)
		{
			StreamWriter stream, stream2;
			lock (this)
			{
				stream = this.fOriginalStream;
				stream2 = this.fSniffStream;
			}
			stream.WriteLine(value);
			stream2.WriteLine(value);
		}

		public override void WriteLine(uint value)
		{
			StreamWriter stream, stream2;
			lock (this)
			{
				stream = this.fOriginalStream;
				stream2 = this.fSniffStream;
			}
			stream.WriteLine(value);
			stream2.WriteLine(value);
		}

		public override void WriteLine(ulong value)
		{
			StreamWriter stream, stream2;
			lock (this)
			{
				stream = this.fOriginalStream;
				stream2 = this.fSniffStream;
			}
			stream.WriteLine(value);
			stream2.WriteLine(value);
		}

		/// <summary>
		/// Formatting and the line terminator are both applied per writer, so FormatProvider and
		/// NewLine of each inner writer decide its exact output.
		/// </summary>
		public override void WriteLine(string format, object arg0)
		{
			StreamWriter stream, stream2;
			lock (this)
			{
				stream = this.fOriginalStream;
				stream2 = this.fSniffStream;
			}
			stream.WriteLine(format, arg0);
			stream2.WriteLine(format, arg0);
		}

		/// <summary>
		/// Same dual dispatch as the ranged Write above; a failure formatting the args in the first
		/// writer leaves the second untouched.
		/// </summary>
		public override void WriteLine(string format, params object[] args)
		{
			StreamWriter stream, stream2;
			lock (this)
			{
				stream = this.fOriginalStream;
				stream2 = this.fSniffStream;
			}
			stream.WriteLine(format, args);
			stream2.WriteLine(format, args);
		}

		public override void WriteLine(string format, object arg0, object arg1)
		{
			StreamWriter stream, stream2;
			lock (this)
			{
				stream = this.fOriginalStream;
				stream2 = this.fSniffStream;
			}
			stream.WriteLine(format, arg0, arg1);
			stream2.WriteLine(format, arg0, arg1);
		}

		/// <summary>
		/// The last overload follows the same rule: the argument objects are shared by reference,
		/// and each is formatted once per writer.
		/// </summary>
		public override void WriteLine(string format, object arg0, object arg1, object arg2)
		{
			StreamWriter stream, stream2;
			lock (this)
			{
				stream = this.fOriginalStream;
				stream2 = this.fSniffStream;
			}
			stream.WriteLine(format, arg0, arg1, arg2);
			stream2.WriteLine(format, arg0, arg1, arg2);
		}
	}
}
