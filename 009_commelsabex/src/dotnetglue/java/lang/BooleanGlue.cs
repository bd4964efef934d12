using System;

namespace com.melsabex.dotnetglue.java.lang
{
	/// <summary>
	/// Java-style boxed boolean. ToString gives "true" or "false" in lower case, as Java does, and
	/// valueOf reads only "true" (any case) as true.
	/// </summary>
	public class BooleanGlue : IBoxable, IComparable
	{
		public static readonly BooleanGlue kTrue = new BooleanGlue(true);
		public static readonly BooleanGlue kFalse = new BooleanGlue(false);

		private readonly bool fValue;

		public BooleanGlue(bool value)
		{
			fValue = value;
		}

		public BooleanGlue(String s) : this(parseBoolean(s))
		{
		}

		public bool booleanValue()
		{
			return fValue;
		}

		public static bool parseBoolean(String s)
		{
			return s != null && String.Equals(s, "true", StringComparison.OrdinalIgnoreCase);
		}

		public static BooleanGlue valueOf(String s)
		{
			return parseBoolean(s) ? kTrue : kFalse;
		}

		public static BooleanGlue valueOf(bool b)
		{
			return b ? kTrue : kFalse;
		}

		/// <summary>
		/// True only when the system property of that name is "true", as Java's Boolean.getBoolean.
		/// </summary>
		public static bool getBoolean(String name)
		{
			return name != null && parseBoolean(SystemGlue.getProperty(name));
		}

		public object generateDotNetAutoBoxedObject()
		{
			return fValue;
		}

		public override String ToString()
		{
			return fValue ? "true" : "false";
		}

		public override bool Equals(object o)
		{
			return (o is BooleanGlue) && ((BooleanGlue)o).fValue == fValue;
		}

		/// <summary>
		/// The values Java's Boolean.hashCode gives.
		/// </summary>
		public override int GetHashCode()
		{
			return fValue ? 1231 : 1237;
		}

		public int CompareTo(object o)
		{
			bool other = ((BooleanGlue)o).fValue;
			return (fValue == other) ? 0 : (fValue ? 1 : -1);
		}
	}
}
