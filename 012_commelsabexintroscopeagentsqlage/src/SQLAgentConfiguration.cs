using System;

using IAgent = com.melsabex.introscope.agent.IAgent;
using CustomCompensator = com.melsabex.introscope.agent.sqlagent.nsIntroscopeSQLExtensionAPI.CustomCompensator;
using KIntroscopeConfigConstants = com.melsabex.introscope.install.KIntroscopeConfigConstants;
using Module = com.melsabex.util.feedback.Module;
using AgentUtil = com.melsabex.util.AgentUtil;
using ConfigurationManager = com.melsabex.util.properties.hot.ConfigurationManager;
using BooleanConfigurationProperty = com.melsabex.util.properties.hot.BooleanConfigurationProperty;
using PositiveIntegerConfigurationProperty = com.melsabex.util.properties.hot.PositiveIntegerConfigurationProperty;
using Map = com.melsabex.dotnetglue.java.util.MapGlue;
using BooleanGlue = com.melsabex.dotnetglue.java.lang.BooleanGlue;
using IntegerGlue = com.melsabex.dotnetglue.java.lang.IntegerGlue;
using SystemGlue = com.melsabex.dotnetglue.java.lang.SystemGlue;

namespace com.melsabex.introscope.agent.sqlagent
{
	/// <summary>A class to provide access to the various SQL Agent configuration options
	/// You should note that this class is only instantiated if you instantiate the SQL agent
	/// Thats because all the information is in SQL Instrumentation
	/// </summary>
	public sealed class SQLAgentConfiguration
	{
		private static SQLAgentConfiguration sInstance;
		private int fNormalizedMaxSQLLength;
		private bool fParticipateInBlame;
		private String fNormalizerName;
		private int fNormalizerErrorCount;
		private bool fRunPredefinedScheme;
		private bool fToLowercaseDBName;

		private static readonly Module fModule = new Module("SQLAgent Configuration");
		private SQLAgentBooleanConfigurationProperty fbTurnOffMetrics;
		private SQLAgentBooleanConfigurationProperty fbOnlyARTMetric;
		private SQLAgentBooleanConfigurationProperty fbIncludeRawSQL;
		private SQLAgentBooleanConfigurationProperty fbTurnOffTraces;
		private SQLAgentBooleanConfigurationProperty fbIncludeSQLParams;

		private static volatile int fSQLParamsCount;
		private static volatile int fSQLParamsValueMaxLimit;

		/// <summary> Get an instance of the SQL Agent (Singleton)</summary>
		public static SQLAgentConfiguration getInstance(IAgent agent)
		{
			// Locks on the type so concurrent first callers construct only one instance; later
			// calls reuse it and the agent argument they pass is ignored.
			lock (typeof(SQLAgentConfiguration))
			{
				if (sInstance == null)
				{
					// First time creation
					sInstance = new SQLAgentConfiguration(agent);
				}
				return sInstance;
			}
		}

