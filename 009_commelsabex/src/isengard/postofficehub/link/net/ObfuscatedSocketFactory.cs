namespace com.melsabex.isengard.postofficehub.link.net
{
    using com.melsabex.dotnetglue.java.net;
    using com.melsabex.util.feedback;
    using System.Net;
    using System.IO;
    using com.melsabex.util.io;
    using com.melsabex.util.obfuscation;

    public class ObfuscatedSocket : SocketGlue {

        public ObfuscatedSocket(string host, int port)
            : base(host,port)
        {
        }

        public ObfuscatedSocket(IPAddress address, int port)
            : base(address, port)
        {
        }

        public ObfuscatedSocket(string host, int port, IPAddress localAddr, int localPort)
            : base(host, port, localAddr, localPort)
        {
        }

        public ObfuscatedSocket(IPAddress address, int port, IPAddress localAddr, int localPort)
            : base(address, port, localAddr, localPort)
        {
        }

        public ObfuscatedSocket(SocketImplGlue impl)
            : base(impl)
        {
        }

        /// <summary>
        /// The wrapper is made on the first call and cached, so every later call returns the same
        /// wrapper instead of stacking a new one over the base stream.
        /// </summary>
        public override Stream getInputStream()
        {
            if (fInput == null) 
            {
                // The decryptor here and the encryptor in getOutputStream are built from the same
                // constant, so both directions use one setting.
                fInput = new EncryptInputStream(base.getInputStream(), new SimpleDecryptor(180150000));
            }
            return fInput;
        }

        public override Stream getOutputStream()
        {
            // Same lazy pattern as getInputStream: one EncryptOutputStream is created over the
            // base output stream and reused.
            if (fOutput == null) 
            {
                fOutput = new EncryptOutputStream(base.getOutputStream(), new SimpleEncryptor(180150000));
            }
            return fOutput;
        }

        private Stream fInput;
        private Stream fOutput;
    }

    public class ObfuscatedSocketFactory : ASocketFactory
    {
        public ObfuscatedSocketFactory(IModuleFeedbackChannel feedback)
            : base(feedback)
        {
        }

        public override SocketGlue createSocket(string host, int port)
        {
            return new ObfuscatedSocket(host, port);
        }


        public override SocketGlue createSocket(string host, int port, IPAddress localHost, int localPort)
        {
            return new ObfuscatedSocket(host, port, localHost, localPort);
        }


        public override SocketGlue createSocket(IPAddress host, int port)
        {
            return new ObfuscatedSocket(host, port);
        }


        public override SocketGlue createSocket(IPAddress address, int port, IPAddress localAddress, int localPort)
        {
            return new ObfuscatedSocket(address, port, localAddress, localPort);
        }


        public override string getSocketType()
        {
            return "obfuscated";
        }
    }
}
