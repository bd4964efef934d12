/*
 * Queues agent commands while the server connection is up and drains them on a heartbeat. A
 * SendFromQueue behavior, registered with the configured wait, takes commands until a dequeue
 * fails. It runs plain commands at once and merges consolidated commands that share a key, running
 * each merged command at the end of the pass. The size limit and wait come from two configuration
 * properties; a change schedules a one-shot behavior that replaces SendFromQueue. connectionUp
 * clears the queue, opens add and rebuilds the behavior; connectionDown closes add, clears the
 * queue and kills the behavior.
 */
using System;

using com.melsabex.util.adt;
using com.melsabex.util.properties;
using com.melsabex.util.properties.hot;
using com.melsabex.util.task;
using com.melsabex.util.heartbeat;
using com.melsabex.util.feedback;
using com.melsabex.wilyassert;
using com.melsabex.util.text;
using com.melsabex.util.thread;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;

namespace com.melsabex.introscope.agent.connection
{
	/// <summary> Manages a queue for IAgentCommands and a processing thread
	/// 
	/// </summary>
	internal class CommandQueue : IServerConnectionNotification
	{
		/// <summary>
		/// Property name and default for the queue's size limit; the default string becomes an
		/// IntegerGlue in the constructor.
		/// </summary>
		private const System.String kSizeName = "introscope.agent.appmap.queue.size";
		private const System.String kSizeDefault = "1000";
		/// <summary>
		/// Property name and default for the wait handed to each new SendFromQueue.
		/// </summary>
		private const System.String kWaitName = "introscope.agent.appmap.queue.period";
		private const System.String kWaitDefault = "1000";
		
		private com.melsabex.util.adt.BlockingQueue fQueue;
		/// <summary>
		/// The current drain behavior; resetBehavior replaces it under lock(this) and
		/// connectionDown kills it.
		/// </summary>
		private volatile SendFromQueue fBehavior;
		private IStringLocalizer fLocalizer;
		private IModuleFeedbackChannel fFeedback;
		
		/// <summary>
		/// Written by the property setters and read by resetBehavior; volatile so the latest value
		/// is the one seen.
		/// </summary>
		private volatile int fWait;
		private volatile int fSize;
		
		private com.melsabex.util.heartbeat.IntervalHeartbeat fHeartbeat;

		/// <summary>
		/// Gates add: while false, offered commands are refused with false instead of being queued.
		/// </summary>
		private volatile bool fConnectionUp;

		private static readonly Module kModule = new Module("CommandQueue");

        /// <summary>
        /// Instantiates a CommandQueue that doesn't respond to configuration changes.
        /// </summary>
		private CommandQueue(IThreadFactory threadFactory, IStringLocalizer localizer, IModuleFeedbackChannel feedback)
		{
            // This one heartbeat hosts both SendFromQueue and the one-shot reset behavior.
            fHeartbeat = new IntervalHeartbeat("Command Queue", threadFactory, feedback, localizer);
			fLocalizer = localizer;
			fFeedback = feedback;
			fQueue = new com.melsabex.util.adt.BlockingQueue(kModule.getName(), fFeedback);
		}
				
        /// <summary>
        /// Instantiates a CommandQueue that responds to queue size and poll time settings.
        /// </summary>
		public CommandQueue(ConfigurationManager manager, IThreadFactory threadFactory, IStringLocalizer localizer, IModuleFeedbackChannel feedback) : this(threadFactory, localizer, feedback)
		{
			try
			{
				// Each property's set_Renamed stores its value in fSize or fWait. It schedules a
				// reset only once the property reports itself initialized, so values set earlier
				// are used by the resetBehavior call below.
				PositiveIntegerConfigurationProperty sizeProp = new AnonymousClassPositiveIntegerConfigurationProperty(this, kSizeName, new IntegerGlue(kSizeDefault), feedback, kModule, localizer);
				PositiveIntegerConfigurationProperty waitProp = new AnonymousClassPositiveIntegerConfigurationProperty1(this, kWaitName, new IntegerGlue(kWaitDefault), feedback, kModule, localizer);
				
				manager.add(sizeProp, true);
				manager.add(waitProp, true);
			}
			catch (AssertionFailureException e)
			{
				// An assertion failure during registration is printed and construction goes on, so
				// the queue still gets a behavior built from whatever fSize and fWait hold.
				SupportClass.WriteStackTrace(e, Console.Error);
			}
            // Builds the first SendFromQueue directly, from the values the properties have stored
            // so far.
            resetBehavior();
        }
        class AnonymousClassPositiveIntegerConfigurationProperty:PositiveIntegerConfigurationProperty
		{
			public CommandQueue Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}
			private void  InitBlock(CommandQueue enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}
			private CommandQueue enclosingInstance;
            internal AnonymousClassPositiveIntegerConfigurationProperty(CommandQueue enclosingInstance, System.String Param1, IntegerGlue Param2, com.melsabex.util.feedback.IModuleFeedbackChannel Param3, com.melsabex.util.feedback.Module Param4, com.melsabex.util.text.IStringLocalizer Param5):base(Param1, Param2, Param3, Param4, Param5)
            {
                InitBlock(enclosingInstance);

            }
			override public void  set_Renamed(System.Object value_Renamed)
			{
				// The new limit reaches the queue only at the next resetBehavior.
				Enclosing_Instance.fSize = ((IntegerGlue) value_Renamed).intValue();
				if (isInitialized())
				{
					Enclosing_Instance.scheduleResetBehavior();
				}
			}
		}
		protected internal virtual void  scheduleResetBehavior()
		{
			// On reset behavior, we need to cancel the current behavior instance. We need to use an
			// intervalbehavior to do this as the current behavior instance is currently registered.
			new AnonymousClassWaitAndExecuteBehavior(this, fHeartbeat, 1, "Reset Behavior After Property Change");
		}
		
