/*
 * Adapts an IBizProcessUpdatesCallback handler to the Callback base type for a PostOffice.
 */
using com.melsabex.isengard.messageprimitives.callback;
using com.melsabex.isengard.postoffice;

namespace com.melsabex.apm.spec.tess.beans.bizdefinition
{

	public class BizProcessUpdatesCallbackWrapper : Callback
	{

		public BizProcessUpdatesCallbackWrapper()
		{
		}

		/// <summary>
		/// The explicit cast to ICallback throws if the handler doesn't implement it.
		/// </summary>
		public BizProcessUpdatesCallbackWrapper(PostOffice po, IBizProcessUpdatesCallback bpHandler) : base(po, typeof(IBizProcessUpdatesCallback), (ICallback)bpHandler)
		{
		}
	}

}
