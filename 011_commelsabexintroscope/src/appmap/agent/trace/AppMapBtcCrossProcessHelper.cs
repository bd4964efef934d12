/*
 * Carries one business transaction component owner across processes as two SharedCrossProcessData
 * parameters: its name under kBtcNameKey and its numeric id, as a string, under kBtcIdKey.
 * Incoming values become one BizDef, and the setters write or clear both keys together. A callback
 * registered by the singleton's constructor copies the received name and id into the outgoing data
 * through mergeBtcNameList.
 */
using System;

using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.transactiontrace;
using com.melsabex.introscope.spec.server.appmap;

namespace com.melsabex.introscope.appmap.agent.trace {
	
	/** this class provides cross process business transaction component information and stores it in the SharedCrossProcessData class. */
	public class AppMapBtcCrossProcessHelper : AppMapCrossProcessHelper {
		
		// incoming
		protected internal const System.String kBtcNameKey = "AppMapBtcName";
		protected internal const System.String kBtcIdKey = "AppMapBtcId";

		private static readonly AppMapBtcCrossProcessHelper kInstance = new AppMapBtcCrossProcessHelper();

		private AppMapBtcCrossProcessHelper() : base() {
			// Registers the callback once, when the static kInstance is built, so that
			// prepareOptionalParameters reaches mergeBtcNameList.
			SharedCrossProcessData.ICrossProcessDataCallBack callback = new AnonymousClassICrossProcessDataCallBack(this);
			SharedCrossProcessData.addCrossProcessDataCallback(callback);
		}

		public static AppMapBtcCrossProcessHelper getInstance() {
			return kInstance;
		}
	
		public override ListGlue getCallingProcessOwners(SharedCrossProcessData cache) {
			if (cache != null) {
				// Both the name and the id have to arrive; if either is missing, no owner is
				// reported.
				System.String addedOwner = cache.getStringParamIn(kBtcNameKey);
				if (addedOwner == null) {
					return null;
				}
				System.String addedOwnerId = cache.getStringParamIn(kBtcIdKey);
				if (addedOwnerId == null) {
					return null;
				}
				long incomingId = 0;
				// An id that does not parse as a long is logged and replaced by 0, so the owner is
				// still returned. For example, the id 12x yields a BizDef with id 0.
				try {
					incomingId = LongGlue.parseLong(addedOwnerId);
				} catch (FormatException) {
					// Exceptions from the logging call are swallowed, so they cannot stop the
					// owner from being returned.
					try {
						AgentShim.getAgent().IAgent_getModuleFeedback().warn("Error when parsing incoming id for business process "+ addedOwnerId);
					} catch (System.Exception) {
						// surpressed because of error bucket
					}
				}
				ListGlue result = new ArrayListGlue(1);
				result.add(BizDef.getInstance(addedOwner, incomingId));
				return result;
			}
			return null;
		}
		
		public override void setCalledProcessOwner(SharedCrossProcessData cache, IAppMapOwner owner) {
			if (cache != null) {
				// Null, nameless, null-instance and delayed owners clear both keys, so this method
				// always sets or clears the name and id together.
				if (owner != null && owner.getName() != null && ! owner.isNullInstance() && ! owner.isDelayedInstance()) {
					cache.addParamOut(kBtcNameKey, owner.getName()); 
					cache.addParamOut(kBtcIdKey, string.Concat(owner.getId())); 
				} else {
					cache.removeParamOut(kBtcNameKey);
					cache.removeParamOut(kBtcIdKey);
				}
			}			
		}
		
		/// <summary>
		/// Only the first owner in the list is sent, since the keys hold a single name and id.
		/// </summary>
		public override void setCalledProcessOwners(SharedCrossProcessData cache, ListGlue owners) {
			if (cache != null) {
				if (owners != null && ! owners.isEmpty()) {
					// use singleton optimization
					IAppMapOwner owner = (IAppMapOwner) owners.getValue(0);
					// Unlike setCalledProcessOwner, the name is not checked for null here.
					if (owner != null && ! owner.isNullInstance() && ! owner.isDelayedInstance()) {
						cache.addParamOut(kBtcNameKey, owner.getName());
						cache.addParamOut(kBtcIdKey, string.Concat(owner.getId())); 
					} else {
						cache.removeParamOut(kBtcNameKey);
						cache.removeParamOut(kBtcIdKey);
					}
				} else {
					cache.removeParamOut(kBtcNameKey);
					cache.removeParamOut(kBtcIdKey);
				}
			}			
		}
		
		// method to pass incoming btc name and id on to outgoing data
		private void mergeBtcNameList(SharedCrossProcessData data) {
			System.String addedOwner = data.getStringParamIn(kBtcNameKey);

			// Only non-empty incoming values are copied; a missing or empty one leaves the
			// matching outgoing key as it was.
			if (addedOwner != null && addedOwner.Length > 0) {
				data.addParamOut(kBtcNameKey, addedOwner);
			}

			System.String addedOwnerId = data.getStringParamIn(kBtcIdKey);

			if (addedOwnerId != null && addedOwnerId.Length > 0) {
				data.addParamOut(kBtcIdKey, addedOwnerId);
			}
		}

		/** subclass instance which gets called back whenever agent receives/sends out cross process data, 
		 * this instance allows collection/update of cross process parameters immediately before sending out data.
		 * copies the incoming btc name and id to the outgoing cross process parameters.
		 */
		private class AnonymousClassICrossProcessDataCallBack : SharedCrossProcessData.ICrossProcessDataCallBack {
			/// <summary>
			/// Stores the helper so the registered callback can call its private merge method.
			/// </summary>
			public AnonymousClassICrossProcessDataCallBack(AppMapBtcCrossProcessHelper enclosingInstance) {
				InitBlock(enclosingInstance);
			}
			private void  InitBlock(AppMapBtcCrossProcessHelper enclosingInstance) {
				this.enclosingInstance = enclosingInstance;
			}
			private AppMapBtcCrossProcessHelper enclosingInstance;
			public AppMapBtcCrossProcessHelper Enclosing_Instance {
				get {
					return enclosingInstance;
				}
				
			}
			public virtual void  prepareOptionalParameters(SharedCrossProcessData data) {
				Enclosing_Instance.mergeBtcNameList(data);
			}
		}
	}
}
