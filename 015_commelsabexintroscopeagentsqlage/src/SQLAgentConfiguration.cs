/*
 * Loads the SQL agent's settings from the agent's indexed properties into one shared instance
 * handed out by getInstance. Some settings are read only in the constructor and stay fixed for the
 * life of the process, and each is logged through the module feedback channel as it is read.
 * Others are wrapped in configuration-property objects registered with the agent's
 * ConfigurationManager. Their set_Renamed overrides store each new value, so the matching getters
 * return whatever was last set. Because the constructor is private, getInstance is the only way to
 * obtain the instance.
 */
using System;
 
using com.melsabex.introscope.install;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.introscope.spec.server;
using com.melsabex.introscope.agent.sqlagent;
using com.melsabex.util;
using com.melsabex.util.properties.hot;
using com.melsabex.util.feedback;
using com.melsabex.util.properties;
using com.melsabex.util.text;

namespace com.melsabex.introscope.agent.sqlagent
{
  public sealed class SQLAgentConfiguration
  {
    /// <summary>
    /// Module tag passed to every configuration property created in the constructor, so they are
    /// all registered under one name.
    /// </summary>
    private static readonly Module fModule = new Module("SQLAgent Configuration");
    /// <summary>
    /// Created on the first getInstance call and never replaced afterward.
    /// </summary>
    private static SQLAgentConfiguration sInstance = null;
    private int  fNormalizedMaxSQLLength;
    private SQLAgentBooleanConfigurationProperty fbTurnOffMetrics;
    private SQLAgentBooleanConfigurationProperty fbOnlyARTMetric;
    private SQLAgentBooleanConfigurationProperty fbIncludeRawSQL;
    private bool fParticipateInBlame;
    private SQLAgentBooleanConfigurationProperty fbTurnOffTraces;
    private string fNormalizerName;
    private int fNormalizerErrorCount;
    private SQLAgentBooleanConfigurationProperty fbIncludeSQLParams;
    /// <summary>
    /// These are static and volatile because the nested property classes write them directly from
    /// set_Renamed. Volatile makes a value written on one thread visible to getters on another.
    /// </summary>
    private static volatile int fSQLParamsCount;
    private static volatile int fSQLParamsValueMaxLimit;
    private bool fRunPredefinedScheme;
   	private bool fToLowercaseDBName;

    /// <summary>
    /// Locks on the type so that concurrent first calls build only one instance. Only the call that
    /// creates the instance uses its agent argument; every later call returns the existing instance
    /// whatever agent it passes.
    /// </summary>
    public static SQLAgentConfiguration getInstance(IAgent agent)
    {
    	SQLAgentConfiguration i;
      lock (typeof(SQLAgentConfiguration))
      {
			if (sInstance == null)
			        sInstance = new SQLAgentConfiguration(agent);

			i = sInstance;
      }
      return i;
    }
    
