/*
 * Holds log messages in memory while buffering is on and replays them later. Every log call
 * reaches logbottleneck, which either appends a BufferedLogMessage to fEventList or writes the
 * message at once through doLog. Switching buffering from on to off through setShouldBuffer drains
 * the list, oldest first. The list and the flag are both guarded by the channel lock inherited
 * from the base class.
 */
using System;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;

namespace com.melsabex.util.feedback
{
    public class ABufferedApplicationFeedbackChannel : AApplicationFeedbackChannel
    {
        /// <summary>
        /// Captures the four arguments of one logbottleneck call so that the call can be replayed
        /// unchanged at flush time.
        /// </summary>
        private class BufferedLogMessage
        {
        	private void  InitBlock(ABufferedApplicationFeedbackChannel enclosingInstance)
        	{
        		this.enclosingInstance = enclosingInstance;
        	}
        	public ABufferedApplicationFeedbackChannel Enclosing_Instance
        	{
        		get
        		{
        			return enclosingInstance;
        		}
        		
        	}
        	public SeverityLevel fSeverity;
            public Module fModule;
            public string fMessage;
            public System.Exception fThrowable;
            private ABufferedApplicationFeedbackChannel enclosingInstance;
            public BufferedLogMessage(ABufferedApplicationFeedbackChannel enclosingInstance, SeverityLevel severity, Module module, string message, System.Exception throwable)
            {
            	InitBlock(enclosingInstance);
                fSeverity = severity;
                fModule = module;
                fMessage = message;
                fThrowable = throwable;
            }
        }
        public const string kDisableFeedbackChannelBufferKey = "com.melsabex.introscope.disableStartupMessageBuffering";
        private bool fShouldBuffer;
        private ListGlue fEventList = new ArrayListGlue(10);

        /// <summary> Same as ABufferedApplicationFeedbackChannel(String, String, String) with the
        /// default output target "DefaultSystemOut".
        /// </summary>
        public ABufferedApplicationFeedbackChannel(System.String applicationName, System.String moduleName):
            this(applicationName, moduleName, kDefaultToSystemOut)
        {
        }
        public ABufferedApplicationFeedbackChannel(System.String applicationName):
            this(applicationName, null, kDefaultToSystemOut)
        {
        }
        public ABufferedApplicationFeedbackChannel(System.String applicationName, System.String moduleName, System.String defaultOutputTarget):
            base(applicationName, moduleName, defaultOutputTarget)
        {
            // Buffering starts on unless BooleanGlue.getBoolean reports the
            // kDisableFeedbackChannelBufferKey flag as true.
            setShouldBuffer(!BooleanGlue.getBoolean(kDisableFeedbackChannelBufferKey));
        }
    	public virtual void  setShouldBuffer(bool shouldBuffer)
    	{
        	lock (getFeedbackChannelLock())
        	{
            	// Flushes only on an on-to-off transition. fShouldBuffer starts false, so the
            	// constructor's first call never flushes, and repeated calls with the same value
            	// do nothing.
            	bool shouldFlush = fShouldBuffer && (!shouldBuffer);

                fShouldBuffer = shouldBuffer;
                
            	if (shouldFlush)
            	{
                	flushBufferedMessages();
            	}
        	}
    	}

        /// <summary> Writes the buffered log messages to the log file in chronological
        /// order.
        /// </summary>
    	void flushBufferedMessages()
    	{
        	// Runs inside the lock held by setShouldBuffer, and removing index 0 each time replays
        	// the messages in arrival order.
        	while (!fEventList.isEmpty())
        	{
            	BufferedLogMessage aMessage = (BufferedLogMessage) fEventList.remove(0);
            	doLog(aMessage.fSeverity, aMessage.fModule, aMessage.fMessage, aMessage.fThrowable, false);
        	}
    	}

        protected internal override void logbottleneck(SeverityLevel severity, Module module, string message, System.Exception t)
        {
        	lock (getFeedbackChannelLock())
        	{
            	// Unlike the base version, no isLogEnabled test is made here, so every message is
            	// either stored or passed straight to doLog.
            	if (fShouldBuffer)
                	fEventList.add(new BufferedLogMessage(this, severity, module, message, t));
            	else
            	{
                	doLog(severity, module, message, t, false);
            	}
        	}
        }
    }
}
