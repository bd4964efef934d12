/*
 * Periodically asks registered listeners to remove aged metric data, driven by an interval
 * heartbeat and tuned by hot configuration properties. The constructor registers five properties
 * with the ConfigurationManager, and each property's set_Renamed writes its value into a volatile
 * field of the watcher, where the heartbeat thread reads it. Adding the first listener registers
 * this object as a heartbeat behavior, and removing the last listener closes that behavior. On
 * each beat, if aging is turned on, a copy of the listener list is taken under its lock and each
 * listener is told to remove data using the current chunk size, exclusion filter and timeslice
 * count.
 */
using System;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.util.feedback;
using com.melsabex.util.properties.hot;
using com.melsabex.util.text;

namespace com.melsabex.introscope.agent.recording{ 
	
	public class RemoveMetricDataWatcher : com.melsabex.util.heartbeat.ITimestampedRunnable
	{
		/// <summary>
		/// Drives ITimestampedRunnable_execute once startBehavior has registered this object; its
		/// minimum period is also checked when validating the interval property.
		/// </summary>
		private com.melsabex.util.heartbeat.IntervalHeartbeat heartbeat;
		/// <summary>
		/// Null until startBehavior first runs; shutdown closes whatever handle it holds.
		/// </summary>
		private volatile com.melsabex.util.heartbeat.IRegisteredBehavior behavior = null;

		// declare hot properties
		private volatile bool removeMetricOn;
		/// <summary>
		/// Heartbeat period in seconds; only startBehavior reads it, so a new value takes effect
		/// the next time a behavior is started.
		/// </summary>
		private volatile int timeInterval;
		private volatile int dataChunk;
		private volatile MetricExclusionFilter fMetricExclusionFilter;
        /// <summary>
        /// Holds twice the configured timeslice count, as stored by the property setter.
        /// </summary>
        private volatile int fMetricRemovalTimesliceIntervals;
		
		/// <summary>
		/// When true, the interval and timeslice validators accept values below their defaults
		/// instead of throwing.
		/// </summary>
		private bool bAllowBelowDefaults;
		
		/// <summary>
		/// Guarded by locking on the list itself, both here and in execute.
		/// </summary>
		private ListGlue listeners = new ArrayListGlue(3);
		
		public RemoveMetricDataWatcher(com.melsabex.util.heartbeat.IntervalHeartbeat heartbeat, ConfigurationManager configManager, Module module, IModuleFeedbackChannel feedback, IStringLocalizer localizer, bool bAllowBelowDefaults)
		{
			this.heartbeat = heartbeat;
			this.bAllowBelowDefaults = bAllowBelowDefaults;
			defineConfigurationProperties(configManager, module, feedback, localizer);
		}
		
		private void  defineConfigurationProperties(ConfigurationManager configManager, Module module, IModuleFeedbackChannel feedback, IStringLocalizer localizer)
		{
			// Defaults to false, so execute returns at once until the property is turned on.
			configManager.add(new AnonymousClassBooleanConfigurationProperty(this, "introscope.agent.metricAging.turnOn", BooleanGlue.kFalse, "Agent_Metric_Aging", feedback, module, localizer));
			
			// Default of 86400 seconds; with it, startBehavior asks for a period of 86,400,000 ms.
			configManager.add(new AnonymousClassIntegerConfigurationProperty(this, "introscope.agent.metricAging.heartbeatInterval", IntegerGlue.valueOf("86400"), "Agent_Metric_Aging_Interval", "Hot_Property_Units_Seconds", false, false, feedback, module, localizer));
			
			configManager.add(new AnonymousClassPositiveIntegerConfigurationProperty(this, "introscope.agent.metricAging.dataChunk", IntegerGlue.valueOf("500"), "Agent_Metric_Aging_DataChunk", null, true, false, feedback, module, localizer));
			
			configManager.add(new AnonymousClassConfigurationProperty(this, "introscope.agent.metricAging.metricExclude.ignore", new ArrayListGlue(), "Agent_Metric_Aging_Exclusion_List", null, true, false, true, feedback, module, localizer));

            // Default of 180000; the setter stores 360000 in fMetricRemovalTimesliceIntervals.
            configManager.add(new AnonymousClassPositiveIntegerConfigurationProperty1(this, "introscope.agent.metricAging.numberTimeslices", IntegerGlue.valueOf("180000"), "Agent_Metric_Aging_Timeslice_Intervals", null, true, false, feedback, module, localizer));
		}

		private class AnonymousClassBooleanConfigurationProperty:BooleanConfigurationProperty
		{
			public AnonymousClassBooleanConfigurationProperty(RemoveMetricDataWatcher enclosingInstance, string Param1, BooleanGlue Param2, string Param3, IModuleFeedbackChannel Param4, Module Param5, IStringLocalizer Param6) : base(Param1, Param2, Param3, Param4, Param5, Param6)
			{
				InitBlock(enclosingInstance);
			}
			private void  InitBlock(RemoveMetricDataWatcher enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}
			private RemoveMetricDataWatcher enclosingInstance;
			public RemoveMetricDataWatcher Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}
			public override void  set_Renamed(System.Object value_Renamed)
			{
				if (value_Renamed != null)
				{
					// A null value is ignored, leaving the previous setting in place.
					Enclosing_Instance.removeMetricOn = ((BooleanGlue) value_Renamed).booleanValue();
				}
			}
		}
		
