/*
 * Rewrites SQL text by running configured regex groups over it in order, and keeps those groups in
 * step with the agent's properties. The static constructor reads the fall-through flag and the
 * comma-separated group keys. It then fills five parallel static lists (pattern text, replace-all
 * flag, replacement format, case flag, compiled pattern), where index i belongs to the i-th key,
 * and registers a listener. On each property change the listener clears the lists, rebuilds them,
 * or compares them entry by entry and swaps in the ones that changed, holding fLock while it does
 * so. normalize reads the lists under the same lock and walks them by index.
 */
using com.melsabex.util;
using com.melsabex.util.properties;
using com.melsabex.introscope.agent.trace;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.dotnetglue.java.util.regex;

namespace com.melsabex.introscope.agent.extensions.sqlagent
{
    
    /// <summary>
    ///<para>
	///This class implements the ISqlNormalizer interface. Uses regular expressions to match and replace patterns in the input sql statement<br></br>
	///The following properties can be set for regular expression groups<br></br>
	///introscope.agent.sqlagent.normalizer.regex.keys : A comma separted list of groups to read the parameters for. (for example: C,R,U,D).<br></br>
	///introscope.agent.sqlagent.normalizer.regex.<em>groupname</em>.pattern: The regex pattern used for the input statement<br></br>
	///introscope.agent.sqlagent.normalizer.regex.<em>groupname</em>.replaceAll: true if all patterns are replaced else false (first one is replaced.Default value: false)<br></br>
	///introscope.agent.sqlagent.normalizer.regex.<em>groupname</em>.caseSensitive: if pattern is case sensitive else false.(Default value: false)
	///introscope.agent.sqlagent.normalizer.regex.<em>groupname</em>.replaceFormat: replace format to be used when the patten matches
	///</para>
    /// </summary>
	public class RegexSqlNormalizer : ISqlNormalizer
	{
		/// <summary>
		/// Group properties are named prefix + "." + key + "." + suffix. For example, key C gives
		/// introscope.agent.sqlagent.normalizer.regex.C.pattern.
		/// </summary>
		private const string fRegexGroupPrefix = "introscope.agent.sqlagent.normalizer.regex";
		
		private const string fRegexGroupKeys = "introscope.agent.sqlagent.normalizer.regex.keys";
		
		/// <summary>
		/// Defaults to false. When false, normalize stops after the first group that matches; when
		/// true, later groups keep running on the rewritten text.
		/// </summary>
		private const string fRegexMatchFallThrough = "introscope.agent.sqlagent.normalizer.regex.matchFallThrough";
		
		/// <summary>
		/// Read as a boolean that defaults to false. True compiles the pattern with no flags; false
		/// compiles it with CASE_INSENSITIVE.
		/// </summary>
		private const string fRegexCaseSensitiveSuffix = "caseSensitive";
		
		private const string fPatternMatchSuffix = "pattern";
		
		private const string fReplaceAllSuffix = "replaceAll";
		
		private const string fReplaceFormatSuffix = "replaceFormat";
		
		private const string fPropSeparator = ".";
		
		private static IAgent fAgent;
		
		private string fPatternRegex;
		
		private string fReplacementRegex;
		
		/// <summary>
		/// Entry i of this list and of the next four lists all describe the group at position i in
		/// fGroupKeys, so every writer must keep their indexes aligned.
		/// </summary>
		private static ListGlue fPatternMatchList = new ArrayListGlue();
		
		private static ListGlue fReplaceAllModeList = new ArrayListGlue();
		
		private static ListGlue fReplaceFormatList = new ArrayListGlue();
		
		private static ListGlue fIsMatchCaseSensitiveList = new ArrayListGlue();
		
		/// <summary>
		/// Holds a PatternGlue or null for each group. Null marks a missing or uncompilable
		/// pattern, and normalize skips that group.
		/// </summary>
		private static ListGlue fCompiledPatternList = new ArrayListGlue();
		
		private static bool fShouldMatchFallThrough = false;
		
		/// <summary>
		/// Holds the trimmed keys text. A blank value is stored as null, and null means no groups
		/// are configured.
		/// </summary>
		private static string fGroupKeys;
		
		/// <summary>
		/// Guards the list swaps and refills done by the listener and the fall-through flag, so
		/// that normalize reads them together.
		/// </summary>
		private static object fLock = new object();

		private static IConfigurationListener fListener;

