/*
 * Compares two compiler settings to decide which loaded classes must be redefined. The constructor
 * turns each settings object into a map from flag name to FlagMatcher. It then fills three
 * collections in order: flags whose class-level matching changed, the flags among those whose
 * enabled state flipped, and, per flag, the method matchers that were added or removed.
 * doesClassNeedRedefine reads only these precomputed collections and the two maps. It checks a
 * class first against class-level changes and then against method-level ones.
 */
using System;
using com.melsabex.diagnos.cmp.directives;
using com.melsabex.diagnos.cmp.methodmatcher;
using com.melsabex.dotnetglue.java.util;
using IModuleFeedbackChannel = com.melsabex.util.feedback.IModuleFeedbackChannel;
using IModeledClass = com.melsabex.util.classfile.IModeledClass;
using InvalidClassNameException = com.melsabex.util.classfile.InvalidClassNameException;
using IClassName = com.melsabex.util.classfile.IClassName;
using ClassName = com.melsabex.util.classfile.dotnet.ClassName;
using MethodName = com.melsabex.util.classfile.dotnet.MethodName;
namespace com.melsabex.introscope.autoprobe.dynamic
{
	public class SettingsDiff
	{
		private MapGlue previousFlagMatcherMap;
		private MapGlue currentFlagMatcherMap;
		/// <summary>
		/// Holds flags present in only one of the settings, plus shared flags whose FlagMatcher is
		/// no longer equal.
		/// </summary>
		private SetGlue fChangedClassLevelFlags = new HashSetGlue();

		/// <summary>
		/// Holds shared flags whose enabled state differs between the two settings; it is always a
		/// subset of fChangedClassLevelFlags.
		/// </summary>
		private SetGlue fToggledFlags = new HashSetGlue();

		/// <summary>
		/// Maps a flag name to the set of method matchers added or removed for it; only non-empty
		/// sets are stored.
		/// </summary>
		private MapGlue fChangedMethodLevelSettings = new HashMapGlue();

		private IModuleFeedbackChannel fFeedback;

		public SettingsDiff(DGCompilerSettings previousSettings, DGCompilerSettings currentSettings, IModuleFeedbackChannel feedback)
		{
			fFeedback = feedback;
			previousFlagMatcherMap = Util.getFlagMatcherMap(previousSettings);
			currentFlagMatcherMap = Util.getFlagMatcherMap(currentSettings);

			markChangedClassLevelSettings();
			markChangedMethodLevelSettings();
		}

		private void markChangedClassLevelSettings()
		{
			// The key sets are copied before removeAll and retainAll so the two maps stay
			// untouched. With previous keys {A,B} and current keys {B,C}, C and A are marked as
			// changed and only B is compared by matcher.
			SetGlue prevExtraKeys = Util.getClonedKeySet(previousFlagMatcherMap);
			SetGlue currExtraKeys = Util.getClonedKeySet(currentFlagMatcherMap);
			currExtraKeys.removeAll(previousFlagMatcherMap.keySet());
			prevExtraKeys.removeAll(currentFlagMatcherMap.keySet());

			fChangedClassLevelFlags.addAll(currExtraKeys);
			fChangedClassLevelFlags.addAll(prevExtraKeys);

			SetGlue intersectingKeys = Util.getClonedKeySet(previousFlagMatcherMap);
			intersectingKeys.retainAll(currentFlagMatcherMap.keySet());

			IteratorGlue iterator = intersectingKeys.iterator();
			while (iterator.hasNext())
			{
				System.String flag = (String) iterator.next();
				FlagMatcher prevFlagMatcher = (FlagMatcher) previousFlagMatcherMap.getValue(flag);
				FlagMatcher currFlagMatcher = (FlagMatcher) currentFlagMatcherMap.getValue(flag);
				if (!prevFlagMatcher.Equals(currFlagMatcher))
				{
					if (prevFlagMatcher.isEnabled() != currFlagMatcher.isEnabled())
					{
						fToggledFlags.add(flag);
					}
					fChangedClassLevelFlags.add(flag);
				}
			}
			fFeedback.debug("Changed Class level flags ");
		}

		private void markChangedMethodLevelSettings()
		{
			// Only flags in the previous map are walked, and a flag missing from the current map
			// is skipped. A flag that exists on one side alone is covered by the class-level set
			// instead.
			IteratorGlue iterator = previousFlagMatcherMap.keySet().iterator();
			while (iterator.hasNext())
			{
				System.String flag = (String) iterator.next();
				FlagMatcher prevFlagMatcher = (FlagMatcher) previousFlagMatcherMap.getValue(flag);
				FlagMatcher currFlagMatcher = (FlagMatcher) currentFlagMatcherMap.getValue(flag);
				if (currFlagMatcher != null)
				{
					SetGlue changedMethodTracers = Util.generateChangedMethodMatcherSet(prevFlagMatcher, currFlagMatcher, flag.Equals("NULLTracerGroup"));
					if (!changedMethodTracers.isEmpty())
					{
						fChangedMethodLevelSettings.put(flag, changedMethodTracers);
					}
				}
			}
			fFeedback.debug("Changed Method level flags ");
		}

