/*
 * Abstract base shared by start and end transaction instances. It keeps the transaction element
 * given at construction and leaves error and error-message storage, or forwarding, to subclasses.
 */
using com.melsabex.introscope.agent.trace.cas;

namespace com.melsabex.introscope.agent.trace.hc2 {
    public abstract class MelsabexTransactionInstance {

        public abstract System.Exception getError();

        public abstract string getErrorMessage();

        public abstract void setError(System.Exception error2);

        public abstract void setErrorMessage(string errMsg);

        protected internal ITransactionElement fElement;

        public MelsabexTransactionInstance(ITransactionElement element) {

            fElement = element;

        }

        public ITransactionElement getTransactionElement() {
            return fElement;
        }
    }
}