        /// <summary>
        /// Runs once before first use. initializeProperties must come first because
        /// initializeRegexGroups reads the fGroupKeys it sets. The listener is registered last so
        /// that later property edits reach the lists.
        /// </summary>
        static RegexSqlNormalizer()
        {
            try
            {
                fAgent = com.melsabex.introscope.agent.AgentShim.getAgent();
                initializeProperties();
                initializeRegexGroups();

                fListener = new AnonymousClassIConfigurationListener();
                fAgent.addConfigurationListener(fListener);
            }
            catch (AgentNotAvailableException )
            {
                //we basically want to ignore this
            }
            catch (System.Exception e)
            {
                fAgent.IAgent_getModuleFeedback().info("Statement Normalizer Extension: an exception was thrown while initializing " + e.Message);
                fAgent.IAgent_getModuleFeedback().debug(e);
            }
        }
		
        /// <summary>
        /// Method to normalize the input sql using the regex patterns
        /// </summary>
        /// <param name="rawSql">The raw sql of the input request</param>
        /// <param name="maxLength">the cutoff length for normalized sql</param>
        /// <returns>Normalized sql of the input request</returns>
		public virtual string normalize(string rawSql, int maxLength)
		{
			// Local handles to the shared lists, so that the loop below never touches the static
			// fields after the lock is released.
			ListGlue patternMatchList, replaceAllModeList, replaceFormatList, isMatchCaseSensitiveList, compiledPatternList;
			bool shouldMatchFallThrough;
            bool replacedAny = false;
			
			// The Clone of each list and the flag are read inside one lock. A listener swap
			// running at the same time therefore cannot pair, say, a new pattern list with an old
			// format list.
			lock (fLock)
			{
				patternMatchList = (ArrayListGlue) ((ArrayListGlue) fPatternMatchList).Clone();
				replaceAllModeList = (ArrayListGlue) ((ArrayListGlue) fReplaceAllModeList).Clone();
				replaceFormatList = (ArrayListGlue) ((ArrayListGlue) fReplaceFormatList).Clone();
				isMatchCaseSensitiveList = (ArrayListGlue) ((ArrayListGlue) fIsMatchCaseSensitiveList).Clone();
				compiledPatternList = (ArrayListGlue) ((ArrayListGlue) fCompiledPatternList).Clone();
				shouldMatchFallThrough = fShouldMatchFallThrough;
			}
			
			string currentPatternRegex = null;
			string currentReplacementRegex = null;
			// Groups are tried in key order, and each rewrite feeds the next group when
			// fall-through is on. Example: with keys C,R where both match and fall-through is
			// false, only C's rewrite is applied.
			for (int i = 0; i < patternMatchList.size(); i++)
			{
                try
                {
                    com.melsabex.dotnetglue.java.util.regex.PatternGlue compiledPattern = (com.melsabex.dotnetglue.java.util.regex.PatternGlue)((AbstractListGlue)compiledPatternList).getValue(i);
                    currentPatternRegex = (string)((AbstractListGlue)patternMatchList).getValue(i);
                    currentReplacementRegex = (string)((AbstractListGlue)replaceFormatList).getValue(i);
                    // A null compiled pattern (missing or bad pattern) or a missing replacement
                    // format skips this group without counting as a match.
                    if (compiledPattern == null || currentReplacementRegex == null)
                    {
                        continue;
                    }
                    com.melsabex.dotnetglue.java.util.regex.MatcherGlue matcherToEval = compiledPattern.matcher(rawSql);
                    if (matcherToEval.find())
                    {
                        // A replace-all value of true rewrites every match in the text; false
                        // rewrites only the first match.
                        if (((BooleanGlue)((AbstractListGlue)replaceAllModeList).getValue(i)).booleanValue())
                        {
                            rawSql = matcherToEval.replaceAll(currentReplacementRegex);
                        }
                        else
                        {
                            rawSql = matcherToEval.replaceFirst(currentReplacementRegex);
                        }
                        replacedAny = true;
                        if (!shouldMatchFallThrough)
                        {
                            break;
                        }
                    }
                }
                catch (System.Exception e)
                {
                    fAgent.IAgent_getModuleFeedback().error("RegexSqlNormalizer: exception was thrown for the pattern " + currentPatternRegex + " and replace format " + currentReplacementRegex + ", check the syntax. Pattern will be ignored");
                    fAgent.IAgent_getModuleFeedback().debug(e);
                }
			}
			// Null, not the input text, is returned when no group changed the text.
			if (!replacedAny)
			{
				fAgent.IAgent_getModuleFeedback().debug("RegexSqlNormalizer: none of the configured regex patterns matched for input sql " + rawSql);
				return null;
			}

			// Truncation happens only after a match. For example, a 14-character result with
			// maxLength 10 keeps its first 10 characters.
			if (rawSql.Length > maxLength)
			{
				rawSql = rawSql.Substring(0, (maxLength) - (0));
			}
			
			return rawSql;
		}
		