		/// <summary> Construct the configuration. Read values that are constant and set fmore attendto
		/// include detecting resource metrics and if we worry about the blame technology
		/// </summary>
		private SQLAgentConfiguration(IAgent agent)
		{
			// Read the configuration
			fNormalizedMaxSQLLength = agent.IAgent_getIndexedProperties().safeGetIntProperty("introscope.agent.sqlagent.sql.maxlength", KIntroscopeConfigConstants.kSQLAgentDefaultNormalizedMaxSQLLength, agent.IAgent_getModuleFeedback(), agent.IAgent_getStringLocalizer());
			// Read once at construction with a default of 990; unlike the properties registered
			// with the configuration manager, later changes to this key are not picked up.
			agent.IAgent_getModuleFeedback().debug(agent.IAgent_getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("SQLAgent_Configured_Max_SQL_Length", System.Convert.ToString(fNormalizedMaxSQLLength)));
			
			// Read the blame value, and record it
			fParticipateInBlame = agent.IAgent_getIndexedProperties().safeGetBooleanProperty("introscope.agent.sqlagent.useblame", true, agent.IAgent_getModuleFeedback(), agent.IAgent_getStringLocalizer());
			agent.IAgent_getModuleFeedback().debug(agent.IAgent_getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("SQLAgent_Configured_Blame_Participation", fParticipateInBlame.ToString()));

			//  Read the statement normalizer error count
			fNormalizerErrorCount = agent.IAgent_getIndexedProperties().safeGetPositiveIntProperty("introscope.agent.sqlagent.normalizer.extension.errorCount", 5, agent.IAgent_getModuleFeedback(), agent.IAgent_getStringLocalizer());
			agent.IAgent_getModuleFeedback().debug(agent.IAgent_getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("SQLAgent_Configured_Normalizer_Extension_ErrorCount_Message", System.Convert.ToString(fNormalizerErrorCount)));

			//  flag to indicate that predefined scheme will run before we give control to  user normalizer (post configuration only)
			fRunPredefinedScheme = agent.IAgent_getIndexedProperties().safeGetBooleanProperty("introscope.agent.sqlagent.normalizer.extension.runPredefinedScheme", false, agent.IAgent_getModuleFeedback(), agent.IAgent_getStringLocalizer());
			agent.IAgent_getModuleFeedback().debug(agent.IAgent_getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("SQLAgent_Configured_Normalizer_Extension_RunPredefinedScheme_Message", fRunPredefinedScheme.ToString()));

			//  flag to indicate if we have to convert the database name in the metric path to lowercase. Default = false.
			fToLowercaseDBName = agent.IAgent_getIndexedProperties().safeGetBooleanProperty("introscope.agent.sqlagent.toLowecaseDBName", false, agent.IAgent_getModuleFeedback(), agent.IAgent_getStringLocalizer());
			agent.IAgent_getModuleFeedback().debug(agent.IAgent_getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("SQLAgent_Configured_ToLowercaseDBName_Message", fToLowercaseDBName.ToString()));


			// get the Custom Compensator for normalization , if we find one
			String extensionClass = agent.IAgent_getIndexedProperties().getTrimmedProperty("introscope.agent.sqlagent.normalizer.extension", "");
			// An empty or missing value leaves the normalizer name null, which selects the
			// built-in normalization scheme.
			if (extensionClass.Length > 0)
			{
				fNormalizerName = extensionClass;
				agent.IAgent_getModuleFeedback().info(agent.IAgent_getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("SQLAgent_Configured_Normalizer_Extension_Message", fNormalizerName));
			}
			else
			{
				fNormalizerName = null;
				agent.IAgent_getModuleFeedback().info("Statement Normalizer: will use preconfigured normalization scheme");
			}

			// Properties added to this manager receive later value changes through their
			// set_Renamed overrides while the agent runs.
			ConfigurationManager cm = agent.IAgent_getConfigurationManager();

			// Turn metrics on or off.
			fbTurnOffMetrics = new SQLAgentBooleanConfigurationProperty(this, "introscope.agent.sqlagent.sql.turnoffmetrics", KIntroscopeConfigConstants.kSQLAgentDefaultTurnOffMetrics, "SQLAgent_Turn_Off_Metrics", agent.IAgent_getModuleFeedback(), fModule, agent.IAgent_getStringLocalizer());
			cm.add(fbTurnOffMetrics);

			// Report only the ART metric.
			fbOnlyARTMetric = new SQLAgentBooleanConfigurationProperty(this, "introscope.agent.sqlagent.sql.artonly", KIntroscopeConfigConstants.kSQLAgentDefaultReportOnlyARTMetric, "SQLAgent_Report_Only_ART_Metric", agent.IAgent_getModuleFeedback(), fModule, agent.IAgent_getStringLocalizer());
			cm.add(fbOnlyARTMetric);

			// Include the raw SQL in traces.
			fbIncludeRawSQL = new SQLAgentBooleanConfigurationProperty(this, "introscope.agent.sqlagent.sql.rawsql", KIntroscopeConfigConstants.kSQLAgentDefaultRawSqlInTrace, "SQLAgent_Raw_SQL_In_Trace", agent.IAgent_getModuleFeedback(), fModule, agent.IAgent_getStringLocalizer());
			cm.add(fbIncludeRawSQL);

			// Include SQL Stmt params in traces.
			fbIncludeSQLParams = new SQLAgentBooleanConfigurationProperty(this, "introscope.agent.sqlagent.sql.params", KIntroscopeConfigConstants.kSQLAgentDefaultParamsInTrace, "SQLAgent_Params_In_Trace", agent.IAgent_getModuleFeedback(), fModule, agent.IAgent_getStringLocalizer());
			cm.add(fbIncludeSQLParams);

            // Reads the same key as the earlier read in this constructor, so the field's value is
            // the same either way.
            fNormalizerErrorCount = agent.IAgent_getIndexedProperties().safeGetPositiveIntProperty("introscope.agent.sqlagent.normalizer.extension.errorCount", 5, agent.IAgent_getModuleFeedback(), agent.IAgent_getStringLocalizer());
            agent.IAgent_getModuleFeedback().debug(agent.IAgent_getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("SQLAgent_Configured_Normalizer_Extension_ErrorCount_Message", System.Convert.ToString(fNormalizerErrorCount)));

			// SQL Stmt params to dump in tracer quickly.
			fSQLParamsCount = agent.IAgent_getIndexedProperties().safeGetIntProperty("introscope.agent.sqlagent.sql.params.count", 5, agent.IAgent_getModuleFeedback(), agent.IAgent_getStringLocalizer());
			// Both the registered default and the plain-read default are 5 and should be changed
			// together.
			cm.add(new AnonymousClassPositiveIntegerConfigurationProperty(this, "introscope.agent.sqlagent.sql.params.count", new IntegerGlue(5), agent.IAgent_getModuleFeedback(), fModule, agent.IAgent_getStringLocalizer()));

			// SQL Stmt params value Max Limit.
			fSQLParamsValueMaxLimit = agent.IAgent_getIndexedProperties().safeGetIntProperty("introscope.agent.sqlagent.sql.params.value.maxlimit", 100, agent.IAgent_getModuleFeedback(), agent.IAgent_getStringLocalizer());
			// Its default of 100 matches the plain read above.
			cm.add(new AnonymousClassPositiveIntegerConfigurationProperty1(this, "introscope.agent.sqlagent.sql.params.value.maxlimit", new IntegerGlue(100), agent.IAgent_getModuleFeedback(), fModule, agent.IAgent_getStringLocalizer()));

			// Turn traces on or off.
			fbTurnOffTraces = new SQLAgentBooleanConfigurationProperty(this, "introscope.agent.sqlagent.sql.turnofftrace", KIntroscopeConfigConstants.kSQLAgentDefaultTurnOffTrace, "SQLAgent_Turn_Off_Trace", agent.IAgent_getModuleFeedback(), fModule, agent.IAgent_getStringLocalizer());
			cm.add(fbTurnOffTraces);
		}

