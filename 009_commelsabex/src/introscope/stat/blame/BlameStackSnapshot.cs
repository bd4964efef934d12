using System;

using CanonicalObjectPool = com.melsabex.util.adt.CanonicalObjectPool;

namespace com.melsabex.introscope.stat.blame
{
	/// <summary>
	/// An immutable picture of the blame stack taken when a data point is recorded: the
	/// component names (metric resources such as "Frontends|Apps|MyApp") that were responsible
	/// for it, nearest first. Snapshots are interned, so equal snapshots are usually the same
	/// object; they key the per-blame gatherers of a metric.
	/// </summary>
	[Serializable]
	public sealed class BlameStackSnapshot
	{
		/// <summary>
		/// The snapshot of an empty blame stack: data recorded without any blame.
		/// </summary>
		public static readonly BlameStackSnapshot kEmptyBlameStackSnapshot = new BlameStackSnapshot(new string[0]);

		private static readonly System.Collections.Generic.Dictionary<string, BlameStackSnapshot> sSnapshots = new System.Collections.Generic.Dictionary<string, BlameStackSnapshot>();

		private readonly string[] fComponents;

		private readonly int fHashCode;

		private BlameStackSnapshot(string[] components)
		{
			fComponents = components;
			int hash = 17;
			for (int i = 0; i < components.Length; i++)
			{
				hash = hash * 31 + components[i].GetHashCode();
			}
			fHashCode = hash;
		}

		/// <summary>
		/// The snapshot blaming the one given component; a null component gives the empty
		/// snapshot.
		/// </summary>
		public static BlameStackSnapshot getBlameStackSnapshot(string component)
		{
			if (component == null)
			{
				return kEmptyBlameStackSnapshot;
			}
			lock (sSnapshots)
			{
				BlameStackSnapshot snapshot;
				if (!sSnapshots.TryGetValue(component, out snapshot))
				{
					snapshot = new BlameStackSnapshot(new string[] {CanonicalObjectPool.getCanonicalString(component)});
					sSnapshots[component] = snapshot;
				}
				return snapshot;
			}
		}

		/// <summary>
		/// The component at the given depth, 0 being the nearest (the one blamed directly).
		/// </summary>
		public string getComponent(int index)
		{
			return fComponents[index];
		}

		public bool equals(object other)
		{
			return Equals(other);
		}

		public override bool Equals(object other)
		{
			if (ReferenceEquals(this, other))
			{
				return true;
			}
			BlameStackSnapshot snapshot = other as BlameStackSnapshot;
			if (snapshot == null || snapshot.fHashCode != fHashCode || snapshot.fComponents.Length != fComponents.Length)
			{
				return false;
			}
			for (int i = 0; i < fComponents.Length; i++)
			{
				if (!fComponents[i].Equals(snapshot.fComponents[i]))
				{
					return false;
				}
			}
			return true;
		}

		public override int GetHashCode()
		{
			return fHashCode;
		}

		public override string ToString()
		{
			return "[" + string.Join(", ", fComponents) + "]";
		}
	}
}