        /// <summary>
        /// Method to initilize the metadata sturcture with the top level properties
        /// </summary>
        ///	 <returns>void</returns>
		private static void  initializeProperties()
		{
			// Both values default when unset: fall-through to false, and the keys to null. The
			// blank-to-null step below lets later checks test only for null.
			fShouldMatchFallThrough = fAgent.IAgent_getIndexedProperties().getBooleanProperty(fRegexMatchFallThrough, false);			
			fGroupKeys = fAgent.IAgent_getIndexedProperties().getTrimmedProperty(fRegexGroupKeys);
			if (fGroupKeys != null && fGroupKeys.Length == 0)
			{
				fGroupKeys = null;
			}
			
			if (fGroupKeys == null)
			{
				fAgent.IAgent_getModuleFeedback().warn("Statement Normalizer Extension: value of property introscope.agent.sqlagent.normalizer.regex.keys was not set ");
			}
		}
		
        /// <summary>
        /// Method to initiallize the metadata structure to empty when the property regex keys is removed
        /// or it is changed to null
        /// </summary>
        /// <returns>void</returns>
		private static void  reInitializeLists()
		{
			// Assigns fresh empty lists instead of clearing the old ones, so any list object
			// already taken elsewhere keeps its contents.
			fPatternMatchList = new ArrayListGlue();
			fReplaceAllModeList = new ArrayListGlue();
			fReplaceFormatList = new ArrayListGlue();
			fIsMatchCaseSensitiveList = new ArrayListGlue();
			fCompiledPatternList = new ArrayListGlue();
		}
		