		private void  resetBehavior()
		{
			lock (this)
			{
				// Applies the latest size limit to the queue before the behavior is replaced.
				fQueue.setLimit(fSize);
				
				// create a new behavior with the given time.
				if (fBehavior != null)
				{
					// Null only before the first reset, which the public constructor performs.
					fBehavior.kill();
				}
				
				long sleep = fWait;
                fBehavior = new SendFromQueue(this, fHeartbeat, sleep);
            }
		}
		
		class AnonymousClassWaitAndExecuteBehavior:WaitAndExecuteBehavior
		{
			public CommandQueue Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}
			private void  InitBlock(CommandQueue enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}
			private CommandQueue enclosingInstance;
			internal AnonymousClassWaitAndExecuteBehavior(CommandQueue enclosingInstance, IntervalHeartbeat Param1, long Param2, System.String Param3):base(Param1, Param2, Param3, null)
			{
				InitBlock(enclosingInstance);
			}
			protected internal override bool execute()
			{
				Enclosing_Instance.resetBehavior();
				return true;
			}
		}
		private class AnonymousClassPositiveIntegerConfigurationProperty1:PositiveIntegerConfigurationProperty
		{
			public CommandQueue Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}
			private void  InitBlock(CommandQueue enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}
			private CommandQueue enclosingInstance;
            internal AnonymousClassPositiveIntegerConfigurationProperty1(CommandQueue enclosingInstance, System.String Param1, IntegerGlue Param2, com.melsabex.util.feedback.IModuleFeedbackChannel Param3, com.melsabex.util.feedback.Module Param4, com.melsabex.util.text.IStringLocalizer Param5):base(Param1, Param2, Param3, Param4, Param5)
            {
                InitBlock(enclosingInstance);

            }
			override public void  set_Renamed(System.Object value_Renamed)
			{
				// The new wait takes effect only when resetBehavior builds the next SendFromQueue.
				Enclosing_Instance.fWait = ((IntegerGlue) value_Renamed).intValue();
				if (isInitialized())
				{
					Enclosing_Instance.scheduleResetBehavior();
				}
			}
		}
		
		public virtual void  start()
		{
			fHeartbeat.start();
		}
		
		/// <summary>
		/// Returns false while the connection is down; otherwise returns whatever enqueue reports.
		/// </summary>
		public virtual bool add(IAgentCommand data)
		{
			if (!fConnectionUp)
				return false;
			return fQueue.enqueue(data);
		}
		
		/// <summary>
		/// Takes one command and either runs it or folds it into consolidatedCommands. It returns
		/// false only when the dequeue throws, which ends the current drain pass.
		/// </summary>
		private bool handleNextAgentCommand(MapGlue consolidatedCommands)
		{
			IAgentCommand val;
			try
			{
				val = (IAgentCommand) fQueue.interruptableDequeue(1);
			}
			catch(System.Exception)
			{
				// bail out if we wake up interrupted (probably shutting down)
				return false;
			}

			// Check if it's a consolidated command
			if (val is IConsolidatedAgentCommand)
			{
				IConsolidableAgentCommand consolidableCommand = ((IConsolidatedAgentCommand) val).getConsolidableAgentCommand();
				if (consolidableCommand != null)
				{
					System.String commandKey = consolidableCommand.getKey();
					if (commandKey != null)
					{
						// The first command with a key becomes the aggregate, and later ones with
						// the same key are added into it. For example, A, B, C with keys k, k, j
						// leave {k: A with B added, j: C}, and none of them runs until the pass
						// ends.
						IConsolidatedAgentCommand anAggregatedCommand = (IConsolidatedAgentCommand) consolidatedCommands.getValue(commandKey);
						if (anAggregatedCommand == null)
						{
							anAggregatedCommand = (IConsolidatedAgentCommand) val;
							consolidatedCommands.put(commandKey, anAggregatedCommand);
						}
						else
						{
							// Consolidate with the aggregated command
							anAggregatedCommand.add((IConsolidatedAgentCommand) val);
						}
					}
					else
					{
						// No key to consolidate on, so execute it right away
						val.handleAgentCommand();
					}
				}
				else
				{
					// Does not consolidate with anything so execute it right away
					val.handleAgentCommand();
				}
			}
			else
			{
				// It's not a consolidated command, execute it right away
				val.handleAgentCommand();
			}
			return true;
		}
		
		#region IServerConnectionNotification Members

		/// <summary>
		/// Clears before opening add, so no command from before the reconnect survives, then builds
		/// a fresh SendFromQueue.
		/// </summary>
		public virtual void  connectionUp()
		{
			clear();
			fConnectionUp = true;
			resetBehavior();
		}
		
		#endregion

		#region IServerConnectionNotification Members
		public virtual void  connectionDown()
		{
			// Closes add before clearing, so commands offered from here on are refused rather than
			// refilling the cleared queue.
			fConnectionUp = false;
			clear();
			lock (this)
			{
				// Taken under the same lock as resetBehavior, so the kill hits the behavior that
				// is current now.
				fBehavior.kill();
			}
		}
		#endregion
		
		private void  clear()
		{
			fQueue.removeAllElements();
		}
		
		private IStringLocalizer getLocalizer()
		{
			return fLocalizer;
		}
		
		private IModuleFeedbackChannel getFeedbackChannel()
		{
			return fFeedback;
		}
        
        /// <summary>
        /// Drain behavior registered on the heartbeat with the configured wait; each execute call
        /// makes one pass over the queue.
        /// </summary>
        class SendFromQueue : WaitAndExecuteBehavior
        {
            private void InitBlock(CommandQueue enclosingInstance)
            {
                this.enclosingInstance = enclosingInstance;
            }
            private CommandQueue enclosingInstance;
            public CommandQueue Enclosing_Instance
            {
                get
                {
                    return enclosingInstance;
                }
			
            }

            public SendFromQueue(CommandQueue enclosingInstance, IntervalHeartbeat register, long wait)
                : base(register, wait, "SendFromQueue", null)
            {
                InitBlock(enclosingInstance);
            }

            protected internal override bool execute()
            {
                // Each pass through the queue, we keep a cache of agent commands that we consolidate
                // instead of sending them right away.
                bool done = false;
                MapGlue consolidatedCommands = new HashMapGlue();

                while (!done)
                {
                    try
                    {
                        // A command that throws is logged and the loop moves to the next one; only
                        // a false return ends the pass.
                        done = !Enclosing_Instance.handleNextAgentCommand(consolidatedCommands);
                    }
                    catch (System.Exception ex)
                    {
                        Enclosing_Instance.getFeedbackChannel().error(kModule, Enclosing_Instance.getLocalizer().IStringLocalizer_getLocalizedString("Agent_JIP_Protocol_Reporter_Exception_Message"));
                        Enclosing_Instance.getFeedbackChannel().verbose(ex);
                    }
                }

                // Now post the consolidated commands
                IteratorGlue iter = consolidatedCommands.entrySet().iterator();
                // Each merged command runs once, after all dequeuing; one that fails is logged
                // without stopping the rest.
                while (iter.hasNext())
                {
                    MapEntryGlue entry = (MapEntryGlue)iter.next();
                    try
                    {
                        ((IAgentCommand)entry.getValue()).handleAgentCommand();
                    }
                    catch (System.Exception ex)
                    {
                        Enclosing_Instance.getFeedbackChannel().error(kModule, Enclosing_Instance.getLocalizer().IStringLocalizer_getLocalizedString("Agent_JIP_Protocol_Reporter_Exception_Message"));
                        Enclosing_Instance.getFeedbackChannel().verbose(ex);
                    }
                }

                return false;
            }
        }
	}
}
