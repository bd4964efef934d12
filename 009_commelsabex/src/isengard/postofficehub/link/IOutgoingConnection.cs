namespace com.melsabex.isengard.postofficehub.link
{
    public interface IOutgoingConnection 
    {
        /// <summary>
        /// Connects to a remote group, returning the remote hub name.
        /// </summary>
        string connect(string groupName, string credential);

        bool isConnected();

        void close();
    }
}