		private class AnonymousClassPositiveIntegerConfigurationProperty : PositiveIntegerConfigurationProperty
		{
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
			internal AnonymousClassPositiveIntegerConfigurationProperty(SQLAgentConfiguration enclosingInstance, System.String Param1, IntegerGlue Param2, com.melsabex.util.feedback.IModuleFeedbackChannel Param3, com.melsabex.util.feedback.Module Param4, com.melsabex.util.text.IStringLocalizer Param5):base(Param1, Param2, Param3, Param4, Param5)
			{
				InitBlock(enclosingInstance);
			}
			/// <summary>
			/// Writes the static field directly, so a changed value applies to every reader at
			/// once; the field is volatile so other threads see the change.
			/// </summary>
			public override void  set_Renamed(System.Object value_Renamed)
			{
				SQLAgentConfiguration.fSQLParamsCount = ((IntegerGlue) value_Renamed).intValue();
			}
		}
		private class AnonymousClassPositiveIntegerConfigurationProperty1 : PositiveIntegerConfigurationProperty
		{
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
			internal AnonymousClassPositiveIntegerConfigurationProperty1(SQLAgentConfiguration enclosingInstance, System.String Param1, IntegerGlue Param2, com.melsabex.util.feedback.IModuleFeedbackChannel Param3, com.melsabex.util.feedback.Module Param4, com.melsabex.util.text.IStringLocalizer Param5):base(Param1, Param2, Param3, Param4, Param5)
			{
				InitBlock(enclosingInstance);
			}
			/// <summary>
			/// Like the sibling property, it updates the shared volatile static field when the
			/// configured value changes.
			/// </summary>
			public override void  set_Renamed(System.Object value_Renamed)
			{
				SQLAgentConfiguration.fSQLParamsValueMaxLimit = ((IntegerGlue) value_Renamed).intValue();
			}
		}

