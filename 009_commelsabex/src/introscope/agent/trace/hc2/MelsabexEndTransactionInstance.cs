/*
 * Represents the closing half of a traced transaction. It records a duration and keeps a link to
 * the start instance created when the transaction began. It stores no error state of its own:
 * every error getter and setter forwards to that start instance, so an error set through either
 * half is seen through both. getData also reads through the start instance.
 */
using System;

namespace com.melsabex.introscope.agent.trace.hc2 {

    public class MelsabexEndTransactionInstance : MelsabexTransactionInstance, com.melsabex.introscope.agent.trace.cas.ITransactionInstance {
        public MelsabexEndTransactionInstance(long duration, com.melsabex.introscope.agent.trace.cas.ITransactionElement element, MelsabexStartTransactionInstance startInstance) : base(element) {

            fDuration = duration;
            fStartInstance = startInstance;

        }

        public virtual com.melsabex.introscope.agent.trace.cas.ITransactionInstance getStartInstance() {
            return fStartInstance;
        }

        public virtual long getDuration() {

            return fDuration;

        }

        public virtual com.melsabex.introscope.agent.trace.IStackElement getData() {
            // No null check is made on fStartInstance, so an instance built with a null start
            // throws NullReferenceException here and in each forwarding error method.
            return  fStartInstance.getData();
        }

        public override Exception getError() {
            return fStartInstance.getError();
        }

        public override string getErrorMessage() {
            return fStartInstance.getErrorMessage();
        }

        public override void setError(Exception error2) {
            fStartInstance.setError(error2);
        }

        public override void setErrorMessage(string errMsg) {
            fStartInstance.setErrorMessage(errMsg);
        }

        private long fDuration;

        private MelsabexStartTransactionInstance fStartInstance;
    }
}