    private SQLAgentConfiguration(IAgent agent)
    {
    	// Each fixed setting is read with a fallback default. Max SQL length falls back to the
    	// KIntroscopeConfigConstants default, useblame to true, the extension error count to 5,
    	// and runPredefinedScheme and toLowecaseDBName to false.
    	this.fNormalizedMaxSQLLength = agent.IAgent_getIndexedProperties().safeGetIntProperty("introscope.agent.sqlagent.sql.maxlength", KIntroscopeConfigConstants.kSQLAgentDefaultNormalizedMaxSQLLength, agent.IAgent_getModuleFeedback(), agent.IAgent_getStringLocalizer());
			agent.IAgent_getModuleFeedback().debug(agent.IAgent_getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("SQLAgent_Configured_Max_SQL_Length", System.Convert.ToString(0 + fNormalizedMaxSQLLength)));

			this.fParticipateInBlame = agent.IAgent_getIndexedProperties().safeGetBooleanProperty("introscope.agent.sqlagent.useblame", true, agent.IAgent_getModuleFeedback(), agent.IAgent_getStringLocalizer());
			agent.IAgent_getModuleFeedback().debug(agent.IAgent_getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("SQLAgent_Configured_Blame_Participation", System.Convert.ToString(fParticipateInBlame)));
			
			// Unlike the plain int reads, the error count is read with safeGetPositiveIntProperty.
			fNormalizerErrorCount = agent.IAgent_getIndexedProperties().safeGetPositiveIntProperty("introscope.agent.sqlagent.normalizer.extension.errorCount", 5, agent.IAgent_getModuleFeedback(), agent.IAgent_getStringLocalizer());
    	agent.IAgent_getModuleFeedback().debug(agent.IAgent_getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("SQLAgent_Configured_Normalizer_Extension_ErrorCount_Message", System.Convert.ToString(0 + fNormalizerErrorCount)));
    	
    	fRunPredefinedScheme = agent.IAgent_getIndexedProperties().safeGetBooleanProperty("introscope.agent.sqlagent.normalizer.extension.runPredefinedScheme", false, agent.IAgent_getModuleFeedback(), agent.IAgent_getStringLocalizer());
    	agent.IAgent_getModuleFeedback().debug(agent.IAgent_getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("SQLAgent_Configured_Normalizer_Extension_RunPredefinedScheme_Message", System.Convert.ToString(fRunPredefinedScheme)));
    	
    	fToLowercaseDBName = agent.IAgent_getIndexedProperties().safeGetBooleanProperty("introscope.agent.sqlagent.toLowecaseDBName", false, agent.IAgent_getModuleFeedback(), agent.IAgent_getStringLocalizer());
      agent.IAgent_getModuleFeedback().debug(agent.IAgent_getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("SQLAgent_Configured_ToLowercaseDBName_Message", System.Convert.ToString(fToLowercaseDBName)));
      
      // The value is trimmed, so one made only of spaces counts as empty and takes the else
      // branch.
      System.String possibleExtensionName = agent.IAgent_getIndexedProperties().getTrimmedProperty("introscope.agent.sqlagent.normalizer.extension", "");

      if (possibleExtensionName.Length > 0)
      {
      	fNormalizerName = possibleExtensionName;
      	agent.IAgent_getModuleFeedback().info(agent.IAgent_getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("SQLAgent_Configured_Normalizer_Extension_Message", fNormalizerName));
      }
      else
      {
      	// Null marks that no extension is configured; getNormalizerExtensionName passes that null
      	// on to callers.
      	fNormalizerName = null;
      	agent.IAgent_getModuleFeedback().info("Statement Normalizer: will use preconfigured normalization scheme");

      }  
      			  
				// Each configuration property below is added to this manager. set_Renamed is the
				// only place these properties change their stored value. Until it has been called,
				// isEnabled returns false, the default of the bool field.
				ConfigurationManager manager = agent.IAgent_getConfigurationManager();
				
        fbTurnOffMetrics = new SQLAgentBooleanConfigurationProperty(this, "introscope.agent.sqlagent.sql.turnoffmetrics", KIntroscopeConfigConstants.kSQLAgentDefaultTurnOffMetrics, "SQLAgent_Turn_Off_Metrics", agent.IAgent_getModuleFeedback(), fModule, agent.IAgent_getStringLocalizer());
        manager.add(fbTurnOffMetrics);
        
        fbOnlyARTMetric = new SQLAgentBooleanConfigurationProperty(this, "introscope.agent.sqlagent.sql.artonly", KIntroscopeConfigConstants.kSQLAgentDefaultReportOnlyARTMetric, "SQLAgent_Report_Only_ART_Metric", agent.IAgent_getModuleFeedback(), fModule, agent.IAgent_getStringLocalizer());
        manager.add(fbOnlyARTMetric);

        fbIncludeRawSQL = new SQLAgentBooleanConfigurationProperty(this, "introscope.agent.sqlagent.sql.rawsql", KIntroscopeConfigConstants.kSQLAgentDefaultRawSqlInTrace, "SQLAgent_Raw_SQL_In_Trace", agent.IAgent_getModuleFeedback(), fModule, agent.IAgent_getStringLocalizer());
        manager.add(fbIncludeRawSQL);
        
        fbIncludeSQLParams = new SQLAgentBooleanConfigurationProperty(this, "introscope.agent.sqlagent.sql.params", KIntroscopeConfigConstants.kSQLAgentDefaultParamsInTrace, "SQLAgent_Params_In_Trace", agent.IAgent_getModuleFeedback(), fModule, agent.IAgent_getStringLocalizer());
        manager.add(fbIncludeSQLParams);
        
        fNormalizerErrorCount = agent.IAgent_getIndexedProperties().safeGetPositiveIntProperty("introscope.agent.sqlagent.normalizer.extension.errorCount", 5, agent.IAgent_getModuleFeedback(), agent.IAgent_getStringLocalizer());
    	agent.IAgent_getModuleFeedback().debug(agent.IAgent_getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("SQLAgent_Configured_Normalizer_Extension_ErrorCount_Message", System.Convert.ToString(0 + fNormalizerErrorCount)));
        
        // Read directly so that getSQLParamsCount has a value before the property registered next
        // ever calls set_Renamed; that property is given the same key and the same default of 5.
        fSQLParamsCount = agent.IAgent_getIndexedProperties().safeGetIntProperty("introscope.agent.sqlagent.sql.params.count", 5, agent.IAgent_getModuleFeedback(), agent.IAgent_getStringLocalizer());
        
				manager.add(new AnonymousClassPositiveIntegerConfigurationProperty(this, "introscope.agent.sqlagent.sql.params.count", new IntegerGlue(5), agent.IAgent_getModuleFeedback(), fModule, agent.IAgent_getStringLocalizer()));

        // Same pattern as the parameter count: an initial read with default 100, then a registered
        // property under the same key that overwrites the static field through set_Renamed.
        fSQLParamsValueMaxLimit = agent.IAgent_getIndexedProperties().safeGetIntProperty("introscope.agent.sqlagent.sql.params.value.maxlimit", 100, agent.IAgent_getModuleFeedback(), agent.IAgent_getStringLocalizer());

				manager.add(new AnonymousClassPositiveIntegerConfigurationProperty1(this, "introscope.agent.sqlagent.sql.params.value.maxlimit", new IntegerGlue(100), agent.IAgent_getModuleFeedback(), fModule, agent.IAgent_getStringLocalizer()));
				
				fbTurnOffTraces = new SQLAgentBooleanConfigurationProperty(this, "introscope.agent.sqlagent.sql.turnofftrace", KIntroscopeConfigConstants.kSQLAgentDefaultTurnOffTrace, "SQLAgent_Turn_Off_Trace", agent.IAgent_getModuleFeedback(), fModule, agent.IAgent_getStringLocalizer());
				manager.add(fbTurnOffTraces);
    }
		
