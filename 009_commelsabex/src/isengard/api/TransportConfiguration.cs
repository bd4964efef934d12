/*
 * Holds transport settings: message queue sizes, the HTTP tunneling port, high-concurrency thread
 * pool sizing, serialization mode and several flags, with defaults kept in public constants. Every
 * constructor funnels into the eight-argument one, which validates the queue sizes, copies the
 * arguments, then derives the port and pool values from the two enable flags, using -1 when a
 * feature is off. Those flags are set only at construction, so the port and pool setters throw
 * SystemException on an instance built with the matching feature disabled. Static factories give
 * client and server presets, and Equals and GetHashCode agree on the same eleven values.
 */
using System;

namespace com.melsabex.isengard.api
{
	
	using CheckParameter = com.melsabex.isengard.util.parameter.CheckParameter;
	using KHandshakeOpcodes = com.melsabex.isengard.postofficehub.link.KHandshakeOpcodes;

	public class TransportConfiguration
	{

		public const bool kDefaultUseOswegoConcurrencyLibrary = false;
		public const bool kDefaultIsNioEnabled = true;
		public const bool kDefaultUseDirectBuffers = false;

		public const int kDefaultNumDispatchers = 1;
		public const int kDefaultOutgoingMessageQueueSize = 3000;
		public const int kDefaultIncomingMessageQueueSize = 100;
        /// <summary>
        /// 2 * 60 * 1000 = 120000; every constructor copies this into fSocketTimeout and no shown
        /// member assigns it afterwards.
        /// </summary>
        public const int kDefaultSocketTimeout = 2 * 60 * 1000;

		/// <summary>
		/// Applied only when tunneling is enabled at construction; otherwise the port starts at -1.
		/// </summary>
		public const bool kDefaultIsHttpTunnelingServerEnabled = true;
		public const int kDefaultHttpTunnelingServerPort = 8081;

		/// <summary>
		/// The four pool defaults below are applied by initializeHighConcurrencyTransportPool only
		/// when the high-concurrency transport is enabled; otherwise each pool value is -1.
		/// </summary>
		public const bool kDefaultIsHighConcurrencyTransportEnabled = true;
		public const int kDefaultHighConcurrencyTransportPoolMaxSize = 5;
		public const int kDefaultHighConcurrencyTransportPoolMinSize = 5;
		public const int kDefaultHighConcurrencyTransportPoolQueueSize = 100;
		public const int kDefaultHighConcurrencyTransportPoolKeepAlive = 60000;

		/// <summary>
		/// Seeds fIsengardClientPOThreadPoolSize through its field initializer and is also returned
		/// by getDefualtIsengardClientPOThreadPoolSize.
		/// </summary>
		public const int kDefaultIsengardClientPOThreadPoolSize = 3;

		public const bool kTransportShouldUseOrderedExecutor = false;

		/// <summary>
		/// Produces the same values as getDefaultServerConfiguration: tunneling and
		/// high-concurrency transport both on, everything else at its default.
		/// </summary>
		public TransportConfiguration() : this(kDefaultOutgoingMessageQueueSize, kDefaultIncomingMessageQueueSize, kDefaultIsHttpTunnelingServerEnabled, kDefaultIsHighConcurrencyTransportEnabled, kDefaultUseOswegoConcurrencyLibrary, kDefaultIsNioEnabled, kDefaultUseDirectBuffers, kDefaultNumDispatchers)
		{}

		/// <summary>
		/// Fills the Oswego, NIO, direct-buffer and dispatcher settings from their default
		/// constants.
		/// </summary>
		public TransportConfiguration(int outgoingMessageQueueSize, int incomingMessageQueueSize, bool isHttpTunnelingServerEnabled, bool isHighConcurrencyTransportEnabled) : this(outgoingMessageQueueSize, incomingMessageQueueSize, isHttpTunnelingServerEnabled, isHighConcurrencyTransportEnabled, kDefaultUseOswegoConcurrencyLibrary, kDefaultIsNioEnabled, kDefaultUseDirectBuffers, kDefaultNumDispatchers)
		{}

		/// <summary>
		/// Set by a field initializer, not by any constructor, so every instance starts at 3 until
		/// setIsengardClientPOThreadPoolSize is called.
		/// </summary>
		private int fIsengardClientPOThreadPoolSize = kDefaultIsengardClientPOThreadPoolSize;

