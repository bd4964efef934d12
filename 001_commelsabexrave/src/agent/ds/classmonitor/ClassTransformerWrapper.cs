using System;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.transformer;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.security;
using com.melsabex.rave.utils;
using com.melsabex.rave.agent.properties;
using com.melsabex.util.feedback;
using com.melsabex.util.text;

namespace com.melsabex.rave.agent.ds.classmonitor
{
	
	/// <summary> 
	/// A wrapper around the class transformer singleton. 
	/// </summary>
	public class ClassTransformerWrapper : ClassFileTransformer
	{

        private ClassTransformer transformer;

        private IModuleFeedbackChannel fFeedback;

        private IStringLocalizer fLocalizer;

        public ClassTransformerWrapper(IAgent agent)
		{
			this.fFeedback = RaveAgent.getCDFeedbackChannel(agent);
			this.fLocalizer = agent.IAgent_getStringLocalizer();
			this.transformer = ClassTransformer.getTransformer();
		}

        public virtual void disable()
        {
            try
            {
                this.transformer.disable();
            }
            catch (System.Threading.ThreadInterruptedException)
            {
                this.fFeedback.debug("Interrupted whilst clearing classes list");
            }
        }

        
        public virtual sbyte[] transform(bool classLoaderIsAvailable, ClassLoaderGlue loader, String className,
            Type classBeingRedefined, ProtectionDomainGlue protectionDomain, sbyte[] classfileBuffer)
        {
            try
            {
                // On interrupt, a warning is logged and the original buffer is still returned, so
                // the class loads unchanged.
                return this.transformer.transform(classLoaderIsAvailable, loader, className, classBeingRedefined, protectionDomain, classfileBuffer);
            }
            catch (System.Threading.ThreadInterruptedException)
            {
                this.fFeedback.warn(fLocalizer.IStringLocalizer_getFormattedLocalizedString(KRaveAgentStringKeys_Fields.kRaveAgentFailedToSaveClassError, className));
            }
            return classfileBuffer;
        }
		
		/// <summary> 
		/// @param keep - if this value is true, the return value stays in the list
		/// for future use. If it is false, the returned ClassInfoContainer is removed from the list.
		/// 
		/// </summary>
		/// <returns> ClassInfoContainer the next class on the list
		/// </returns>

        public ClassInfoContainer getNextClass(bool keep)
        {
            try
            {
                return this.transformer.getNextClass(keep);
            }
            catch (System.Threading.ThreadInterruptedException)
            {
                this.fFeedback.debug("Interrupted whilst retrieving class from list");
            }
            // An interrupt is reported as an empty queue.
            return null;
        }
	}
}