    /// <summary>
    /// Getters from here through isToLowercaseDBName return values fixed in the constructor, so a
    /// property change at runtime does not reach them.
    /// </summary>
    public int getNormalizedMaxSQLLength()
    {
      return this.fNormalizedMaxSQLLength;
    }
    
    public bool shouldParticipateInBlame()
    {
      return fParticipateInBlame;
    }
    
    /// <summary>
    /// Returns null when the extension property was empty or held only spaces.
    /// </summary>
    public string getNormalizerExtensionName()
    {
    	return this.fNormalizerName;
    }
    
    public int getNormalizerExtensionErrorCount()
    {
    	return this.fNormalizerErrorCount;
    }
    
    public bool getNormalizerExtensionRunPredefinedScheme()
    {
    	return this.fRunPredefinedScheme;
    }
    
    public bool isToLowercaseDBName()
    {
    	return this.fToLowercaseDBName;
    }
    
    /// <summary>
    /// This and the other isEnabled-based getters read the live value last stored by the property's
    /// set_Renamed.
    /// </summary>
    public bool isMetricsTurnedOff()
    {
      return fbTurnOffMetrics.isEnabled();
    }
    
    public bool shouldReportOnlyARTMetric()
    {
      return fbOnlyARTMetric.isEnabled();
    }
    
