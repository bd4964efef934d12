/*
 * Queued command that carries one harvest's metric values and the metrics that went away, and
 * sends them when the reporting queue hands it out. Late data can go as a historical set. If the
 * server cannot read that format, historical sending is switched off and the normal send is used.
 * The metric count, creation time and lazily estimated byte size feed the reporting queue's
 * limits.
 */
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.isengard.message;
using com.melsabex.introscope.agent.trace.hc2;
using com.melsabex.introscope.spec.metric;
using System;
using IOException = System.IO.IOException;
using ICompressedTimesliceData = com.melsabex.introscope.spec.server.beans.agent.ICompressedTimesliceData;
namespace com.melsabex.introscope.agent.connection
{
	
	class TimesliceAgentCommand:IAgentCommand
	{
		private AgentBridgeHandle fAgentBridge;
		private AgentMetricData[] fBindings;
		private AgentMetric[] fDeadMetrics;
		private System.Boolean fIsFirstTimeSlice;
		private System.Int64 fSizeInMetrics;
		private System.Int64 fTimeStamp;
		private System.Int64 fSizeInBytes;
		
		public TimesliceAgentCommand(AgentBridgeHandle agentBridge, AgentMetricData[] bindings, AgentMetric[] deadMetrics, bool firstTimeSlice)
		{
			this.fAgentBridge = agentBridge;
			this.fBindings = bindings;
			this.fDeadMetrics = deadMetrics;
			this.fIsFirstTimeSlice = firstTimeSlice;
			// The metric count is the binding count, fixed at construction; the reporting queue
			// adds it and later subtracts the same number.
			this.fSizeInMetrics = bindings.Length;
			
			this.fTimeStamp = SystemGlue.currentTimeMillis();
			
			checkBindings(); //for debug
		}
		
		
		/// <summary>
		/// Raises an assertion for any binding whose metric is kNullAgentMetric.
		/// </summary>
		private void  checkBindings()
		{
			for (int i = 0; i < fBindings.Length; i++)
			{
				if ((System.Object) fBindings[i].getAgentMetric() == (System.Object) AgentMetric.kNullAgentMetric)
				{
					com.melsabex.wilyassert.Assertion.melsabexAssert(false);
				}
			}
		}
		
		public virtual void  handleAgentCommand()
		{
			bool historicalDataSent = false;
			
			if (fBindings.Length != 0)
			{
				bool useHistoricalData = IsengardServerConnectionManager.getSendHistoricalData();
				
				if (useHistoricalData)
				{
					long firstTimestamp = fBindings[0].getTimeslicedValue().getStopTimestampInMillis();
					long now = SystemGlue.currentTimeMillis();
					// Takes the historical path only when the first binding stopped more than one
					// harvest interval ago. For example, with a 15000 ms interval, now at 100000
					// and a stop time of 80000, 80000 < 85000, so the data counts as late.
					if (firstTimestamp < now - fAgentBridge.Manager.getAgentHarvestTimeMillis())
					{
						try
						{
							ICompressedTimesliceData data = new HistoricAgentMetricDataSet(fBindings, now);
							fAgentBridge.Bridge.recordTimesliceBindingList(data);
							historicalDataSent = true;
						}
						catch (MessageUndeliverableException mue)
						{
							System.Exception cause = mue.InnerException;
							System.String causeMessage = cause == null?"":cause.Message;
							
							// These class-loading errors in the inner message mean the server
							// cannot read the historical set, so historical sending is turned off
							// and the batch goes through the normal path below. Any other delivery
							// failure is rethrown, and the reporting queue leaves the command at
							// its head.
							if (causeMessage.Contains("java.lang.ClassNotFoundException") || causeMessage.Contains("java.lang.NoClassDefFoundError") || causeMessage.Contains("java.io.InvalidClassException"))
							{
								fAgentBridge.Manager.getFeedbackChannel().info("Server does not support historical metric data. Turning off metric data buffering feature.");
								fAgentBridge.Manager.setSendHistoricalData(false);
							}
							else
							{
								throw mue;
							}
						}
					}
				}
				if (!historicalDataSent)
				{
					try
					{
						// The compressed form is used unless the system property is set to
						// something other than true; it defaults to true.
						if (SystemGlue.getProperty("com.melsabex.introscope.agent.usecompresseddata", "true").Equals("true"))
						{
							fAgentBridge.Bridge.recordTimesliceBindingList(new CompressingAgentMetricDataSet2(fBindings));
						}
						else
						{
							fAgentBridge.Bridge.recordTimesliceBindingList(fBindings);
						}
					}
					catch (MessageUndeliverableException mue2)
					{
						throw mue2;
					}
				}
			}
			
			if (this.fDeadMetrics.Length != 0)
			{
				fAgentBridge.Bridge.handleMetricsWentAway(fDeadMetrics);
			}

			// Runs after any sends, including for a command with no bindings.
			MelsabexTransactionStructure.getInstance().DumpMetrics(fBindings);
		}
		
		public virtual System.Boolean isFirstTimeslice()
		{
			return fIsFirstTimeSlice;
		}
		
		/// <summary>
		/// Computed on first call and cached; an estimate of 0 is recomputed on later calls because
		/// 0 marks the value as not yet computed.
		/// </summary>
		public System.Int64 getSizeInBytes()
		{
			if (fSizeInBytes == 0)
			{
				fSizeInBytes = getObjectSize();
			}
			return fSizeInBytes;
		}
		
		public System.Int64 getSizeInMetrics()
		{
			return fSizeInMetrics;
		}
		
		public System.Int64 getTimestamp()
		{
			return this.fTimeStamp;
		}
		
		
		
		/// <summary>
		/// Sums reflection-based estimates: this type, one element slot per entry in both arrays,
		/// and for each binding its own type and its value's type.
		/// </summary>
		private System.Int64 getObjectSize()
		{
			System.Int64 size = com.melsabex.util.ReflectionUtil.EstSizeOf(this.GetType());
			size += com.melsabex.util.ReflectionUtil.EstSizeOf(fBindings.GetType().GetElementType()) * fBindings.Length;
			size += com.melsabex.util.ReflectionUtil.EstSizeOf(fDeadMetrics.GetType().GetElementType()) * fDeadMetrics.Length;
			
			foreach (AgentMetricData amd in fBindings)
			{
				size += com.melsabex.util.ReflectionUtil.EstSizeOf(amd.GetType());
				size += com.melsabex.util.ReflectionUtil.EstSizeOf(amd.getTimeslicedValue().GetType());
			}
			
			return size;
		}
	}
}
