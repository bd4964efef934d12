/*
 * Keeps a per-thread current CompilerLogDetails, so instrumentation code can add skip details
 * without passing the record around. A caller opens a session with startSession, fills the record
 * through getCurrent, and takes it back with endSession, which also clears the thread's slot. One
 * static CurrentCompilerLogDetails holds the values, with a separate slot for each thread.
 */
using System;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using CompilerLogDetails = com.melsabex.diagnos.cmp.log.CompilerLogDetails;
using IClassName = com.melsabex.util.classfile.IClassName;
using IMethodName = com.melsabex.util.classfile.IMethodName;

namespace com.melsabex.diagnos.cmp.log
{
	public class CompilerLogDetailsSession
	{
		private static CurrentCompilerLogDetails kCurrentCompilerLogDetail;
		
		static CompilerLogDetailsSession()
		{
			kCurrentCompilerLogDetail = new CurrentCompilerLogDetails();
		}
		
		/// <summary>
		/// Stores the record only if the thread has no open session, so a second startSession
		/// before endSession leaves the first record in place. This overload sets no method name.
		/// </summary>
		public static void  startSession(System.String className)
		{
			com.melsabex.diagnos.cmp.log.CompilerLogDetails newLogDetails = new com.melsabex.diagnos.cmp.log.CompilerLogDetails(className, com.melsabex.diagnos.cmp.log.CompilerLogDetails.kNormalMessageForModeledClassAndMethod);
			kCurrentCompilerLogDetail.setCurrentLogDetails(newLogDetails);
		}
		
		public static void  startSession(System.String className, System.String methodName)
		{
			com.melsabex.diagnos.cmp.log.CompilerLogDetails newLogDetails = new com.melsabex.diagnos.cmp.log.CompilerLogDetails(className, methodName, com.melsabex.diagnos.cmp.log.CompilerLogDetails.kNormalMessageForModeledClassAndMethod);
			kCurrentCompilerLogDetail.setCurrentLogDetails(newLogDetails);
		}
		
		public static void  startSession(System.String className, System.String methodName, System.String message)
		{
			com.melsabex.diagnos.cmp.log.CompilerLogDetails newLogDetails = new com.melsabex.diagnos.cmp.log.CompilerLogDetails(className, methodName, message);
			kCurrentCompilerLogDetail.setCurrentLogDetails(newLogDetails);
		}
		
		/// <summary>
		/// Returns the shared kSinkLogDetails instead of null when no session is open.
		/// </summary>
		public static com.melsabex.diagnos.cmp.log.CompilerLogDetails getCurrent()
		{
			CompilerLogDetails result = kCurrentCompilerLogDetail.getCurrentLogDetails();
			if (result == null)
			{
				return CompilerLogDetails.kSinkLogDetails;
			}
			return result;
		}
		
		/// <summary>
		/// Returns the shared kNullLogDetails when no session was open, and the thread's slot is
		/// empty afterwards either way.
		/// </summary>
		public static com.melsabex.diagnos.cmp.log.CompilerLogDetails endSession()
		{
			CompilerLogDetails result = fetchAndClearCurrentLogDetails();
			if (result == null)
			{
				// create a null object to allow further processing, but
				// we need additional information apparently is not possible to set without sessions.
				result = com.melsabex.diagnos.cmp.log.CompilerLogDetails.kNullLogDetails;
			}
			return result;
		}
		
		/// <summary>
		/// Reads first, then clears, so the next startSession on this thread can store a new
		/// record.
		/// </summary>
		private static CompilerLogDetails fetchAndClearCurrentLogDetails()
		{
			CompilerLogDetails result = kCurrentCompilerLogDetail.getCurrentLogDetails();
			kCurrentCompilerLogDetail.clearCurrentLogDetails();
			return result;
		}
	}
}
