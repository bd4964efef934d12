/*
 * Message service that resolves a business transaction component from invocation data, optionally
 * with an HTTP context wrapper, and records and checks vetoed POST URIs.
 */
using com.melsabex.isengard.messageprimitives.service;
using com.melsabex.introscope.agent.trace.asp;
using com.melsabex.introscope.spec.agent.bizdef;

namespace com.melsabex.introscope.spec.agent.beans.bizdef
{
	public interface IBizDefSupportBean : IMessageService
	{
		IBizTrx getBusinessTransactionComponent(object invocationData, bool isStartTrace);
		IBizTrx getBusinessTransactionComponent(object invocationData, IHttpContextWrapper context, bool isStartTrace);
		bool addVetoedPostURI(object servletURI);
		bool isVetoedPostURI(object servletURI);
	}
}
