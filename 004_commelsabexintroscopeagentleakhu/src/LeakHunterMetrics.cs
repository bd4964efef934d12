/*
 * Keeps running counts of tracked references and of those flagged as potential leaks, and
 * publishes each change through integer counter recorders. A rate recorder also gets one incident
 * for each newly tracked reference. Recorders are fetched from DataRecorderFactory on every call
 * rather than held in fields. When the settings report LeakHunter disabled, every update method
 * does nothing and both counts stay at zero. A metric-name error is reported through the settings'
 * feedback channel before Assertion.melsabexFail is called.
 */
using com.melsabex.introscope.agent.api;
using com.melsabex.wilyassert;
using System;

namespace com.melsabex.introscope.agent.leakhunter
{
	/*
	JavaSourceFileGuid:e18947ce-d136-470d-a259-fe0fb966b330
	JavaSourceFileName:LeakHunterMetrics.java
	*/
	internal sealed class LeakHunterMetrics
	{
		internal LeakHunterMetrics(LeakHunterSettings settings)
		{
			fSettings = settings;
			fEnabled = fSettings.isEnabled();
			if (fEnabled)
			{
				// leak count metrics
				try
				{
					// Recording the initial zeros creates both counters up front, so they show a
					// value before the first reference arrives.
					getTrackedLeakCountDataRecorder().recordCurrentValue(fTrackedLeakCountCurrentValue);
					getPotentialLeakCountDataRecorder().recordCurrentValue(fPotentialLeakCountCurrentValue);
				}
				catch (IllegalMetricNameException imne)
				{
					settings.getModuleFeedback().error("Error creating LeakHunter metrics", imne);
					Assertion.melsabexFail();
				}
			}
		}
	
		private IntCounterDataRecorder getTrackedLeakCountDataRecorder()
		{
			return DataRecorderFactory.createIntCounterDataRecorder(KLeakHunterMetricNames.kTrackedLeakCount);
		}
	
		private IntCounterDataRecorder getPotentialLeakCountDataRecorder()
		{
			return DataRecorderFactory.createIntCounterDataRecorder(KLeakHunterMetricNames.kPotentialLeakCount);
		}
	
		public IntRateDataRecorder getTrackedLeakAllocationRateDataRecorder()
		{
			return DataRecorderFactory.createIntRateDataRecorder(KLeakHunterMetricNames.kTrackedLeakAllocationRate);
		}
	
		/// <summary>
		/// Counter changes are made under the instance lock so that concurrent add and remove calls
		/// don't lose increments.
		/// </summary>
		private void changeTrackedLeakCountValue(Boolean shdIncrease)
		{
			lock(this)
			{
				if (shdIncrease)
				{
					fTrackedLeakCountCurrentValue++;
				}
				else
				{
					fTrackedLeakCountCurrentValue--;
				}
			}
		}
	
		private void changePotentialLeakCountValue(Boolean shdIncrease)
		{
			lock(this)
			{
				if (shdIncrease)
				{
					fPotentialLeakCountCurrentValue++;
				}
				else
				{
					fPotentialLeakCountCurrentValue--;
				}
			}
		}
	
		public void addTrackedLeakReference(ITrackedLeakReference reference)
		{
			if (fEnabled)
			{
				try
				{
					this.changeTrackedLeakCountValue(true);
					this.getTrackedLeakCountDataRecorder().recordCurrentValue(fTrackedLeakCountCurrentValue);
					// The potential count moves only for references that report themselves as
					// potential leaks; e.g. two tracked references, one of them potential, give
					// counts 2 and 1.
					if (reference.ITrackedLeakReference_isPotentialLeak())
					{
						this.changePotentialLeakCountValue(true);
						this.getPotentialLeakCountDataRecorder().recordCurrentValue(fPotentialLeakCountCurrentValue);
					}
					// Only additions record a rate incident; removals do not.
					this.getTrackedLeakAllocationRateDataRecorder().recordIncident();
				}
				catch(IllegalMetricNameException imne)
				{
					this.fSettings.getModuleFeedback().error("Error creating LeakHunter metrics", imne);
					Assertion.melsabexFail();
				}
			}
		}
	
		public void removeTrackedLeakReference(ITrackedLeakReference reference)
		{
			if (fEnabled)
			{
				try
				{
					// Mirrors the add path: the tracked count drops, and the potential count drops
					// only if the reference reports a potential leak at removal time.
					this.changeTrackedLeakCountValue(false);
					this.getTrackedLeakCountDataRecorder().recordCurrentValue(fTrackedLeakCountCurrentValue);
					if (reference.ITrackedLeakReference_isPotentialLeak())
					{
						this.changePotentialLeakCountValue(false);
						this.getPotentialLeakCountDataRecorder().recordCurrentValue(fPotentialLeakCountCurrentValue);
					}
				}
				catch(IllegalMetricNameException imne)
				{
					this.fSettings.getModuleFeedback().error("Error creating LeakHunter metrics", imne);
					Assertion.melsabexFail();
				}
			}
		}
	
		// This should not normally need to get called since every potential leak must
		// be tracked as well, and calling addTrackedLeakReference() would cause 
		// the potential leak count to be incremented.  But if for some reason a 
		// particular leak was being treated as a potential leak but was not being 
		// tracked (i.e. the reference object had been garbage collected) then the 
		// count would need to be adjusted for the potential leak coming back.
		public void addPotentialLeak(ITrackedLeakReference reference)
		{
			try
			{
				if (this.fEnabled)
				{
					this.changePotentialLeakCountValue(true);
					this.getPotentialLeakCountDataRecorder().recordCurrentValue(fPotentialLeakCountCurrentValue);
				}
			}
			catch(IllegalMetricNameException imne)
			{
				this.fSettings.getModuleFeedback().error("Error creating LeakHunter metrics", imne);
				Assertion.melsabexFail();
			}
		}
	
		/// <summary>
		/// Overwrites the tracked count with a total supplied by the caller; the potential count is
		/// left unchanged.
		/// </summary>
		public void setTrackedLeakReferenceCount(int count)
		{
			lock(this)
			{
				if (fEnabled)
				{
					try
					{
						this.fTrackedLeakCountCurrentValue = count;
						getTrackedLeakCountDataRecorder().recordCurrentValue(count);
					}
					catch(IllegalMetricNameException imne)
					{
						this.fSettings.getModuleFeedback().error("Error creating LeakHunter metrics", imne);
						Assertion.melsabexFail();
					}
				}
			}
		}

		/// <summary>
		/// The tracked count as last changed or set here.
		/// </summary>
		public int getTrackedLeakReferenceCount()
		{
			return fTrackedLeakCountCurrentValue;
		}

		private Boolean fEnabled = false;
		private LeakHunterSettings fSettings = null;
		private int fTrackedLeakCountCurrentValue = 0;
		private int fPotentialLeakCountCurrentValue = 0;
	}
}
