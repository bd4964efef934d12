/*
 * Detects a Cloud Foundry container from the CF_INSTANCE_INDEX and VCAP_APPLICATION environment
 * variables. If both are found, it registers a trace event listener that stamps each transaction
 * trace root with a container ID. doStartService calls startPCFWorker, which reads the instance
 * index and pulls the application ID and name out of the VCAP text with getCFEnvironmentVariable.
 * It then builds the listener from these values. The listener builds the joined ID once, in its
 * constructor, and writes it on each event.
 */
using System;
using System.Text;

using com.melsabex.dotnetglue.java.util;
using System.Collections;
using com.melsabex.util.feedback;
using com.melsabex.util.heartbeat;
using com.melsabex.introscope.agent.service;
using com.melsabex.introscope.spec.server.transactiontrace;

namespace com.melsabex.introscope.agent.pcf
{
    internal class PCFService : ASimpleService
    {
        private static readonly Module kModule = new Module("PCFService");
        /// <summary>
        /// Set by every constructor call, so getService returns the most recently constructed
        /// instance, or null before any.
        /// </summary>
        private static PCFService fService = null;
      
        private IAgent fAgent;
        private CloudFoundryTraceEventListerner fTraceEventListener;

        public class CloudFoundryTraceEventListerner : IEventListener
        {
            private String fContainerID;
            private String fApplicationID;
            private String fApplicationName;
          	private IAgent fAgent;

            public CloudFoundryTraceEventListerner(IAgent agent, String applicationID, String applicationName, int containerIndex)
            {
                fAgent = agent;
                fApplicationID = applicationID;
                fApplicationName = applicationName;                
                // Example: ID abc, name shop and index 2 give abc:shop:2.
                fContainerID = fApplicationID + PCFConstants.ATTR_SEPARATOR + applicationName + PCFConstants.ATTR_SEPARATOR
                               +  Convert.ToString(containerIndex);
                fAgent.IAgent_getModuleFeedback().trace(PCFService.kModule,
                    "Application ID = " + fApplicationID + " ContainerID = " + fContainerID + " Application Name = " + fApplicationName);
            }

            public void noticeEvent(TransactionComponentData root)
            {
                if (fAgent.IAgent_getModuleFeedback().isTraceEnabled()) {
			    fAgent.IAgent_getModuleFeedback().trace("CF Container trace event:");
		    }
		    // The same container ID is written under the ATTR_ name and both TTPlugin names.
		    root.setParameterValue(PCFConstants.TCD_ATTRIBUTE_CF_CONTAINER_INDEX, fContainerID );
		    root.setParameterValue(PCFConstants.CF_PARAM_TTPLUGIN_CONTAINER_INDEX, fContainerID );
		    root.setParameterValue(PCFConstants.CF_PARAM_INDEX_CONTAINS_TO, fContainerID );		              
            if (fAgent.IAgent_getModuleFeedback().isTraceEnabled() )
            {
			fAgent.IAgent_getModuleFeedback().trace("CF Container trace event: root - " + fContainerID);
            }

            }

        }

        public PCFService()
            :
            this("PCFService")
        {
        }

        protected internal PCFService(string name)
            :
            base(name)
        {
            fService = this;
        }