        /// <summary>
        /// Method to evaluate the changes on the properties and take appropriate action
        /// </summary>
        ///	 <returns>void</returns>
		private static void  reEvaluateRegexLists(System.String groupKeys, com.melsabex.util.properties.IndexedProperties props)
		{
			// A full new set of lists is built for every key. Each new list replaces its static
			// counterpart only when some entry differs from the current entry at the same index.
			ListGlue patternMatchList = new ArrayListGlue();
			ListGlue replaceAllModeList = new ArrayListGlue();
			ListGlue replaceFormatList = new ArrayListGlue();
			ListGlue isMatchCaseSensitiveList = new ArrayListGlue();
			ListGlue compiledPatternList = new ArrayListGlue();
			
			//set the change flags to false
			bool patternMatchListChanged = false;
			bool replaceAllModeListChanged = false;
			bool replaceFormatListChanged = false;
			bool isMatchCasesensitiveListChanged = false;
			
			
			// The listener calls this only when the keys text is unchanged, so index i here lines
			// up with index i of the existing static lists.
			if (groupKeys != null && groupKeys.Length > 0)
			{
				System.String[] entries = groupKeys.Split(new char[]{','});
				for (int i = 0; i < entries.Length; i++)
				{
					string regexGroupPrefix = fRegexGroupPrefix + fPropSeparator + entries[i].Trim();
					
					string patternMatchSuffix = regexGroupPrefix + fPropSeparator + fPatternMatchSuffix;
					
					string replaceAllSuffix = regexGroupPrefix + fPropSeparator + fReplaceAllSuffix;
					
					string replaceFormatSuffix = regexGroupPrefix + fPropSeparator + fReplaceFormatSuffix;

					string ignoreCaseSuffix = regexGroupPrefix + fPropSeparator + fRegexCaseSensitiveSuffix;


					string tempPatternMatch = props.getTrimmedProperty(patternMatchSuffix);
					if (tempPatternMatch != null && tempPatternMatch.Length == 0)
					{
						tempPatternMatch = null;
					}
					// A missing pattern counts as a change only if the stored entry at i was set.
					// Either way, the new list records null at i.
					if (tempPatternMatch == null)
					{
						if (!(fPatternMatchList.getValue(i) == null))
						{							
							fAgent.IAgent_getModuleFeedback().info("Statement Normalizer Extension: value of property " + patternMatchSuffix + " has changed");
							fAgent.IAgent_getModuleFeedback().warn("Statement Normalizer Extension: value for the property " + patternMatchSuffix + " was not set. This is a non-optional property when the regex key is set");
							patternMatchListChanged = true;
						}
					}
					else if (!tempPatternMatch.Equals((System.String) fPatternMatchList.getValue(i)))
					{
						fAgent.IAgent_getModuleFeedback().info("Statement Normalizer Extension: value of property " + patternMatchSuffix + " has changed");
						patternMatchListChanged = true;
					}
					
					string tempReplaceFormat = props.getTrimmedProperty(replaceFormatSuffix);
					if (tempReplaceFormat != null && tempReplaceFormat.Length == 0)
					{
						tempReplaceFormat = null;
					}
					if (tempReplaceFormat == null)
					{
						if (!(fReplaceFormatList.getValue(i) == null))
						{
							fAgent.IAgent_getModuleFeedback().info("Statement Normalizer Extension: value of property " + replaceFormatSuffix + " has changed");
							fAgent.IAgent_getModuleFeedback().warn("Statement Normalizer Extension: value for the property " + replaceFormatSuffix + " was not set. This is a non-optional property when the regex key is set");
							replaceFormatListChanged = true;
						}
					}
					else if (!tempReplaceFormat.Equals((System.String) fReplaceFormatList.getValue(i)))
					{
						fAgent.IAgent_getModuleFeedback().info("Statement Normalizer Extension: value of property " + replaceFormatSuffix + " has changed");
						replaceFormatListChanged = true;
					}
					
					// Both flags default to false when the property is absent or unset.
					bool tempReplaceAllMode = props.getBooleanProperty(replaceAllSuffix, false);
					bool tempIsMatchCaseSenstive = props.getBooleanProperty(ignoreCaseSuffix, false);
					if (tempReplaceAllMode != ((BooleanGlue) fReplaceAllModeList.getValue(i)).booleanValue())
					{
						fAgent.IAgent_getModuleFeedback().info("Statement Normalizer Extension: value of property " + replaceAllSuffix + " has changed");
						replaceAllModeListChanged = true;
					}
					if (tempIsMatchCaseSenstive != ((BooleanGlue) fIsMatchCaseSensitiveList.getValue(i)).booleanValue())
					{
						fAgent.IAgent_getModuleFeedback().info("Statement Normalizer Extension: value of property " + ignoreCaseSuffix + " has changed");
						isMatchCasesensitiveListChanged = true;
					}
					patternMatchList.add(i, tempPatternMatch);
					
                    replaceAllModeList.add(i, new BooleanGlue(props.getBooleanProperty(replaceAllSuffix, false)));
					
					replaceFormatList.add(i, tempReplaceFormat);
					
                    isMatchCaseSensitiveList.add(i, new BooleanGlue(props.getBooleanProperty(ignoreCaseSuffix, false)));

                    // The new case flag is used once any case change has been seen, and the stored
                    // flag otherwise. Because the change flag stays true after it is first set,
                    // every later key also uses its new value.
                    bool tempCaseMatch;
					if (isMatchCasesensitiveListChanged)
					{
						tempCaseMatch = ((BooleanGlue) isMatchCaseSensitiveList.getValue(i)).booleanValue();
					}
					else
					{
						tempCaseMatch = ((BooleanGlue) fIsMatchCaseSensitiveList.getValue(i)).booleanValue();
					}
					// The pattern is compiled again for every key, even when nothing changed. The
					// result is kept only if the compiled list is swapped in below.
					if (tempPatternMatch != null)
					{
                        com.melsabex.dotnetglue.java.util.regex.PatternGlue temp = null;
                        try
                        {
                            if (tempCaseMatch)
                            {
                                temp = com.melsabex.dotnetglue.java.util.regex.PatternGlue.compile(tempPatternMatch);
                            }
                            else
                            {
                                temp = com.melsabex.dotnetglue.java.util.regex.PatternGlue.compile(tempPatternMatch, com.melsabex.dotnetglue.java.util.regex.PatternGlue.CASE_INSENSITIVE);
                            }

                            compiledPatternList.add(i, temp);
                        }
                        catch (com.melsabex.dotnetglue.java.util.regex.PatternSyntaxExceptionGlue e)
                        {
                            fAgent.IAgent_getModuleFeedback().error("RegexSqlNormalizer: PatternSyntaxException was thrown for " + tempPatternMatch + ", check your syntax. Pattern will be ignored");
                            fAgent.IAgent_getModuleFeedback().debug(e);
                            compiledPatternList.add(i, null);
                        }
					}
					else
					{
						compiledPatternList.add(i, null);
					}
				}
				
				#region Change Notifications
				
				// The compiled list is swapped in when either the patterns or the case flags
				// changed, since both feed compilation. A change only to the format or replace-all
				// setting keeps the existing compiled patterns.
				if (patternMatchListChanged)
				{
					fPatternMatchList = patternMatchList;
					//If the pattern or case sensitivity has changed then the compiled patterns have to be recalculated
					fCompiledPatternList = compiledPatternList;
				}
				
				if (replaceFormatListChanged)
				{
					fReplaceFormatList = replaceFormatList;
				}
				
				if (replaceAllModeListChanged)
				{
					fReplaceAllModeList = replaceAllModeList;
				}
				
				if (isMatchCasesensitiveListChanged)
				{
					fIsMatchCaseSensitiveList = isMatchCaseSensitiveList;
					
					//If the pattern or case sensitivity has changed then the compiled patterns have to be recalculated
					fCompiledPatternList = compiledPatternList;
				}
				#endregion
			}
		}
		