    public bool shouldIncludeRawSQL()
    {
      return fbIncludeRawSQL.isEnabled();
    }

		/// <summary>
		/// Returns the static field, so the result reflects the latest set_Renamed call on the
		/// parameter-count property.
		/// </summary>
		public int getSQLParamsCount()
		{
	    return fSQLParamsCount;
	  }
	  
	  public int getSQLParamsValueMaxLimit()
		{
	    return fSQLParamsValueMaxLimit;
	  }
	  
	  public bool shouldIncludeSQLParams()
    {
      return fbIncludeSQLParams.isEnabled();
    }
    
    public bool isTracesTurnedOff()
    {
    	return fbTurnOffTraces.isEnabled();
    }

    /// <summary>
    /// Keeps a reference to the enclosing instance but writes the static field directly. A value
    /// that is not an IntegerGlue makes the cast throw InvalidCastException.
    /// </summary>
    private class AnonymousClassPositiveIntegerConfigurationProperty : PositiveIntegerConfigurationProperty
		{
			public AnonymousClassPositiveIntegerConfigurationProperty(SQLAgentConfiguration enclosingInstance, System.String Param1, IntegerGlue Param2, IModuleFeedbackChannel Param3, Module Param4, IStringLocalizer Param5) : base(Param1, Param2, Param3, Param4, Param5)
			{
				InitBlock(enclosingInstance);
			}
			private void  InitBlock(SQLAgentConfiguration enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}
			private SQLAgentConfiguration enclosingInstance;
			public SQLAgentConfiguration Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}
			override public void  set_Renamed(System.Object value_Renamed)
			{
				SQLAgentConfiguration.fSQLParamsCount = ((IntegerGlue) value_Renamed).intValue();
			}
		}
		/// <summary>
		/// Same as the previous class, except that it updates the parameter value length limit,
		/// whose default is 100.
		/// </summary>
		private class AnonymousClassPositiveIntegerConfigurationProperty1 : PositiveIntegerConfigurationProperty
		{
			public AnonymousClassPositiveIntegerConfigurationProperty1(SQLAgentConfiguration enclosingInstance, System.String Param1, IntegerGlue Param2, IModuleFeedbackChannel Param3, Module Param4, IStringLocalizer Param5) : base(Param1, Param2, Param3, Param4, Param5)
			{
				InitBlock(enclosingInstance);
			}
			private void  InitBlock(SQLAgentConfiguration enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}
			private SQLAgentConfiguration enclosingInstance;
			public SQLAgentConfiguration Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}
			override public void  set_Renamed(System.Object value_Renamed)
			{
				SQLAgentConfiguration.fSQLParamsValueMaxLimit = ((IntegerGlue) value_Renamed).intValue();
			}
		}
		/// <summary>
		/// Caches the property's boolean in a field so that isEnabled is a plain field read.
		/// </summary>
		private class SQLAgentBooleanConfigurationProperty : BooleanConfigurationProperty
		{
			
			public SQLAgentBooleanConfigurationProperty(SQLAgentConfiguration enclosingInstance, System.String name, BooleanGlue defaultValue, System.String descriptionKey, IModuleFeedbackChannel feedback, Module module, IStringLocalizer localizer) : base(name, defaultValue, descriptionKey, feedback, module, localizer)
			{
				InitBlock(enclosingInstance);
			}
			private void  InitBlock(SQLAgentConfiguration enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}
			private SQLAgentConfiguration enclosingInstance;
			public SQLAgentConfiguration Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}
			internal bool value_Renamed;
			
			public  bool isEnabled()
			{
				return value_Renamed;
			}
			override public void  set_Renamed(System.Object newValue)
			{
				// Unboxes the BooleanGlue into the field that isEnabled returns. Any other value
				// type makes the cast throw.
				value_Renamed = ((BooleanGlue) newValue).booleanValue();
			}
		}
	}
}
