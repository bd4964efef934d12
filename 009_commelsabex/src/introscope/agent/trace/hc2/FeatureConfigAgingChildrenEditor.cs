/*
 * Ages out transaction elements by feature: an element meets the aging criterion exactly when its
 * agent feature indicant equals the one given at construction.
 */
using System;

using com.melsabex.introscope.agent.trace.cas;
using com.melsabex.util.feedback;

namespace com.melsabex.introscope.agent.trace.hc2
{
    public class FeatureConfigAgingChildrenEditor : AAgingChildrenEditor
    {
        private int fAgentFeatureIndicant = 0;

        public FeatureConfigAgingChildrenEditor(IModuleFeedbackChannel feedback, int agentFeatureIndicant)
            : base(feedback)
        {
            fAgentFeatureIndicant = agentFeatureIndicant;
        }

        protected override bool meetsAgingCriterion(ITransactionElement element, Object key)
        {
            // For example, an editor built with 2 accepts an element reporting 2 and rejects one
            // reporting 3; the key is ignored.
            if (element.getAgentFeatureIndicant() == fAgentFeatureIndicant)
                return true;
            return false;
        }
    }
}