		private class AnonymousClassIntegerConfigurationProperty:IntegerConfigurationProperty
		{
			public AnonymousClassIntegerConfigurationProperty(RemoveMetricDataWatcher enclosingInstance, string Param1, IntegerGlue Param2, string Param3, string Param4, bool Param5, bool Param6, IModuleFeedbackChannel Param7, Module Param8, IStringLocalizer Param9) : base(Param1, Param2, Param3, Param4, Param5, Param6, Param7, Param8, Param9)
			{
				InitBlock(enclosingInstance);
			}
			private void  InitBlock(RemoveMetricDataWatcher enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}
			private RemoveMetricDataWatcher enclosingInstance;
			public RemoveMetricDataWatcher Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}
			public override bool validate(System.Object value_Renamed)
			{
				// enclosingInstance is only set after the base constructor returns, so any
				// validation before then sees null and accepts the value.
				if (Enclosing_Instance == null)
				{
					return true;
				}
				else if (((IntegerGlue) value_Renamed).intValue() < 86400 && !Enclosing_Instance.bAllowBelowDefaults)
				{
					throw new System.ArgumentException("Value cannot be below the default value");
				}
				// Example: with bAllowBelowDefaults true and the heartbeat period at 86400, 60 is
				// rejected below while 300 is accepted; with any other period, the value is
				// accepted after a warning.
				if (Enclosing_Instance.heartbeat.getMinimumPeriodInMillis() != 86400L)
				{
					// Get is synchronized so we will not go in here twice)
					getFeedback().warn( "The aging heartbeat has been set to " + Enclosing_Instance.heartbeat.getMinimumPeriodInMillis() + " and validation of the proposed value " + value_Renamed + " for the property " + "introscope.agent.metricAging.heartbeatInterval is not possible. The property value will be accepted as is");
					return true;
				}
				else if (value_Renamed != null && ((IntegerGlue) value_Renamed).intValue() < 120)
				{
					// Values under 120 are rejected only when the heartbeat period check above
					// passed.
					return false;
				}
				else
				{
					return true;
				}
			}
			public override void  set_Renamed(System.Object value_Renamed)
			{
				Enclosing_Instance.timeInterval = ((IntegerGlue) value_Renamed).intValue();
			}
		}
		
		private class AnonymousClassPositiveIntegerConfigurationProperty:PositiveIntegerConfigurationProperty
		{
			public AnonymousClassPositiveIntegerConfigurationProperty(RemoveMetricDataWatcher enclosingInstance, string Param1, IntegerGlue Param2, string Param3, string Param4, bool Param5, bool Param6, IModuleFeedbackChannel Param7, Module Param8, IStringLocalizer Param9) : base(Param1, Param2, Param3, Param4, Param5, Param6, Param7, Param8, Param9)
			{
				InitBlock(enclosingInstance);
			}
			private void  InitBlock(RemoveMetricDataWatcher enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}
			private RemoveMetricDataWatcher enclosingInstance;
			public RemoveMetricDataWatcher Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}
			public override void  set_Renamed(System.Object value_Renamed)
			{
				Enclosing_Instance.dataChunk = ((IntegerGlue) value_Renamed).intValue();
			}
		}
		
		private class AnonymousClassConfigurationProperty:ConfigurationProperty
		{
			public AnonymousClassConfigurationProperty(RemoveMetricDataWatcher enclosingInstance, string Param1, System.Object Param2, string Param3, string Param4, bool Param5, bool Param6, bool Param7, IModuleFeedbackChannel Param8, Module Param9, IStringLocalizer Param10) : base(Param1, Param2, Param3, Param4, Param5, Param6, Param7, Param8, Param9, Param10)
			{
				InitBlock(enclosingInstance);
			}
			private void  InitBlock(RemoveMetricDataWatcher enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}

			private RemoveMetricDataWatcher enclosingInstance;
			public RemoveMetricDataWatcher Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}

			}
			public override System.Object convert(System.String s)
			{
				// remove any leading or trailing whitespace, since that will affect filtering.  but do not eliminate
				// the property if they were just trying to itemize some whitespace, e.g, ". "
				return s.Trim();
			}
			public override void  set_Renamed(System.Object value_Renamed)
			{
	            RemoveMetricDataWatcher enclosing = Enclosing_Instance;
	            ListGlue exclusionList = (ListGlue)value_Renamed;
	            string[] negativeFilters = new string[0];
	            
	            // The filter is rebuilt from the list and published in one volatile write, so each
	            // read in execute gets a whole filter, old or new.
	            enclosing.fMetricExclusionFilter = new MetricExclusionFilter((string[])exclusionList.toArray(negativeFilters));
	            
	        }

        }

        private class AnonymousClassPositiveIntegerConfigurationProperty1 : PositiveIntegerConfigurationProperty
        {
            public AnonymousClassPositiveIntegerConfigurationProperty1(RemoveMetricDataWatcher enclosingInstance, string Param1, IntegerGlue Param2, string Param3, string Param4, bool Param5, bool Param6, IModuleFeedbackChannel Param7, Module Param8, IStringLocalizer Param9) : base(Param1, Param2, Param3, Param4, Param5, Param6, Param7, Param8, Param9)
            {
                InitBlock(enclosingInstance);
            }
            private void InitBlock(RemoveMetricDataWatcher enclosingInstance)
            {
                this.enclosingInstance = enclosingInstance;
            }
            private RemoveMetricDataWatcher enclosingInstance;
            public RemoveMetricDataWatcher Enclosing_Instance
            {
                get
                {
                    return enclosingInstance;
                }

            }
            public override bool validate(System.Object value_Renamed)
            {
                // Example: 100000 with bAllowBelowDefaults false throws; with it true, any value
                // passes this validator.
                if (((IntegerGlue)value_Renamed).intValue() < 180000 && !Enclosing_Instance.bAllowBelowDefaults)
                {
                    throw new System.ArgumentException("Value cannot be below the default value");
                }

                return true;
            }
            public override void set_Renamed(System.Object value_Renamed)
            {
                // Example: a configured 180000 is passed to listeners as 360000.
                Enclosing_Instance.fMetricRemovalTimesliceIntervals = ((IntegerGlue)value_Renamed).intValue()*2;
            }
        }
			
		public virtual void  ITimestampedRunnable_execute(long nowInMillis)
		{
			if (!removeMetricOn)
				return ;
			
			ListGlue currentListeners = null;
			
			// The list is copied under the lock so listeners run without holding it; addListener
			// and removeListener are not blocked during removal, and changes made meanwhile do not
			// affect this beat's iteration.
			lock (listeners)
			{
				// notify interested parties, and then we're out'o here.
				if (listeners.size() > 0)
				{
					currentListeners = new ArrayListGlue(listeners);
				}
			}

			if (currentListeners != null)
			{
                // Iterates the copy, so a listener removed during the beat is still called this
                // time.
                IteratorGlue enum_Renamed = currentListeners.iterator();

                while (enum_Renamed.hasNext())
				{
					IRemoveMetricDataListener mdr = (IRemoveMetricDataListener) enum_Renamed.next();
					// The timestamp is set both before and after the removal, so it reflects the
					// start and then the end of that listener's work.
					mdr.setUpdateTimestamp(SystemGlue.currentTimeMillis());
					// The volatile fields are read anew for each listener, so a hot change
					// mid-beat reaches the later listeners.
					mdr.removeMetricData(dataChunk, fMetricExclusionFilter, fMetricRemovalTimesliceIntervals);
					mdr.setUpdateTimestamp(SystemGlue.currentTimeMillis());
				}
			}
		}

		public virtual void shutdown()
		{
			// Null when no listener was ever added, in which case there is nothing to close.
			if (behavior != null)
			{
				behavior.close();
			}
		}
		
		/// <summary> Starts up a heartbeat listener. This method uses the time interval obtained from the config directory.</summary>
		public virtual void startBehavior()
		{
			// timeInterval is in seconds and multiplied by 1000L in long arithmetic; for example
			// 3600 becomes a 3,600,000 ms period.
			behavior = heartbeat.addBehavior(this, "Remove Metric Data", true, timeInterval * 1000L, false);
		}
		
		public virtual void addListener(IRemoveMetricDataListener listener)
		{
			// we need to be sure that if the timeInterval is changed via a HP,
			// and there has been a removeAll- that we then create a heartbeat and start
			// doing removal notifications.
			bool callStartBehavior = false;
			
			// This locks on the list itself, as ITimestampedRunnable_execute does.
			lock (listeners)
			{
				// Only the transition from an empty list to one listener starts a behavior, and
				// startBehavior is called after the lock is released.
				if (listeners.size() == 0)
				{
					callStartBehavior = true;
				}
				listeners.add(listener);
			}
			
			if (callStartBehavior)
			{
				startBehavior();
			}
		}
		
		public virtual bool removeListener(IRemoveMetricDataListener listener)
		{
			bool retVal = false;
			
			bool callShutDown = false;
			
			lock (listeners)
			{
				if (listeners.size() > 0)
				{
					// retVal stays false when the list is empty or the listener is not in it.
					retVal = listeners.remove(listener);
					// Shutdown happens only when this call emptied the list; a failed removal
					// leaves the size above zero.
					if (listeners.size() == 0)
					{
						callShutDown = true;
					}
				}
			}
			if (callShutDown)
			{
				shutdown();
			}
			return retVal;
		}

		// for junit test ONLY
		protected internal virtual int getTimeInterval()
		{
			// Returns the interval in seconds as last set by the property, not the heartbeat's
			// actual period.
			return timeInterval;
		}
	}
}
