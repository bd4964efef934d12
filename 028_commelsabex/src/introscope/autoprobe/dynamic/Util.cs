using com.melsabex.diagnos.cmp.classmatcher;
using com.melsabex.diagnos.cmp.directives;
using com.melsabex.diagnos.cmp.methodmatcher;
using com.melsabex.diagnos.cmp.tracer;
using com.melsabex.dotnetglue;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.api.instrument.@dynamic;
using com.melsabex.util.classfile;
using System;

namespace com.melsabex.introscope.autoprobe.@dynamic
{
	///
	/// <summary> Collection of static methods that are generic to the dynamic instrumentation
	/// engine.
	/// </summary>
	
	public class Util : DynamicInstrumentationUtil
	{

		/// <param name="compilerSettings">
		/// @return
		/// </param>
		public static MapGlue getFlagMatcherMap(DGCompilerSettings compilerSettings)
		{
			NullCompoundClassMatcher ncClassMatcher = new NullCompoundClassMatcher();
			MapGlue flagMatcherMap = new HashMapGlue();
			//deal with the null flag first
			flagMatcherMap.put("NULLTracerGroup", new FlagMatcher("NULLTracerGroup", ncClassMatcher, true));
			IteratorGlue iter = compilerSettings.getTracersIterator();
			while (iter.hasNext())
			{
				MethodTracer tracer = (MethodTracer) iter.next();
				System.String tracerKey = null;
				//we have to be careful because of the order/time of the loading,
				//the tracer group for a particular tracer object could actually be null
				//all tracers with no flag are categorized under "NULL flag"
				if (tracer.getTracerGroup() != null)
				{
					tracerKey = tracer.getTracerGroup().getName().getName();
					//flag was not find before, make a new entry E.g atomic-package->[ IClassMatcher -> (m1,m2,m3..)]
					if (flagMatcherMap.containsKey(tracerKey) == false)
					{
						flagMatcherMap.put(tracerKey, new FlagMatcher(tracerKey, tracer.getClassMatcher(), tracer.getTracerGroup().isEnabled()));
					}
				}
				else
				{
					// Ungrouped tracers share one entry whose compound matcher gains each tracer's
					// class matcher.
					tracerKey = "NULLTracerGroup";
					ncClassMatcher.addClassMatcher(tracer.getClassMatcher());
				}
				// Every tracer, grouped or not, adds its method matcher info to its flag's entry.
				FlagMatcher flagMatcher = (FlagMatcher) flagMatcherMap.getValue(tracerKey);
				MethodMatcherInfo mmInfo = new MethodMatcherInfo(tracer.getMethodMatcher(), tracer.getTracerParameters(), tracer.needsParameterAccess(), tracer
					.getTracerClass());
				flagMatcher.addMethodMatcherInfo(mmInfo);
			}
			return flagMatcherMap;
		}

		/// <param name="flagMatcherMap">
		/// </param>
		/// <param name="modeledClass">
		/// @return
		/// </param>
		public static SetGlue getMatchingFlags(MapGlue flagMatcherMap, IModeledClass modeledClass)
		{
			SetGlue result = new HashSetGlue();
			IteratorGlue iter = ((CollectionGlue) flagMatcherMap.keySet()).iterator();
			while (iter.hasNext())
			{
				System.String flag = (System.String) iter.next();
				FlagMatcher flgMr = (FlagMatcher) flagMatcherMap.getValue(flag);
				if ((flgMr.getClassMatcher().IClassMatcher_matches(modeledClass)))
				{
					result.add(flgMr);
				}
			}
			return result;
		}


