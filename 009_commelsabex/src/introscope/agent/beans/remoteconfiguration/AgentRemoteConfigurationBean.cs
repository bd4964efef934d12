/*
 * Lets a remote client write configuration files into the agent's directory tree, guarded by an
 * enabled flag and a comma-separated list of allowed file names. Both are read from agent
 * properties on activation and refreshed by a configuration listener. Activation also registers a
 * name change listener that republishes the service under host|process|agent name whenever the
 * negotiated name changes. A write must pass the active check, the allowed-name check and a check
 * that the canonical destination lies under the configuration resource's directory. Passivation
 * unregisters both listeners and marks the bean inactive.
 */
using com.melsabex.dotnetglue.java.io;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.spec.agent.beans.remoteconfiguration;
using com.melsabex.isengard.container.beans;
using com.melsabex.isengard.messageprimitives.service;
using com.melsabex.util;
using com.melsabex.util.feedback;
using com.melsabex.util.properties;
using System;
using System.IO;
namespace com.melsabex.introscope.agent.beans.remoteconfiguration
{
	public class AgentRemoteConfigurationBean : AIsengardBean, IAgentRemoteConfigurationService, IMessageService
	{
		/// <summary>
		/// Empty default, so when the property is absent no file name is allowed.
		/// </summary>
		private static readonly String[] kDefaultRemoteAgentConfigurationAllowedFiles = new String[0];

		private const String kRemoteAgentConfigurationEnabledKey = "introscope.agent.remoteagentconfiguration.enabled";
		private const bool kDefaultRemoteAgentConfigurationEnabled = false;

		private const String kRemoteAgentConfigurationAllowedFilesKey = "introscope.agent.remoteagentconfiguration.allowedFiles";


		private IAgent fAgent;

		private String fAgentHost;
		private String fAgentProcess;
		/// <summary>
		/// Declared new, hiding a base member of the same name; the name change listener reads and
		/// writes this field.
		/// </summary>
		private new String fQualifiedAgentName;

		private INameChangeListener fChangeListener;

		/// <summary>
		/// Replaced wholesale by the configuration listener; readers take a copy under a lock
		/// before iterating.
		/// </summary>
		private String[] fAllowedFiles;

		/// <summary>
		/// Volatile so a toggle made by the configuration listener is seen by later write requests
		/// on other threads.
		/// </summary>
		private volatile bool fActive;

		/// <summary>
		/// Static, so one listener serves all instances and stays bound to the bean that registered
		/// it first.
		/// </summary>
		private static AgentRemoteConfigurationListener sConfigListener;

		private static bool sAgentRemoteConfigurationInitialized;

		override
		public void activate()
		{
			fAgent = (IAgent) getBeanDescriptor().getInstanceData();

			bool enabled = fAgent.IAgent_getIndexedProperties().safeGetBooleanProperty(kRemoteAgentConfigurationEnabledKey, kDefaultRemoteAgentConfigurationEnabled, fAgent.IAgent_getModuleFeedback(), fAgent.IAgent_getStringLocalizer());

			fAllowedFiles = fAgent.IAgent_getIndexedProperties().safeGetSeparatedProperty(kRemoteAgentConfigurationAllowedFilesKey, ",", kDefaultRemoteAgentConfigurationAllowedFiles);

			String[] hpat = fAgent.IAgent_getHostProcessAgentTriplet();
			// The triplet's first two entries are host and process; the agent name arrives later
			// through the name change listener.
			fAgentHost = hpat[0];
			fAgentProcess = hpat[1];

			fActive = true;

			// Inactive beans still register listeners, so a later property change can enable
			// writes without reactivation.
			if (!enabled)
			{
				fActive = false;
			}


			fChangeListener = new AnonymousClassINameChangeListener(this);

			fAgent.IAgent_addNegotiatedNameChangeListener(fChangeListener);
			addRemoteAgentListener();
		}

