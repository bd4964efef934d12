/*
 * Backs a hot-reloadable boolean setting on the agent's module, feedback channel and localizer,
 * and on each assignment copies the parsed value into the static
 * TransactionHarvestHelper.fFragmentsCalledComponentsEnabled flag.
 */
using System;

using com.melsabex.util.properties.hot;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.introscope.agent.trace.cas;
using com.melsabex.util.feedback;
using com.melsabex.introscope.agent.trace.cas.impl;

namespace com.melsabex.introscope.agent.trace.hc2
{
	class FragmentsCalledComponentsEnabledProperty:BooleanConfigurationProperty
	{
		public	FragmentsCalledComponentsEnabledProperty(IAgent agent):base("introscope.agent.fragments.calledcomponents.enabled",
						new BooleanGlue(TransactionHarvestHelper.fFragmentsCalledComponentsEnabledDefaultValue),
						"Enable/disable reporting called components for fragments",
						true, false, 
						agent.IAgent_getModuleFeedback(), 
						agent.IAgent_getModule(), 
						agent.IAgent_getStringLocalizer())
		{
		}
	
		public override void set_Renamed(Object newValue)
		{
			// The value goes through ToString() first, so a null newValue throws before parsing.
			bool newFragmentCalledComponentsEnabled = Boolean.Parse(newValue.ToString());
			// The static field is shared by every reader of the flag, so the change applies
			// agent-wide at once.
			TransactionHarvestHelper.fFragmentsCalledComponentsEnabled = newFragmentCalledComponentsEnabled;
		}
	}
}
