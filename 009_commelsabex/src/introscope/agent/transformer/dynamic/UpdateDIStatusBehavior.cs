/*
 * Reports the dynamic instrumentation status code to the agent bridge service as a timestamped
 * command. fCode remembers the last code accepted for sending. The execute methods read the
 * transformer's current code, store it in fCode and return true when it should go out;
 * brodcastToAgentBridgeService then sends fCode. A forced-broadcast flag on the service overrides
 * the change check.
 */
namespace com.melsabex.introscope.agent.transformer.dynamic{
	using System;
	
	using IAgent = com.melsabex.introscope.agent.IAgent;
	using AbstractTimestampedCommand = com.melsabex.introscope.agent.connection.AbstractTimestampedCommand;
	using IAgentBridgeService = com.melsabex.introscope.spec.server.beans.agent.IAgentBridgeService;
	using Module = com.melsabex.util.feedback.Module;
	
	public class UpdateDIStatusBehavior:AbstractTimestampedCommand
	{
	  private static readonly com.melsabex.util.feedback.Module kModule = new Module("DIStatusCheckBehavior");
		private IDynamicInstrumentationTransformer fTransformer;
		/// <summary>
		/// Int32.MaxValue marks that no code has been recorded yet, so the first status that is
		/// read differs from it and gets sent.
		/// </summary>
		private int fCode = System.Int32.MaxValue;
		private const System.String kDIStatusCheckedBehaviorName = "DIStatusCheckBehavior";
		
		public UpdateDIStatusBehavior(IAgent agent, IDynamicInstrumentationTransformer transformer):base(agent)
		{
			fTransformer = transformer;
		}
		
		protected internal override void  brodcastToAgentBridgeService(IAgentBridgeService service)
		{
			service.handleClientDynamicStatusChanged(fCode);
			if (getFeedback().isDebugEnabled(kModule))
			{
			  getFeedback().debug(kModule, "Success in broadcasting DI status: " + fCode);
			}
		}
		
		protected internal override bool checkExecuteCondition()
		{
			try
			{
				bool forceBroadcast = fTransformer.getDynamicInstrumentationService().isForcedBroadcast();
				int currentStatus = fTransformer.getDynamicInstrumentationStatusCode(false);
				// A negative status or a forced broadcast allows execution; for example, status -1
				// yields true, while status 2 with no force yields false.
				bool check = (currentStatus < 0) || forceBroadcast;
				if (getFeedback().isTraceEnabled(kModule))
				{
				  getFeedback().trace(kModule, "check if checking status: " + check + "; new status = " + currentStatus + "; forceBroadcast = " + forceBroadcast);
				}
				if (forceBroadcast)
				{
				  // Acknowlege that we received and processed the
				  // force broadcasting request
				  fTransformer.getDynamicInstrumentationService().forceBroadcast();
				}
				return check;
			}
			catch (System.Exception is_Renamed)
			{
				if (getFeedback().isTraceEnabled(kModule))
				{
				  getFeedback().trace(kModule, "Exception when checking the DI status", is_Renamed);
				}
				
				// An exception while reading the status or the flag suppresses execution for this
				// round instead of propagating.
				return false;
			}
		}
		
		protected internal override bool executeOnAgent(IAgent agent)
		{
			int currentStatus = fTransformer.getDynamicInstrumentationStatusCode(true);
			bool forceBroadcast = fTransformer.getDynamicInstrumentationService().isForcedBroadcast();
			
			if (getFeedback().isTraceEnabled(kModule))
			{
			  getFeedback().trace(kModule, "new status: " + currentStatus + "; old status: " + fCode + "; Force broadcasting: " + forceBroadcast);
			}
			
			// Sends only on a change or a force: after registration fCode is MaxValue, so status 3
			// sets fCode to 3 and returns true, and a later unforced status 3 returns false.
			if (currentStatus != fCode || forceBroadcast)
			{
				fCode = currentStatus;
				return true;
			}
			return false;
		}
		
		protected internal override bool executeOnAgentWhenRegistered(IAgent agent)
		{
			int currentStatus = fTransformer.getDynamicInstrumentationStatusCode(true);
			// Negative codes are not recorded here, so fCode keeps its previous value and nothing
			// is sent.
			if (currentStatus >= 0)
			{
				fCode = currentStatus;
				return true;
			}
			return false;
		}
		
		protected internal override void  onBroadcastSuccess()
		{
			if (getFeedback().isDebugEnabled(kModule))
			{
			  getFeedback().debug(kModule, "Success in broadcasting DI status");
			}
		}
		
		protected internal override void onRegister()
		{
			// Resetting to the sentinel makes the next executeOnAgent treat any status other than
			// Int32.MaxValue as new, so a fresh registration resends the current code.
			fCode = System.Int32.MaxValue;
			if (getFeedback().isDebugEnabled(kModule))
			{
			  getFeedback().debug(kModule, "Registered DI status update behavior");
			}
		}
		
		protected internal override void onUnregister()
		{
			fCode = System.Int32.MaxValue;
			if (getFeedback().isDebugEnabled(kModule))
			{
			  getFeedback().debug(kModule, "Uunregistered DI status update behavior");
			}
		}
		
		protected internal override System.String getName()
		{
			return kDIStatusCheckedBehaviorName;
		}
		
		protected internal override void  onBroadcastFailure()
		{
			if (getFeedback().isDebugEnabled(kModule))
			{
			  getFeedback().debug(kModule, "Unsuccess in broadcasting DI status");
			}
		}
		protected internal override bool forceRetry()
		{
			return true;
		}
	}
}