		private class AnonymousClassINameChangeListener : INameChangeListener
		{
			private AgentRemoteConfigurationBean enclosingInstance;
			public AgentRemoteConfigurationBean Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}
			public AnonymousClassINameChangeListener(AgentRemoteConfigurationBean enclosingInstance)
			{
				InitBlock(enclosingInstance);
			}
			private void InitBlock(AgentRemoteConfigurationBean enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}
			virtual public void  INameChangeListener_nameChanged(System.String newName)
			{
				try
				{
					// The old registration is destroyed before the new one is created, so only the
					// current name is served.
					if (Enclosing_Instance.fQualifiedAgentName != null)
					{
						Enclosing_Instance.destroyMessageService(typeof(IAgentRemoteConfigurationService), Enclosing_Instance.fQualifiedAgentName);
					}
					
          // Example: host h, process p and new name Agent1 give the service name h|p|Agent1.
          Enclosing_Instance.fQualifiedAgentName = Enclosing_Instance.fAgentHost + "|" + Enclosing_Instance.fAgentProcess + "|" + newName;

					if (Enclosing_Instance.fAgent.IAgent_getModuleFeedback().isVerboseEnabled())
						Enclosing_Instance.fAgent.IAgent_getModuleFeedback().verbose("Registering RemoteConfigurationService for new agent name : " + Enclosing_Instance.fQualifiedAgentName);
					
					Enclosing_Instance.createMessageService(typeof(IAgentRemoteConfigurationService), Enclosing_Instance.fQualifiedAgentName, new System.String[]{"Workstation", "Server"});
				}
				catch (System.Exception)
				{
					Enclosing_Instance.fAgent.IAgent_getModuleFeedback().error("Failed to re-register IAgentRemoteConfigurationService on Agent name change event.");
					// Cleared on failure so the next name change does not try to destroy a
					// registration that may not exist.
					Enclosing_Instance.fQualifiedAgentName = null;
				}
			}
			
		}
		override
		public void passivate()
		{
			if (fChangeListener != null)
			{
				fAgent.IAgent_removeNegotiatedNameChangeListener(fChangeListener);
			}

			fActive = false;

			// Also resets the static flag, so the next activation of any instance registers a
			// fresh listener bound to that instance.
			removeRemoteAgentListener(sConfigListener);
			base.passivate();
		}

		private bool isAllowed(String fileName)
		{
			String [] allowedFilesRef;
      
			lock(this)
			{
				allowedFilesRef = new String[fAllowedFiles.Length];
				fAllowedFiles.CopyTo(allowedFilesRef, 0);
			}
      
			for (int i = 0; i < allowedFilesRef.Length; i++)
			{
				// Both sides are trimmed and compared case-insensitively, so " A.TXT" matches
				// "a.txt".
				if (StringGlue.equalsIgnoreCase(fileName.Trim(), allowedFilesRef[i].Trim()))
				{
					return true;
				}
			}

			return false;
		}

		private String getAllowedList()
		{
			String [] allowedFilesRef;
      
			lock(this)
			{
				allowedFilesRef = new String[fAllowedFiles.Length];
				fAllowedFiles.CopyTo(allowedFilesRef, 0);
			}
      
			String allowedList = "";
			for (int i = 0; i < allowedFilesRef.Length; i++)
			{
				if (i > 0)
				{
					allowedList += ", ";
				}
				allowedList += allowedFilesRef[i].Trim();
			}

			return allowedList;
		}

		private bool checkForAllowedRelativeDestinationDir(String agentRootDirStr, String destinationFileStr)
		{
			// Canonical forms resolve relative segments, so a destination such as
			// root/sub/../../x.cfg is judged by where it really points.
			FileGlue agentRoot = new FileGlue(agentRootDirStr).getCanonicalFile();
			FileGlue destinationFile = new FileGlue(destinationFileStr).getCanonicalFile();
			FileGlue currentDestinationDirIter = destinationFile.getParentFile();

			// Walks up from the destination's parent until it equals the root or runs out.
			// Example: root /r with destination /r/s/f checks /r/s, then /r, which matches and
			// returns true, while /x/f climbs past the filesystem root and returns false.
			while (currentDestinationDirIter != null && !currentDestinationDirIter.Equals(agentRoot))
			{
				currentDestinationDirIter = currentDestinationDirIter.getParentFile();
			}

			return currentDestinationDirIter != null;
		}

		private bool isActive()
		{
			return fActive;
		}

		private bool isAllowedAndActive(String filename)
		{
			if (!isActive())
			{
				fAgent.IAgent_getModuleFeedback().info("Failed to write to configuration file ... property introscope.agent.remoteagentconfiguration.enabled not enabled");
				throw new DisabledException("Failed to write to configuration file ... property introscope.agent.remoteagentconfiguration.enabled not enabled");
			}

			if (!isAllowed(filename))
			{
				throw new DisallowedException("This agent only allows remote transfer of following files: " + getAllowedList());
			}

			return true;
		}

