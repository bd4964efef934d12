using com.melsabex.diagnos.cmp.directives;
using com.melsabex.diagnos.cmp.methodmatcher;
using com.melsabex.diagnos.cmp.tracer;
using com.melsabex.dotnetglue;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.util.classfile;
using com.melsabex.util.feedback;
using System;
using System.Reflection;

namespace com.melsabex.introscope.autoprobe.@dynamic
{
	///
	/// <summary> * An object that communicates the difference between two DGCompilerSettings,
	///	 * along with questions that can be asked from the difference. This class is long and
	///	 * large, that is intensional. The code is easier to follow this way.
	///	 * </summary>
	///	 
	public class SettingsDiff
	{
		/// <summary>
		/// Any exception while checking is logged at debug and the class is left alone; false means
		/// no redefine.
		/// </summary>
		virtual public bool doesClassNeedRedefine(System.Type cls)
		{
			try
			{
				if (haveInstrumentableSettingsChanged(cls))
				{
					return true;
				}
			}
			catch (Exception e)
			{
				fFeedback.debug("Invalid Class Name/Method Name for class[" + cls.FullName + "],cannot process", e);
				return false;
			}
			return false;
		}

		//a "flag" can be a GroupName, if it is a Group the flag is "enable"

		/// <summary>
		/// This Map will contain a Map for each flag, which in turn will have a SET of all the METHOD MATCHERS that
		/// are registered for that FLAG. It is, essentially, a Map<String,Set<IMethodMatcher>> that does
		/// not break Java 1.4 ... nor the compiler.
		///  Note that the flags are Strings, not strongly typed java.lang.String because of the
		///  compiler skew does not allow for that- see IClassMatcher.
		/// 
		/// </summary>
		private MapGlue previousFlagMatcherMap;
		private MapGlue currentFlagMatcherMap;
		private SetGlue fChangedClassLevelFlags = new HashSetGlue();
		private SetGlue fToggledFlags = new HashSetGlue();
		private MapGlue fChangedMethodLevelSettings = new HashMapGlue();
		private IModuleFeedbackChannel fFeedback;
		/// <summary>
		/// Both flag maps must be built before the two mark steps, which read them; class-level
		/// marking runs first.
		/// </summary>
		public SettingsDiff(DGCompilerSettings previousSettings, DGCompilerSettings currentSettings, IModuleFeedbackChannel feedback)
		{
			fFeedback = feedback;
			previousFlagMatcherMap = Util.getFlagMatcherMap(previousSettings);
			currentFlagMatcherMap = Util.getFlagMatcherMap(currentSettings);
			markChangedClassLevelSettings();
			markChangedMethodLevelSettings();
		}

		/// <summary>
		/// You cannot be sure about Class level settings, unless you look at all flags. You can
		/// be reasonably sure about Method level settings for any one flag though. This method
		/// builds a list of Class level flags (whose tracers or turning on or off) that need to be
		/// careful with. The rest can be handled on a per flag basis (because quite rightfully,
		/// they can be locally modified).
		/// 
		/// </summary>
		private void markChangedClassLevelSettings()
		{
			//all of the flags added and removed are suspect
			SetGlue addedSuspicious = Util.getClonedKeySet(previousFlagMatcherMap);
			SetGlue removedSuspicious = Util.getClonedKeySet(currentFlagMatcherMap);
			removedSuspicious.removeAll(previousFlagMatcherMap.keySet());
			addedSuspicious.removeAll(currentFlagMatcherMap.keySet());
			((CollectionGlue) fChangedClassLevelFlags).addAll((CollectionGlue) removedSuspicious);
			((CollectionGlue) fChangedClassLevelFlags).addAll((CollectionGlue) addedSuspicious);
			//any flags that have the same name in two sets, must be examined.
			SetGlue continuousSuspicious = Util.getClonedKeySet(previousFlagMatcherMap);
			continuousSuspicious.retainAll(currentFlagMatcherMap.keySet());
			IteratorGlue iter = continuousSuspicious.iterator();
			while (iter.hasNext())
			{
				System.String flag = (System.String) iter.next();
				FlagMatcher oldMatcher = (FlagMatcher) previousFlagMatcherMap.getValue(flag);
				FlagMatcher mrNew = (FlagMatcher) currentFlagMatcherMap.getValue(flag);
				if (oldMatcher.Equals(mrNew) == false)
				{
					if (oldMatcher.isEnabled() != mrNew.isEnabled())
					{
						fToggledFlags.add(flag);
					}
					fChangedClassLevelFlags.add(flag);
				}
			}
			fFeedback.debug("Changed Class level flags ");
		}

		/// <summary>
		/// Builds a map from flags to a list of tracers that relate to particular
		/// ClassMatcher. This is done only for changed classes.
		/// </summary>
		private void markChangedMethodLevelSettings()
		{
			// Walks only flags from the previous settings; flags absent now are skipped here and
			// left to the class-level set.
			IteratorGlue iter = previousFlagMatcherMap.keySet().iterator();
			while (iter.hasNext())
			{
				System.String flag = (System.String) iter.next();
				FlagMatcher oldMatcher = (FlagMatcher) previousFlagMatcherMap.getValue(flag);
				FlagMatcher mrNew = (FlagMatcher) currentFlagMatcherMap.getValue(flag);
				//since a flag may have been enabled or disabled, just
				//walk the old set and put in the changes of both sets
				if (mrNew != null)
				{
					// The null group is flagged so its matcher set is handled as the catch-all for
					// tracers with no group.
					SetGlue mmSet = Util.generateChangedMethodMatcherSet(oldMatcher, mrNew, flag.Equals("NULLTracerGroup"));
					// Flags with no changed matchers get no entry, so
					// haveMethodLevelSettingsChangedForFlag reports false for them.
					if (mmSet.isEmpty() == false)
					{
						fChangedMethodLevelSettings.put(flag, mmSet);
					}
				}
			}
			fFeedback.debug("Changed Method level flags ");
		}

