/*
 * Blame stack built on VirtualStack that adds a shared stack-type object and accepts metric
 * propagation flags without acting on them.
 */
using com.melsabex.introscope.agent.blame;
using System;
using com.melsabex.util.heartbeat;
using com.melsabex.util.feedback;

namespace com.melsabex.introscope.agent.blame
{
    public class VirtualBlameStack : VirtualStack, IBoundaryBlameStack
    {
        /// <summary>
        /// Single shared instance of an IStackType type that declares no members of its own.
        /// </summary>
        public static IStackType kStackType = new AnonymousClassIStackType();

        public VirtualBlameStack(IAgent agent) : base(agent)
        {
        }
        
        public class AnonymousClassIStackType : IStackType
        {
        }

        public virtual void setComponentMetricPropagateFlag(System.String component, int flag)
        {

        }
    }
}
