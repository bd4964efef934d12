using com.melsabex.introscope.spec.server;

using System.Text;

using com.melsabex.util.properties;

using com.melsabex.introscope.agent;

using com.melsabex.introscope.agent.stat;

using com.melsabex.wilyassert;

namespace com.melsabex.introscope.agent.trace
{
	
	/// <summary>  A pre-method tracer that keeps track of the number of elapsed times that are under or
	/// over a certain threshold. Set the "threshold" parameter to the threshold in milliseconds.
	/// The mapped metric keeps track of elapsed times that are under and over - separate rate counters are 
	/// updated as appropriate.
	/// </summary>
	public sealed class ThresholdMethodTimer:ASingleInstanceTracerFactory
	{
		// the elapsed time threshold in milliseconds to keep track of.
		private int fThresholdInMillis;
		// tracking the number of calls that are under the elapsed time threshold
		private IIntegerRateDataAccumulator fUnderThresholdRate;
		// tracking the number of calls that are over the elapsed time threshold
		private IIntegerRateDataAccumulator fOverThresholdRate;
		
		public ThresholdMethodTimer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, object sampleTracedObject):
			base(agent, parameters, probe, sampleTracedObject)
		{
			fThresholdInMillis = getIntegerParameter(ITracerFactory_Fields.kThresholdKey, - 1);
            Assertion.melsabexAssert(fThresholdInMillis >= 0);
        }
		
		public override ReentrancyLevel ITracerFactory_getReentrancyLevel()
		{
			return ReentrancyLevel.kNone;
		}
		
		public override bool ITracerFactory_isShutoff()
		{
			return false;
		}

		/// <summary>
		/// </summary>
		/// <param name="tracerIndex"></param>
		/// <param name="data"></param>
		public override void ITracer_startTrace(int tracerIndex, InvocationData data)
		{
			data.storeWallClockStartTime();
		}

		/// <summary>
		/// </summary>
		/// <param name="tracerIndex"></param>
		/// <param name="data"></param>
		public override void ITracer_finishTrace(int tracerIndex,InvocationData data)
		{            
			IIntegerRateDataAccumulator specificThresholdAccumulator = null;
			// Strictly greater: a call that takes exactly the threshold is counted as under.
			if(data.getWallClockElapsedTime() > fThresholdInMillis)
				{
					specificThresholdAccumulator = getOverThresholdRate(data);                    
				}
				else
				{
					specificThresholdAccumulator = getUnderThresholdRate(data);
				}
			
			// A shut-off accumulator is skipped without recording the call.
			if(!specificThresholdAccumulator.IDataAccumulator_isShutOff())
			{
				specificThresholdAccumulator.IIntegerRateDataAccumulator_addSingleIncident();
			}
		}
		
		private IIntegerRateDataAccumulator getOverThresholdRate(InvocationData data)
		{            
			if(canUseCaching())
				{
					// Double-checked creation under lock(this), so all calls share one cached
					// accumulator. The field is not volatile.
					if (fOverThresholdRate == null) 
					{
						lock (this) 
						{
							if (fOverThresholdRate == null) 
							{
								fOverThresholdRate = createOverThresholdRate(getFormattedName());
							}
						}
					}
					return fOverThresholdRate;
				}
				else
				{
					return createOverThresholdRate(formatParameterizedName(data));
				}
		}
		

		private IIntegerRateDataAccumulator createOverThresholdRate(System.String formattedName)
		{           
			System.Text.StringBuilder buf = new System.Text.StringBuilder(32);
			buf.Append(formattedName);
			// Metric name is the formatted name, the separator, then the suffix, e.g.
			// "<name><sep>Over Threshold Count".
			buf.Append(KESESpecifierConstants.kMetricSeparatorString);
			buf.Append("Over Threshold Count");
			return getDataAccumulatorFactory().safeGetIntegerRateDataAccumulator(buf.ToString());
		}
		
		public IIntegerRateDataAccumulator getUnderThresholdRate(InvocationData data)
		{
			if(canUseCaching())
				{
					// Same double-checked creation as the over-threshold rate, sharing the same
					// lock.
					if (fUnderThresholdRate == null) 
					{
						lock (this) 
						{
							if (fUnderThresholdRate == null) 
							{
								fUnderThresholdRate = createUnderThresholdRate(getFormattedName());
							}
						}
					}
					return fUnderThresholdRate;
				}
				else
				{
					return createUnderThresholdRate(formatParameterizedName(data));
				}
		}
		
		private IIntegerRateDataAccumulator createUnderThresholdRate(System.String formattedName)
		{            
			System.Text.StringBuilder buf = new System.Text.StringBuilder(32);
			buf.Append(formattedName);
			buf.Append(KESESpecifierConstants.kMetricSeparatorString);
			buf.Append("Under Threshold Count");
			return getDataAccumulatorFactory().safeGetIntegerRateDataAccumulator(buf.ToString());
		}
	}
}
