using System;
using com.melsabex.dotnetglue.java.io;
using com.melsabex.util.io;
using com.melsabex.EDU.oswego.cs.dl.util.concurrent;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.isengard.util.parameter;
using com.melsabex.isengard.util.io;

namespace com.melsabex.isengard.util.io
{

	
	/// <summary> The functionality supported by this class is very simple, but one gotcha
	/// should be mentioned beforehand, when the close() method invoked,
	/// any calls to write() will fail (throw an IOException), but any calls to read()
	/// will return what has been written before the close was invoked,
	/// therefore any call to available() will return a positive number of
	/// bytes expected to be read.  However, subsequent calls to read() will
	/// throw an IOException.
	/// 
	/// </summary>
	public class FullDuplexPipe
	{
		/// <summary>
		/// 8 * 1024 = 8192 bytes for each default.
		/// </summary>
		public const int kDefaultIncomingBufferSize = 8 * 1024;
		public const int kDefaultOutgoingBufferSize = 8 * 1024;
		
		private ScatteringBufferInputStream fInputSource;
		private InputStreamSyncWrapper fSynchedInputSource;

		private NonSyncByteArrayOutputStream fOutputSink;
		private OutputStreamSyncWrapper fSynchedOutputSink;
		
		/// <summary>Uses the default incoming and outgoing buffer sizes of 8K </summary>
		/// <seealso cref="#kDefaultIncomingBufferSize">
		/// </seealso>
		/// <seealso cref="#kDefaultOutgoingBufferSize">
		/// </seealso>
		public FullDuplexPipe():this(kDefaultIncomingBufferSize, kDefaultOutgoingBufferSize)
		{
		}
		
		/// <summary>
		/// The zero-length arrays serve only as monitors. Each one is shared between a wrapper and
		/// this class, so notify here wakes readers waiting inside the wrapper.
		/// </summary>
		private sbyte[] fInputSemaphore = new sbyte[0];
		private sbyte[] fOutputSemaphore = new sbyte[0];
		
		/// <summary>Constructs a pipe with a specified incoming buffer size (how many bytes to
		/// buffer from the input source as a maximum) and the specified outgoing buffer
		/// size (initial size, may grow since output is based upon ByteArrayOutputStream).
		/// </summary>
		public FullDuplexPipe(int incomingBufferSize, int outgoingBufferSize)
		{
			{
				CheckParameter.isPositive("Incoming Buffer Size", incomingBufferSize);
				CheckParameter.isPositive("Outgoing Buffer Size", outgoingBufferSize);
			}
			// Input holds at most incomingBufferSize bytes, while output starts at
			// outgoingBufferSize and can grow.
			fInputSource = new ScatteringBufferInputStream(incomingBufferSize);
			fSynchedInputSource = new InputStreamSyncWrapper(fInputSource, fInputSemaphore);
			
			fOutputSink = new NonSyncByteArrayOutputStream(outgoingBufferSize);
			fSynchedOutputSink = new OutputStreamSyncWrapper(fOutputSink, fOutputSemaphore);
		}

        /// <summary> After this is called, any readers
        /// on this pipe's input stream get an EOFException.
        /// </summary>
        public virtual void  close()
        {
            try
            {
                // Inside finally, the notify below runs even if a close throws, so no reader stays
                // parked in wait.
                fSynchedInputSource.close();
                fSynchedOutputSink.close();
            }
            finally
            {
                // A woken reader re-checks available(), which now throws IOException because the
                // wrapper is marked closed.
                lock (fInputSemaphore)
                {
                    ObjectSyncUtilities.notify(fInputSemaphore);
                }
            }
        }
		
		/// <summary> This is the endpoint of the pipes used by subcomponents.
		/// This stream will be consistent with writes made from
		/// the "writeToInputStream()" method.
		/// </summary>
		public virtual System.IO.Stream getInputStream()
		{
			return fSynchedInputSource;
		}

        /// <summary> All calls to this method will write to the input stream
        /// as it was passed to the constructor.  If the size is larger
        /// than the buffer size passed to the ctor, then the extra will
        /// be lost.
        /// </summary>
        public virtual void writeToInputStream(sbyte[] bytes)
        {
            // Filling and notifying under the reader's lock means a reader cannot test available()
            // between the two steps and miss the wakeup.
            lock (fInputSemaphore)
            {
                fInputSource.fillFromArray(bytes);
                ObjectSyncUtilities.notify(fInputSemaphore);
            }
        }

