/*
 * Holds the opening half of a traced transaction: the stack element captured at start, plus the
 * error and error message that end instances forward to. As the start, it has no start instance of
 * its own and always reports a duration of 0.
 */
using System;

namespace com.melsabex.introscope.agent.trace.hc2 {

    public class MelsabexStartTransactionInstance : MelsabexTransactionInstance, com.melsabex.introscope.agent.trace.cas.ITransactionInstance {
        public MelsabexStartTransactionInstance(com.melsabex.introscope.agent.trace.IStackElement data, com.melsabex.introscope.agent.trace.cas.ITransactionElement element) : base(element) {

            fData = data;

        }

        public virtual com.melsabex.introscope.agent.trace.cas.ITransactionInstance getStartInstance() {
            return null;
        }

        public virtual long getDuration() {
            return 0;
        }

        public virtual com.melsabex.introscope.agent.trace.IStackElement getData() {
            return fData;
        }

        public override Exception getError() {
            return error;
        }

        public override string getErrorMessage() {
            return errorMessage;
        }

        public override void setError(Exception error2) {
            error = error2;
        }

        public override void setErrorMessage(string errMsg) {
            errorMessage = errMsg;
        }

        /// <summary>
        /// Volatile so an error written on one thread is visible to another thread that reads it,
        /// including reads forwarded from an end instance.
        /// </summary>
        private volatile Exception error;

        private volatile string errorMessage;

        private com.melsabex.introscope.agent.trace.IStackElement fData;
    }
}
