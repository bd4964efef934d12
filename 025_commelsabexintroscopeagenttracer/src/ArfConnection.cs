/*
 * Pairs the command and data socket transports that talk to one collector host and port, and
 * closes and reconnects them as a unit. Each transport carries an init message built from the
 * program name, the probe "dotnet", the process id and an instance id, and the data transport also
 * holds the command transport. ArfClient reads commands and writes data batches through this class
 * from separate threads, and treats the pair as open only when both transports are.
 */
using System.Net;
using System.Net.Sockets;
using com.melsabex.util.feedback;
using com.melsabex.dotnetglue;
using com.melsabex.dotnetglue.java.lang;

namespace com.melsabex.introscope.agent.tracer.arf {
    // Wrapper for command and data connections
    // ARF uses two independet connections one for command and one for data. 
    // This class manages the connection lifetimes together.
    internal class ArfConnection {
        private IModuleFeedbackChannel fFeedback;
        private ArfMessage fCommandInitMsg;
        private ArfMessage fDataInitMsg;
        private IArfMessageTransport fCommandTransport;
        private IArfMessageTransport fDataTransport;

        /// <summary>
        /// InstId joins the probe, host name and pid, for example "dotnet-web01-4242" for host
        /// web01 and pid 4242; only the command init message carries hostName as a parameter.
        /// </summary>
        public ArfConnection(ArfClient client, IModuleFeedbackChannel feedback, string host, int port) 
        {
            fFeedback = feedback;
            string pid = client.Pid.ToString();
            string hostName = Dns.GetHostName();
            
            fCommandInitMsg = new ArfMessage(ArfMessage.kOpCommandConn);
            fCommandInitMsg.Program = CoreCompat.GetAppDomainFriendlyName();
            fCommandInitMsg.Probe = "dotnet";
            fCommandInitMsg.Pid = pid;
            fCommandInitMsg.InstId = "dotnet-" + hostName + "-" + pid;
            fCommandInitMsg.SetParam("hostName", hostName);
            ArfSocketMessageTransport cmmandTransport = new ArfSocketMessageTransport(host, port, fFeedback, fCommandInitMsg);
            fCommandTransport = cmmandTransport;
            
            fDataInitMsg = new ArfMessage(ArfMessage.kOpDataConn);
            fDataInitMsg.Program = fCommandInitMsg.Program;
            fDataInitMsg.Probe = fCommandInitMsg.Probe;
            fDataInitMsg.Pid = fCommandInitMsg.Pid;
            fDataInitMsg.InstId = fCommandInitMsg.InstId;
            fDataTransport = new ArfSocketMessageTransport(host, port, fFeedback, fDataInitMsg, cmmandTransport); // Pass command transport for automatic reconnect
        }

        public bool IsOpen
        {
            // If either link is down the pair counts as closed, which prompts the harvest thread
            // to reconnect both.
            get { return fCommandTransport.IsOpen && fDataTransport.IsOpen; } 
        }

        public void Close()
        {
            // Locking on this stops a close from the writer or reader thread from interleaving
            // with a reconnect from the harvest thread; the command transport is always handled
            // first.
            lock (this) {
                fCommandTransport.Close();
                fDataTransport.Close();
            }
        }

        public void Reconnect()
        {
            lock (this) {
                fCommandTransport.Reconnect();
                fDataTransport.Reconnect();
            }
        }

        /// <summary>
        /// Reads and writes do not take the lock, so they can run while another thread is closing
        /// or reconnecting the transports.
        /// </summary>
        public int WriteCommand(string message)
        {
            return fCommandTransport.Write(message);
        }

        public string ReadCommand()
        {
            return fCommandTransport.Read();
        }

        public int WriteDataBatch(string [] messages)
        {
            return fDataTransport.WriteBatch(messages);
        }

        public long LastRead
        {
            get { return fCommandTransport.LastRead; }
        }
    }
}
