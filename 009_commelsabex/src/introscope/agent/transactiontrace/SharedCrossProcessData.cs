namespace com.melsabex.introscope.agent.transactiontrace {
	using System;
	using BooleanGlue = com.melsabex.dotnetglue.java.lang.BooleanGlue;
	using ArrayListGlue = com.melsabex.dotnetglue.java.util.ArrayListGlue;
	using CollectionGlue = com.melsabex.dotnetglue.java.util.CollectionGlue;
	using IteratorGlue = com.melsabex.dotnetglue.java.util.IteratorGlue;
	using com.melsabex.dotnetglue.java.util;
	using SequenceId = com.melsabex.introscope.spec.server.transactiontrace.SequenceId;
	using GUID = com.melsabex.isengard.postofficehub.link.net.GUID;
	using com.melsabex.util;
	using IModuleFeedbackChannel = com.melsabex.util.feedback.IModuleFeedbackChannel;
	using UnimplementedException = com.melsabex.wilyassert.UnimplementedException;
	using com.melsabex.wilyassert;
	 
	public class SharedCrossProcessData : ISharedCrossProcessData {
		 
		private volatile static com.melsabex.dotnetglue.java.util.ListGlue fCrossProcessDataCallBacks = new com.melsabex.dotnetglue.java.util.ArrayListGlue();
		private volatile static com.melsabex.dotnetglue.java.util.ListGlue kPostCrossProcessCallBacks = new com.melsabex.dotnetglue.java.util.ArrayListGlue();
		private volatile static com.melsabex.dotnetglue.java.util.ListGlue fOnCorrelationCallBacks = new com.melsabex.dotnetglue.java.util.ArrayListGlue();
		 
		private static IAgent fAgent;
		private static System.Threading.AsyncLocal<int> fIncomingPropagationFlag = new System.Threading.AsyncLocal<int>();
		private com.melsabex.introscope.spec.server.transactiontrace.SequenceId fInternalSequenceID;
		private string fCorrelationId;
		private bool fCorrelationIdRemotelyGen = false;
		private int fPropagationFlag;
		private bool fFirstInProcessFlag = true;
		private int fDepPropagationFlag;
		private int fCorrelationCount;

        /** 
         * holds parameters that are meant to be passed along with ISharedCrossProcessData. 
         * Keys are String names, values can be of any Object type. As a best practice, ISharedCrossProcessData callbacks 
         * that add their own parameters into this must identity their parameters, by the strings, with a distinctive string prefix that include their callback's names. 
        */  	
		private com.melsabex.dotnetglue.java.util.HashMapGlue fOptionalParamsIn;
		private com.melsabex.dotnetglue.java.util.HashMapGlue fOptionalParamsOut; 

        //New params intriduced for logical transaction merging defect
        //Outgoing = caller
        private string fOutgoingCallerNodeId = "";
        private string fIncomingCalledByNodeId = "";
        private string fOutgoingCallerNodeType = "";
        private string fIncomingCalledByNodeType = "";

        /** constants for keyed params  */
		public const string kCrossProcessDataKey = "CorCrossProcessData";
		public const string kCrossProcessSeqNoKey = "SeqNoCrossProcessData";
		public const string kTransactionPropagationFlag = "TransactionPropagationFlag";		
		public const string kOutgoingSeqeunceId = "OutgoingSeqNo";
		public const string kCallerName = "CallerName";
		public const string kCallerNodeType = "CallerNodeType";
		public const string kDependencyPropagationFlag = "DependencyPropagationFlag";
		public const string kTxnTraceId = "TxnTraceId";
		public const string kCallerTxnTraceTd = "CallerTxnTraceId";
		public const string kNonBlockingThreadTxnKey = "NBThreadTxn";
		public const string kCallerTimestampKey = "CallerTimestamp";
		public const string kLogicalCaller = "LogicalCaller"; //Bidirectional params
		public const string kLogicalCallerNodeType = "LogicalCallerNodeType"; //Bidirectional params
		public const string kFrontendTxnTraceId = "FrontendTxnTraceId";
		public const string kAsyncTxnTraceId = "AsyncTxnTraceId"; //The new async txn trace id param
		public const string kAsyncTxnTraceId2 = "AsyncTxnTraceId2";
		/**
		*Number of components so far
		*/
		private volatile int fComponentCount;
		private volatile bool allowedIncreaseComponentIdFlag = true;

		public SharedCrossProcessData() {
			if (fAgent == null) {
				try {
					fAgent = AgentShim.getAgent();
				}
				catch (AgentNotAvailableException) {
				}
			}
		}
		
		public static SharedCrossProcessData createNewInstance(string corid, string seqid, int propFlag) {
			SharedCrossProcessData data = new SharedCrossProcessData();
			data.setCorrelationID(corid);
			data.createSeqID(seqid);
			data.setPropagationFlag(propFlag);
			data.fOptionalParamsOut = new com.melsabex.dotnetglue.java.util.HashMapGlue();
			return data;
		}

		public override string ToString() {
			lock(this) {
				return "[ Corid: " + getCorrelationID() +
					", fOptionalParamsIn: " + ((fOptionalParamsIn != null) ? fOptionalParamsIn.ToString() : "") + 
					", fOptionalParamsOut: " + ((fOptionalParamsOut != null) ? fOptionalParamsOut.ToString() : "") + " ]";
			}	
		}
		
		//<editor-fold desc="callbacks registration"> 
		// Warning!  these are not fully thread safe.  There is a race condition between new and removed callbacks - last one wins
		public static void addCrossProcessDataCallback(SharedCrossProcessData.ICrossProcessDataCallBack cbo, IAgent agent) {
			if(cbo != null) {
				//We assume that the callbacks are not added or removed often, otherwise we should be
				//using some lock-free queue management instead.
				//Limited to 5 callbacks
				ListGlue newList = new ArrayListGlue(fCrossProcessDataCallBacks.size() + 1);
				lock(fCrossProcessDataCallBacks) {
				    ((CollectionGlue)newList).addAll(fCrossProcessDataCallBacks);
				}
				// At most five callbacks are held; a sixth asserts and is dropped.
				if(newList.size() < 5) {
					if(agent != null) {
						agent.IAgent_getModuleFeedback().debug("Adding callback to cross process cache: size is " + newList.size()); 
					}
					((CollectionGlue)newList).add(cbo);										
				}
				else {
					if(agent != null) {
						agent.IAgent_getModuleFeedback().debug("Cannot add callback to cross process cache: size is " + newList.size()); 
					}
					Assertion.melsabexAssert(false);
					return;
				}
				lock (fCrossProcessDataCallBacks) {
					// The swap only happens if no other add landed since the snapshot (size is
					// still one less); otherwise the whole add is retried recursively against the
					// newer list.
					if((fCrossProcessDataCallBacks.size() == (newList.size() - 1))) {
						fCrossProcessDataCallBacks = newList;									
						return;
					}
				}
				addCrossProcessDataCallback(cbo,agent);								
			}			
		}
		public static void addCrossProcessDataCallback(SharedCrossProcessData.ICrossProcessDataCallBack cbo) {				
			addCrossProcessDataCallback(cbo, null);
		}


		public static void addOnCorrelationIncomingCallback(SharedCrossProcessData.IOnCorrelationIncomingCallBack cbo, IAgent agent) {
			if(cbo != null) {
				//We assume that the callbacks are not added or removed often, otherwise we should be
				//using some lock-free queue management instead.
				//Limited to 5 callbacks
				ListGlue newList = new ArrayListGlue(fOnCorrelationCallBacks.size() + 1);
				lock(fOnCorrelationCallBacks) {
				    ((CollectionGlue)newList).addAll(fOnCorrelationCallBacks);
				}
				if(newList.size() < 5) {
					if(agent != null) {
						agent.IAgent_getModuleFeedback().debug("Adding correlation incoming callback to cross process cache: size is " + newList.size()); 
					}
					((CollectionGlue)newList).add(cbo);										
				}
				else {
					if(agent != null) {
						agent.IAgent_getModuleFeedback().debug("Cannot add correlation incoming callback to cross process cache: size is " + newList.size()); 
					}
					Assertion.melsabexAssert(false);
					return;
				}
				lock (fOnCorrelationCallBacks) {
					if((fOnCorrelationCallBacks.size() == (newList.size() - 1))) {
						fOnCorrelationCallBacks = newList;									
						return;
					}
				}
				addOnCorrelationIncomingCallback(cbo,agent);								
			}			
		}

		public static void addPostCrossProcessCallback(SharedCrossProcessData.IPostCrossProcessCallBack cb) {
            if (cb != null)
            {
				// Same copy-on-write and retry scheme, but with no cap on the number of callbacks.
				ListGlue newList = new ArrayListGlue(kPostCrossProcessCallBacks.size() + 1);
				lock(kPostCrossProcessCallBacks) {
				    ((CollectionGlue)newList).addAll(kPostCrossProcessCallBacks);
				}
				((CollectionGlue)newList).add(cb);
				lock (kPostCrossProcessCallBacks) {
					if((kPostCrossProcessCallBacks.size() == (newList.size() - 1))) {
						kPostCrossProcessCallBacks = newList;									
						return;
					}
				}
				addPostCrossProcessCallback(cb);								
			}
		}
		//</editor-fold> 
		//<editor-fold desc="getters/setters"> 
		public virtual void markNextCrossProcessCallAsNonBlocking() {
			addParamOut(SharedCrossProcessData.kNonBlockingThreadTxnKey, "true");
		}	
		/** 
		 * @return  value of corr count before the increment
		 */
		public virtual int incrementCorrelationCount() {
			// Post-increment: a first call on a fresh or cleared instance returns 0 and leaves the
			// count at 1.
			return fCorrelationCount++;				
		}

		/** 
		 * @return post decrement value of corr count 
		 */
		public virtual int decrementCorrelationCount() {
			// Pre-decrement: returns the count after it drops, so from 1 this returns 0.
			return --fCorrelationCount;				
		}
		public virtual void setCorrelationID(string corID, bool locallyGen) {
			if(locallyGen){
				// The locally generated path asserts, and it only sets the id when none is held
				// yet; an existing id is kept and only logged.
				Assertion.melsabexAssert(false);
				if (fCorrelationId == null) {
				    fCorrelationId = corID;
				}
				else {
					if(fAgent.IAgent_getModuleFeedback().isDebugEnabled())
						fAgent.IAgent_getModuleFeedback().debug("SharedCrossProcessData  setCorrelationID : attempt to override correlationID  locally generated one with another existing GUID ");
				}
			}
			else {
				setCorrelationID(corID);
			}
		}
		
		/// <summary>
		/// A first id is taken and marked remote. A later id replaces a local one, but once the id
		/// is remote a different value asserts and the same value is only logged.
		/// </summary>
		public virtual void setCorrelationID(string corID) {
			if (fCorrelationId == null) {
				fCorrelationId = corID;					
				fCorrelationIdRemotelyGen = true;		
			}
			else {
				if(fCorrelationIdRemotelyGen) {
					// corID is dereferenced here, so a null corID reaching this branch throws.
					if(fCorrelationId != null && (corID.Equals(fCorrelationId))) {
						try 
						{
							IAgent agentRef = AgentShim.getAgent();
							agentRef.IAgent_getModuleFeedback().debug("SharedCrossProcessData correlationId already set, but the same");
						}
						catch (AgentNotAvailableException e) 
						{
							SupportClass.WriteStackTrace(e, Console.Error);
						}
					}
					else {
						Assertion.melsabexAssert(false);
					}
				}
				else {
					fCorrelationIdRemotelyGen = true;
					fCorrelationId = corID;		
				}
			}
		}

		/// <summary>
		/// Unlike setCorrelationID this always replaces the id. It returns true only when an
		/// existing id was overwritten.
		/// </summary>
		public virtual bool overrideCorrelationId(string corId) {
			fCorrelationIdRemotelyGen = true;
			if(fCorrelationId == null) {
				fCorrelationId = corId;
				return false;
			}
			fCorrelationId = corId;
			return true;
		}
		
		public virtual string getCorrelationID() {
			return fCorrelationId;
		}

		public virtual void addParamOut(string key, string value) {
			lock(this) {
				if (fOptionalParamsOut == null) {
					fOptionalParamsOut = new com.melsabex.dotnetglue.java.util.HashMapGlue( );
				}
				fOptionalParamsOut.put(key, value); 			
			}
		}
		public virtual void addParamOut(string key, com.melsabex.dotnetglue.java.util.ArrayListGlue value) {
			lock(this) {
				if (fOptionalParamsOut == null) {
					fOptionalParamsOut = new com.melsabex.dotnetglue.java.util.HashMapGlue( );
				}
				fOptionalParamsOut.put(key, value); 			
			}
		}
		public virtual void addParamOut(string key, CrossCorrelationStringParameterProvider value) {
			lock(this) {
				if (fOptionalParamsOut == null) {
					fOptionalParamsOut = new com.melsabex.dotnetglue.java.util.HashMapGlue( );
				}
				fOptionalParamsOut.put(key, value); 			
			}
		}
		public virtual void addParamOut(string key, CrossCorrelationListParameterProvider value) {
			lock(this) {
				if (fOptionalParamsOut == null) {
					fOptionalParamsOut = new com.melsabex.dotnetglue.java.util.HashMapGlue( );
				}
				fOptionalParamsOut.put(key, value); 			
			}
		}

		public virtual string getStringParamOut(string key) {
			lock(this) {
				if (fOptionalParamsOut == null) {
					fOptionalParamsOut = new com.melsabex.dotnetglue.java.util.HashMapGlue( );
				    return null;
				}
				// Providers are resolved lazily and the result is stored back under the same key,
				// so a provider's getParam runs at most once per key.
				object value = fOptionalParamsOut.getValue(key);
				if (value is string) {
					return (string) value; 			
				}
				else if (value is CrossCorrelationStringParameterProvider) {
					string s = ((CrossCorrelationStringParameterProvider) value).getParam(key); 			
					fOptionalParamsOut.put(key, s);  //replace the provider with the instance so that we only call the provider once.
					return s;
				}
			}
			return null;
		}
		public virtual object getObjectParamOut(string key) {
			lock(this) {
				if (fOptionalParamsOut == null) {
					fOptionalParamsOut = new com.melsabex.dotnetglue.java.util.HashMapGlue( );
				    return null;
				}
				object value = fOptionalParamsOut.getValue(key);
				if (value is CrossCorrelationStringParameterProvider) {
					string s = ((CrossCorrelationStringParameterProvider) value).getParam(key); 			
					fOptionalParamsOut.put(key, s);  //replace the provider with the instance so that we only call the provider once.
					return s;
				}
				else if (value is CrossCorrelationListParameterProvider)  {
					ListGlue theList = ((CrossCorrelationListParameterProvider) value).getParam(key);
					fOptionalParamsOut.put(key, theList);
					return theList;
				}
				else
					return value;
			}
		}
		public virtual com.melsabex.dotnetglue.java.util.ListGlue getListParamOut(string key) {
			lock(this) {
				if (fOptionalParamsOut == null) {
					fOptionalParamsOut = new com.melsabex.dotnetglue.java.util.HashMapGlue( );
				    return null;
				}
				object value = fOptionalParamsOut.getValue(key);
				// Only ArrayListGlue instances are returned as lists; a value stored under this
				// key by a string overload yields null.
				if (value is ArrayListGlue) {
					return (ListGlue)value; 			
				}
				else if (value is CrossCorrelationListParameterProvider) {
					ListGlue l = ((CrossCorrelationListParameterProvider) value).getParam(key); 			
					fOptionalParamsOut.put(key, l);  //replace the provider with the instance so that we only call the provider once.
					return l;
				}
			}
			return null;
		}

		public virtual string getStringParamIn(string key) {
			lock (this) {
				if (fOptionalParamsIn == null) {
					fOptionalParamsIn = new com.melsabex.dotnetglue.java.util.HashMapGlue( );
				}
				object param = fOptionalParamsIn.getValue(key);
				if (param is string) {
					return (string) param;
				}
				else if (param is CrossCorrelationStringParameterProvider) {
					string s = ((CrossCorrelationStringParameterProvider) param).getParam(key);
					fOptionalParamsIn.put(key, s);
					return s;
				}
				return null;
			}
		}
         
		public virtual com.melsabex.dotnetglue.java.util.ListGlue getListParamIn(string key) {
			lock (this) {
				if (fOptionalParamsIn == null) {
					fOptionalParamsIn = new com.melsabex.dotnetglue.java.util.HashMapGlue( );
				}
				object param = fOptionalParamsIn.getValue(key);
				if (param is ArrayListGlue) {
					return (ArrayListGlue) param;
				}
				return null;
			}
		}

		public virtual void removeParamOut(string key) {
			lock(this) {
				if (fOptionalParamsOut != null) {
					fOptionalParamsOut.remove(key);
				}
			}
		}

		public virtual void copyOptionalParamsIn(SharedCrossProcessData data) {
			copyOptionalParamsIn(data.fOptionalParamsIn);
		}
		public virtual void copyOptionalParamsIn(com.melsabex.dotnetglue.java.util.HashMapGlue map) {
		    lock (this) {
				// The incoming map is a copy, so later changes to the source map do not show here.
				fOptionalParamsIn = new com.melsabex.dotnetglue.java.util.HashMapGlue(map);
			}
		}
		
		public virtual int getDependencyPropagationFlag() {
			return fDepPropagationFlag;
		}
		public virtual void setDependencyPropagationFlag(int depFlag) {
			// Only 1 is stored, so once the dependency flag is set it cannot be reset except by
			// clear.
			if (depFlag == 1) { //don't want to allow this to go to default, once set its stays
				fDepPropagationFlag = depFlag;
			}
		}

        //----- Node Id getters/setters...
        public virtual string getOutgoingCallerNodeId()
        {
            return fOutgoingCallerNodeId;
        }
        public virtual void setOutgoingCallerNodeId(string callerNodeId)
        {
            fOutgoingCallerNodeId = callerNodeId;
        }
        public virtual string getOutgoingCallerNodeType()
        {
            return fOutgoingCallerNodeType;
        }
        public virtual void setOutgoingCallerNodeType(string callerNodeType)
        {
            fOutgoingCallerNodeType = callerNodeType;
        }

        public virtual string getIncomingCalledByNodeId()
        {
            return fIncomingCalledByNodeId;
        }
        public virtual void setIncomingCalledByNodeId(String nodeId)
        {
            fIncomingCalledByNodeId = nodeId;
        }
        public virtual string getIncomingCalledByNodeType()
        {
            return fIncomingCalledByNodeType;
        }
        public virtual void setIncomingCalledByNodeType(string nodeType)
        {
            fIncomingCalledByNodeType = nodeType;
        }
        //----- Done with Node Id getters/setters...
		
		/**
		 * Note that if propflag was 1 and any agent tries to change it to zero,
		 * then we won't allow it.
		 * 
		 * @param flag
		 */
		public virtual void setPropagationFlag(int flag) {
			// Only a change from 1 to 0 asserts. The value is still stored afterwards, including
			// that change.
			if(fPropagationFlag == 1 && flag == 0) {
			    Assertion.melsabexAssert(false);
			}
			fPropagationFlag = flag;				
		}
				
		public virtual int getPropagationFlag() {
			return fPropagationFlag;
		}
        
		/**
		 * This is used to keep track if the incoming transaction flag was 1 so that we can do the sympathetic
		 * transaciton trace.
		 * 
		 */
		public virtual void setIncomingPropagationFlag(int flag) {
			if(flag == 1) {
			    fIncomingPropagationFlag.Value = flag;
			}
		}
		/**
		 * Return true if the agent was marked with a propFlag ==1, indicating additional trace data
		 * should be performed.
		 */
		public virtual BooleanGlue isMarkedForSympatheticCrossJVMTracing() {
			if(fIncomingPropagationFlag.Value != 1) {
				return BooleanGlue.kFalse;
			}
			else {
				return BooleanGlue.kTrue;
			}
		}
		
		/**
		 * 
		 * this function is no longer valid, please use simple getter internal api setPropagationFlag on ISharedCrossProcessData. 
		 * @param currentData
		 */
		public virtual void markForSympatheticCrossJVMTracing(ISharedCrossProcessData currentData, IModuleFeedbackChannel feedback) {
			throw new UnimplementedException("Please use setPropagationFlag API");
		}

		//</editor-fold> 
		//<editor-fold desc="serialization and propagation methods">

		public virtual void createSeqID() {
			fInternalSequenceID = new com.melsabex.introscope.spec.server.transactiontrace.SequenceId( );									
		}
		/**
		 * 
		 * @param initialValue is the current SEQID, newer incoming SEQID will override.
		 */
		public virtual void createSeqID(string initialValue) {
			SequenceId testValue = getSeqID();
			if (testValue == null) {
				fInternalSequenceID = new com.melsabex.introscope.spec.server.transactiontrace.SequenceId(initialValue);
			}
			else {
				SequenceId newValue = new com.melsabex.introscope.spec.server.transactiontrace.SequenceId(initialValue);
				if (newValue.CompareTo(testValue) >= 0) {
					fInternalSequenceID = newValue;
				}
			}
		}

		public virtual SequenceId getSeqID() {
			return fInternalSequenceID;
		}

		public virtual void incrementSequenceId() {
			if (fInternalSequenceID != null ) {
				fInternalSequenceID.incrementOutgoingLevel();
			}
		}
	
		/// <summary>
		/// Every outgoing call advances the outgoing level. A missing sequence id is created first
		/// so there is always one to return.
		/// </summary>
		private SequenceId safeUpdateSeqIDforOutgoingProcess(IModuleFeedbackChannel feedback) {
			
			if (fInternalSequenceID != null ) {
				fInternalSequenceID.incrementOutgoingLevel();
			}
			else { // not found,  create new.
				createSeqID( );	
				fInternalSequenceID.incrementOutgoingLevel();
				feedback.debug("SharedCrossProcessData: updateSeqIDforOutgoingProcess there was no pre-existing SequenceId, creating a new one"); 
			}
			return fInternalSequenceID;
		}
		
		public virtual SequenceId retrieveSeqIDforOutgoingProcess(IModuleFeedbackChannel feedback) {
			return safeUpdateSeqIDforOutgoingProcess(feedback);
		}

		/// <summary>
		/// Wire format written here is: correlation-id length byte, correlation-id bytes, then,
		/// only when a sequence id exists, its length byte, the propagation flag byte, its length
		/// byte again and its bytes, and finally the propagation flag byte. readStream skips the
		/// first two bytes after the correlation id, so the layout of both methods must change
		/// together.
		/// </summary>
		public static void writeStream(System.IO.MemoryStream stream, SharedCrossProcessData data) {
			// The length is cast to a byte, so a correlation id longer than 255 characters has its
			// length truncated and readStream would then read the wrong number of bytes.
			stream.WriteByte((byte)data.getCorrelationID().Length);// assume no greater than 256  write it raw.
			stream.Write(SupportClass.ToByteArray(SupportClass.ToSByteArray(SupportClass.ToByteArray(data.getCorrelationID()))), 0, SupportClass.ToByteArray(data.getCorrelationID()).Length);
			SequenceId incomingSeqId = data.getSeqID(); 
			if(incomingSeqId != null) {
				string sequenceId = incomingSeqId.getSequenceIdOutgoingFormat();
				if(sequenceId != null) {
					stream.WriteByte((byte)sequenceId.Length);
					stream.WriteByte((byte)data.getPropagationFlag());
					stream.WriteByte((byte)sequenceId.Length);// assume no greater than 256  write it raw.
					stream.Write(SupportClass.ToByteArray(SupportClass.ToSByteArray(SupportClass.ToByteArray(sequenceId))), 0, SupportClass.ToByteArray(sequenceId).Length);
				}
			}
			stream.WriteByte((byte)data.getPropagationFlag());
		}

		public static SharedCrossProcessData readStream(System.IO.MemoryStream stream) {
			int lengthCorrId = stream.ReadByte();
			if (lengthCorrId < 0) {
				return null;
			}
			else {
				var correlationId = new sbyte[lengthCorrId];
				int numberreads = SupportClass.ReadInput(stream, correlationId, 0, lengthCorrId);
				if (numberreads != lengthCorrId) {
					throw new System.IO.IOException("Corrupted correlation ID in trace data");
				}
				// These two reads skip the first sequence-id length byte and the leading
				// propagation flag byte that writeStream puts in front of the second length byte.
				stream.ReadByte();
				stream.ReadByte();
				int lengthSeqId = stream.ReadByte();
				// With no sequence id block in the stream, the trailing propagation flag byte is
				// consumed here as the length, and the instance falls back to sequence "1" with
				// flag 0.
				if (lengthSeqId < 0) {
					return createNewInstance(new System.String(SupportClass.ToCharArray(SupportClass.ToByteArray(correlationId))), "1", 0);
				}
				
				var sequenceId = new sbyte[lengthSeqId];
				numberreads = SupportClass.ReadInput(stream, sequenceId, 0, lengthSeqId);
				if (numberreads != lengthSeqId) {
					throw new System.IO.IOException("Corrupted correlation ID in trace data");
				}
				
				// A missing trailing flag byte (end of stream, -1) is treated as flag 0 rather
				// than an error.
				int propagatFlag = stream.ReadByte();
				if (propagatFlag < 0) {
					propagatFlag = 0;
				}
				return createNewInstance(new System.String(SupportClass.ToCharArray(SupportClass.ToByteArray(correlationId))), new System.String(SupportClass.ToCharArray(SupportClass.ToByteArray(sequenceId))), propagatFlag);
			}
		}

		/// <summary>
		/// Fields are assigned directly, bypassing setCorrelationID's override rules. The
		/// incoming-parameter copy must come before markIncomingCorrelation so callbacks see the
		/// new parameters.
		/// </summary>
		public virtual void syncCache(SharedCrossProcessData.SerializableSharedCrossProcessData data) {
			//it is assume that the incoming parameters are already set - ie. we do not want to overwrite the 
			//first in process flag
			//set correlation id GUID	
			fCorrelationId = data.corid;
			//set seq id				
			createSeqID(data.seqId);
			//set txn propagation flag
			fPropagationFlag = data.propFlag;
			setIncomingPropagationFlag(data.propFlag);// side effect keeps track if the incoming transaction flag was 1 so that we can do the sympathetic transaciton trace.
		    copyOptionalParamsIn(data.optionalParams);
								
			//fire callbacks
			markIncomingCorrelation();
		}

		public virtual void doPostCrossProcessCleanup(){
			SharedCrossProcessData data = this;
			var next = kPostCrossProcessCallBacks.iterator();
			while(next.hasNext()) {
				SharedCrossProcessData.IPostCrossProcessCallBack nextCallBack = (SharedCrossProcessData.IPostCrossProcessCallBack) next.next();
				nextCallBack.postCrossProcessCleanup(data);
			}
		}
		
		/** 
		 * lock wrapper
		 */
		public virtual SharedCrossProcessData.SerializableSharedCrossProcessData getOutgoingSerializableInstance() {
			lock(this) {
				/* tell all the other guys to add their params in */
				try {
				    var credIter = fCrossProcessDataCallBacks.iterator();
                    if (credIter != null) {
						while(credIter.hasNext()) {
							SharedCrossProcessData.ICrossProcessDataCallBack cCbk = (SharedCrossProcessData.ICrossProcessDataCallBack) credIter.next();
							cCbk.prepareOptionalParameters(this);
						}
					}
				}
				catch(System.Exception)
                {
				}

				setComponentId();
				com.melsabex.dotnetglue.java.util.HashMapGlue temp = new com.melsabex.dotnetglue.java.util.HashMapGlue(fOptionalParamsOut);
				if (fInternalSequenceID == null) {
					createSeqID( );
				}
				SerializableSharedCrossProcessData newData = 
					new SerializableSharedCrossProcessData(fCorrelationId, fInternalSequenceID.getCurrentOutgoingSequenceId(),
					(fAgent.IAgent_getComponentTracer().shouldCurrentTraceBePropagated()) ? 1 : 0
						, temp
					);
				
				return newData;
			}
		}

		public virtual void markIncomingCorrelation() {
			var inIter = fOnCorrelationCallBacks.iterator();
			while(inIter.hasNext()) {
				SharedCrossProcessData.IOnCorrelationIncomingCallBack c = (SharedCrossProcessData.IOnCorrelationIncomingCallBack) inIter.next();
				c.doOnCorrelation(this);
			}
		}

		/// <returns> new instance (with copied info)
		/// </returns>
		public virtual SharedCrossProcessData getOutgoingNonSerializedInstance() {
			lock(this) {
				var credIter = fCrossProcessDataCallBacks.iterator();
				while(credIter.hasNext()) {
					SharedCrossProcessData.ICrossProcessDataCallBack cCbk = (SharedCrossProcessData.ICrossProcessDataCallBack) credIter.next();
					cCbk.prepareOptionalParameters(this);
				}
				if (fInternalSequenceID == null) {
					createSeqID();
				}
				SharedCrossProcessData data = 
					createNewInstance(fCorrelationId, fInternalSequenceID.getCurrentOutgoingSequenceId(),
					(fAgent.IAgent_getComponentTracer().shouldCurrentTraceBePropagated()) ? 1 : 0);
				if (fOptionalParamsOut == null) {
					fOptionalParamsOut = new com.melsabex.dotnetglue.java.util.HashMapGlue();
				}
				data.fOptionalParamsIn = new com.melsabex.dotnetglue.java.util.HashMapGlue(fOptionalParamsOut);
				return data;
			}
		}

		//</editor-fold> 
		//<editor-fold desc="flag access">
		 
		/** returns true only if this process has not used this object before */
		public virtual bool isFirstInProcessFlag() {
			return fFirstInProcessFlag;
		}
					
		public virtual void setFirstInProcessFlag(bool firstInProcessFlag) {
			fFirstInProcessFlag = firstInProcessFlag;
		}
		
		//</editor-fold> 
		//<editor-fold desc="clearing, copying and cloning">

		public virtual void clear() {
			lock(this) {
				fInternalSequenceID = null;
				fCorrelationId = null;
				fCorrelationIdRemotelyGen = false;
				fFirstInProcessFlag = true;
				fPropagationFlag = 0;
				fDepPropagationFlag = 0;
				fOutgoingCallerNodeId = "";
				fIncomingCalledByNodeId = "";
				fOutgoingCallerNodeType = "";
				fIncomingCalledByNodeType = "";
				
                fCorrelationCount = 0;
                
				if (fOptionalParamsIn != null) {
					fOptionalParamsIn.clear();
				}
				if (fOptionalParamsOut != null) {
					fOptionalParamsOut.clear();					
				}
				setComponentCount(0);
			}
		}

		//</editor-fold> 
		public virtual string getCorrelationBlameKey() {
		//Attribute the remote method call to the source
		/* Used for outbound call blaming, i.e. where slow downstream components get apportioned to the the point of generation (parent) */
		
			ListGlue fromApplications = this.getListParamIn("AppMapAppNames"); // Hard dependency on AppMapping - needs to know keys that it uses!
			string appNames = null;
			if(fromApplications == null) {
				string appName = this.getStringParamIn("AppMapAppNames"); // Hard dependency on AppMapping - needs to know keys that it uses!
				if(appName != null){
					fromApplications = new ArrayListGlue(1);
					((CollectionGlue)fromApplications).add(appName);
				}
			}
			if(fromApplications != null) {
				appNames = SupportClass.CollectionToString(fromApplications);
			}
			//check for incoming BTC id
			string btcId = this.getStringParamIn("AppMapBtcId");  // Hard dependency on AppMapping - needs to know keys that it uses!
			string methodName = null;
			//check for incoming method name
			methodName = this.getStringParamIn("AppMapCallerMethodName");  // Hard dependency on AppMapping - needs to know keys that it uses!

			string callerAgentName = null;
		    //check for incoming caller agent for purpose of attributing work to the correct MOM
			callerAgentName = this.getStringParamIn("AppMapCallerAgent");  // Hard dependency on AppMapping - needs to know keys that it uses!
			
			if(appNames != null || btcId != null || methodName != null || callerAgentName != null) {
				MelsabexStringBuilder buffer = new MelsabexStringBuilder(128);

				buffer.append(appNames);
				buffer.append(btcId);
				buffer.append(callerAgentName);
				buffer.append(methodName);
				return buffer.ToString();
			} 
			return null;
		}

		//###### WORK AROUND FOR COMPONENT ID for LOGICAL TX #####
		public void setComponentCount(int i)
		{
			fComponentCount = i;
		}

		public void allowedIncreaseComponentId()
		{
			allowedIncreaseComponentIdFlag = true;
		}

		/// <summary>
		/// The counter only advances once per allowedIncreaseComponentId call, so repeated outgoing
		/// calls reuse the same id. For example, with a count of 2 and increase allowed, the id
		/// becomes "3" and stays "3" until allowed again.
		/// </summary>
		public void setComponentId()
		{
			string componentCountTemplate = "{0}";
            string newValue;
            int currentId;

			if (!allowedIncreaseComponentIdFlag)
			{
				currentId = fComponentCount;
			}
            else 
            {
                currentId = ++fComponentCount;
            }
            newValue = string.Format(componentCountTemplate, currentId);
            allowedIncreaseComponentIdFlag = false;
			addParamOut("Caller Component ID", newValue);
		}
		
		public void SetAsyncTxnTraceId()
        {
			// The token is a generated key with the sequence suffix "0" appended.
			string guidValue = com.melsabex.introscope.agent.correlation.CrossProcessCorrelationAdmin.sGuidGenerator.generateKey();
			var txnTraceToken = guidValue;
			string sequenceToken = "0";
			txnTraceToken += sequenceToken;
			addParamOut(SharedCrossProcessData.kAsyncTxnTraceId, txnTraceToken);
		}

		public virtual void addParamIn(string key, string value) {
			lock(this) {			
				if (fOptionalParamsIn == null) {
					fOptionalParamsIn = new com.melsabex.dotnetglue.java.util.HashMapGlue( );
				}
				fOptionalParamsIn.put(key, value);
			}
		}
			
	    public virtual void removeParamIn( string key) {
			lock (this) {
				if(fOptionalParamsIn != null) {
					fOptionalParamsIn.remove(key);
				}
			}
		}

		/// <summary>
		/// Internal class used for keeping track of the contents of the SharedCrossProcessData instance
		/// and perform serialization operations on 
		/// </summary>
		public class SerializableSharedCrossProcessData : com.melsabex.dotnetglue.java.io.SerializableGlue
		{
			internal string seqId;
			internal string corid;
			internal int propFlag;
			internal com.melsabex.dotnetglue.java.util.HashMapGlue optionalParams;

			public virtual string getCorId()
			{
				return corid;
			}

			private const long serialVersionUID = 77692763496594148L;

			internal SerializableSharedCrossProcessData(string corrID, 
				string sequenceId, 
				int pFlag,
				com.melsabex.dotnetglue.java.util.HashMapGlue parameters) 
				: base()
			{
				corid = corrID;
				seqId = sequenceId;
				propFlag = pFlag;
				/*
				 * parameter providers are resolved into their values before serialization
				 */
				optionalParams = prepareForSerialization(parameters);
			}

			/// <summary>
			/// Providers are resolved in place, so the map passed in is modified. The caller passes
			/// a copy of the outgoing parameters.
			/// </summary>
			private com.melsabex.dotnetglue.java.util.HashMapGlue prepareForSerialization(com.melsabex.dotnetglue.java.util.HashMapGlue parameters) {
				if (parameters != null) {
					IteratorGlue keyIter = parameters.keySet().iterator();
					while (keyIter.hasNext()) {
						object key = keyIter.next();
						if (key != null) {
							object value = parameters.getValue(key);
							if (value != null) {
								if (value is CrossCorrelationStringParameterProvider) {
									string res = ((CrossCorrelationStringParameterProvider) value).getParam(key.ToString());
									parameters.put(key, res);
							   }
								else if (value is CrossCorrelationListParameterProvider) {
									ListGlue kList = ((CrossCorrelationListParameterProvider) value).getParam(key.ToString());
									parameters.put(key, kList);
								}
							}
						}
					}
				}
				return parameters;
			}
		}

		public interface ICrossProcessDataCallBack {
			void prepareOptionalParameters(SharedCrossProcessData data);
		}
        public interface IOnCorrelationIncomingCallBack{
            void doOnCorrelation(SharedCrossProcessData data);        
    	}
        public interface IPostCrossProcessCallBack {
			void postCrossProcessCleanup(SharedCrossProcessData data);
	    }
		
	}
}
