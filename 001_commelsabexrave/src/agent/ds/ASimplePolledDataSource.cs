namespace com.melsabex.rave.agent.ds
{
    /// <summary>
    /// This is a helper abstract class for polled data sources that want to take advantage of the 
    /// "simple" implementation.<br/> Child classes implementing this class should call the
    /// ASimpleDataSource.handContent(), ASimpleDataSource.reportEndOfScan and
    /// ASimpleDataSource.requestScanRestart() methods when needed.
    /// </summary>
    public abstract class ASimplePolledDataSource : ASimpleDataSource, IPolledDataSource
    {
        /// <see cref="IPolledDataSource.init()"/> 
        public abstract void init();

        /// <see cref="IPolledDataSource.stop()"/> 
        public abstract void stop();

        /// <see cref="IPolledDataSource.collect()"/> 
        public abstract void collect();

        /// <see cref="IDataSource.init(com.melsabex.rave.agent.ds.IDataSourceListener)"/> 
        public override void init(IDataSourceListener listener)
        {
            // The listener must be stored and the lists built before the subclass init runs, as
            // init may already use the feedback channel or instance.
            base.init(listener);
            init();
        }

        protected ASimplePolledDataSource() : base()
        {
        }
    }
}
