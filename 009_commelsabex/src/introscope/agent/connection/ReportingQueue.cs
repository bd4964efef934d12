/*
 * Buffers agent commands, such as metric timeslices and transaction traces, between their
 * producers and the code that sends them to the server. add filters commands on the enqueuing and
 * waiting-for-first-timeslice flags, then enqueues under the queue lock and enforces three
 * hot-reloadable limits: command count, age of the oldest command in minutes, and total metric
 * values. Hitting any limit discards everything and waits for the next first timeslice.
 * handleNextAgentCommand peeks, runs the command and only then dequeues it.
 */
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.util.clock;
using com.melsabex.util.feedback;
using com.melsabex.util.properties.hot;
using com.melsabex.util.text;
using System;
namespace com.melsabex.introscope.agent.connection
{
	
	class ReportingQueue:IServerConnectionNotification
	{
		private class AnonymousClassPositiveIntegerConfigurationProperty : com.melsabex.util.properties.hot.PositiveIntegerConfigurationProperty
		{
			public AnonymousClassPositiveIntegerConfigurationProperty(ReportingQueue enclosingInstance, System.String Param1, com.melsabex.dotnetglue.java.lang.IntegerGlue Param2, com.melsabex.util.feedback.IModuleFeedbackChannel Param3, com.melsabex.util.feedback.Module Param4, com.melsabex.util.text.IStringLocalizer Param5):base(Param1, Param2, Param3, Param4, Param5)
			{
				InitBlock(enclosingInstance);
			}
			
			private void  InitBlock(ReportingQueue enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}
			
			private ReportingQueue enclosingInstance;
			public ReportingQueue Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}
			/// <summary>
			/// Setter for the age limit in minutes. A value of 0 turns off historical sending in
			/// the connection manager, then switches offline buffering off and clears the queue;
			/// any other value turns offline buffering back on.
			/// </summary>
			public override void set_Renamed(System.Object value_Renamed)
			{
				Enclosing_Instance.fTimeLimit = ((com.melsabex.dotnetglue.java.lang.IntegerGlue) value_Renamed).intValue();
				if (Enclosing_Instance.fTimeLimit == 0)
				{
					IsengardServerConnectionManager.turnOffSendHistoricalData();
					Enclosing_Instance.turnOffBufferingWhileOffline();
					Enclosing_Instance.fFeedback.info(ReportingQueue.sModule, "Reporting Queue time limit set 0. There will be no metric buffering when EM connection is down.");
				}
				else
				{
					Enclosing_Instance.fIsBufferingWhileOffline = true;
				}
			}
		}
		private const System.String kTimeName = "introscope.agent.reportingqueue.size.minutes";
		private const System.String kSizeName = "introscope.agent.reportingqueue.size";
		private const System.String kMaxMemName = "introscope.agent.reportingqueue.memory.max";
		
		/// <summary>
		/// The defaults are 3 minutes of age, 10000 commands, and 1024 for the memory setting,
		/// which is scaled into a metric count.
		/// </summary>
		private const System.Int32 kTimeDefault = 3;
		private const System.Int32 kSizeDefault = 10000;
		private const System.Int32 kMaxMemDefault = 1024;
		
		private static Module sModule = new Module("ReportingQueue");
		
		
		private com.melsabex.util.adt.BlockingQueue fQueue;
		
		//This is declared volatile so that we can quit waiting on the initial	
		// timeslice without having to acquire a new lock.	
		private volatile System.Boolean fIsWaitingForInitialTimeSlice;
		//This is written rarely, but read often.	
		private volatile System.Boolean fEnqueuingCommands;
		
		com.melsabex.util.text.IStringLocalizer fLocalizer;
		private com.melsabex.util.feedback.IModuleFeedbackChannel fFeedback;
		private System.Int32 fSizeLimit;
		private System.Int32 fTimeLimit;
		/// <summary>
		/// Derived from the memory setting as value * 1024 / 70 in integer math; the default of
		/// 1024 gives 1048576 / 70 = 14979 metric values.
		/// </summary>
		private System.Int32 fMaxMetricLimit;
		private volatile System.Boolean fConnectionUp;
		