        /// <summary>
        /// Method to initilize the metadata sturcture with the property values under the group keys
        /// </summary>
        ///	 <returns>void</returns>
		private static void  initializeRegexGroups()
		{
			// Entries are inserted at index i into the static lists, so this method relies on
			// those lists starting empty: in the static constructor, or after reInitializeLists in
			// the listener. It reads the agent's indexed properties, not the props passed to the
			// listener.
			System.String groupKeys = fGroupKeys;
			if (groupKeys != null && groupKeys.Length > 0)
			{
				// Keys are split on commas and each key is trimmed. For example, "C, R" gives
				// group C at index 0 and group R at index 1.
				System.String[] entries = groupKeys.Split(new char[]{ ',' });
				for (int i = 0; i < entries.Length; i++)
				{
					string regexPrefix = fRegexGroupPrefix + fPropSeparator + entries[i].Trim();
					
					string patternMatchSuffix = regexPrefix + fPropSeparator + fPatternMatchSuffix;
					
					string replaceAllSuffix = regexPrefix + fPropSeparator + fReplaceAllSuffix;
					
					string replaceFormatSuffix = regexPrefix + fPropSeparator + fReplaceFormatSuffix;
					
					string ignoreCaseSuffix = regexPrefix + fPropSeparator + fRegexCaseSensitiveSuffix;

					string tempPatternMatch = fAgent.IAgent_getIndexedProperties().getTrimmedProperty(patternMatchSuffix);
					
					string tempReplaceFormat = fAgent.IAgent_getIndexedProperties().getTrimmedProperty(replaceFormatSuffix);
					
					if (tempPatternMatch != null && tempPatternMatch.Length == 0)
					{
						tempPatternMatch = null;
					}
					
					if (tempReplaceFormat != null && tempReplaceFormat.Length == 0)
					{
						tempReplaceFormat = null;
					}
					
					fPatternMatchList.add(i, tempPatternMatch);
					
                    fReplaceAllModeList.add(i, new BooleanGlue(fAgent.IAgent_getIndexedProperties().getBooleanProperty(replaceAllSuffix, false)));
					
					fReplaceFormatList.add(i, tempReplaceFormat);

                    fIsMatchCaseSensitiveList.add(i, new BooleanGlue(fAgent.IAgent_getIndexedProperties().getBooleanProperty(ignoreCaseSuffix, false)));

                    // A missing pattern still gets a null compiled entry, which keeps the five
                    // lists aligned by index.
                    if (tempPatternMatch == null)
                    {
                        fAgent.IAgent_getModuleFeedback().warn("Statement Normalizer Extension: value for the property " + patternMatchSuffix + " was not set. This is a non-optional property when the regex key is set");
                        fCompiledPatternList.add(i, null);
                    }
                    else
                    {
                        // adding the pattern for usage later
                        bool tempPatternMatchIgnoreCase = ((BooleanGlue)fIsMatchCaseSensitiveList.getValue(i)).booleanValue();
                        com.melsabex.dotnetglue.java.util.regex.PatternGlue temp = null;
                        try
                        {
                            if (tempPatternMatchIgnoreCase)
                            {
                                temp = com.melsabex.dotnetglue.java.util.regex.PatternGlue.compile(tempPatternMatch);
                            }
                            else
                            {
                                temp = com.melsabex.dotnetglue.java.util.regex.PatternGlue.compile(tempPatternMatch, com.melsabex.dotnetglue.java.util.regex.PatternGlue.CASE_INSENSITIVE);
                            }

                            fCompiledPatternList.add(i, temp);
                        }
                        catch (com.melsabex.dotnetglue.java.util.regex.PatternSyntaxExceptionGlue e)
                        {
                            fAgent.IAgent_getModuleFeedback().error("RegexSqlNormalizer: PatternSyntaxException was thrown for " + tempPatternMatch + ", check your syntax. Pattern will be ignored");
                            fAgent.IAgent_getModuleFeedback().debug(e);
                            fCompiledPatternList.add(i, null);
                        }
                    }


                    // A missing format only raises a warning here. Its null entry makes normalize
                    // skip the group.
                    if (tempReplaceFormat == null)
                    {
                        fAgent.IAgent_getModuleFeedback().warn("Statement Normalizer Extension: value for the property " + replaceFormatSuffix + " was not set. This is a non-optional property when the regex key is set");
                    }
				}
			}

            
        }
		