		virtual public bool haveMethodLevelSettingsChangedForFlag(System.String flag)
		{
			return fChangedMethodLevelSettings.containsKey(flag);
		}

		private SetGlue getChangedMethodTracers(System.String flag)
		{
			return (SetGlue) fChangedMethodLevelSettings.getValue(flag);
		}

		/// <summary>
		/// The class name is parsed up front; a bad name means the class is never redefined.
		/// </summary>
		private bool haveInstrumentableSettingsChanged(System.Type cls)
		{
			IModeledClass modeledClass = null;
			try
			{
				modeledClass = new RuntimeModeledClass(cls, true, fFeedback);
			}
			catch (InvalidClassNameException e)
			{
				fFeedback.debug("Invalid Class Name found, cannot process[" + cls.FullName + "]", e);
				return false;
			}
			//for each key that has changed class-level flags - check if the class matches either one at a time
			//if it does, mark that this entire class needs to be redefined
			IteratorGlue iter = fChangedClassLevelFlags.iterator();
			while (iter.hasNext())
			{
				System.String flag = (System.String) iter.next();
				FlagMatcher oldFlagMatcher = (FlagMatcher) previousFlagMatcherMap.getValue(flag);
				FlagMatcher newFlagMatcher = (FlagMatcher) currentFlagMatcherMap.getValue(flag);
				// Either matcher may be null for an added or removed flag; getMatchForFlag treats
				// null as not matching.
				int matchVal = Util.getMatchForFlag(flag, oldFlagMatcher, newFlagMatcher, modeledClass);
				if (fFeedback.isDebugEnabled())
				{
					fFeedback.debug("match state for class ->" + cls.FullName + "-" + matchVal);
				}
				// Matching only one side means the class entered or left the flag, so it is
				// redefined whole.
				if (matchVal == MatchState_Fields.MATCHES_CURRENT || matchVal == MatchState_Fields.MATCHES_PREVIOUS)
				{
					fFeedback.debug("Class[" + cls.FullName + "] will be re-defined because it was added/removed to flag [" + flag + "].");
					//cool! the flag's class matcher matches our class and we know we are missed something in the discovery or handling phase above.
					//a new flag, removed flag..etc.. since we want flags to be on a per-flag basis, we'll just blow the whole thing and
					//re-process the whole class.
					return true;
				}
				else if (matchVal == MatchState_Fields.MATCHES_BOTH && fToggledFlags.contains(flag))
				{
					//or.. the flag has been toggled
					fFeedback.debug("Class[" + cls.FullName + "] will be re-defined because the flag [" + flag + "]  was toggled.");
					return true;
				}
			}
			//Now, for every flag that has changed method-level settings but hasn't changed class level settings,
			// we have to see if the class matches the class name, and if we find that it is a match, we need to check all the appropriate
			//set of methods
			iter = fChangedMethodLevelSettings.keySet().iterator();
			while (iter.hasNext())
			{
				System.String flag = (System.String) iter.next();
				// Flags already checked at class level are skipped to avoid evaluating them twice.
				if (fChangedClassLevelFlags.contains(flag) == false)
				{
					//this flag didn't change, skip it
					FlagMatcher oldFlagMatcher = (FlagMatcher) previousFlagMatcherMap.getValue(flag);
					FlagMatcher newFlagMatcher = (FlagMatcher) currentFlagMatcherMap.getValue(flag);
					int matchVal = Util.getMatchForFlag(flag, oldFlagMatcher, newFlagMatcher, modeledClass);
					// Method changes count only when the class matched the flag both before and
					// after.
					if (matchVal == MatchState_Fields.MATCHES_BOTH)
					{
						//this method matcher changed!
						if (haveMethodLevelSettingsChangedForClass(cls, modeledClass, flag))
						{
							//it's a match! end
							return true;
						}
					}
				}
			}
			return false;
		}

		///
		/// <summary> * Generate a consensus of all of the methods that could have been changed by
		/// * method-level tracer changes, and for each one, walk all the methods on the class,and
		/// * see if there is any "match". If there is, we know that the method will be
		/// * re-defined, so return true indicating that the class must be re-defined.
		/// </summary>
		private bool haveMethodLevelSettingsChangedForClass(System.Type cls, IModeledClass modeledClass, System.String flag)
		{
			SetGlue changedMethodMatchers = getChangedMethodTracers(flag);
			IteratorGlue iter = changedMethodMatchers.iterator();
			while (iter.hasNext())
			{
				IMethodMatcher matcher = (IMethodMatcher) iter.next();
				// Only instance methods declared on this class are checked, public or not; static
				// and inherited ones are not.
				MethodInfo[] mInfos = cls.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				for (int i = 0; i < mInfos.Length; i++)
				{
					RuntimeMethod mr = null;
					try
					{
						mr = new RuntimeMethod(mInfos[i], modeledClass, true, fFeedback);
					}
					catch (Exception e)
					{
						fFeedback.debug("Invalid Method name found [" + mInfos[i].Name + "],  cannot process for class -" + cls.FullName, e);
						// One unparseable method ends the check for the whole class with false.
						return false;
					}
					if (matcher.IMethodMatcher_matches(mr))
					{
						fFeedback.debug("Class[" + cls + "] will be re-defined because method level tracer changes for method["
							 + mInfos[i].Name + "] for flag[" + flag + "] were noticed.");
						return true;
					}
				}
			}
			return false;
		}
	}
}