		/// <summary>
		/// Both queue sizes go through CheckParameter.isPositive before any field is assigned; the
		/// remaining arguments are stored as given.
		/// </summary>
		public TransportConfiguration(int outgoingMessageQueueSize, int incomingMessageQueueSize, bool isHttpTunnelingServerEnabled, bool isHighConcurrencyTransportEnabled, bool isUseOswegoConcurrencyLibrary, bool isNioEnabled, bool useDirectBuffers, int numDispatchers)
		{
			CheckParameter.isPositive("Outgoing Message Queue Size", outgoingMessageQueueSize);
			CheckParameter.isPositive("Incoming Message Queue Size", incomingMessageQueueSize);

			fOutgoingMessageQueueSize = outgoingMessageQueueSize;
			fIncomingMessageQueueSize = incomingMessageQueueSize;

			fIsHttpTunnelingServerEnabled = isHttpTunnelingServerEnabled;
			// Serialization mode is not a constructor argument; it always starts at
			// kOp_ImplicitJavaSerializeMode and changes only through setSerializationMode.
			fSerializationMode = KHandshakeOpcodes.kOp_ImplicitJavaSerializeMode;

			fIsHighConcurrencyTransportEnabled = isHighConcurrencyTransportEnabled;
			fUseOswegoConcurrencyLibrary = isUseOswegoConcurrencyLibrary;

			fIsNioEnabled = isNioEnabled;
			fUseDirectBuffers = useDirectBuffers;

			fNumDispatchers = numDispatchers;

            fSocketTimeout = kDefaultSocketTimeout;

			// Derives port and pool values from the same two flags: defaults when a feature is on,
			// -1 when off. No setter exists for either flag, so this choice is fixed for the
			// instance.
			initializeHttpTunnelingServerPort(isHttpTunnelingServerEnabled);
			initializeHighConcurrencyTransportPool(isHighConcurrencyTransportEnabled);
		}

		public virtual int getOutgoingMessageQueueSize()
		{
			return fOutgoingMessageQueueSize;
		}

		public virtual void setOutgoingMessageQueueSize(int size)
		{
			fOutgoingMessageQueueSize = size;
		}

        /// <summary>
        /// Always kDefaultSocketTimeout, since fSocketTimeout is assigned only in the constructor.
        /// </summary>
        public virtual int getSocketTimeout()
        {
            return fSocketTimeout;
        }

		public virtual int getIncomingMessageQueueSize()
		{
			return fIncomingMessageQueueSize;
		}

		public virtual void setIncomingMessageQueueSize(int size)
		{
			fIncomingMessageQueueSize = size;
		}

		public virtual bool isHighConcurrencyTransportEnabled()
		{
			return fIsHighConcurrencyTransportEnabled;
		}

		/// <summary>
		/// The range check runs before the enable check; isPositive rejects zero here, while the
		/// min and queue setters use notNegative and accept zero.
		/// </summary>
		public virtual void setHighConcurrencyTransportPoolMaxSize(int size)
		{
			CheckParameter.isPositive("Thread Pool Max Size", size);
			// The flag is fixed at construction, so on a configuration built with the transport
			// off this always throws and the pool values stay -1.
			if (!isHighConcurrencyTransportEnabled())
			{
				throw new SystemException("High concurrency transport must be enabled to set the thread pool max size to: " + size.ToString());
			}
			fHighConcurrencyTransportPoolMaxSize = size;
		}

		public virtual int getHighConcurrencyTransportPoolMaxSize()
		{
			return fHighConcurrencyTransportPoolMaxSize;
		}

		public virtual void setHighConcurrencyTransportPoolMinSize(int size)
		{
			CheckParameter.notNegative("Thread Pool Min Size", size);
			if (!isHighConcurrencyTransportEnabled())
			{
				throw new SystemException("High concurrency transport must be enabled to set the thread pool min size to: " + size.ToString());
			}
			fHighConcurrencyTransportPoolMinSize = size;
		}

		public virtual int getHighConcurrencyTransportPoolMinSize()
		{
			return fHighConcurrencyTransportPoolMinSize;
		}

		public virtual void setHighConcurrencyTransportPoolQueueSize(int size)
		{
			CheckParameter.notNegative("Thread Pool Queue Size", size);
			if (!isHighConcurrencyTransportEnabled())
			{
				throw new SystemException("High concurrency transport must be enabled to set the thread pool queue size to: " + size.ToString());
			}
			fHighConcurrencyTransportPoolQueueSize = size;
		}

		public virtual int getHighConcurrencyTransportPoolQueueSize()
		{
			return fHighConcurrencyTransportPoolQueueSize;
		}

