/*
 * Composite class matcher that matches a class name or modeled class when any matcher in its set
 * does. NullTracerGroup holds one shared instance that callers add matchers to and clear.
 */
using com.melsabex.diagnos.cmp.classmatcher;
using com.melsabex.util.classfile;
using com.melsabex.dotnetglue.java.util;

namespace com.melsabex.introscope.autoprobe.dynamic
{
	using IClassMatcher = com.melsabex.diagnos.cmp.classmatcher.IClassMatcher;

	public class NullCompoundClassMatcher : IClassMatcher
	{
		public IClassMatcher IClassMatcher_generateImmutableMatcher()
		{
			return null;
		}


		/// <summary>
		/// Stops at the first member that matches; with no members it returns false.
		/// </summary>
		public bool IClassMatcher_matches(IClassName className)
		{
			IteratorGlue iterator = fClassMatchers.iterator();
			while (iterator.hasNext())
			{
				IClassMatcher classMatcher = (IClassMatcher)iterator.next();
				if (classMatcher.IClassMatcher_matches(className))
				{
					return true;
				}
			}
			return false;
		}

		public bool IClassMatcher_matches(IModeledClass cls)
		{
			IteratorGlue iterator = fClassMatchers.iterator();
			while (iterator.hasNext())
			{
				IClassMatcher classMatcher = (IClassMatcher)iterator.next();
				if (classMatcher.IClassMatcher_matches(cls))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Reports false regardless of what its members support.
		/// </summary>
		public bool IClassMatcher_supportsNameMatching()
		{
			return false;
		}

		public void addClassMatcher(IClassMatcher classMatcher)
		{
			fClassMatchers.add(classMatcher);
		}

		public SetGlue getClassMatcherSet()
		{
			return fClassMatchers;
		}

		public void clear()
		{
			fClassMatchers.clear();
		}

		/// <summary>
		/// Two composites are equal when their member sets compare equal with object.Equals.
		/// </summary>
		public override bool Equals(object obj)
		{
			NullCompoundClassMatcher tc = (NullCompoundClassMatcher)obj;
			return object.Equals(tc.getClassMatcherSet(), fClassMatchers);
		}

		/// <summary>
		/// Joins every member's keys into one array, so members {a, b} and {c} give three keys in
		/// set iteration order; if any member returns null, the whole result is null, and an empty
		/// set gives an empty array.
		/// </summary>
		public string[] getMatcherKeys()
		{
			ListGlue keyHolder = new ArrayListGlue();
			IteratorGlue iterator = fClassMatchers.iterator();
			while (iterator.hasNext())
			{
				string[] keys = ((IClassMatcher)iterator.next()).getMatcherKeys();
				if (keys != null)
				{
					for (int i = 0; i < keys.Length; i++)
					{
						keyHolder.add(keys[i]);
					}
				}
				else
				{
					return null;
				}
			}
			return (string[])keyHolder.toArray(new string[0]);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		private SetGlue fClassMatchers = new HashSetGlue();
	}
}
