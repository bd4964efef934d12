/*
 * Helpers shared by the settings comparison. They turn compiler settings into a map from
 * tracer-group name to FlagMatcher, test a modeled class against a flag in the old and new
 * settings, work out which method matchers differ, and decide which runtime types are left out.
 * Tracers without a group are gathered under the NULLTracerGroup key, whose class matcher combines
 * all of their class matchers.
 */
using System;
using com.melsabex.diagnos.cmp.classmatcher;
using com.melsabex.diagnos.cmp.directives;
using com.melsabex.diagnos.cmp.methodmatcher;
using com.melsabex.diagnos.cmp.tracer;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using IModeledClass = com.melsabex.util.classfile.IModeledClass;
using DynamicInstrumentationUtil = com.melsabex.introscope.api.instrument.dynamic.DynamicInstrumentationUtil;
namespace com.melsabex.introscope.autoprobe.dynamic
{
	public class Util : DynamicInstrumentationUtil
	{
		public static MapGlue getFlagMatcherMap(DGCompilerSettings compilerSettings)
		{
			NullCompoundClassMatcher nullClassMatcher = new NullCompoundClassMatcher();
			MapGlue flagMatcherMap = new HashMapGlue();
			// The NULLTracerGroup entry is added first and marked enabled, so it exists even when
			// every tracer has a group.
			flagMatcherMap.put("NULLTracerGroup", new FlagMatcher("NULLTracerGroup", nullClassMatcher, true));

			IteratorGlue tracerIter = compilerSettings.getTracersIterator();
			while (tracerIter.hasNext())
			{
				MethodTracer methodTracer = (MethodTracer) tracerIter.next();
				System.String flagName = null;
				if (methodTracer.getTracerGroup() != null)
				{
					flagName = methodTracer.getTracerGroup().getName().getName();
					// The first tracer seen for a group supplies the group's class matcher and
					// enabled state; later tracers in that group only add their method matcher
					// info.
					if (!flagMatcherMap.containsKey(flagName))
					{
						flagMatcherMap.put(flagName, new FlagMatcher(flagName, methodTracer.getClassMatcher(), methodTracer.getTracerGroup().isEnabled()));
					}
				}
				else
				{
					flagName = "NULLTracerGroup";
					nullClassMatcher.addClassMatcher(methodTracer.getClassMatcher());
				}

				FlagMatcher flagMatcher = (FlagMatcher) flagMatcherMap.getValue(flagName);
				MethodMatcherInfo matcherInfo = new MethodMatcherInfo(methodTracer.getMethodMatcher(), methodTracer.getTracerParameters(), methodTracer.needsParameterAccess(), methodTracer.getTracerClass());
				flagMatcher.addMethodMatcherInfo(matcherInfo);
			}
			return flagMatcherMap;
		}

		public static SetGlue getMatchingFlags(MapGlue flagMatcherMap, IModeledClass modeledClass)
		{
			SetGlue returnValue = new HashSetGlue();
			IteratorGlue iter = flagMatcherMap.keySet().iterator();
			while (iter.hasNext())
			{
				System.String flag = (System.String) iter.next();
				FlagMatcher matcher = (FlagMatcher) flagMatcherMap.getValue(flag);
				if (matcher.getClassMatcher().IClassMatcher_matches(modeledClass))
				{
					// The FlagMatcher itself is collected, not its flag name.
					returnValue.add(matcher);
				}
			}
			return returnValue;
		}

		public static int getMatchForFlag(System.String flag, FlagMatcher prevFlagMatcher, FlagMatcher currentFlagMatcher, IModeledClass modeledClass)
		{
			bool prevMatches = false;
			bool currentMatches = false;
			if (prevFlagMatcher != null)
			{
				IClassMatcher classMatcher = prevFlagMatcher.getClassMatcher();
				if (classMatcher != null && classMatcher.IClassMatcher_matches(modeledClass))
				{
					prevMatches = true;
				}
			}
			if (currentFlagMatcher != null)
			{
				IClassMatcher classMatcher = currentFlagMatcher.getClassMatcher();
				if (classMatcher != null && classMatcher.IClassMatcher_matches(modeledClass))
				{
					currentMatches = true;
				}
			}
			// Previous only gives MATCHES_PREVIOUS, current only gives MATCHES_CURRENT, both give
			// MATCHES_BOTH and neither gives MATCHES_NONE. A null FlagMatcher or a null class
			// matcher counts as not matching.
			if (prevMatches && !currentMatches)
			{
				return MatchState_Fields.MATCHES_PREVIOUS;
			}
			if (currentMatches && !prevMatches)
			{
				return MatchState_Fields.MATCHES_CURRENT;
			}
			if (currentMatches)
			{
				if (prevMatches)
				{
					return MatchState_Fields.MATCHES_BOTH;
				}
			}
			return MatchState_Fields.MATCHES_NONE;
		}


		public static bool shouldSkip(Type cls, DGCompilerSettings settings)
		{
			// Types with no class loader are skipped first, which guarantees that a loader exists
			// for the GetType call further down.
			if ((ClassGlue.getClassLoader(cls) == null)) return true;

			if (cls.IsArray || com.melsabex.dotnetglue.CoreCompat.IsInterface(cls))
			{
				return true;
			}

			// Types whose loader's type name begins with this prefix are skipped, as are those the
			// settings filter rejects by full name.
			if (((System.Object) ClassGlue.getClassLoader(cls)).GetType().FullName.StartsWith("com.melsabex"))
			{
				return true;
			}

			if (settings.getFilter().shouldSkip(cls.FullName))
			{
				return true;
			}
			return false;
		}

		public static SetGlue generateChangedMethodMatcherSet(FlagMatcher previousFlagMatcher, FlagMatcher currentFlagMatcher, bool isNullGroup)
		{
			SetGlue changedMethodMatchers = new HashSetGlue();
			SetGlue prevMethodMatchers = previousFlagMatcher.getClonedMethodMatcherSet();
			SetGlue currMethodMatchers = currentFlagMatcher.getClonedMethodMatcherSet();


			// The result is the symmetric difference of the two MethodMatcherInfo sets, reduced to
			// method matchers: previous {m1,m2} and current {m2,m3} give {m1,m3}. Whether two
			// infos count as the same depends on MethodMatcherInfo equality.
			prevMethodMatchers.removeAll(currentFlagMatcher.getClonedMethodMatcherSet());
			IteratorGlue iter = prevMethodMatchers.iterator();
			while (iter.hasNext())
			{
				changedMethodMatchers.add(((MethodMatcherInfo) iter.next()).getMethodMatcher());
			}

			currMethodMatchers.removeAll(previousFlagMatcher.getClonedMethodMatcherSet());
			iter = currMethodMatchers.iterator();
			while (iter.hasNext())
			{
				changedMethodMatchers.add(((MethodMatcherInfo) iter.next()).getMethodMatcher());
			}
			return changedMethodMatchers;
		}

		public static SetGlue getClonedKeySet(MapGlue map)
		{
			// Returns a fresh set, so callers can call removeAll or retainAll on it without
			// changing the map.
			SetGlue returnValue = new HashSetGlue();
			returnValue.addAll(map.keySet());
			return returnValue;
		}
	}
}
