using System;
using cas = com.melsabex.introscope.agent.trace.cas;
using feedback = com.melsabex.util.feedback;

/// <summary>
/// Agent that monitors the performance of other programs.
/// </summary>
namespace com.melsabex.introscope.agent.trace.hc2
{
	/// <summary>
	/// BizTC limits toplevel components on a per-business basis.  By using a different aging
	/// children editor instance, we can explicitly ignore any non-BlamesComponents, and only if
	/// we see that the key is a BlameComponent with the right-BizID do we actually want to 
	/// remove it.  
	/// 
	/// @version Nov 5, 2008
	/// </summary>
	public class BizTCChildrenEditor : AAgingChildrenEditor
	{
		private long fBizId;
		
		public BizTCChildrenEditor(feedback::IModuleFeedbackChannel feedback, long bizID):base(feedback)
		{
			fBizId = bizID;
		}

		/// <summary>
		/// Only components at the toplevel which have the right businessID get purged
		/// </summary>
		/// <param name="element"> child that can be pruned/edited </param>
		/// <param name="key">object related to this child, used for finding underlying data</param>
		protected override bool meetsAgingCriterion(cas::ITransactionElement element, Object key)
		{
			// Keys of any other type are never pruned, which leaves every non-blame child
			// untouched.
			if(key is ABlameComponent) {
				ABlameComponent asBlame = (ABlameComponent) key;
				// Exact match only, so blame components of other businesses stay in place even
				// when this editor ages the same parent.
				if(asBlame.getBizId() == fBizId) {
					return true;
				}
			}
			return false;
		}
	}
}