		/// <summary>
		/// Running totals. Metric values feed the max metric check; bytes are added and subtracted
		/// only while debug logging is on; traces appear only in debug messages.
		/// </summary>
		private com.melsabex.dotnetglue.java.util.AtomicLong fSizeInBytes = new com.melsabex.dotnetglue.java.util.AtomicLong(0);
		private com.melsabex.dotnetglue.java.util.AtomicLong fSizeInMetricValues = new com.melsabex.dotnetglue.java.util.AtomicLong(0);
		private com.melsabex.dotnetglue.java.util.AtomicLong fSizeInTraces = new com.melsabex.dotnetglue.java.util.AtomicLong(0);
		
		/// <summary>
		/// Whether commands keep being queued while the connection is down; the time limit property
		/// turns this on or off.
		/// </summary>
		private volatile bool fIsBufferingWhileOffline = true;
		
		public ReportingQueue(com.melsabex.util.properties.hot.ConfigurationManager manager, IStringLocalizer localizer, IModuleFeedbackChannel feedback)
		{
			this.fLocalizer = localizer;
			this.fFeedback = new com.melsabex.util.feedback.DelegatingFeedbackChannel(feedback, sModule);
			
			fQueue = new com.melsabex.util.adt.BlockingQueue(sModule.getName(), fFeedback);
			
			com.melsabex.util.properties.hot.PositiveIntegerConfigurationProperty prop = new AnonymousClassPositiveIntegerConfigurationProperty(this, kTimeName, new com.melsabex.dotnetglue.java.lang.IntegerGlue(kTimeDefault), fFeedback, sModule, localizer);
			manager.add(prop, true);
			
			prop = new com.melsabex.util.properties.hot.PositiveIntegerConfigurationProperty(kSizeName, new com.melsabex.dotnetglue.java.lang.IntegerGlue(kSizeDefault), fFeedback, sModule, localizer);
			prop.Set = new com.melsabex.util.properties.hot.IntegerConfigurationProperty.Setter((int value) =>
			{
				fSizeLimit = value;
				fQueue.setLimit(fSizeLimit);
			});
			manager.add(prop, true);
			
			prop = new com.melsabex.util.properties.hot.PositiveIntegerConfigurationProperty(kMaxMemName, new com.melsabex.dotnetglue.java.lang.IntegerGlue(kMaxMemDefault), fFeedback, sModule, localizer);
			prop.Set = new com.melsabex.util.properties.hot.IntegerConfigurationProperty.Setter((int value) =>
			{
				fMaxMetricLimit = value * kMaxMemDefault / 70;
			});
			manager.add(prop, true);
			
			// fEnqueuingCommands starts false, so nothing is accepted until connectionUp, and the
			// queue also starts out waiting for a first timeslice.
			setEnqueuingStartingWithInitialTimeslice();
			fQueue.setLimit(fSizeLimit);
			fQueue.setDebuggingFeature("com.melsabex.util.adt.LimitingQueue.log.drops", null, new com.melsabex.dotnetglue.java.lang.IntegerGlue(1));
		}
		
		/// <summary>
		/// Looks only at the head. A timeslice or transaction head is aged by its creation time.
		/// Any other kind of head is dequeued and treated as within the limit, and an empty queue
		/// is within the limit. With the default of 3 minutes, the limit is 180000 ms, so a head
		/// created 200000 ms ago fails.
		/// </summary>
		private bool checkQueueTimeLimit()
		{
			System.Int64 oldestAgentCommmand = 0;
			IAgentCommand command = (IAgentCommand) fQueue.peek();
			if ((command is TimesliceAgentCommand))
			{
				oldestAgentCommmand = ((TimesliceAgentCommand) command).getTimestamp();
			}
			else if ((command is TransactionAgentCommand))
			{
				oldestAgentCommmand = ((TransactionAgentCommand) command).getTimestamp();
			}
			else
			{
				if (command != null)
				{
					try
					{
						fQueue.dequeue();
					}
					catch (System.Exception)
					{
						// ignore errors when queue is empty
					}
				}
				return true;
			}
			// A zero timestamp skips the age test.
			if (oldestAgentCommmand > 0)
			{
				System.Int64 now = SystemGlue.currentTimeMillis();
				
				System.Int64 age = now - oldestAgentCommmand;
				System.Int64 limit = fTimeLimit * 60000;
				
				if (fFeedback.isDebugEnabled(sModule))
				{
					fFeedback.debug(sModule, "Queue age is " + age);
				}
				
				if (age > limit)
				{
					return false;
				}
			}
			
			return true;
		}
		