		/// <summary>
		/// Only the enable flag is checked; the value is stored as given.
		/// </summary>
		public virtual void setHighConcurrencyTransportPoolKeepAlive(int keepAlive)
		{
			if (!isHighConcurrencyTransportEnabled())
			{
				throw new SystemException("High concurrency transport must be enabled to set the thread keep alive time to: " + keepAlive.ToString());
			}
			fHighConcurrencyTransportPoolKeepAlive = keepAlive;
		}

		public virtual int getHighConcurrencyTransportPoolKeepAlive()
		{
			return fHighConcurrencyTransportPoolKeepAlive;
		}

		public virtual bool isHttpTunnelingServerEnabled()
		{
			return fIsHttpTunnelingServerEnabled;
		}

		public virtual bool isUseOswegoConcurrencyLibrary()
		{
			return fUseOswegoConcurrencyLibrary;
		}

		public virtual bool isNioEnabled()
		{
			return fIsNioEnabled;
		}

		public virtual bool useDirectBuffers()
		{
			return fUseDirectBuffers;
		}

		public virtual int getNumDispatchers()
		{
			return fNumDispatchers;
		}

		/// <summary>
		/// Tunneling must be enabled before the range is checked; for example 8081 passes
		/// checkPortRange, while 0 or 70000 raises ArgumentException.
		/// </summary>
		public virtual void setHttpTunnelingServerPort(int port)
		{
			if (!isHttpTunnelingServerEnabled())
			{
				throw new SystemException("Http tunneling server must be enabled to set the port to: " + port.ToString());
			}
			checkPortRange(port);
			fHttpTunnelingServerPort = port;
		}

		public virtual int getHttpTunnelingServerPort()
		{
			return fHttpTunnelingServerPort;
		}

		public virtual void setSerializationMode(int mode)
		{
			fSerializationMode = mode;
		}

		public virtual int getSerializationMode()
		{
			return fSerializationMode;
		}

		/// <summary>
		/// Compares the same eleven values that GetHashCode mixes; the Oswego, NIO, direct-buffer,
		/// dispatcher, socket-timeout and ordered-executor settings are not compared, so
		/// configurations differing only there are equal.
		/// </summary>
		public override bool Equals(object o)
		{
			if (o == (object) this)
			{
				return true;
			}
			// The is test is false for null, so Equals(null) returns false.
			if (!(o is TransportConfiguration))
			{
				return false;
			}

			TransportConfiguration other = (TransportConfiguration) o;

			return this.getOutgoingMessageQueueSize() == other.getOutgoingMessageQueueSize() && this.getIncomingMessageQueueSize() == other.getIncomingMessageQueueSize() && this.getSerializationMode() == other.getSerializationMode() && this.isHttpTunnelingServerEnabled() == other.isHttpTunnelingServerEnabled() && this.getHttpTunnelingServerPort() == other.getHttpTunnelingServerPort() && this.isHighConcurrencyTransportEnabled() == other.isHighConcurrencyTransportEnabled() && this.getHighConcurrencyTransportPoolMaxSize() == other.getHighConcurrencyTransportPoolMaxSize() && this.getHighConcurrencyTransportPoolMinSize() == other.getHighConcurrencyTransportPoolMinSize() && this.getHighConcurrencyTransportPoolQueueSize() == other.getHighConcurrencyTransportPoolQueueSize() && this.getHighConcurrencyTransportPoolKeepAlive() == other.getHighConcurrencyTransportPoolKeepAlive() && this.getIsengardClientPOThreadPoolSize() == other.getIsengardClientPOThreadPoolSize();
		}

		/// <summary>
		/// Accumulates the Equals fields in the same order with 17 and 37; booleans add 0 when true
		/// and 1 when false. With default queue sizes the first steps give 37*17+3000 = 3629, then
		/// 37*3629+100 = 134373.
		/// </summary>
		public override int GetHashCode()
		{
			int result = 17;
			result = 37 * result + getOutgoingMessageQueueSize();
			result = 37 * result + getIncomingMessageQueueSize();
			result = 37 * result + getSerializationMode();
			result = 37 * result + (isHttpTunnelingServerEnabled() ? 0 : 1);
			result = 37 * result + getHttpTunnelingServerPort();
			result = 37 * result + (isHighConcurrencyTransportEnabled() ? 0 : 1);
			result = 37 * result + getHighConcurrencyTransportPoolMaxSize();
			result = 37 * result + getHighConcurrencyTransportPoolMinSize();
			result = 37 * result + getHighConcurrencyTransportPoolQueueSize();
			result = 37 * result + getHighConcurrencyTransportPoolKeepAlive();
			result = 37 * result + getIsengardClientPOThreadPoolSize();

			return result;
		}

