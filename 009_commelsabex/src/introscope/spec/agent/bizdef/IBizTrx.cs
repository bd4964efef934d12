/*
 * Business transaction component with a read-only id and full name, settable segment, process,
 * transaction and component names, and three flags.
 */
namespace com.melsabex.introscope.spec.agent.bizdef
{
	public interface IBizTrx
	{
		long getId();
		string getBizSegmentName();
		void setBizSegmentName(string segmentName);
		string getBizProcessName();
		void setBizProcessName(string processName);
		string getBizTrxName();
		void setBizTrxName(string trxName);
		string getBizTrxComponentName();
		void setBizTrxComponentName(string trxComponentName);
		string getBizFullName();
		bool containsPostParams();
		bool isIdentifying();
		bool isResponseBased();
	}
}