		/// <summary>
		/// Receives property updates from the agent and applies them to the static settings,
		/// holding fLock for each write.
		/// </summary>
		class AnonymousClassIConfigurationListener : IConfigurationListener
		{
            public virtual void  onChange(IndexedProperties props)
			{
				// The fall-through flag is compared outside the lock and written inside it.
				// normalize picks up the new value on its next call.
				bool shouldMatchFallThrough = props.getBooleanProperty(fRegexMatchFallThrough, false);
				if (shouldMatchFallThrough != RegexSqlNormalizer.fShouldMatchFallThrough)
				{
					lock (fLock)
					{
						fShouldMatchFallThrough = shouldMatchFallThrough;
					}
					fAgent.IAgent_getModuleFeedback().info("Statement Normalizer Extension: value of property " + fRegexMatchFallThrough + " has changed ");
				}
				
				System.String groupKeys = props.getTrimmedProperty(fRegexGroupKeys);
				if (groupKeys != null && groupKeys.Length == 0)
				{
					groupKeys = null;
				}
				
				// The keys were removed, so every list is reset to empty and normalize returns
				// null until keys are set again.
				if (groupKeys == null  && RegexSqlNormalizer.fGroupKeys != null)
				{
					lock (fLock)
					{
						RegexSqlNormalizer.fGroupKeys = groupKeys;
						//reset the lists if the regexgroup keys have been set to null
						reInitializeLists();
					}
					fAgent.IAgent_getModuleFeedback().info("Statement Normalizer Extension: value of property " + fRegexGroupKeys + " has changed ");
					fAgent.IAgent_getModuleFeedback().warn("Statement Normalizer Extension: value of property " + fRegexGroupKeys + " was not set ");
				}
				else if (groupKeys != null && RegexSqlNormalizer.fGroupKeys == null)
				{
					// The keys are newly set, so the lists are rebuilt from scratch using the
					// current group properties.
					lock (fLock)
					{
						RegexSqlNormalizer.fGroupKeys = groupKeys;
						//Re-initialize the lists since the properties have changed
						reInitializeLists();
						//populate the list based on the current new properties
						initializeRegexGroups();
					}
					fAgent.IAgent_getModuleFeedback().info("Statement Normalizer Extension: value of property " + fRegexGroupKeys + " has changed ");
				}
				else if (groupKeys != null && RegexSqlNormalizer.fGroupKeys != null)
				{
					// The keys are compared as exact strings, so changing "C,R" to "C, R" counts
					// as a change and triggers a full rebuild.
					if (!groupKeys.Equals(RegexSqlNormalizer.fGroupKeys))
					{
						lock (fLock)
						{
							RegexSqlNormalizer.fGroupKeys = groupKeys;
							//Re-initialize the lists since the properties have changed
							reInitializeLists();
							//populate the list based on the current new properties
							initializeRegexGroups();
						}
						fAgent.IAgent_getModuleFeedback().info("Statement Normalizer Extension: value of property " + fRegexGroupKeys + " has changed ");
					}
					else
					{
						//value of group keys has remained the same. Have to check if any of the properties have been updated
						lock (fLock)
						{
							// The keys text is unchanged, so each group is checked for edited
							// properties, and only the lists that differ are replaced.
							reEvaluateRegexLists(groupKeys, props);
						}
					}
				}
			}
		}
    }
}