		private void checkPortRange(int port)
		{
			// Accepts 1 through 65535 inclusive.
			if (port < 1 || port > 65535)
			{
				throw new System.ArgumentException("port out of range:" + port.ToString());
			}
		}

		private void initializeHttpTunnelingServerPort(bool isHttpTunnelingServerEnabled)
		{
			if (isHttpTunnelingServerEnabled)
			{
				fHttpTunnelingServerPort = kDefaultHttpTunnelingServerPort;
			}
			else
			{
				// -1 marks tunneling as off, and getHttpTunnelingServerPort returns it unchanged.
				fHttpTunnelingServerPort = -1;
			}
		}

		private void initializeHighConcurrencyTransportPool(bool isHighConcurrencyTransportEnabled)
		{
			if (isHighConcurrencyTransportEnabled)
			{
				fHighConcurrencyTransportPoolMaxSize = kDefaultHighConcurrencyTransportPoolMaxSize;
				fHighConcurrencyTransportPoolMinSize = kDefaultHighConcurrencyTransportPoolMinSize;
				fHighConcurrencyTransportPoolQueueSize = kDefaultHighConcurrencyTransportPoolQueueSize;
				fHighConcurrencyTransportPoolKeepAlive = kDefaultHighConcurrencyTransportPoolKeepAlive;
			}
			else
			{
				// All four values become -1, and the pool setters can't change them because the
				// flag stays false.
				fHighConcurrencyTransportPoolMaxSize = -1;
				fHighConcurrencyTransportPoolMinSize = -1;
				fHighConcurrencyTransportPoolQueueSize = -1;
				fHighConcurrencyTransportPoolKeepAlive = -1;
			}
		}

		/// <summary>
		/// Client preset: tunneling and high-concurrency transport off, so the port and all pool
		/// values are -1.
		/// </summary>
		public static TransportConfiguration getDefaultClientConfiguration()
		{
			return new TransportConfiguration(kDefaultOutgoingMessageQueueSize, kDefaultIncomingMessageQueueSize, false, false);
		}

		/// <summary>
		/// Server preset: port 8081, pool min and max 5, queue 100, keep-alive 60000.
		/// </summary>
		public static TransportConfiguration getDefaultServerConfiguration()
		{
			return new TransportConfiguration(kDefaultOutgoingMessageQueueSize, kDefaultIncomingMessageQueueSize, true, true);
		}

		/// <summary>
		/// High-concurrency pool on but tunneling off, so the port is -1 and
		/// setHttpTunnelingServerPort throws.
		/// </summary>
		public static TransportConfiguration getDefaultServerConfigurationNoHttpTunneling()
		{
			return new TransportConfiguration(kDefaultOutgoingMessageQueueSize, kDefaultIncomingMessageQueueSize, false, true);
		}

		/// <summary>
		/// Not validated; the value takes part in Equals and GetHashCode.
		/// </summary>
		public virtual void setIsengardClientPOThreadPoolSize(int fIsengardClientPOThreadPoolSize)
		{
			this.fIsengardClientPOThreadPoolSize = fIsengardClientPOThreadPoolSize;
		}

		public virtual int getIsengardClientPOThreadPoolSize()
		{
			return fIsengardClientPOThreadPoolSize;
		}

		public static int getDefualtIsengardClientPOThreadPoolSize()
		{
			return kDefaultIsengardClientPOThreadPoolSize;
		}

		/// <summary>
		/// No constructor assigns this field, so it starts at the bool default of false; Equals
		/// does not compare it.
		/// </summary>
		public virtual void setTransportShouldUseOrderedExecutor(bool fTransportShouldUseOrderedExecutor)
		{
			this.fTransportShouldUseOrderedExecutor = fTransportShouldUseOrderedExecutor;
		}

		public virtual bool transportShouldUseOrderedExecutor()
		{
			return fTransportShouldUseOrderedExecutor;
		}

		private int fOutgoingMessageQueueSize;
		private int fIncomingMessageQueueSize;
		private bool fIsHttpTunnelingServerEnabled;
		private bool fIsHighConcurrencyTransportEnabled;
		private bool fUseOswegoConcurrencyLibrary;
		private bool fIsNioEnabled;
		private bool fUseDirectBuffers;
		private int fNumDispatchers;
		private int fHttpTunnelingServerPort;
		private int fHighConcurrencyTransportPoolMaxSize;
		private int fHighConcurrencyTransportPoolMinSize;
		private int fHighConcurrencyTransportPoolQueueSize;
		private int fHighConcurrencyTransportPoolKeepAlive;
		private int fSerializationMode;
        private int fSocketTimeout;
		private bool fTransportShouldUseOrderedExecutor;
	}
}
