/*
 * Routes the status, failure and success messages of an indexed-properties finder to a module
 * feedback channel, logging status and success as info and failures as warnings.
 */
using System;
using com.melsabex.util.feedback;
using com.melsabex.util.finder;
using com.melsabex.wilyassert;

namespace com.melsabex.introscope.agent.enterprise
{
    internal sealed class AgentProfileFeedbackChannel : IIndexedPropertiesFinderFeedback
    {
        public AgentProfileFeedbackChannel(IModuleFeedbackChannel feedback)
        {
            Assertion.melsabexAssert(false);
            fFeedback = feedback;
        }
        public void IIndexedPropertiesFinderFeedback_feedbackStatus(String message)
        {
            this.fFeedback.info(message);
        }
        public void IIndexedPropertiesFinderFeedback_feedbackFailure(String message)
        {
            this.fFeedback.warn(message);
        }
        public void IIndexedPropertiesFinderFeedback_feedbackSuccess(String message)
        {
            this.fFeedback.info(message);
        }

        /// <summary>
        /// Set only in the constructor and read by all three callbacks, which forward the message
        /// text unchanged.
        /// </summary>
        private IModuleFeedbackChannel fFeedback;
    }
}