		protected internal override void doStartService(IAgent agent, MapGlue parameters) {
		fAgent = agent;
		var debugMode = fAgent.IAgent_getModuleFeedback().isDebugEnabled(kModule);

		if (debugMode) {
		    fAgent.IAgent_getModuleFeedback().debug("Starting PCFService...");
      	}

        // A false result is only logged, and only at debug level.
        if (startPCFWorker()) {
            if (debugMode)
            {
                fAgent.IAgent_getModuleFeedback().debug("Done Starting PCFService");
            }
        }
        else if (debugMode)
        {
            fAgent.IAgent_getModuleFeedback().debug("Shutting down PCFService as this process is not running within a cloudfoundry container");
        }

    }

private bool startPCFWorker() {
		var debugMode = fAgent.IAgent_getModuleFeedback().isDebugEnabled(kModule);

		if (debugMode) {
			var buff = new StringBuilder();
			// Only the keys are logged, not the values.
			var map = Environment.GetEnvironmentVariables();
			foreach (DictionaryEntry entry in map) {
				buff.AppendLine("Environment Variable Key = " + entry.Key);
			}
			var logMessage = buff.ToString();
			fAgent.IAgent_getModuleFeedback().debug(logMessage);
		}

		var containerID = Environment.GetEnvironmentVariable(PCFConstants.CF_INSTANCE_INDEX);
		var vcap = Environment.GetEnvironmentVariable(PCFConstants.CF_VCAP);

		var nContainerIndex = -1;
		try {
			// Both variables must be present; otherwise the process is taken as not running in a
			// container and false is returned.
			if ((containerID != null) && (vcap != null)) {
				// If the index is not a valid integer, the catch below logs errors and execution
				// carries on with index -1.
				nContainerIndex = Convert.ToInt32(containerID);
			} else {
				return false;
			}

			
		} catch (Exception e) {
			fAgent.IAgent_getModuleFeedback().error(
					"Unable to get  CF_INSTANCE_INDEX property for container!!");
			fAgent.IAgent_getModuleFeedback().error(
					"Cloud Foundry Application Container Daemon did not start !!");
		}
		

		String applicationID = "DefaultAppID";
		var applicationName = "DefaultApp";

		try {
			// Either lookup returns null when its key or a following comma is missing, which leads
			// to false below; an exception from either lookup is caught and also returns false.
			applicationID = getCFEnvironmentVariable(vcap, PCFConstants.CF_APPLICATION_ID);
			       
            applicationName = getCFEnvironmentVariable(vcap, PCFConstants.CF_APPLICATION_NAME);

			if (applicationID != null && applicationName != null) {
				fTraceEventListener = new CloudFoundryTraceEventListerner(
						fAgent, applicationID, applicationName, nContainerIndex);
				fAgent
						.addTransactionTraceEventPostProcessor(fTraceEventListener);

				fAgent
						.IAgent_getModuleFeedback()
						.info("Cloud Foundry Application Container trace event listener registered successfully");
			} else {
				return false;
			}

		} catch (Exception e) {
		    fAgent.IAgent_getModuleFeedback().error("Could not get Application ID and name");
		    return false;
		}
        return true;
	}

        private string getCFEnvironmentVariable(String vcap, String CF_VAR) {
            var debugMode = fAgent.IAgent_getModuleFeedback().isDebugEnabled(kModule);
        	if (debugMode) {
		        fAgent.IAgent_getModuleFeedback().debug("Trying to get the environment variable: " + CF_VAR);
    	    }
            string szCFEnvVariable = null;
            var endIndex = -1;
            var index_CFVar = 0;
            if (vcap != null) {
                // IndexOf takes the first occurrence of the key text anywhere in the string.
                index_CFVar = vcap.IndexOf(CF_VAR);
                if(index_CFVar > -1) {
                    if (debugMode) {
                        fAgent.IAgent_getModuleFeedback().debug("VCAP Begin index:" + index_CFVar + " of -" + vcap);
                    }
                
                    // The comma search starts after the key, so earlier commas don't count; with
                    // no later comma, endIndex is -1 and the result stays null.
                    endIndex = vcap.IndexOf(',', index_CFVar + CF_VAR.Length);

                    if (debugMode) {
                        fAgent.IAgent_getModuleFeedback().debug("VCAP AppID End index:" + endIndex);
                    }
                
                    // Example: for "application_id":"ab12", the value starts 3 past the end of the
                    // key, skipping the quote, colon and quote. The next comma sits 5 past that
                    // start, and 5 - 1 = 4 drops the closing quote, giving ab12.
                    if (endIndex > index_CFVar) {
                        // Conversion of JSON with application_id":"12xyz-89" in VCAP would yield ':' as the
                        // separator between Key and Value pair and include '"' with each part of the pair, hence +3
                        index_CFVar += CF_VAR.Length + 3;

                        // Value string doesn't include '"' at the end hence -1
                        var szLength = endIndex - index_CFVar - 1;

                        szCFEnvVariable = vcap.Substring(index_CFVar, szLength);
                        if (debugMode) {
                            fAgent.IAgent_getModuleFeedback().debug("Retreived environment variable, prefixing " + szCFEnvVariable);
                        }
                    } else {
                        if (debugMode) {
                            fAgent.IAgent_getModuleFeedback().debug("Failed to get environment variable, prefixing " + szCFEnvVariable);
                        }	
                    }
                }
            }

        	// Null unless a value was cut out above.
        	return szCFEnvVariable;
        }

        public static PCFService getService()
        {
            return fService;
        }
        
    }

}
