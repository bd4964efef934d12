using System;

namespace com.melsabex.introscope.autoprobe.@dynamic
{
	
	public class NullTracerGroup
	{
		/**
		 * Public constant that indicates what the name of the tracer flag is for this group.
		 **/
		public const System.String kFlagName = "NULLTracerGroup";
		
		
		/// <summary>
		/// Shared by all instances, so clear() empties it for every user.
		/// </summary>
		private static NullCompoundClassMatcher fClassMatcher;
		
		static NullTracerGroup()
		{
			fClassMatcher = new NullCompoundClassMatcher();
		}
		
		/// <summary> Default Constructor</summary>
		public NullTracerGroup()
		{
		}
		
		public static void  clear()
		{
			fClassMatcher.clear();
		}
		
		/// <summary> Returns the name of this tracer flag</summary>
		public virtual System.String getFlagName()
		{
			return kFlagName;
		}
		
		/// <summary> Returns the NullCompoundClassMatcher</summary>
		public static NullCompoundClassMatcher getClassMatcher()
		{
			return fClassMatcher;
		}
	}
}
