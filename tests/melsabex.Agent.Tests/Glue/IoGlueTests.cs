/*
 * These tests check the java.io and java.lang glue against Java rules. They cover big-endian data
 * streams with modified UTF-8 strings and File path and file-system operations. They also cover
 * ThreadGlue subclasses running on start, identity of the current thread, and interrupts ending a
 * sleep. Files are made under a fresh temporary directory and deleted by the test itself.
 */
using System;
using System.IO;
using System.Threading;
using com.melsabex.dotnetglue.java.io;
using com.melsabex.dotnetglue.java.lang;
using Xunit;

namespace melsabex.Agent.Tests.Glue
{
	/// <summary>
	/// Rules of the java.io / java.lang glue that the wire protocol, the file handling and the
	/// agent threads rest on.
	/// </summary>
	public class IoGlueTests
	{
		[Fact]
		public void DataStreamsUseJavaBigEndianAndModifiedUtf8()
		{
			MemoryStream buffer = new MemoryStream();
			DataOutputStreamGlue output = new DataOutputStreamGlue(buffer);
			// Written big-endian, so the bytes come out as 1, 2, 3, 4.
			output.writeInt(0x01020304);
			// é (2 bytes), € (3 bytes) and '\0', which Java writes as two bytes
			output.writeUTF("\u00e9\u20ac\0");
			output.writeBoolean(true);
			output.writeByte(-2);
			output.writeLong(-5L);
			output.writeFloat(1.5f);
			output.writeDouble(-0.25);
			output.writeUTF("Grüße");
			output.Flush();

			byte[] bytes = buffer.ToArray();
			// The string's length prefix is 0, 7: two bytes for é, three for €, and two (C0 80)
			// for the NUL character.
			Assert.Equal(new byte[] { 1, 2, 3, 4, 0, 7, 0xC3, 0xA9, 0xE2, 0x82, 0xAC, 0xC0, 0x80 }, SubArray(bytes, 0, 13));

			DataInputStreamGlue input = new DataInputStreamGlue(new MemoryStream(bytes));
			Assert.Equal(0x01020304, input.readInt());
			Assert.Equal("\u00e9\u20ac\0", input.readUTF());
			Assert.True(input.readBoolean());
			Assert.Equal((sbyte)-2, input.readByte());
			Assert.Equal(-5L, input.readLong());
			Assert.Equal(1.5f, input.readFloat());
			Assert.Equal(-0.25, input.readDouble());
			Assert.Equal("Grüße", input.readUTF());
			// Reading past the end of the stream throws EndOfStreamException.
			Assert.Throws<EndOfStreamException>(() => input.readByte());
		}

		[Fact]
		public void FilePathsFollowJavaFileRules()
		{
			char sep = Path.DirectorySeparatorChar;
			FileGlue file = new FileGlue("a/b", "c.txt");
			// The '/' in the parent is replaced by the platform separator.
			Assert.Equal("a" + sep + "b" + sep + "c.txt", file.getPath());
			Assert.Equal("c.txt", file.getName());
			Assert.Equal("a" + sep + "b", file.getParent());
			// A bare name has no parent, so null is returned.
			Assert.Null(new FileGlue("c.txt").getParent());
			// A trailing separator is dropped from the path.
			Assert.Equal("a" + sep + "b", new FileGlue("a/b/").getPath());
			Assert.False(file.isAbsolute());
			Assert.True(new FileGlue(file.getAbsolutePath()).isAbsolute());
			Assert.Equal(new FileGlue("a" + sep + "b"), file.getParentFile());

			FileGlue dir = new FileGlue(Path.GetTempPath(), "iogluetest-" + Guid.NewGuid().ToString("N"));
			FileGlue missing = new FileGlue(dir, "x/y.txt");
			Assert.False(missing.exists());
			// A missing file reports a last-modified time of 0, and listing a missing directory
			// gives null.
			Assert.Equal(0L, missing.lastModified());
			Assert.Null(dir.list());
			// mkdirs creates both the temporary directory and its "x" subdirectory.
			Assert.True(missing.getParentFile().mkdirs());
			Assert.True(missing.createNewFile());
			// createNewFile returns false when the file already exists.
			Assert.False(missing.createNewFile());
			Assert.True(missing.isFile());
			// A directory that still holds a file cannot be deleted.
			Assert.False(new FileGlue(dir, "x").delete());
			Assert.True(missing.delete());
			Assert.True(new FileGlue(dir, "x").delete());
			Assert.Empty(dir.list());
			Assert.True(dir.delete());
		}

		private class CountingThread : ThreadGlue
		{
			internal int fRuns;
			internal ThreadGlue fCurrentInRun;

			public override void run()
			{
				fRuns++;
				// Inside run, currentThread must return this subclass instance itself.
				fCurrentInRun = ThreadGlue.currentThread();
			}
		}

		[Fact]
		public void ThreadSubclassRunsOnStartAndJoins()
		{
			CountingThread thread = new CountingThread();
			Assert.Equal(0, thread.fRuns);
			thread.start();
			thread.join();
			Assert.Equal(1, thread.fRuns);
			Assert.Same(thread, thread.fCurrentInRun);
			Assert.False(thread.isAlive());
			// a thread not made by ThreadGlue gets one stable wrapper
			Assert.Same(ThreadGlue.currentThread(), ThreadGlue.currentThread());
		}

		[Fact]
		public void InterruptEndsSleepAndClearsFlag()
		{
			bool interrupted = false;
			bool flagAfter = true;
			ThreadGlue sleeper = new ThreadGlue(new ThreadGlue.RunnableHandler(delegate
			{
				try
				{
					ThreadGlue.sleep(60000);
				}
				catch (ThreadInterruptedException)
				{
					interrupted = true;
					// Raising the interrupt exception clears the thread's interrupted flag.
					flagAfter = ThreadGlue.currentThread().isInterrupted();
				}
			}));
			sleeper.start();
			// The pause gives the thread time to enter its sleep before the interrupt arrives.
			Thread.Sleep(100);
			sleeper.interrupt();
			// The bounded join keeps the test from hanging if the interrupt is lost.
			sleeper.join(10000);
			Assert.False(sleeper.isAlive());
			Assert.True(interrupted);
			Assert.False(flagAfter);
		}

		private static byte[] SubArray(byte[] source, int start, int length)
		{
			byte[] result = new byte[length];
			Array.Copy(source, start, result, 0, length);
			return result;
		}
	}
}