		/// <summary> Return the normalized sql length. The main use for this is to limit the amount of SQL in the
		/// normalized SQL (e.g. driving it off in a trace and in the sql text of a transaction).
		/// Note: This usually needs to be about 20% smaller than the actual SQL length
		/// </summary>
		public int getNormalizedMaxSQLLength()
		{
			return fNormalizedMaxSQLLength;
		}

		/// <summary> Get a boolean indicating if the SQL Agent should participate in blame stack</summary>
		public bool shouldParticipateInBlame()
		{
			return fParticipateInBlame;
		}

		/// <summary> get the fully qualified class name of the custome compensator (normalizer) to use</summary>
		public String getNormalizerExtensionName()
		{
			return fNormalizerName;
		}

		/// <summary> how many times to log an error occuring inside a normalizer extension</summary>
		public int getNormalizerExtensionErrorCount()
		{
			return fNormalizerErrorCount;
		}

		/// <summary> should the predefined normalization scheme be applied to the statemnt, may be important to set it to TRUE when applying
		/// extented versions of compensators
		/// 
		/// </summary>
		public bool getNormalizerExtensionRunPredefinedScheme()
		{
			return fRunPredefinedScheme;
		}

		/// <summary>flag that indicates whether the DB name should be converted into lower case or not. Default is FALSE</summary>
		public bool isToLowercaseDBName()
		{
			return fToLowercaseDBName;
		}

		// 
		//  SQL Agent metrics turned On/Off.
		// 
		public bool isMetricsTurnedOff()
		{
			// Reads the flag most recently pushed in by the configuration manager; it can change
			// while the agent runs.
			return fbTurnOffMetrics.isEnabled();
		}

		// 
		//  SQL Agent ART metric enabled.
		// 
		public bool shouldReportOnlyARTMetric()
		{
			return fbOnlyARTMetric.isEnabled();
		}

		// 
		//  Include RAW SQL in sql stmt tracer.
		// 
		public bool shouldIncludeRawSQL()
		{
			return fbIncludeRawSQL.isEnabled();
		}

		// 
		//  SQL Agent sql params to Dump in tracer quickly
		// 
		public int getSQLParamsCount()
		{
			return fSQLParamsCount;
		}

		// 
		//  SQL Agent sql params value Max Limit
		// 
		public int getSQLParamsValueMaxLimit()
		{
			return fSQLParamsValueMaxLimit;
		}

		// 
		//  Include SQL Params to tracer
		// 
		public bool shouldIncludeSQLParams()
		{
			return fbIncludeSQLParams.isEnabled();
		}

		// 
		// SQL Agent traces turned ON/OFF
		// 
		public bool isTracesTurnedOff()
		{
			return fbTurnOffTraces.isEnabled();
		}

		// Helper class
		private class SQLAgentBooleanConfigurationProperty : BooleanConfigurationProperty
		{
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

			internal SQLAgentBooleanConfigurationProperty(SQLAgentConfiguration enclosingInstance, System.String name, BooleanGlue defaultValue, System.String descriptionKey, com.melsabex.util.feedback.IModuleFeedbackChannel feedback, com.melsabex.util.feedback.Module module, com.melsabex.util.text.IStringLocalizer localizer):base(name, defaultValue, descriptionKey, feedback, module, localizer)
			{
				InitBlock(enclosingInstance);
			}

			internal bool value_Renamed;

			/// <summary>
			/// Returns false until set_Renamed has been called with a value.
			/// </summary>
			public bool isEnabled()
			{
				return value_Renamed;
			}

			public override void  set_Renamed(System.Object newValue)
			{
				// Expects a BooleanGlue; any other value type throws an invalid cast.
				value_Renamed = ((BooleanGlue) newValue).booleanValue();
			}
		}
	}
}
