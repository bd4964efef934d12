/*
 * Parses an assembly monitor data source XML element into settings and builds the single
 * RuntimeAssemblyMonitor from them. parseConfig first refuses a second instance through the static
 * dataSourceCreated flag. doParse then checks the version attribute and walks the child elements,
 * and parseChild collects class exclude patterns, assembly exclude patterns and numeric properties
 * into a fresh AssemblyMonitorDataSourceProps. The patterns and props go to the monitor's
 * constructor, while the polling period stays here for getMainTaskSchedule. When the version
 * attribute is absent, a stamped copy of the element is kept for getUpdatedXMLElement.
 */
using System;
using System.Xml;
using com.melsabex.dotnetglue.java.util;
namespace com.melsabex.rave.agent.ds.classmonitor
{
	/// <summary> A configuration component for <code>RuntimeAssemblyMonitor</code>s.
	/// </summary>
	public class RuntimeAssemblyMonitorConfig : com.melsabex.rave.agent.config.IUpdatingDataSourceConfig
	{
		/// <summary>
		/// Name passed, with a fallback multiplier of 1, when scaling property values by their
		/// unit.
		/// </summary>
		private const string UNIT = "unit";
		
		/// <summary>  The name of the initial wait time property.
		/// </summary>
		private const string PROP_INITIAL_WAIT_TIME = "initialWaitTime";
				
		/// <summary>  The name of the class size upload property.
		/// </summary>
		private const string PROP_MAX_CLASS_SIZE_TO_UPLOAD = "maxClassSizeToUpload";
		
		/// <summary>  The name of the polling period property.
		/// </summary>
		private const string PROP_POLLING_PERIOD = "delayBetweenIterations";
		
		/// <summary>  The name of the classes/iteration property.
		/// </summary>
		private const string PROP_CLASSES_PER_PERIOD = "classesPerIteration";
				
		/// <summary>
		/// Patterns from exclude elements, matched by the monitor against class names; an empty
		/// list reaches the monitor as an empty array, which it turns into null so every class
		/// passes.
		/// </summary>
		protected internal com.melsabex.dotnetglue.java.util.ListGlue fExcludePatterns = new com.melsabex.dotnetglue.java.util.LinkedListGlue();
		/// <summary>
		/// Patterns from excludeassembly elements, handed to the assembly transformer through
		/// setAssemblyExcludePatterns rather than checked in the monitor's collect loop.
		/// </summary>
		protected internal com.melsabex.dotnetglue.java.util.ListGlue fAssemblyExcludePatterns = new com.melsabex.dotnetglue.java.util.LinkedListGlue();
		private RuntimeAssemblyMonitor fDataSource;

		private AssemblyMonitorDataSourceProps configProps;
		/// <summary>
		/// Default of 2 seconds between collect runs, kept unless a positive delayBetweenIterations
		/// is parsed.
		/// </summary>
		private int pollingPeriodInSec = 2;

		/// <summary>
		/// Reports whether a parse has succeeded in this process; this static is separate from the
		/// one in RuntimeClassMonitorConfig, since each class declares its own.
		/// </summary>
		public static bool classMonitoringEnabled()
		{
			return dataSourceCreated;
		}

		/// <summary>
		/// This flag is static and is never cleared here, so only one assembly monitor can be
		/// created per process; a config that fails to parse does not set it.
		/// </summary>
		protected internal static bool dataSourceCreated = false;
		
		/// <summary> Returns the Schedule for this data source's main task</summary>
		public virtual com.melsabex.rave.agent.task.Schedule getMainTaskSchedule()
		{
			// Reads the field at call time, so the schedule reflects a parsed
			// delayBetweenIterations only when called after parseConfig.
			return com.melsabex.rave.agent.task.Schedule.getRepetetiveSchedule(this.pollingPeriodInSec);
		}

