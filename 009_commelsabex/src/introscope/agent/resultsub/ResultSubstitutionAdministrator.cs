namespace com.melsabex.introscope.agent.resultsub
{
	
	using MethodGlue = com.melsabex.dotnetglue.java.lang.reflect.MethodGlue;
	using ThreadLocalGlue = com.melsabex.dotnetglue.java.lang.ThreadLocalGlue;
	using CollectionsGlue = com.melsabex.dotnetglue.java.util.CollectionsGlue;
	using MapGlue = com.melsabex.dotnetglue.java.util.MapGlue;
	using HashMapGlue = com.melsabex.dotnetglue.java.util.HashMapGlue;
	using @extension = com.melsabex.introscope.agent.extension;
	using ExtensionUtilities = com.melsabex.util.extension.ExtensionUtilities;
	using IPlugin = com.melsabex.util.extension.IPlugin;
	using Module = com.melsabex.util.feedback.Module;
	
	/// <summary>*
	/// * Provides result substitution functionality
	/// 
	/// </summary>
    public sealed class ResultSubstitutionAdministrator
	{
		
		// Substitution methods take the traced object and the original result,
		// both typed as Object.
		private static readonly System.Type[] kSignature = new System.Type[]{typeof(System.Object), typeof(System.Object)};

		/// <summary>
		/// Cached in the per-thread maps for names with no substituter, so a miss is not looked up
		/// in the synchronized map again.
		/// </summary>
		private static readonly System.Object kSentinelNullObject = new System.Object();

		private static readonly com.melsabex.util.feedback.Module sModule = new com.melsabex.util.feedback.Module("ResultSubstitutionAdministrator");
		
		/// <summary>* "static" map ... shared as global across all threads (and all instances)
		/// *
		/// For every distinct substituterName in substituterMap, there is an entry for that same substituterName in
		/// every HashMap local to each thread. Each value is either
		/// null (NOT FOUND) or a direct reference to the corresponding Method in the substituterMap.
		/// </summary>
		private com.melsabex.dotnetglue.java.util.MapGlue substituterMap;
		
		/// <summary>** Configure loaded result substitution plugins
		/// **
		/// 
		/// </summary>
		/// <param name="agent">- the agent</param>
		private void  loadResultSubstitutionPlugins(IAgent agent)
		{
			extension.ExtensionAdministrator ExtensionAdministrator = agent.IAgent_getExtensionAdministrator();
			IPlugin[] plugins = ExtensionAdministrator.getAgentPluginsByType(kResultSubstitutionType);
			// Each plugin is loaded on its own, so one bad plugin is logged and the rest still
			// load.
			if (plugins != null)
			{
				for (int i = 0; i < plugins.Length; i++)
				{
					try
					{
						System.Type rsubstituter = ExtensionUtilities.loadEntryPointClass(feed, agent.IAgent_getStringLocalizer(), plugins[i]);

                        // The method must take exactly two Object parameters (traced object,
                        // original result) and is invoked static, with a null target.
                        System.Reflection.MethodInfo rsmethod = com.melsabex.dotnetglue.java.lang.ClassGlue.getMethod(rsubstituter, kResultSubstitutionMethod, kSignature);
						bool iErr = false;
						if (rsmethod != null)
						{
							// confirm correct return type
							System.Type returnType = rsmethod.ReturnType;
							// Only an exact Object return type is accepted; a narrower type is
							// rejected.
							if ((typeof(System.Object).Equals(returnType)))
							{
								substituterMap.put(plugins[i].IPlugin_getName(), rsmethod);
								// Despite its name, iErr true means success here.
								iErr = true;
							}
						}
						if (!iErr)
						{
							// This message speaks of a single parameter, while the lookup requires
							// two.
							feed.error(sModule, "Result substitution class " + rsubstituter.FullName + " does not implement the required method substituteResult (must have a single java.lang.Object parameter, and must return a java.lang.Object)");
						}
					}
					catch (System.Threading.ThreadAbortException e)
					{
						throw e;
					}
					catch (System.Exception t)
					{
						try
						{
							feed.error(sModule, "An error occurred while trying to load result substituter plugin " + plugins[i].IPlugin_getName());
							feed.debug(sModule, "", t);
						}
						catch (System.Threading.ThreadAbortException e)
						{
							throw e;
						}
						catch (System.Exception)
						{
						}
					}
				}
			}
		}
		private const System.String kResultSubstitutionType = "resultsubstituter";
		private const System.String kResultSubstitutionMethod = "substituteResult";
		
		/// <summary>* A HashMap unique to each thread... to keep the retrieval of indexed Methods
		/// * unsynchronized (and faster)
		/// </summary>
		private static readonly ThreadLocalGlue localMaps = new AnonymousClassThreadLocal();
		/// <summary>
		/// Each thread gets its own map lazily, so lookups read the cache without taking the global
		/// lock.
		/// </summary>
		internal class AnonymousClassThreadLocal : ThreadLocalGlue
		{
			protected override System.Object initialValue()
			{
				return new HashMapGlue();
			}
		}
		/// <summary>* Result substitution plugin ctor
		/// *
		/// </summary>
		/// <param name="agent">* </param>
		public ResultSubstitutionAdministrator(IAgent agent)
		{
			this.agent = agent;
			feed = agent.IAgent_getModuleFeedback();
			// Plugins are loaded before the constructor returns, so the global map is filled
			// before any substituteResult call.
			substituterMap = CollectionsGlue.synchronizedMap(new HashMapGlue());
			loadResultSubstitutionPlugins(agent);
		}
		
		private IAgent agent = null;
		private com.melsabex.util.feedback.IModuleFeedbackChannel feed = null;
		
		
		/// <summary>* substituteResult
		/// *
		/// </summary>
		/// <param name="sampleTracedObject">- the sample traced object that is the original "this"</param>
		/// <param name="origResult">- original return from the instrumented method (or value calculated by method delegation)</param>
		/// <param name="substituterName">* the name of the plugin to use
		/// *
		/// </param>
		/// <returns> either the original (unchanged) method return value, OR the return value provided by a result substituter plugin.
		/// </returns>
		
		public System.Object substituteResult(System.Object sampleTracedObject, System.Object origResult, System.String substituterName)
		{

            // PERFORMANCE NOTE (Important!):
            //  This method has been written and optimized with performance in mind.
            //  Especially for the cached local map case (when it finds something), this code must remain fast.
            //  Please be careful - don't do anything that will slow this down significantly.

            System.Object returnValue = origResult;
			// A null result covers both an unknown name and a plugin rejected at load time.
			System.Reflection.MethodInfo rsmethod = getEntry(substituterName);
			if (rsmethod == null)
			{
				feed.error(sModule, "No match for result substituter name " + substituterName);
			}
			else
			{
				// invoke
				try
				{
                    System.Object[] args = new System.Object[]{sampleTracedObject, origResult};

                    // If the substituter throws, returnValue stays the original result, so the
                    // traced method's value passes through unchanged.
                    returnValue = com.melsabex.dotnetglue.java.lang.reflect.MethodGlue.invoke(rsmethod, null, args);
                }
                catch (System.Threading.ThreadAbortException e)
                {
                    throw e;
                }
                catch(System.Exception t)
				{
					try
					{
						feed.error(sModule, "An error occurred in a result substitution method");
						feed.debug(sModule, "", t);
					}
					catch (System.Threading.ThreadAbortException e)
					{
						throw e;
					}
					catch (System.Exception)
					{
					}
				}
			}
			return returnValue;
		}
		
		
		/// <summary>* getEntry
		/// *
		/// </summary>
		/// <param name="substituterName">** Get the Method from the appropriate map ... if Method is found in the local map, return that value (Method or null) immediately.
		/// * If Method is not found in the local map, then check the global (substituterMap) next and store its value in the local
		/// * map and return it.
		/// *
		/// 
		/// </param>
		private System.Reflection.MethodInfo getEntry(System.String substituterName)
		{
            // PERFORMANCE NOTE (Important!):
            //  This method has been written and optimized with performance in mind.
            //  Especially for the cached local map case (when it finds something), this code must remain fast.
            //  Please be careful - don't do anything that will slow this down significantly.
            System.Reflection.MethodInfo result = null;
			MapGlue lmap = (MapGlue)com.melsabex.introscope.agent.resultsub.ResultSubstitutionAdministrator.localMaps.getValue();
			// Null here means the name is not cached yet; a cached miss is the sentinel object,
			// not null.
			System.Object mthdObj = lmap.getValue(substituterName);
			if (mthdObj == null)
			{
				mthdObj = substituterMap.getValue(substituterName);
				if (mthdObj == null)
				{
					mthdObj = kSentinelNullObject;
				}
				// Misses are cached too, so a substituter added to the global map later is not
				// seen by a thread that has already missed it.
				lmap.put(substituterName, mthdObj);
			}
			if (mthdObj != kSentinelNullObject)
			{
				result = (System.Reflection.MethodInfo) mthdObj;
			}
			return result;
		}
		
		/// <summary>* removeEntry
		/// *
		/// 
		/// </summary>
		/// <param name="substituterName">the unique name of the result substituter plugin *
		/// </param>
		private void  removeEntry(System.String substituterName)
		{
			MapGlue lmap = (MapGlue) com.melsabex.introscope.agent.resultsub.ResultSubstitutionAdministrator.localMaps.getValue();
			// Only the calling thread's cache is cleared; other threads keep their cached Method
			// until they exit.
			lmap.remove(substituterName);
			substituterMap.remove(substituterName);
		}
	}
}
