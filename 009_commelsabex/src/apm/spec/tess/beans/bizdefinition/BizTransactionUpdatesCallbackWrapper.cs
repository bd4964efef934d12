/*
 * Adapts an IBizTransactionUpdatesCallback handler to the Callback base type for a PostOffice.
 */
using com.melsabex.isengard.messageprimitives.callback;
using com.melsabex.isengard.postoffice;

namespace com.melsabex.apm.spec.tess.beans.bizdefinition
{

	public class BizTransactionUpdatesCallbackWrapper : Callback
	{

		public BizTransactionUpdatesCallbackWrapper()
		{
		}

		/// <summary>
		/// The explicit cast to ICallback throws if the callback object doesn't implement it.
		/// </summary>
		public BizTransactionUpdatesCallbackWrapper(PostOffice po, IBizTransactionUpdatesCallback btCallback) : base(po, typeof(IBizTransactionUpdatesCallback), (ICallback)btCallback)
		{
		}
	}

}