		virtual public void sendConfigurationFile(String fileName, String relativeDestinationDir, sbyte[] fileData)
		{
			// Throws DisabledException or DisallowedException rather than returning false; the
			// return value is not used.
			isAllowedAndActive(fileName);

			// The root is the directory containing the agent configuration resource.
			String agentRootDirStr = new FileGlue(fAgent.IAgent_getConfigurationResource().IResource_getLocation()).getParent();

			// A null relative directory writes straight into the root; example: root /r, dir conf
			// and file a.txt give /r/conf/a.txt.
			String destinationFileStr = agentRootDirStr + (relativeDestinationDir!=null?Path.DirectorySeparatorChar +  relativeDestinationDir:"") + Path.DirectorySeparatorChar + fileName;

			if (!checkForAllowedRelativeDestinationDir(agentRootDirStr, destinationFileStr))
			{
				throw new System.IO.IOException("You can write a file only to the Introscope Agent's root directory or its subdirectories.");
			}

			// Checked after the path checks, so a disallowed destination is reported even when
			// data is also missing.
			if (fileData == null)
			{
				fAgent.IAgent_getModuleFeedback().info("Configuration file " + destinationFileStr + " cannot be written. Data is corrupt or missing");
				throw new System.IO.IOException("Configuration file " + destinationFileStr + " cannot be written. Data is corrupt or missing");
			}

			try
			{
				fAgent.IAgent_getModuleFeedback().info("Writing configuration file " + destinationFileStr + " ...");

				String path = new FileGlue(destinationFileStr).getParent();

				if (!new FileGlue(path).exists())
				{
					new FileGlue(path).mkdir();
				}


				// FileMode.Create truncates an existing file, so previous contents are replaced
				// entirely.
				FileStream out_Renamed = new FileStream(destinationFileStr, FileMode.Create);

				SupportClass.WriteOutput(out_Renamed, fileData);

				out_Renamed.Flush();
				out_Renamed.Close();
			}
			catch (IOException e)
			{
				fAgent.IAgent_getModuleFeedback().error("Error while writing configuration file " + destinationFileStr, e);
				// Logged with the path, then rethrown to the remote caller.
				throw e;
			}

			fAgent.IAgent_getModuleFeedback().info("Configuration file " + destinationFileStr + " written successfully.");
		}

		virtual public bool isRemoteAgentConfigurationEnabled(IndexedProperties newProps)
		{
			// Unlike activation, this reads the flag with getBooleanProperty instead of the safe
			// variant with feedback.
			bool enabled = newProps.getBooleanProperty(kRemoteAgentConfigurationEnabledKey, kDefaultRemoteAgentConfigurationEnabled);
			return enabled;
		}

		virtual public void addRemoteAgentListener()
		{
			// Only the first activating instance registers the listener; later instances rely on
			// it until passivation resets the flag.
			if (!sAgentRemoteConfigurationInitialized)
			{
				sAgentRemoteConfigurationInitialized = true;

				sConfigListener = new AgentRemoteConfigurationListener(fAgent.IAgent_getModuleFeedback(), this);
				fAgent.addConfigurationListener(sConfigListener);
			}
		}

		private void  removeRemoteAgentListener(AgentRemoteConfigurationListener listener)
		{
			fAgent.removeConfigurationListener(listener);
			sAgentRemoteConfigurationInitialized = false;
		}

		private class AgentRemoteConfigurationListener : IConfigurationListener
		{
			internal AgentRemoteConfigurationListener(IModuleFeedbackChannel feedback, AgentRemoteConfigurationBean parent)
			{
				this.feedback = feedback;
				this.parent = parent;
			}
			virtual public void  onChange(IndexedProperties newProps)
			{
				String[] newAllowedFiles = newProps.safeGetSeparatedProperty(kRemoteAgentConfigurationAllowedFilesKey, ",", kDefaultRemoteAgentConfigurationAllowedFiles);

				// Only an actual change of contents replaces the list and logs the update.
				if (!SupportClass.ArraySupport.Equals(parent.fAllowedFiles, newAllowedFiles))
				{
					lock (this)
					{
						parent.fAllowedFiles = newAllowedFiles;
						parent.fAgent.IAgent_getModuleFeedback().info("AgentRemoteConfiguration: allowed files list has been updated");
					}
				}


				// The flag flips only when the property disagrees with the current state, so
				// unrelated changes produce no log lines here.
				if (parent.fActive != parent.isRemoteAgentConfigurationEnabled(newProps))
				{
					parent.fActive = parent.isRemoteAgentConfigurationEnabled(newProps);
					if (parent.fActive)
					{
						parent.fAgent.IAgent_getModuleFeedback().info("AgentRemoteConfiguration has been enabled");
					}
					else
					{
						parent.fAgent.IAgent_getModuleFeedback().info("AgentRemoteConfiguration has been disabled");
					}
				}
			}

			private IModuleFeedbackChannel feedback;
			private AgentRemoteConfigurationBean parent;
		}
	}
}
