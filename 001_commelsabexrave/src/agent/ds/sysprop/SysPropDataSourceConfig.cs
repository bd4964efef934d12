/*
 * Reads the XML configuration of the system property data source and builds the
 * SystemPropertyMonitor it configures. parseConfig starts a fresh exclude list, then doParse
 * checks the version attribute and walks the child elements; each must be an exclude element with
 * a pattern and optional nested include elements. A missing or 7.1 version is accepted but yields
 * an updated copy tagged 8.0, returned by getUpdatedXMLElement; any version other than these and
 * 8.0 is rejected. The monitor runs on a one-run schedule.
 */
using System;
using System.Xml;
using com.melsabex.introscope.agent;
using com.melsabex.rave.agent.config;
using com.melsabex.rave.agent.config.parser;
using com.melsabex.util;
using com.melsabex.util.feedback;

namespace com.melsabex.rave.agent.ds.sysprop
{
	public class SysPropDataSourceConfig : ADataSourceConfig, IUpdatingDataSourceConfig, IDataSourceConfig
	{
		protected internal com.melsabex.dotnetglue.java.util.ListGlue fExcludePatterns = new com.melsabex.dotnetglue.java.util.LinkedListGlue();
		
		public override IPolledDataSource parseConfig(XmlElement dataSourceRoot, IAgent agent, IModuleFeedbackChannel feedback, com.melsabex.util.text.IStringLocalizer localizer)
		{
			fExcludePatterns = new com.melsabex.dotnetglue.java.util.LinkedListGlue();
			doParse(dataSourceRoot, feedback);
			// Each call to parseConfig parses into a fresh list, so only the latest patterns are used.
			fDataSource = new SystemPropertyMonitor((ExcludePattern[]) fExcludePatterns.toArray(new ExcludePattern[fExcludePatterns.size()]));
			return fDataSource;
		}
		
		/// <summary>
		/// A one-run schedule, so RaveTaskExecutor removes the task after its first collect.
		/// </summary>
		public override com.melsabex.rave.agent.task.Schedule getMainTaskSchedule()
		{
			return com.melsabex.rave.agent.task.Schedule.getOneRunSchedule();
		}
		
		protected internal virtual void  doParse(System.Xml.XmlElement dataSourceRoot, IModuleFeedbackChannel feedback)
		{
            System.String versionStr = ElementParserHelper.getOptionalAttribute(dataSourceRoot, "version");
            // Cleared first so an upgraded copy from an earlier parse is not reported when this
            // element needs no update.
            updatedXMLElement = null;
            
            // Logic for Version Check
            if (versionStr == null)
            {
                // The deep clone is changed, not dataSourceRoot, so the element being parsed keeps
                // its attributes; a root with no version yields a copy with version="8.0" and all
                // its children.
                XmlElement updated = (XmlElement) dataSourceRoot.CloneNode(true);
                updated.SetAttribute("version", "8.0");
                updatedXMLElement = updated;
            }
            else if (versionStr.Equals("7.1"))
            {
                XmlElement updated = (XmlElement) dataSourceRoot.CloneNode(true);
                updated.SetAttribute("version", "8.0");
                updatedXMLElement = updated;
            }
            else if (!(versionStr.Equals("8.0")))
            {
                // This ends parsing before any exclude pattern is added.
                throw new ConfigException("Unknown System Property Monitor DataSource Config Version: " + versionStr);
            }
            // --- Version check done
            
            for (System.Xml.XmlNode node = dataSourceRoot.FirstChild; node != null; node = node.NextSibling)
			{
				if (node is System.Xml.XmlElement)
				{
					// Only element children are parsed; text, whitespace and comment nodes are
					// skipped.
					parseChild(feedback, (System.Xml.XmlElement) node);
				}
			}
		}
		
		private void  parseChild(IModuleFeedbackChannel feedback, System.Xml.XmlElement child)
		{
			System.String childName = child.Name;
			if (childName.Equals("exclude"))
			{
				// ExcludePattern compiles this text as a case-insensitive regular expression.
				System.String patternStr = ElementParserHelper.getRequiredAttribute(child, "pattern", false);
				ExcludePattern exclude = new ExcludePattern(patternStr);
				fExcludePatterns.add(exclude);
				// Nested include elements are exceptions to this exclude: a name matching one of
				// them is still reported.
				for (System.Xml.XmlNode node = child.FirstChild; node != null; node = node.NextSibling)
				{
					if (node is System.Xml.XmlElement)
					{
						// Any other element inside an exclude aborts the whole parse with a
						// ConfigException.
						if (!node.Name.Equals("include"))
						{
							throw new ConfigException("Unexpected or invalid node: " + node.Name);
						}
						System.String includeStr = ElementParserHelper.getRequiredAttribute((System.Xml.XmlElement) node, "pattern");
						exclude.addIncludePattern(includeStr);
					}
					else
					{
						// Non-element children such as whitespace text are logged at debug level
						// with their node type number and value, and otherwise ignored.
						feedback.debug("Ignoring non element node " + node.Name + " / " + System.Convert.ToInt16(node.NodeType) + " / \"" + node.Value + "\"");
					}
				}
			}
			else
			{
				throw new ConfigException("Unexpected or invalid node: " + childName);
			}
		}
		
		public override System.String getDataSourceType()
		{
			return "JavaPropertiesMonitor";
		}
		
		/// <summary>
		/// Upgraded copy from the last doParse, or null when the element was already at version
		/// 8.0.
		/// </summary>
		protected internal System.Xml.XmlElement updatedXMLElement;
		
		public virtual System.Xml.XmlElement getUpdatedXMLElement()
        {
            return updatedXMLElement;
        }
        
        public virtual bool shouldExistingElementBeBackedUp()
        {
            return true;
        }
		
		// ======================= private part ============
		private SystemPropertyMonitor fDataSource;
	}
}