		public virtual IPolledDataSource parseConfig(XmlElement dataSourceRoot, com.melsabex.introscope.agent.IAgent agent, com.melsabex.util.feedback.IModuleFeedbackChannel feedback, com.melsabex.util.text.IStringLocalizer localizer)
		{
			if (dataSourceCreated)
			{
				throw new com.melsabex.rave.agent.config.ConfigException("Multiple data source instances of assembly monitor are not currently supported!");
			}
			// A new props object per parse, so any property not given in the XML keeps the props
			// class's default.
			configProps = new AssemblyMonitorDataSourceProps();
			
			doParse(dataSourceRoot, feedback);
			dataSourceCreated = true;
			
			// Both pattern lists are copied into arrays sized by their current counts and passed
			// in the order the elements appeared.
			fDataSource = new RuntimeAssemblyMonitor(agent, (com.melsabex.util.ExcludePattern[]) ((com.melsabex.dotnetglue.java.util.CollectionGlue)this.fExcludePatterns).toArray(new com.melsabex.util.ExcludePattern[((com.melsabex.dotnetglue.java.util.CollectionGlue)fExcludePatterns).size()]), configProps, (com.melsabex.util.ExcludePattern[]) ((com.melsabex.dotnetglue.java.util.CollectionGlue)this.fAssemblyExcludePatterns).toArray(new com.melsabex.util.ExcludePattern[((com.melsabex.dotnetglue.java.util.CollectionGlue)fAssemblyExcludePatterns).size()]));
			
			return fDataSource;
		}
		
		protected internal XmlElement updatedXMLElement = null;
		protected internal virtual void doParse(XmlElement dataSourceRoot, com.melsabex.util.feedback.IModuleFeedbackChannel feedback)
		{
			// Cleared first so that a config which already carries a version reports no updated
			// element.
			updatedXMLElement = null;
			string version = com.melsabex.rave.agent.config.parser.ElementParserHelper.getOptionalAttribute(dataSourceRoot, "version");
			
			if (version == null)
			{
				// The version stamp goes on a deep clone, leaving dataSourceRoot unchanged; the
				// child loop below still walks the original element.
				XmlElement updatedElement = (XmlElement) dataSourceRoot.CloneNode(true);
				updatedElement.SetAttribute("version", "8.0");
				updatedXMLElement = updatedElement;
			}
			else if (!version.Equals("8.0"))
			{
				// Any other version string aborts before a single child is parsed.
				throw new com.melsabex.rave.agent.config.ConfigException("Unknown Assembly Monitor DataSource Config Version: " + version);
			}
			
			// Only element children are parsed; text and comment nodes at this level are skipped
			// without logging.
			for (System.Xml.XmlNode curr = dataSourceRoot.FirstChild; curr != null; curr = curr.NextSibling)
			{
				if (curr is XmlElement)
				{
					parseChild(feedback, (XmlElement) curr);
				}
			}
		}
		
