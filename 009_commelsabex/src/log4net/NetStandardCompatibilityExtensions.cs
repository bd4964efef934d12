/*
 * Adds Close extension methods that simply call Dispose on mutexes, sockets, stream readers and
 * writers, UDP clients, web responses, XML writers and text writers.
 */
using System.IO;
using System.Net.Sockets;
using System.Net;
using System.Threading;
using System.Xml;

namespace log4net
{
    //Provides methods to ease porting of .NET framework components that are not available in .net standard
    static class NetStandardCompatibilityExtensions
    {
        public static void Close(this Mutex mutex)
        {
            mutex.Dispose();
        }

        public static void Close(this Socket socket)
        {
            socket.Dispose();
        }

        public static void Close(this StreamWriter streamWriter)
        {
            streamWriter.Dispose();
        }

        public static void Close(this StreamReader streamReader)
        {
            streamReader.Dispose();
        }

        public static void Close(this UdpClient client)
        {
            client.Dispose();
        }

        public static void Close(this WebResponse response)
        {
            response.Dispose();
        }

        public static void Close(this XmlWriter xmlWriter)
        {
            xmlWriter.Dispose();
        }

        /// <summary>
        /// A StreamWriter binds to the more specific overload above, and C# always prefers an
        /// instance Close method, where a type has one, over these extensions.
        /// </summary>
        public static void Close(this TextWriter textWriter)
        {
            textWriter.Dispose();
        }
    }
}