		///
		/// <summary> Returns what flag matched for what set
		/// 
		/// </summary>
		/// <param name="prevFlagMatcher">
		/// @param
		/// </param>
		/// <param name="currentFlagMatcher">
		/// @param
		/// </param>
		/// <param name="modeledClass">
		/// @return
		/// </param>
		public static int getMatchForFlag(System.String flag, FlagMatcher prevFlagMatcher, FlagMatcher currentFlagMatcher, IModeledClass modeledClass)
		{

			// Null matchers count as no match; e.g. a flag present only now yields MATCHES_CURRENT
			// if the class matches.
			bool prevMatch = false;
			bool curMatch = false;
			if (prevFlagMatcher != null)
			{
				IClassMatcher prevCm = prevFlagMatcher.getClassMatcher();
				if (prevCm != null)
				{
					if (prevCm.IClassMatcher_matches(modeledClass))
					{
						prevMatch = true;
					}
				}
			}
			if (currentFlagMatcher != null)
			{
				IClassMatcher currentCm = currentFlagMatcher.getClassMatcher();
				if (currentCm != null)
				{
					if (currentCm.IClassMatcher_matches(modeledClass))
					{
						curMatch = true;
					}
				}
			}
			if (prevMatch && !curMatch)
			{
				return MatchState_Fields.MATCHES_PREVIOUS;
			}
			else if (curMatch && !prevMatch)
			{
				return MatchState_Fields.MATCHES_CURRENT;
			}
			else if (curMatch & prevMatch)
			{
				return MatchState_Fields.MATCHES_BOTH;
			}
			return MatchState_Fields.MATCHES_NONE;
		}

		/// <param name="cls">
		/// </param>
		/// <param name="settings">
		/// @return
		/// </param>
		public static bool shouldSkip(System.Type cls, DGCompilerSettings settings)
		{
			if (ClassGlue.getClassLoader(cls) == null)
			{
				//then it's a contract that it's the system class loader
				//and we don't want to touch any of those
				return true;
			}
			if (cls.IsArray || CoreCompat.IsInterface(cls))
			{
				//if it's an interface, we shouldn't because instrumentation is never on interfaces
				return true;
			}
			// Checked after the null test above, so getClassLoader is never null here.
			if (ClassGlue.getClassLoader(cls).GetType().FullName.StartsWith("com.melsabex"))
			{
				//dont mess w/agent classes
				return true;
			}
			if (settings.getFilter().shouldSkip(cls.FullName))
			{
				return true;
			}
			return false;
		}

		///
		/// <summary> A particular flag could have been changed in the previous and current flags.
		/// this method generates a set of all the changed tracers for that flag.
		/// 
		/// </summary>
		/// <param name="previousFlagMatcher">
		/// @param
		/// </param>
		/// <param name="currentFlagMatcher">
		/// @param
		/// </param>
		/// <param name="isNullGroup">
		/// @return
		/// </param>
		public static SetGlue generateChangedMethodMatcherSet(FlagMatcher previousFlagMatcher, FlagMatcher currentFlagMatcher, bool isNullGroup)
		{
			SetGlue result = new HashSetGlue();
			// Cloned sets are used so removal leaves the matchers' own sets untouched.
			SetGlue previousClonedSet = previousFlagMatcher.getClonedMethodMatcherSet();
			SetGlue currentClonedSet = currentFlagMatcher.getClonedMethodMatcherSet();
			previousClonedSet.removeAll(currentFlagMatcher.getClonedMethodMatcherSet());
			IteratorGlue iter = previousClonedSet.iterator();
			while (iter.hasNext())
			{
				result.add(((MethodMatcherInfo) iter.next()).getMethodMatcher());
			}
			currentClonedSet.removeAll(previousFlagMatcher.getClonedMethodMatcherSet());
			iter = currentClonedSet.iterator();
			while (iter.hasNext())
			{
				result.add(((MethodMatcherInfo) iter.next()).getMethodMatcher());
			}
			return result;
		}

		/// <param name="map">
		/// @return
		/// </param>
		public static SetGlue getClonedKeySet(MapGlue map)
		{
			// Returns a separate set so callers can remove keys without changing the map.
			SetGlue clone = new HashSetGlue();
			clone.addAll((CollectionGlue) map.keySet());
			return clone;
		}

	}
}