		//Queue a command to be handled when the connection comes up;
		//if the queue can't accept the data, return false.	
		public virtual bool add(IAgentCommand command, com.melsabex.introscope.spec.server.beans.agent.IAgentBridgeService agentBridge)
		{
			// Runs before the queue lock is taken. Inside that lock, handleQueueFull takes the
			// lock on this, so the two locks are taken in the order queue, then this.
			if (shouldDropData(command))
			{
				return false;
			}
			lock (fQueue)
			{
				System.Boolean retVal = fQueue.enqueue(command);
				
				if (!retVal)
				{
					// A full queue rejects the command, and everything already queued is discarded
					// as well.
					handleQueueFull("Reporting Queue has reached size limit " + fSizeLimit);
				}
				else
				{
					if (!checkQueueTimeLimit())
					{
						handleQueueFull("Reporting Queue has reached time limit " + fTimeLimit);
					}
					
					System.String commandKind = "";
					if ((command is TimesliceAgentCommand))
					{
						commandKind = "M";
						TimesliceAgentCommand tsac = (TimesliceAgentCommand) command;
						
						System.Int64 newSize = fSizeInMetricValues.addAndGet(tsac.getSizeInMetrics()); 
						// Applies only once more than 4 commands are queued. With the default
						// limit of 14979, five queued timeslices totalling 15000 metric values
						// clear the queue, reset the count to 0 and return false.
						if (fMaxMetricLimit > 0 && fQueue.size() > 4 && newSize > fMaxMetricLimit)
						{
							handleQueueFull("Reporting Queue has reached max metric limit " + fMaxMetricLimit);
							retVal = false;
						}
						if (fFeedback.isDebugEnabled(sModule))
						{
							// Byte sizes cost a reflection estimate, so they are summed only with
							// debug logging on.
							fSizeInBytes.addAndGet(tsac.getSizeInBytes());
						}
					}
					else if ((command is TransactionAgentCommand))
					{
						commandKind = "T";
						
						TransactionAgentCommand tpac = (TransactionAgentCommand) command;
						fSizeInTraces.addAndGet(tpac.getSize());
					}
					
					if (fFeedback.isDebugEnabled(sModule))
					{
						fFeedback.debug(sModule, commandKind + " -> Reporting Queue length is " + fQueue.size() +
						                ", and size is " + fSizeInMetricValues + " metrics or " + fSizeInBytes + 
						                " bytes and " + fSizeInTraces + " traces.");
					}
				}
				return retVal;
			}
		}
		
		private void  handleQueueFull(System.String msg)
		{
			fFeedback.info(sModule, msg);
			// While offline, enqueuing stops until connectionUp; while online, data is accepted
			// again starting at the next first timeslice.
			if (!fConnectionUp)
			{
				setEnqueuingCommands(false);
			}
			clear();
			setEnqueuingStartingWithInitialTimeslice();
		}
		
		private IAgentCommand getNextAgentCommand()
		{
			lock (fQueue)
			{
				IAgentCommand command;
				
				try
				{
					// Peeks rather than dequeues, so the command stays queued while it runs.
					command = (IAgentCommand)fQueue.interruptablePeek(1000);
				}
				catch (System.Exception)
				{
					// When the peek throws, null is returned; if the queue is empty, the byte and
					// metric totals are also reset to 0.
					if (fQueue.size() == 0)
					{
						fSizeInBytes.set(0);
						fSizeInMetricValues.set(0);
					}

					return null;
				}
				
				System.String commandKind = "";
				if (command is TimesliceAgentCommand)
				{
					commandKind = "M";
					TimesliceAgentCommand tsac = (TimesliceAgentCommand) command;
					// The metric count is subtracted once the command has been handled and
					// dequeued.
					
					if (fFeedback.isDebugEnabled(sModule))
					{
						fSizeInBytes.addAndGet(-tsac.getSizeInBytes());
						System.Int64 timespan = tsac.getTimestamp();
						if (timespan > 0)
						{
							fFeedback.debug(sModule, "Time lag is " + ((MasterClock.currentTimeMillis() - timespan)));
						}
					}


				}
				else if (command is TransactionAgentCommand)
				{
					commandKind = "T";
					
					TransactionAgentCommand tpac = (TransactionAgentCommand) command;
					// The trace count drops here, at peek time, unlike the metric values.
					fSizeInTraces.addAndGet(-tpac.getSize());
				}
				
				if (fFeedback.isDebugEnabled(sModule))
				{
					fFeedback.debug(sModule, commandKind + " <- Reporting Queue length is " + fQueue.size() +
					                ", and size is " + fSizeInMetricValues + " metrics or " + fSizeInBytes + 
					                " bytes and " + fSizeInTraces + " traces.");
				}
				
				return command;
			}
		}
		