		private void  parseChild(com.melsabex.util.feedback.IModuleFeedbackChannel feedback, XmlElement child)
		{
			string tagName = child.Name;

			// .NET feature
			if (tagName.Equals("excludeassembly"))
			{
				// An excludeassembly element needs a pattern attribute; each nested include
				// element adds an include pattern to this same exclusion, and any other nested
				// element throws.
				string pattern = com.melsabex.rave.agent.config.parser.ElementParserHelper.getRequiredAttribute(child, "pattern", false);
				com.melsabex.util.ExcludePattern excludePattern = new com.melsabex.util.ExcludePattern(pattern);
				fAssemblyExcludePatterns.add(excludePattern);
				for (System.Xml.XmlNode curr = child.FirstChild; curr != null; curr = curr.NextSibling)
				{
					if (curr is XmlElement)
					{
						if (!curr.Name.Equals("include"))
						{
							throw new com.melsabex.rave.agent.config.ConfigException("Unexpected or invalid node: " + curr.Name);
						}
						string includePattern = com.melsabex.rave.agent.config.parser.ElementParserHelper.getRequiredAttribute((XmlElement) curr, "pattern");
						excludePattern.addIncludePattern(includePattern);
					}
					else
					{
						// Non-element children such as whitespace text are only logged at debug
						// level, with the node type written as a number.
						feedback.debug("Ignoring non element node " + curr.Name + " / " + System.Convert.ToInt16(curr.NodeType) + " / \"" + curr.Value + "\"");
					}
				}
			}
			else if (tagName.Equals("exclude"))
			{
				// Same shape as excludeassembly, but the pattern goes to the class-name list used
				// by the monitor's collect loop.
				string pattern = com.melsabex.rave.agent.config.parser.ElementParserHelper.getRequiredAttribute(child, "pattern", false);
				com.melsabex.util.ExcludePattern excludePattern = new com.melsabex.util.ExcludePattern(pattern);
				this.fExcludePatterns.add(excludePattern);
				for (System.Xml.XmlNode curr = child.FirstChild; curr != null; curr = curr.NextSibling)
				{
					if (curr is XmlElement)
					{
						if (!curr.Name.Equals("include"))
						{
							throw new com.melsabex.rave.agent.config.ConfigException("Unexpected or invalid node: " + curr.Name);
						}
						string includePattern = com.melsabex.rave.agent.config.parser.ElementParserHelper.getRequiredAttribute((XmlElement) curr, "pattern");
						excludePattern.addIncludePattern(includePattern);
					}
					else
					{
						feedback.debug("Ignoring non element node " + curr.Name + " / " + System.Convert.ToInt16(curr.NodeType) + " / \"" + curr.Value + "\"");
					}
				}
			}
			else if (tagName.Equals("property"))
			{
				com.melsabex.rave.agent.config.parser.PropertyParser property = new com.melsabex.rave.agent.config.parser.PropertyParser(child);
				string name = property.getName();
				if (PROP_MAX_CLASS_SIZE_TO_UPLOAD.Equals(name))
				{
					// The value is multiplied by the unit multiplier; for example, 4 with
					// multiplier 1 gives 4. A zero or negative result keeps the default and only
					// warns. getContent in the monitor uploads class bytes only when their length
					// is at most this value.
					long val = property.getIntValue() * property.getDataSizeUnitMultilplier(UNIT, 1);
					if (val > 0)
					{
						configProps.maxFileSizeToUpload = val;
					}
					else
					{
						feedback.warn("Invalid value has been set for maxClassSizeToUpload. Using the default value of " + configProps.maxFileSizeToUpload);
					}
				}
				else if (PROP_POLLING_PERIOD.Equals(name))
				{
					// The product is cast to int before the check, so a product outside int range
					// wraps and may then be rejected as non-positive.
					int val = (int) (property.getIntValue() * property.getTimeUnitMultiplier(UNIT, 1));
					if (val > 0)
					{
						this.pollingPeriodInSec = val;
					}
					else
					{
						feedback.warn("Invalid value has been set for delayBetweenIterations. Using the default value of " + this.pollingPeriodInSec);
					}
				}
				else if (PROP_CLASSES_PER_PERIOD.Equals(name))
				{
					// Not scaled by a unit; this caps how many non-excluded classes one collect
					// run handles before it returns without calling endOfScan.
					long val = property.getIntValue();
					if (val > 0)
					{
						configProps.maxClassesPerRun = val;
					}
					else
					{
						feedback.warn("Invalid value has been set for classesPerIteration. Using the default value of " + configProps.maxClassesPerRun);
					}
				}
				else if (PROP_INITIAL_WAIT_TIME.Equals(name))
				{
					// isInitialWaitOver multiplies this by 1000 and compares it with milliseconds
					// elapsed since resetInitialWait, so a value of 30 makes collect return early
					// for the first 30000 ms.
					long val = (int) (property.getIntValue() * property.getTimeUnitMultiplier(UNIT, 1));
					if (val > 0)
					{
						configProps.initialWaitTime = val;
					}
					else
					{
						feedback.warn("Invalid value has been set for initialWaitTime. Using the default value of " + configProps.initialWaitTime);
					}
				}
				else
				{
					// An unknown property name aborts the whole parse with a ConfigException,
					// before dataSourceCreated is set.
					throw new com.melsabex.rave.agent.config.ConfigException("Invalid property " + property);
				}
			}
			else
			{
				// Any tag other than excludeassembly, exclude or property likewise aborts the
				// whole parse.
				throw new com.melsabex.rave.agent.config.ConfigException("Unexpected or invalid node: " + tagName);
			}
		}
		
		public virtual string getDataSourceType()
		{
			return "RuntimeAssemblyMonitor";
		}
		public virtual bool supportsEventDeletion()
		{
			return false;
		}
		public virtual XmlElement getUpdatedXMLElement()
		{
			// Null unless doParse stamped a version onto a copy of the element.
			return updatedXMLElement;
		}
		public virtual bool shouldExistingElementBeBackedUp()
		{
			return true;
		}
		public virtual bool supportsEventBatching()
		{
			return false;
		}
		
	}
}
