namespace com.melsabex.introscope.agent.tracer.arf
{
    /**
    * Interface for Network transport methods to support a re-connect method.
    */
    public interface IArfMessageTransport
    {
        int Write(string message);

        int WriteBatch(string[] messages);

        string Read();

        long LastRead {
            get;
        }

        bool IsOpen {
            get;
        }

        /// <summary>
        /// Implementations reconnect through this, subject to their own retry throttling.
        /// </summary>
        void Reconnect();

        void Close();
    }
}