		public bool handleNextAgentCommand()
		{
			IAgentCommand command = getNextAgentCommand();
			if (command != null)
			{
				// Runs outside the queue lock, so add can keep queuing during a slow send. An
				// exception here propagates and leaves the command at the head.
				command.handleAgentCommand();
				lock (fQueue)
				{
					// Dequeues only if the head is still this same object; if a limit cleared the
					// queue while the command ran, nothing else is removed.
					if (fQueue.size() > 0 && ReferenceEquals(fQueue.peek(), command))
					{
						fQueue.dequeue();
						if (command is TimesliceAgentCommand)
						{
							fSizeInMetricValues.addAndGet(-((TimesliceAgentCommand) command).getSizeInMetrics());
						}
					}
				}
				
				return true;
			}
			return false;
		}
		
		//did not optimize this since it's not perf critical
		public virtual void  clear()
		{
			fQueue.removeAllElements();
			fSizeInBytes.set(0);
			fSizeInMetricValues.set(0);
		}
		
		public virtual void  connectionUp()
		{
			// Without offline buffering, anything left over is discarded, and the queue waits for
			// a first timeslice before accepting data again.
			if (!fIsBufferingWhileOffline)
			{
				clear();
				setEnqueuingStartingWithInitialTimeslice();
				setEnqueuingCommands(true);
			}
			fConnectionUp = true;
            setEnqueuingCommands(true);
		}
		
		public virtual void  connectionDown()
		{
			if (!fIsBufferingWhileOffline)
			{
				// Without offline buffering, adds are dropped while the connection is down; with
				// it, commands keep queuing under the size, age and metric limits.
				setEnqueuingCommands(false);
				clear();
			}
			fConnectionUp = false;
		}
		
		private bool shouldDropData(IAgentCommand command)
		{
			lock (this)
			{
				System.Boolean shouldDropData = false;
				// If enqueuing is off, every command is dropped. While waiting, only a first
				// timeslice gets through, and it clears the old data and ends the wait.
				if (!isEnqueuingCommands())
				{
					getFeedbackChannel().trace("dropping data.");
					shouldDropData = true;
				}
				else if (isWaitingForInitialTimeSlice())
				{
					if (!isInitialTimeslice(command))
					{
						getFeedbackChannel().trace("dropping data: not an initial timeslice");
						shouldDropData = true;
					}
					else
					{
						setFoundInitialTimeslice();
						//throw away the old data from last connection						
						clear();
						shouldDropData = false;
					}
				}
				
				return shouldDropData;
			}
		}
		
		private bool isInitialTimeslice(IAgentCommand command)
		{
			return (command is TimesliceAgentCommand) && ((TimesliceAgentCommand) command).isFirstTimeslice();
		}
		
		
		private IModuleFeedbackChannel getFeedbackChannel()
		{
			return fFeedback;
		}
		
		public System.Boolean isEnqueuingCommands()
		{
			lock (this)
			{
				return fEnqueuingCommands;
			}
		}
		
		private void  setEnqueuingStartingWithInitialTimeslice()
		{
			lock (this)
			{
				fIsWaitingForInitialTimeSlice = true;
			}
		}
		
		public System.Boolean isWaitingForInitialTimeSlice()
		{
			lock (this)
			{
				return fIsWaitingForInitialTimeSlice;
			}
		}
		
		
		private void  setFoundInitialTimeslice()
		{
			lock (this)
			{
				fIsWaitingForInitialTimeSlice = false;
			}
		}
		
		private void  setEnqueuingCommands(System.Boolean enqueuingCommands)
		{
			lock (this)
			{
				fEnqueuingCommands = enqueuingCommands;
			}
		}
		
		public void  turnOnBufferingWhileOffline()
		{
			fFeedback.info(sModule, "Turning on metric buffering when EM connection is down or slow.");
			fIsBufferingWhileOffline = true;
		}
		
		/// <summary>
		/// Clears at once, so buffered data is lost when buffering is switched off.
		/// </summary>
		public void  turnOffBufferingWhileOffline()
		{
			fFeedback.info(sModule, "Turning off metric buffering when EM connection is down or slow.");
			fIsBufferingWhileOffline = false;
			clear();
		}
		
		public System.Boolean isBufferingWhileOffline()
		{
			return fIsBufferingWhileOffline;
		}
	}
}
