/*
 * Collects instrumentation entries into a map keyed by group name, where each value is a list of
 * entries. It also tracks the set of group names and a set of labels. Callers add entries singly
 * or as a list, then look them up by resource name. The group and label sets are created lazily by
 * their getters, so the fields can be null until first accessed.
 */
using com.melsabex.dotnetglue.java.io;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using System;


namespace com.melsabex.introscope.spec.agent.beans.dynamicinstrumentation
{
	public class InstrumentationInfoResult : AbstractInstrumentationInfoResult
	{
		private SetGlue labels = null;
		private SetGlue groups = null;

		public InstrumentationInfoResult()
		{
		}

		/// <summary>
		/// Copies another result by reference. See importAll.
		/// </summary>
		public InstrumentationInfoResult(InstrumentationInfoResult input)
		{
			importAll(input);
		}

		public InstrumentationInfoResult(int status) : base(status)
		{
		}

		public InstrumentationInfoResult(IntegerGlue status) : base(status.intValue())
		{
		}

		public InstrumentationInfoResult(DynamicDirectivesResult directivesByLabel) : base((DynamicInstrumentationResult)directivesByLabel)
		{
		}

		/// <summary>
		/// Assigns the input's map and sets directly, without cloning. Afterward both results share
		/// the same collections, so a change through one shows in the other.
		/// </summary>
		public virtual void importAll(InstrumentationInfoResult input)
		{
			base.importAll(input);
			this.setInstrumentationInfo(input.instrumentationInfo);
			this.setGroups(input.groups);
			this.setLabels(input.labels);
		}

		/// <summary>
		/// Reads the base class's fields, then the map, groups and labels, matching writeExternal's
		/// order. groups or labels can come back null if they were null when written.
		/// </summary>
		public override void readExternal(ObjectInputGlue in_Renamed)
		{
		    base.readExternal(in_Renamed);
		    instrumentationInfo = (MapGlue)in_Renamed.readObject();
		    groups = (SetGlue)in_Renamed.readObject();
		    labels = (SetGlue)in_Renamed.readObject();
			return;
		}

		/// <summary>
		/// Writes the raw fields, so a set that was never created through its getter is written as
		/// null.
		/// </summary>
		public override void writeExternal(ObjectOutputGlue out_Renamed)
		{
			base.writeExternal(out_Renamed);
			out_Renamed.writeObject(instrumentationInfo);
			out_Renamed.writeObject(groups);
			out_Renamed.writeObject(labels);
			return;
		}

		/// <summary>
		/// Files each entry under its group name and records that name in the groups set. For
		/// example, entries i1 and i2 in group A and i3 in group B produce A→[i1,i2] and B→[i3],
		/// with groups {A,B}. Every list element must be an InstrumentationInfo, or the cast
		/// throws.
		/// </summary>
		public virtual DynamicInstrumentationResult addIntrumentationInfo(ListGlue infos)
		{
			IteratorGlue external = infos.iterator();
			while (external.hasNext())
			{
				InstrumentationInfo info = (InstrumentationInfo)external.next();
				this.addInstrumentationInfo(info.getGroupName(), info);
				this.getGroups().add(info.getGroupName());
			}
			return this;
		}

		public virtual DynamicInstrumentationResult addInstrumentationInfo(string key, InstrumentationInfo info)
		{
			// A null entry is silently ignored, but the method still returns this.
			if (info != null)
			{
				if (this.getIntrumentationInfo().containsKey(key))
				{
					((ListGlue)this.getIntrumentationInfo().getValue(key)).add(info);
				}
				else
				{
					// The first entry for a key creates that key's list. Later entries append to
					// it, so duplicates are kept.
					ListGlue infos = new ArrayListGlue();
					infos.add(info);
					this.getIntrumentationInfo().put(key, infos);
				}
			}
			return this;
		}

		/// <summary>
		/// Scans every entry in every group and returns a new list of the matches. The list is
		/// empty when nothing matches, and an entry listed under several keys appears once per
		/// listing.
		/// </summary>
		public virtual ListGlue getInstrumentationInfoByResourceName(string resourceName)
		{
			ListGlue result = new ArrayListGlue();
			IteratorGlue infoIterator = this.getIntrumentationInfo().values().iterator();
			while (infoIterator.hasNext())
			{
				InstrumentationInfo info;
				IteratorGlue infos = ((ListGlue)infoIterator.next()).iterator();
				while (infos.hasNext())
				{
					info = (InstrumentationInfo)infos.next();
					if (!info.getResourceName().Equals(resourceName))
					{
						continue;
					}
					result.add(info);
				}
			}
			return result;
		}

		public virtual void setLabels(SetGlue labels)
		{
			this.labels = labels;
		}

		public virtual SetGlue getLabels()
		{
			// Creates the set on first access, so callers always get a non-null set to add to.
			if (this.labels == null)
			{
				this.labels = new HashSetGlue();
			}
			return labels;
		}

		public virtual void setGroups(SetGlue groups)
		{
			this.groups = groups;
		}

		public virtual SetGlue getGroups()
		{
			if (this.groups == null)
			{
				this.groups = new HashSetGlue();
			}
			return groups;
		}
	}
}
