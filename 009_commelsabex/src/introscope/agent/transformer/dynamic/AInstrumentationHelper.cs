/*
 * Keeps process-wide static settings for the agent: an instrumentation object paired with its
 * accepted callback, a validate flag, a validation feedback channel, and whether the agent started
 * from premain. initialize should run before applyInstrumentation, because until then acceptors
 * receive the null defaults.
 */
namespace com.melsabex.introscope.agent.transformer.dynamic{
	using System;
	using com.melsabex.dotnetglue.java.lang;
	using com.melsabex.util.classfile;
	using Module = com.melsabex.util.feedback.Module;
	public class AInstrumentationHelper
	{
		static volatile Object kInstrumentation;
		static volatile OnInstrumentationAcceptedCallback kOnInstrumentationAccepted;
		/// <summary>
		/// Starts false, so isValidate reports false until setValidate(true) runs.
		/// </summary>
		static bool kValidate = false;
    static com.melsabex.util.feedback.IValidationFeedbackChannel fFeedbackChannel = null;
		static volatile bool kDidStartFromPreMain = false;
		
		public static void  initialize(Object instrumentation, OnInstrumentationAcceptedCallback callback)
		{
			kInstrumentation = instrumentation;
			kOnInstrumentationAccepted = callback;
		}
		
		public static void applyInstrumentation(IInstrumentationAcceptor acceptor)
		{
			// A null acceptor is skipped silently; otherwise it receives the pair stored by the
			// last initialize call.
			if (acceptor != null)
			{
				acceptor.setInstrumentation(kInstrumentation, kOnInstrumentationAccepted);
			}
		}
		
		public static void setValidate(bool validate)
		{
			kValidate = validate;
		}
		
		public static bool isValidate()
		{
			return kValidate;
		}
    
    public static void setValidationFeedbackChannel( com.melsabex.util.feedback.IValidationFeedbackChannel feedbackChannel)
    {
      fFeedbackChannel = feedbackChannel;
    }
    public static com.melsabex.util.feedback.IValidationFeedbackChannel getValidationFeedbackChannel()
    {
      return fFeedbackChannel;
    }
		
		public static void  setAgentStartedFromPremain(bool didStartFromPreMain)
		{
			kDidStartFromPreMain = didStartFromPreMain;
		}
		
		public static bool isAgentStartedFromPremain()
		{
			return kDidStartFromPreMain;
		}

	}
}
