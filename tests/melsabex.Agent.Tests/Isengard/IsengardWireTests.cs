/*
 * Exercises the messaging wire end to end. It covers an object stream that writes values and
 * messages and reads them back in order, and a socket whose bytes are scrambled in transit. It
 * also covers two hubs linked over a loopback TCP socket that deliver a service call and its
 * reply. A nested server transport works through the accepting side of the link handshake step by
 * step, in the order the client hub expects, and can hold back the acknowledgement so that a
 * connect can be interrupted while it waits. Further tests cover a pipe reader woken when its
 * endpoint closes, and how a handler's exception reaches the caller. Each socket test opens its
 * own listener and hubs and closes them in a finally block.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using com.melsabex.dotnetglue.java.io;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.net;
using com.melsabex.isengard.api;
using com.melsabex.isengard.hub.transport.support;
using com.melsabex.isengard.message;
using com.melsabex.isengard.messageprimitives;
using com.melsabex.isengard.messageprimitives.pipe;
using com.melsabex.isengard.messageprimitives.service;
using com.melsabex.isengard.postoffice;
using com.melsabex.isengard.postofficehub.link;
using com.melsabex.isengard.postofficehub.link.net;
using com.melsabex.isengard.postofficehub.link.v1;
using com.melsabex.util.feedback;
using com.melsabex.util.io;
using com.melsabex.util.obfuscation;
using com.melsabex.util.properties;
using com.melsabex.util.thread;
using Xunit;

namespace melsabex.Agent.Tests.Isengard
{
	/// <summary>A service interface as the agent's services are declared.</summary>
	public interface IEchoService : IMessageService
	{
		string echo(string text);
	}

	/// <summary>A one-way pipe interface.</summary>
	public interface IShapePipe : IMessagePipeData
	{
		void shape(string text);
	}

	/// <summary>
	/// The isengard wire: the object stream, the scrambled socket, and a service call with its
	/// reply between two hubs joined over a loopback socket (the path of the agent's calls).
	/// </summary>
	public class IsengardWireTests
	{
		/// <summary>
		/// One feedback channel, at warning severity, serves as the diagnostics sink for every
		/// stream, hub and locator in these tests.
		/// </summary>
		private static readonly IModuleFeedbackChannel sFeedback = new SystemOutFeedbackChannel("IsengardWireTests", SeverityLevel.WARN);

		[Fact]
		public void ObjectsWrittenByTheIsengardStreamReadBackEqual()
		{
			// The same handler instance is given to both the writer and the reader.
			ThrowableOnlySerializationHandler handler = new ThrowableOnlySerializationHandler(sFeedback, new com.melsabex.util.feedback.Module("test"));
			MemoryStream buffer = new MemoryStream();
			IsengardObjectOutputStream output = new IsengardObjectOutputStream(null, buffer, handler, sFeedback);
			PostOfficeSpecifier server = new PostOfficeSpecifier("Server", "server_main");
			Address address = new Address(server, 7);
			address.setGroupAccess(Address.kAllGroupsHaveAccess);
			// repeated strings and the repeated (cached) specifier go by id the second time
			object[] values = { "text", "text", 42, true, 5L, new int[] { 1, 2 }, new sbyte[] { -1, 2 }, address, new Address(server, 8), new string[] { "a", null }, null };
			MethodInfo method = typeof(IEchoService).GetMethod("echo");
			output.writeObject(values);
			output.writeObject(new CheckedThrowableMessage(new InvalidOperationException("boom")));
			output.writeObject(new MethodCallMessage(method, 1, new object[] { "x" }));
			output.writeObject(new MethodCallMessage(method, 1, new object[] { "y" }));
			// Flushing here moves any bytes still held by the object stream into the buffer before
			// ToArray copies it.
			output.flush();

			// The reader gets a new stream over a copy of the bytes, and the objects must be read
			// in the same order they were written.
			IsengardObjectInputStream input = new IsengardObjectInputStream(null, new MemoryStream(buffer.ToArray()), handler, sFeedback);
			object[] read = (object[]) input.readObject();
			// The arrays are compared element by element, including the nested arrays, both
			// addresses and the trailing null.
			Assert.Equal(values, read);
			Assert.Equal(Address.kAllGroupsHaveAccess, ((Address) read[7]).getGroupAccess());
			// The exception travels inside a message and comes back with its original type and
			// message.
			Exception thrown = ((CheckedThrowableMessage) input.readObject()).getThrowable();
			Assert.IsType<InvalidOperationException>(thrown);
			Assert.Equal("boom", thrown.Message);
			MethodCallMessage call = (MethodCallMessage) input.readObject();
			Assert.Equal(method, call.getMethod());
			Assert.Equal(new object[] { "x" }, call.getParams());
			// The same method was written twice with different parameters, and each message reads
			// back with its own parameters.
			call = (MethodCallMessage) input.readObject();
			Assert.Equal(method, call.getMethod());
			Assert.Equal(new object[] { "y" }, call.getParams());
		}

		[Fact]
		public void ScrambledSocketStreamUnscramblesOnTheOtherEnd()
		{
			// Port 0 lets the system pick a free port, which is then read from LocalEndpoint.
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			try
			{
				int port = ((IPEndPoint) listener.LocalEndpoint).Port;
				// The accepting side runs on a task and copies bytes until the client closes, so
				// its result holds exactly the bytes sent.
				Task<byte[]> received = Task.Run(() =>
				{
					using (TcpClient peer = listener.AcceptTcpClient())
					{
						MemoryStream raw = new MemoryStream();
						peer.GetStream().CopyTo(raw);
						return raw.ToArray();
					}
				});
				byte[] plain = System.Text.Encoding.ASCII.GetBytes("isengard scrambled stream test");
				SocketGlue socket = new ObfuscatedSocketFactory(sFeedback).createSocket("127.0.0.1", port);
				socket.getOutputStream().Write(plain, 0, plain.Length);
				socket.getOutputStream().Flush();
				// Closing ends the peer's CopyTo; until then received.Result would keep blocking.
				socket.close();

				byte[] wire = received.Result;
				// Scrambling keeps the length (one wire byte per input byte), but the bytes
				// themselves differ.
				Assert.Equal(plain.Length, wire.Length);
				Assert.NotEqual(plain, wire);
				byte[] unscrambled = new byte[plain.Length];
				// Reading the wire bytes through this decryptor and key value must restore the
				// original text.
				Stream decoder = new EncryptInputStream(new MemoryStream(wire), new SimpleDecryptor(180150000));
				int done = 0;
				// Read may return fewer bytes than asked for, so the loop continues until the
				// whole array is filled.
				while (done < unscrambled.Length)
				{
					done += decoder.Read(unscrambled, done, unscrambled.Length - done);
				}
				Assert.Equal(plain, unscrambled);
			}
			finally
			{
				listener.Stop();
			}
		}

		[Fact]
		public void PostOfficesJoinedOverALoopbackSocketDeliverACallAndItsReply()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			PostOfficeHub serverHub = new PostOfficeHub("Server", null, new TransportConfiguration(), sFeedback, ClassGlue.getClassLoader(typeof(PostOfficeHub)), new DefaultThreadFactory(true), new IndexedProperties());
			// the agent asks for the explicit serialization mode
			TransportConfiguration clientConfig = new TransportConfiguration();
			// The serialization mode goes out as the last handshake byte, which the server
			// transport reads and passes to setSerializationHandler.
			clientConfig.setSerializationMode(KHandshakeOpcodes.kOp_ExplicitSerializeMode);
			PostOfficeHub clientHub = new PostOfficeHub(clientConfig, sFeedback, new DefaultThreadFactory(true), new IndexedProperties());
			try
			{
				PostOffice serverPO = new PostOffice(serverHub, "server_main");
				EchoService service = new EchoService(serverPO);
				int port = ((IPEndPoint) listener.LocalEndpoint).Port;
				// accept blocks on the socket, so it runs on a task while this thread connects the
				// client hub.
				Task<string> accepted = Task.Run(() =>
				{
					ServerSocketTransport transport = new ServerSocketTransport(listener.AcceptTcpClient());
					transport.setThreadFactory(new DefaultThreadFactory(true));
					transport.initialize(serverHub);
					return transport.accept("Server", "Client1");
				});

				// the agent's path: PostOfficeHub.connectToServerHub, then its own post office
				clientHub.connectToServerHub(30000, "Agent", "secret", new ServerInstanceLocator("127.0.0.1", port, sFeedback));
				// The value accept returns is the group the client sent first in the handshake.
				Assert.Equal("Agent", accepted.Result);
				// The client hub takes the hub name that the server wrote during the handshake.
				Assert.Equal("Client1", clientHub.getHubName());
				PostOffice clientPO = new PostOffice(clientHub, "client_main");

				// an address as it arrives over the wire: no local invocation handler
				Address serviceAddress = new Address(service.getAddress().getPostOffice(), service.getAddress().getMailboxNumber());
				// All-groups access is set on this rebuilt address too, matching the service's
				// allowAllGroupsToAccess.
				serviceAddress.setGroupAccess(Address.kAllGroupsHaveAccess);
				IEchoService echo = (IEchoService) MessageServiceFactory.getService(clientPO, typeof(IEchoService), serviceAddress, 20000);
				// The reply names the caller as "Client1.client_main" (the client hub name and its
				// post office), so the call did cross the link.
				Assert.Equal("hi from Client1.client_main", echo.echo("hi"));
				Assert.Equal("again from Client1.client_main", echo.echo("again"));
			}
			finally
			{
				// The client is closed first, then the server, then the listener, and all three
				// are closed even when an assertion fails.
				clientHub.close();
				serverHub.close();
				listener.Stop();
			}
		}

		[Fact]
		public void AnInterruptedWaitForTheServersAcknowledgementFailsTheConnect()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			PostOfficeHub serverHub = new PostOfficeHub("Server", null, new TransportConfiguration(), sFeedback, ClassGlue.getClassLoader(typeof(PostOfficeHub)), new DefaultThreadFactory(true), new IndexedProperties());
			TransportConfiguration clientConfig = new TransportConfiguration();
			clientConfig.setSerializationMode(KHandshakeOpcodes.kOp_ExplicitSerializeMode);
			PostOfficeHub clientHub = new PostOfficeHub(clientConfig, sFeedback, new DefaultThreadFactory(true), new IndexedProperties());
			try
			{
				int port = ((IPEndPoint) listener.LocalEndpoint).Port;
				Exception thrown = null;
				// The connect blocks while it waits, so it runs on its own thread that the test
				// can interrupt. Any exception is kept for the check at the end.
				Thread client = new Thread(() =>
				{
					try
					{
						clientHub.connectToServerHub(30000, "Agent", "secret", new ServerInstanceLocator("127.0.0.1", port, sFeedback));
					}
					catch (Exception e)
					{
						thrown = e;
					}
				});
				// A background thread cannot keep the test process alive if the connect hangs.
				client.IsBackground = true;
				client.Start();

				// the server completes the handshake but never acknowledges the connection
				ServerSocketTransport transport = new ServerSocketTransport(listener.AcceptTcpClient());
				transport.setThreadFactory(new DefaultThreadFactory(true));
				transport.initialize(serverHub);
				// Passing false makes the transport drop the acknowledgement message, so the
				// client's connect keeps waiting after the handshake.
				transport.accept("Server", "Client1", false);
				// The pause gives the client time to reach its wait before the interrupt arrives.
				Thread.Sleep(500);
				client.Interrupt();
				Assert.True(client.Join(10000));
				// The interrupt must come out of connectToServerHub as ThreadInterruptedException,
				// not as a timeout or a silent return.
				Assert.IsType<ThreadInterruptedException>(thrown);
			}
			finally
			{
				clientHub.close();
				serverHub.close();
				listener.Stop();
			}
		}

		[Fact]
		public void AReaderWaitingOnAPipeGetsEndOfStreamWhenThisEndCloses()
		{
			PostOfficeHub hub = new PostOfficeHub("Server", null, new TransportConfiguration(), sFeedback, ClassGlue.getClassLoader(typeof(PostOfficeHub)), new DefaultThreadFactory(true), new IndexedProperties());
			try
			{
				// The endpoint has no writer, so nextPipeData has nothing to return and blocks.
				MessagePipeEndpoint endpoint = new MessagePipeEndpoint(new PostOffice(hub, "server_main"), typeof(IShapePipe));
				Exception thrown = null;
				Thread reader = new Thread(() =>
				{
					try
					{
						endpoint.nextPipeData();
					}
					catch (Exception e)
					{
						thrown = e;
					}
				});
				reader.IsBackground = true;
				reader.Start();
				Thread.Sleep(200);
				endpoint.close();
				Assert.True(reader.Join(10000));
				// Closing the endpoint wakes the waiting reader with EndOfStreamException.
				Assert.IsType<EndOfStreamException>(thrown);
			}
			finally
			{
				hub.close();
			}
		}

		[Fact]
		public void AHandlersExceptionReachesTheCallerAsThrownNotItsCause()
		{
			MethodInfo method = typeof(IEchoService).GetMethod("echo");
			// The exception from the handler must surface as itself, not wrapped by the reflective
			// call.
			InvalidOperationException thrown = Assert.Throws<InvalidOperationException>(() => MethodCallUtilities.callInterface(new FailingEchoService(), method, method.Name, 1, new object[] { "hi" }));
			Assert.Equal("echo failed", thrown.Message);
			// The inner IOException is kept, so the thrown exception is passed through intact.
			Assert.IsType<IOException>(thrown.InnerException);
		}

		/// <summary>Fails each call with an exception that wraps its cause.</summary>
		private sealed class FailingEchoService : IEchoService
		{
			public string echo(string text)
			{
				throw new InvalidOperationException("echo failed", new IOException("no answer"));
			}
		}

		/// <summary>Answers with the text and the post office the call came from.</summary>
		private sealed class EchoService : MessageService, IEchoService
		{
			public EchoService(PostOffice po) : base(po)
			{
				initialize(typeof(IEchoService), this);
				allowAllGroupsToAccess();
			}

			public string echo(string text)
			{
				// getRemoteCallerInfo reports where the incoming call came from, which reads
				// "Client1.client_main" in the loopback test.
				return text + " from " + PostOffice.getRemoteCallerInfo().getRemotePostOffice();
			}
		}

		/// <summary>
		/// The server half of a socket link, as a server stand-in answers the agent: hello, the
		/// protocol version, then (scrambled) group, node name, credential, hub name for the
		/// client and the serialization mode.
		/// </summary>
		private sealed class ServerSocketTransport : ABaseTransport
		{
			private TcpClient fClient;
			private Stream fStream;
			/// <summary>
			/// Defaults to true; accept may clear it to hold back the acknowledgement message.
			/// </summary>
			private bool fAcknowledge = true;

			public ServerSocketTransport(TcpClient client) : base(KIsengardConstants.kIsengardProtocolVersion)
			{
				fClient = client;
				fStream = client.GetStream();
			}

			/// <summary>
			/// Runs the handshake; returns the group the client named. Without acknowledge, the
			/// hub's acknowledgement of the link is not sent.
			/// </summary>
			public string accept(string nodeName, string clientHubName, bool acknowledge = true)
			{
				fAcknowledge = acknowledge;
				DataOutputStreamGlue rawOutput = new DataOutputStreamGlue(fStream);
				DataInputStreamGlue rawInput = new DataInputStreamGlue(fStream);
				// The hello opcode is written raw, and the client must answer raw with the
				// protocol opcode and the matching version.
				rawOutput.writeByte(KHandshakeOpcodes.kOp_hello);
				rawOutput.Flush();
				Assert.Equal(KHandshakeOpcodes.kOp_IsengardProtocol, (int) rawInput.readByte());
				Assert.Equal(KIsengardConstants.kIsengardProtocolVersion, rawInput.readInt());

				DataStreams streams = createStreams(fStream, fStream, false);
				DataInputStreamGlue input = streams.getDataInputStream();
				DataOutputStreamGlue output = streams.getDataOutputStream();
				// The order must match the client's: group in, node name out, credential in, then
				// a success flag and the client's hub name out, then the mode byte in. Any change
				// in order leaves the two ends out of step.
				string group = input.readUTF();
				output.writeUTF(nodeName);
				output.Flush();
				// The group the client named becomes the node name recorded for this link.
				setNodeName(group);
				Assert.Equal("secret", input.readUTF());
				output.writeBoolean(true);
				output.writeUTF(clientHubName);
				output.Flush();
				setSerializationHandler(input.readByte());
				// After completeConnection the hub owns the streams, and outgoing messages pass
				// through sendMessage below.
				completeConnection(streams, new SessionBasedMessageDeliveryStrategy(this), false);
				return group;
			}

			public override void sendMessage(AMessage message, Address address)
			{
				// Only an acknowledgement message is filtered, and only when fAcknowledge is
				// false; every other message goes to the base.
				if (fAcknowledge || !(message is com.melsabex.isengard.postofficehub.AckMessage))
				{
					base.sendMessage(message, address);
				}
			}

			protected override bool isTrafficObfuscated()
			{
				return true;
			}

			/// <summary>
			/// Raw input and output are the same duplex network stream.
			/// </summary>
			public override Stream getRawOutputStream()
			{
				return fStream;
			}

			public override Stream getRawInputStream()
			{
				return fStream;
			}

			public override string getType()
			{
				return "socket";
			}

			public override void closeRemoteConnection()
			{
				fClient.Close();
			}

			public override IPAddress getRemoteAddress()
			{
				return ((IPEndPoint) fClient.Client.RemoteEndPoint).Address;
			}

			public override int getRemotePort()
			{
				return ((IPEndPoint) fClient.Client.RemoteEndPoint).Port;
			}

			public override string getRemoteHostName()
			{
				return getRemoteAddress().ToString();
			}
		}
	}
}
