using System;
using System.Threading;

namespace com.melsabex.introscope.spec.server.transactiontrace
{
	/// <summary>
	/// The place of a process's part in a transaction that crosses processes: the levels of the
	/// calls that led to it, separated by ':' ("1" for the first part, "1:2" for the second call
	/// it made, "1:2:1" for the first call made by that one). Each outgoing call of this part
	/// gets the next number under it.
	/// </summary>
	public class SequenceId : IComparable
	{
		/// <summary>The separator of the levels.</summary>
		public const char kLevelSeparator = ':';

		/// <summary>The sequence id of a transaction's first part.</summary>
		public const string kInitialSequenceId = "1";

		private readonly string fSequenceId;

		/// <summary>The number of the latest outgoing call, 0 before the first one.</summary>
		private int fOutgoingLevel;

		/// <summary>The sequence id of a transaction starting here.</summary>
		public SequenceId() : this(kInitialSequenceId)
		{
		}

		/// <summary>The sequence id received with an incoming call; null or empty starts a transaction.</summary>
		public SequenceId(string sequenceId)
		{
			fSequenceId = string.IsNullOrEmpty(sequenceId) ? kInitialSequenceId : sequenceId;
		}

		public virtual string getSequenceId()
		{
			return fSequenceId;
		}

		/// <summary>Moves on to the next outgoing call.</summary>
		public virtual void incrementOutgoingLevel()
		{
			Interlocked.Increment(ref fOutgoingLevel);
		}

		/// <summary>Moves on to the next outgoing call and returns its sequence id.</summary>
		public virtual string getOutgoingSequenceId()
		{
			return format(Interlocked.Increment(ref fOutgoingLevel));
		}

		/// <summary>The sequence id of the latest outgoing call; this part's own before the first one.</summary>
		public virtual string getCurrentOutgoingSequenceId()
		{
			return format(Thread.VolatileRead(ref fOutgoingLevel));
		}

		/// <summary>The sequence id sent with the latest outgoing call (as getCurrentOutgoingSequenceId).</summary>
		public virtual string getSequenceIdOutgoingFormat()
		{
			return getCurrentOutgoingSequenceId();
		}

		private string format(int outgoingLevel)
		{
			return outgoingLevel == 0 ? fSequenceId : fSequenceId + kLevelSeparator + outgoingLevel;
		}

		/// <summary>
		/// Orders by the numbers of the levels, the first that differs deciding ("1:2" before
		/// "1:10"); a sequence id comes before the deeper ones it leads to.
		/// </summary>
		public virtual int CompareTo(object other)
		{
			string[] mine = fSequenceId.Split(kLevelSeparator);
			string[] theirs = ((SequenceId) other).fSequenceId.Split(kLevelSeparator);
			for (int i = 0; i < mine.Length && i < theirs.Length; i++)
			{
				long myLevel, theirLevel;
				int result = long.TryParse(mine[i], out myLevel) && long.TryParse(theirs[i], out theirLevel) ? myLevel.CompareTo(theirLevel) : string.CompareOrdinal(mine[i], theirs[i]);
				if (result != 0)
				{
					return result;
				}
			}
			return mine.Length.CompareTo(theirs.Length);
		}

		public override bool Equals(object other)
		{
			SequenceId sequenceId = other as SequenceId;
			return sequenceId != null && fSequenceId.Equals(sequenceId.fSequenceId);
		}

		public override int GetHashCode()
		{
			return fSequenceId.GetHashCode();
		}

		public override string ToString()
		{
			return fSequenceId;
		}
	}
}
