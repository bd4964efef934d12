namespace com.melsabex.isengard.messageprimitives.service
{
    public interface IMessageReplyTimeout
    {
        /// <summary>Returns time in milliseconds to wait for a synchronous reply.</summary>
        long getNextTimeout();
    }
}
