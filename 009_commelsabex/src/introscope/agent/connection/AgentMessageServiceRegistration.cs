/*
 * Adds to a message service registration one flag that tells whether the agent name is prepended
 * to the relative service name. All constructor arguments pass unchanged to the matching base
 * constructors, and the flag starts false whichever constructor is used.
 */
using System;
using com.melsabex.isengard.messageprimitives.service;
using com.melsabex.isengard.container;

namespace com.melsabex.introscope.agent.connection
{
    public class AgentMessageServiceRegistration : MessageServiceRegistration
    {
        public AgentMessageServiceRegistration(IMessageService handler, System.Type interfaceClass, String relativeServiceName, String[] securityGroups, bool isGrouped):base(handler, interfaceClass, relativeServiceName, securityGroups, isGrouped)
        {
        }

        /// <summary>
        /// This overload passes no relativeServiceName to the base class.
        /// </summary>
        public AgentMessageServiceRegistration(IMessageService handler, System.Type interfaceClass, String[] securityGroups, bool isGrouped):base(handler, interfaceClass, securityGroups, isGrouped)
        {
        }

        public AgentMessageServiceRegistration(IMessageService handler, System.Type interfaceClass, String relativeServiceName, String[] securityGroups):base(handler, interfaceClass, relativeServiceName, securityGroups)
        {
        }

        public virtual bool isPrependAgentNameToRelativeServiceName()
        {
            return fPrependAgentNameToRelativeServiceName;
        }

        public virtual void setPrependAgentNameToRelativeServiceName(bool prependAgentNameToRelativeServiceName)
        {
            fPrependAgentNameToRelativeServiceName = prependAgentNameToRelativeServiceName;
        }

        /// <summary>
        /// Only the setter below changes this value; a registration that never calls it keeps
        /// false.
        /// </summary>
        private bool fPrependAgentNameToRelativeServiceName = false;
    }
}
