/*
 * Collects validation messages in memory instead of logging them. Info and error texts go into two
 * synchronized lists, the has* methods report whether either list holds anything, and the get*
 * methods return array copies in the order the messages were added.
 */
using System;
using com.melsabex.dotnetglue.java.util;

namespace com.melsabex.util.feedback
{
	
	public class DefaultValidationFeedbackChannel:IValidationFeedbackChannel
	{
		private ListGlue fInfos = com.melsabex.dotnetglue.java.util.CollectionsGlue.synchronizedList(new ArrayListGlue());
		private ListGlue fErrors = CollectionsGlue.synchronizedList(new ArrayListGlue());

		#region IValidationFeedbackChannel Members

		public virtual void info(System.String message)
		{
			fInfos.add(message);
		}

		public virtual bool hasInfo()
		{
			return !fInfos.isEmpty();
		}

		public virtual System.String[] getInfos()
		{
			return (System.String[]) fInfos.toArray(new System.String[fInfos.size()]);
		}

		public virtual void error(System.String message)
		{
			fErrors.add(message);
		}

		/// <summary>
		/// The cause's Message is appended after four spaces, so cause must not be null; its stack
		/// trace and type are not kept.
		/// </summary>
		public virtual void  error(System.String message, System.Exception cause)
		{
			fErrors.add(message + "    " + cause.Message);
		}
		
		public virtual bool hasError()
		{
			return !fErrors.isEmpty();
		}

		public virtual System.String[] getErrors()
		{
			return (System.String[]) fErrors.toArray(new System.String[fErrors.size()]);				
		}
			
				

		#endregion
	}
}