		public virtual bool haveMethodLevelSettingsChangedForFlag(System.String flag)
		{
			return fChangedMethodLevelSettings.containsKey(flag);
		}

		private SetGlue getChangedMethodTracers(System.String flag)
		{
			return (SetGlue) fChangedMethodLevelSettings.getValue(flag);
		}

		public virtual bool doesClassNeedRedefine(Type cls)
		{
			try
			{
				if (haveInstrumentableSettingsChanged(cls))
				{
					return true;
				}
			}
			catch (System.Exception e)
			{
				// Any failure while modelling the class or its methods is logged and treated as no
				// redefinition needed.
				fFeedback.debug("Invalid Class Name/Method Name for class[" + cls.FullName + "],cannot process", e);
			}
			return false;
		}

		private bool haveInstrumentableSettingsChanged(Type cls)
		{
			IModeledClass modeledClass = null;
			try
			{
				// Building the model with its class name lets the class matchers test this type;
				// an invalid name ends the check with false.
				modeledClass = new RuntimeModeledClass(cls, true, fFeedback);
			}
			catch (InvalidClassNameException e)
			{
				fFeedback.debug("Invalid Class Name found, cannot process[" + cls.FullName + "]", e);
				return false;
			}
			IteratorGlue iter = fChangedClassLevelFlags.iterator();
			while (iter.hasNext())
			{
				System.String flag = (String) iter.next();
				FlagMatcher previousFlagMatcher = (FlagMatcher) previousFlagMatcherMap.getValue(flag);
				FlagMatcher currentFlagMatcher = (FlagMatcher) currentFlagMatcherMap.getValue(flag);

				int match = Util.getMatchForFlag(flag, previousFlagMatcher, currentFlagMatcher, modeledClass);
				if (fFeedback.isDebugEnabled())
				{
					fFeedback.debug("match state for class ->" + cls.FullName + "-" + match);
				}
				// MATCHES_CURRENT or MATCHES_PREVIOUS means the class entered or left the flag's
				// class matcher, which on its own forces redefinition. When both sides match, only
				// a toggled flag counts.
				if (match == MatchState_Fields.MATCHES_CURRENT || match == MatchState_Fields.MATCHES_PREVIOUS)
				{
					fFeedback.debug("Class[" + cls.FullName + "] will be re-defined because it was added/removed to flag [" + flag + "].");
					return true;
				}
				else if (match == MatchState_Fields.MATCHES_BOTH)
				{
					if (fToggledFlags.contains(flag))
					{
						fFeedback.debug("Class[" + cls.FullName + "] will be re-defined because the flag [" + flag + "]  was toggled.");
						return true;
					}
				}
			}
			IteratorGlue flagIterator = fChangedMethodLevelSettings.keySet().iterator();
			while (flagIterator.hasNext())
			{
				System.String flag = (String) flagIterator.next();
				// Flags already examined in the first loop are skipped. For the rest, method-level
				// changes matter only when the class matches the flag in both settings.
				if (!fChangedClassLevelFlags.contains(flag))
				{
					FlagMatcher previousFlagMatcher = (FlagMatcher) previousFlagMatcherMap.getValue(flag);
					FlagMatcher currentFlagMatcher = (FlagMatcher) currentFlagMatcherMap.getValue(flag);

					int match = Util.getMatchForFlag(flag, previousFlagMatcher, currentFlagMatcher, modeledClass);
					if (match == MatchState_Fields.MATCHES_BOTH)
					{
						if (haveMethodLevelSettingsChangedForClass(cls, modeledClass, flag))
						{
							return true;
						}
					}
				}
			}
			return false;
		}


		private bool haveMethodLevelSettingsChangedForClass(Type cls, IModeledClass modeledClass, System.String flag)
		{
			SetGlue methodMatchers = getChangedMethodTracers(flag);
			IteratorGlue iter = methodMatchers.iterator();
			while (iter.hasNext())
			{
				IMethodMatcher methodMatcher = (IMethodMatcher) iter.next();
				// These binding flags select only methods declared by this type itself, public and
				// non-public, instance only; static and inherited methods are left out.
				System.Reflection.MethodInfo[] methods = cls.GetMethods(System.Reflection.BindingFlags.DeclaredOnly | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);

				for (int i = 0; i < methods.Length; i++)
				{
					RuntimeMethod runtimeMethod = null;
					try
					{
						runtimeMethod = new RuntimeMethod(methods[i], modeledClass, true, fFeedback);
					}
					catch (System.Exception e)
					{
						fFeedback.debug("Invalid Method name found [" + methods[i].Name + "],  cannot process for class -" + cls.FullName, e);
						// One method that cannot be wrapped ends the whole check with false, even
						// if other methods would have matched.
						return false;
					}
					if (methodMatcher.IMethodMatcher_matches(runtimeMethod))
					{
						fFeedback.debug("Class[" + cls + "] will be re-defined because method level tracer changes for method[" + methods[i].Name + "] for flag[" + flag + "] were noticed.");
						return true;
					}
				}
			}
			return false;
		}
	}
}
