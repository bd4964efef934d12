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
	/// A wrapper around the assembly transformer singleton. 
	/// </summary>
	public class CDAssemblyFileTransformerWrapper : AssemblyFileTransformer
	{

        private CDAssemblyFileTransformer transformer;

        /// <summary>
        /// The agent argument is unused, and every wrapper shares the one transformer singleton.
        /// </summary>
        public CDAssemblyFileTransformerWrapper(IAgent agent)
		{
			transformer = CDAssemblyFileTransformer.getTransformer();
		}

        public virtual void disable()
        {
            transformer.disable();
        }

        public void transform(int assemblyID, string assemblyPath)
        {
            // Every assembly load restarts the initial wait before the path is queued.
            RuntimeAssemblyMonitor.resetInitialWait();
            transformer.transform(assemblyID, assemblyPath);
        }
		
		/// <summary> @param keep - if this value is true, the return value stays in the list
		/// for future use. If it is false, the returned ClassInfoContainer is removed from the list.
		/// 
		/// </summary>
		/// <returns> ClassInfoContainer the next class on the list
		/// </returns>

        public ClassInfoContainer getNextClass(bool keep)
        {
            return transformer.getNextClass(keep);
        }
		
		
	}
}
