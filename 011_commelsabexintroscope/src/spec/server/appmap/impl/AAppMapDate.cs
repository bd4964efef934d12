/*
 * Wraps a single DateTime for AppMap elements. The long constructor, getTime and setTime work in
 * DateTime ticks, while serialization converts through DateTimeLongConverter instead.
 */
using System;
using com.melsabex.dotnetglue.java.io;
using com.melsabex.dotnetglue.java.lang;

namespace com.melsabex.introscope.spec.server.appmap.impl
{
	public class AAppMapDate : ExternalizableGlue
	{
		private DateTime fDate;

		/// <summary>
		/// The DateTime struct is copied into the field, so later reassignment of the caller's
		/// variable does not affect this object.
		/// </summary>
		public AAppMapDate(ref DateTime date)
		{
			this.fDate = date;
		}

		public virtual DateTime getDateObject()
		{
			return fDate;
		}

		public AAppMapDate()
		{
			// Uses local time.
			this.fDate = DateTime.Now;
		}

		public AAppMapDate(long date)
		{
			this.fDate = new DateTime(date);
		}

		public virtual long getTime()
		{
			return fDate.Ticks;
		}

		public virtual void setTime(long time)
		{
			this.fDate = new DateTime(time);
		}

		public override System.String ToString()
		{
			// The "r" pattern gives RFC 1123 text.
			return fDate.ToString("r");
		}

		public virtual void  readExternal(ObjectInputGlue in_Renamed)
		{
			LongGlue longObject = (LongGlue) in_Renamed.readObject();
			fDate = com.melsabex.util.datetime.DateTimeLongConverter.longToDate(longObject.longValue());
		}

		public virtual void  writeExternal(ObjectOutputGlue out_Renamed)
		{
			LongGlue longObject = new LongGlue(com.melsabex.util.datetime.DateTimeLongConverter.dateToLong(ref fDate));
			out_Renamed.writeObject(longObject);
		}

		public override int GetHashCode()
		{
			int hashCode = 17;
			return com.melsabex.util.HashCodeUtils.accumulateHashCode(hashCode, fDate);
		}

		public override bool Equals(System.Object obj)
		{
			bool result = false;

			if (this == obj)
			{
				result = true;
			}
			else if (obj is AAppMapDate)
			{
				AAppMapDate other = (AAppMapDate) obj;
				// DateTime.Equals compares ticks only, so two dates with the same ticks but a
				// different Kind are equal.
				if (fDate.Equals(other.fDate))
				{
					result = true;
				}
			}
			return result;
		}
	}
}