        /// <summary>All subcomponent writes go through this stream, an OutputStream
        /// that wraps a ByteArrayOutputStream.  This stream can be
        /// drained by calling the readFromOutputStream() method.
        /// </summary>
        public virtual System.IO.Stream getOutputStream()
        {
            return fSynchedOutputSink;
        }
		
		/// <summary> This method returns how many bytes written to the output stream
		/// are waiting to be read from the readFromOutputStream() method.
		/// </summary>
		public virtual int availableFromOutputStream()
		{
			// This is a snapshot only, since writers may add bytes as soon as the lock is
			// released.
			lock (fOutputSemaphore)
			{
				return fOutputSink.size();
			}
		}
		
		/// <summary> This is the readers endpoint of the output pipe produced by the various
		/// subcomponents who write to the getOutputStream() endpoint.
		/// </summary>
		public virtual sbyte[] readFromOutputStream()
		{
			// Copy and reset share one lock so that no write lands between them and is lost. An
			// empty sink yields an empty array.
			lock (fOutputSemaphore)
			{
				sbyte[] result = fOutputSink.toByteArray();
				fOutputSink.reset();
				return result;
			}
		}
		
        /// <summary>This simple class exists to help synchronize the activity of the input stream
        /// in this class.
        /// </summary>
        private class InputStreamSyncWrapper:FilterInputStreamGlue
		{
            private ScatteringBufferInputStream fIn;
			private System.Object fSemaphore;
			private bool fIsClosed;
			
			public InputStreamSyncWrapper(ScatteringBufferInputStream in_Renamed, System.Object semaphore):base(in_Renamed)
			{
				fIn = in_Renamed;
				fSemaphore = semaphore;
			}
			
			public override int available()
			{
				lock (fSemaphore)
				{
					checkIfStreamClosed();
					return fIn.available();
				}
			}
			
			public override int read()
			{
				lock (fSemaphore)
				{
					checkIfStreamClosed();
					// A loop rather than an if, because after waking the bytes may already have
					// been taken by another reader. available() re-enters the same monitor, which
					// is reentrant.
					while (available() == 0)
					{
						try
						{
							ObjectSyncUtilities.wait(fSemaphore);
						}
						catch (System.Threading.ThreadInterruptedException)
						{
							// An interrupt while waiting is reported as an IOException, so callers
							// only have to handle stream errors.
							throw new System.IO.IOException("read interrupted.");
						}
					}
					return fIn.ReadByte();
				}
			}
			
			public override int read(sbyte[] b, int off, int len)
			{
				lock (fSemaphore)
				{
					checkIfStreamClosed();
					while (available() == 0)
					{
						try
						{
							ObjectSyncUtilities.wait(fSemaphore);
						}
						catch (System.Threading.ThreadInterruptedException)
						{
							throw new System.IO.IOException("read interrupted.");
						}
					}
					// Blocks only until at least one byte is available, so it may return fewer
					// than len bytes.
					return fIn.read(b, off, len);
				}
			}
			
			public override void  close()
			{
				lock (fSemaphore)
				{
					// The flag is written and read only under fSemaphore, so any later call on
					// this wrapper sees it.
					fIsClosed = true;
					fIn.Close();
				}
			}
			
			private void  checkIfStreamClosed()
			{
				if (fIsClosed)
				{
					throw new System.IO.IOException("stream is closed.");
				}
			}
		}

        /// <summary>This simple class exists to help synchronize the activity of the output stream
        /// in this class.
        /// </summary>
        private class OutputStreamSyncWrapper:FilterOutputStreamGlue
		{
			private System.Object fSemaphore;
			private bool fIsClosed;
			
			public OutputStreamSyncWrapper(System.IO.Stream out_Renamed, System.Object semaphore):base(out_Renamed)
			{
				fSemaphore = semaphore;
			}
			
			public override void  write(int b)
			{
				lock (fSemaphore)
				{
					checkIfStreamClosed();
                    fOutputStream.WriteByte((byte)b);
				}
			}
			
			public override void  write(sbyte[] b, int off, int len)
			{
				lock (fSemaphore)
				{
					checkIfStreamClosed();
                    // The whole array is converted each call, and then off and len are applied to
                    // the copy.
                    fOutputStream.Write(SupportClass.ToByteArray(b), off, len);
				}
			}
			
			public override void  close()
			{
				lock (fSemaphore)
				{
					// After this point every write throws IOException, while reads of bytes
					// already drained stay possible.
					fIsClosed = true;
                    fOutputStream.Close();
				}
			}

            private void checkIfStreamClosed()
            {
                if (fIsClosed)
                {
                    throw new System.IO.IOException("stream is closed.");
                }
            }
		}
	}
}
