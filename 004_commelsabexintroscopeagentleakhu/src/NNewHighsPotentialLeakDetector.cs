/*
 * Decides from a series of size samples whether something is leaking. It counts "new highs": each
 * time the largest size seen beats the previous high by a growth factor. It reports a leak once
 * enough highs have occurred and the size has hit a record more recently than the gap between the
 * last two highs. Sensitivity picks the count and the factor from the two tables; e.g. sensitivity
 * 5 needs 6 highs, each at least 1.20 times the last.
 */
using System;

namespace com.melsabex.introscope.agent.leakhunter
{

	/*
	 JavaSourceFileGuid:0bf7fe68-a965-4eb4-8e20-3f7a637c01e3
	 JavaSourceFileName:NNewHighsPotentialLeakDetector.java
	 */

	internal sealed class NNewHighsPotentialLeakDetector : IPotentialLeakDetector
	{
		private static readonly sbyte[] kSensitivityToNumHighsMapping = new sbyte[]{10, 9, 8, 7, 6, 5, 5, 4, 4, 3};
		private static readonly double[] kSensitivityToGrowthFactorMapping = new double[]{2.00, 1.80, 1.60, 1.40, 1.20, 1.15, 1.15, 1.10, 1.10, 1.05};

		public NNewHighsPotentialLeakDetector(LeakHunterSettings settings)
		{
			fLeakSensitivity = (sbyte) (settings.getLeakSensitivity() - 1);
		}

		public Boolean IPotentialLeakDetector_hasLeak(long nowInMillis, int size, System.Object trackedObject)
		{
			updateTrackingState(size);
			checkForNewHigh();
			updateCurrentLeakState();
			return isALeak();
		}

		private Boolean isALeak()
		{
			return fIsALeak;
		}

		private void updateTrackingState(int size)
		{
			// The counters saturate at their type's maximum instead of wrapping to negative
			// values.
			if (fNumChecksSinceLastIncrease < short.MaxValue)
				fNumChecksSinceLastIncrease++;
			if (size > fCurrentHigh)
			{
				fCurrentHigh = size;
				fNumChecksSinceExceededCurrentHigh = 0;
			}
			else
			{
				if (fNumChecksSinceExceededCurrentHigh < short.MaxValue)
					fNumChecksSinceExceededCurrentHigh++;
			}
		}

		private void checkForNewHigh()
		{
			if (fCurrentHigh > fNextNewHigh)
			{
				fNextNewHigh = (int) (fCurrentHigh * kSensitivityToGrowthFactorMapping[fLeakSensitivity]);
				if (fNumHighs < sbyte.MaxValue)
					fNumHighs++;
				fNumChecksForLastIncrease = fNumChecksSinceLastIncrease;
				fNumChecksSinceLastIncrease = 0;
			}
		}

		private void updateCurrentLeakState()
		{
			fIsALeak = fNumHighs >= kSensitivityToNumHighsMapping[fLeakSensitivity] && fNumChecksSinceExceededCurrentHigh < fNumChecksForLastIncrease;
		}

		private sbyte fLeakSensitivity;
		private int fNextNewHigh;
		private int fCurrentHigh;
		private sbyte fNumHighs = 0;
		private Boolean fIsALeak = false;
		private short fNumChecksForLastIncrease;
		private short fNumChecksSinceLastIncrease;
		private short fNumChecksSinceExceededCurrentHigh;
	}
}
