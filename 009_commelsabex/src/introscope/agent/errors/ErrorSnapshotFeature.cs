/*
 * Tracks one pending error at a time for the blame stack and turns it into an error snapshot when
 * the stack pops. flagErrorInManagedApplication records a new message, sets the any-error filter
 * flag and tags the current frame. The next onAfterPop sends a snapshot if snapshots are enabled
 * and the throttle allows, then clears the pending error. A configuration listener keeps the
 * throttle limit in step with agent properties.
 */
using System;
using com.melsabex.introscope.agent.blamestackfeature;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.util.feedback;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.blame;
using com.melsabex.introscope.spec.server.transactiontrace;
using com.melsabex.util;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.util.heartbeat;
using com.melsabex.util.properties;
using com.melsabex.introscope.spec.server;
using com.melsabex.introscope.agent.transactiontrace;

namespace com.melsabex.introscope.agent.errors
{
	public class ErrorSnapshotFeature : IBlameStackFeature, IErrorSnapshotFeature
	{
		private class AnonymousClassIConfigurationListener : IConfigurationListener
		{
			public AnonymousClassIConfigurationListener(ErrorSnapshotFeature enclosingInstance)
			{
				InitBlock(enclosingInstance);
			}
			private void  InitBlock(ErrorSnapshotFeature enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}
			private ErrorSnapshotFeature enclosingInstance;
			public ErrorSnapshotFeature Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}
			public virtual void  onChange(IndexedProperties props)
			{
				Enclosing_Instance.updateThrottleCount(props);
			}
		}
		private BlameStackFeatureBlameStack stack;
		private Throttle throttle;
		/// <summary>
		/// Holds the pending message, or the NoErrorString constant itself when none is pending;
		/// checks compare by reference, not by value.
		/// </summary>
		private System.String errorString;
		public const System.String NoErrorString = "NoError";
		private ComponentTracer fComponentTracer;
		private IAgent fAgent;
		public IConfigurationListener fListener;
		/// <summary>
		/// Messages already recorded; a message in this set is not flagged again until reset clears
		/// it.
		/// </summary>
		private SetGlue errorStrings;
		public ErrorSnapshotFeature(Throttle throttle, BlameStackFeatureBlameStack blameStack, ComponentTracer componentTracer)
		{
			this.throttle = throttle;
			this.stack = blameStack;
			this.fComponentTracer = componentTracer;
			this.errorStrings = new HashSetGlue();
			//Start assuming that we do NOT have a new error.
			this.errorString = NoErrorString;


			// If the agent is unavailable, fAgent stays null and no listener is registered, so
			// property changes never reach the throttle.
			try
			{
				fAgent = AgentShim.getAgent();
				fListener = new AnonymousClassIConfigurationListener(this);
				fAgent.addConfigurationListener(fListener);
			}
			catch (AgentNotAvailableException e)
			{
				AgentShim.handleError("ErrorSnapshotFeature cannot access agent through AgentShim", e);
			}
		}
		
		public virtual void  onBeforePush(BlameStackFeatureStackEntry entry)
		{
			//Going down
		}
		
		public virtual void  onAfterPop(BlameStackFeatureStackEntry poppedEntry, BlameStackFeatureStackEntry newTopEntry)
		{
			if (ReferenceEquals(errorString , ErrorSnapshotFeature.NoErrorString))
			{
				// Normal - not an error situation
			}
			else
			{
				if (ErrorReportingService.fIsSnapshotEnabled)
				{
					sendErrorSnapshot(poppedEntry);
				}
				// Cleared even when snapshots are disabled or throttled, so the next error can be
				// recorded.
				errorString = NoErrorString;
			}
		}
		
		/**
		* Return true if we're not swallowing the error as a duplicate
		*/
		
		public virtual bool flagErrorInManagedApplication(System.String errorMessage)
		{
			bool swallowed = false;
			// Short-circuit order matters: the message enters the seen set only when the stack is
			// non-empty and nothing is pending, so a message dropped for those reasons can be
			// flagged later. Returns true only when the message is recorded.
			if (    (stack.IBlameStack_isEmpty() == false) 
				&& (ReferenceEquals(errorString , NoErrorString)) 
				&& (errorStrings.add(errorMessage)) )
			{
				errorString = errorMessage;
				AgentSideErrorTransactionTraceFilter.AnyErrorFlag.setValue(BooleanGlue.kTrue);
				annotateFrameWithError(errorMessage);
				swallowed = true;
			}
			return swallowed;
		}
		
		
		/// <summary>
		/// Each call uses one throttle request; past the limit for the current period the snapshot
		/// is dropped with only a debug log.
		/// </summary>
		private void  sendErrorSnapshot(BlameStackFeatureStackEntry poppedEntry)
		{
			// Optimization
			if (!throttle.request())
			{
				Log.out_Renamed.debug("Throttling an error snapshot");
				return ;
			}

			Log.out_Renamed.debug("Sending an error snapshot");
			
			HashMapGlue parameters = new HashMapGlue();
			parameters.put("Trace Type", "ErrorSnapshot");

			stack.makeAndSendSnapshot(poppedEntry, parameters);
		}
		
		public virtual void  tearDown()
		{
		}
		public virtual void  setFrontBoundary(System.String component)
		{
			//self ignoring in first version
		}
		public virtual void  setEndBoundary(System.String component)
		{
			//self ignoring in first version
		}
		
		public virtual void  annotateFrameWithError(System.String string_Renamed)
		{
			// The message is cut to the InvocationData size limit before it becomes the frame's
			// Error Message parameter.
			System.String limitedString = InvocationData.limitSize(string_Renamed);
			fComponentTracer.addExtraParameter("Error Message", limitedString);
		}
		
		public virtual void  reset()
		{
			errorStrings.clear();
		}
		
		public virtual void  setThrottle(Throttle throttle)
		{
			this.throttle = throttle;
		}
		
		public virtual void  updateThrottleCount(IndexedProperties indexedProps)
		{
			// Reads the limit with a default of 10; the new value applies from the next request.
			int throttleInt = indexedProps.safeGetPositiveIntProperty("introscope.agent.errorsnapshots.throttle", 10, fAgent.IAgent_getModuleFeedback(), fAgent.IAgent_getStringLocalizer());
			throttle.setThrottle(throttleInt);
		}
	}
}
