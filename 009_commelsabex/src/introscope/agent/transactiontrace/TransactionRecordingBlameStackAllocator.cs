/*
 * Each request for a blame stack gets a new TransactionRecordingBlameStack wrapped in a
 * DuplicateHandlingBlameStack. The new stack is given the current filter array, the trace
 * listener, the feedback, the localizer, the transaction environment and two size clamps. The
 * constructor decides once where the clamps come from: either two hot configuration properties
 * this class registers, or FilterController. Changing the filters or a clamp tells the single
 * IAllocatorChangeListener, if one is registered, through allocatorChanged.
 */
using System;
using IAgent = com.melsabex.introscope.agent.IAgent;
using IBlameStack = com.melsabex.introscope.agent.blame.IBlameStack;
using IBlameStackAllocator = com.melsabex.introscope.agent.blame.IBlameStackAllocator;
using IAllocatorChangeListener = com.melsabex.introscope.agent.blame.IAllocatorChangeListener;
using DuplicateHandlingBlameStack = com.melsabex.introscope.agent.blame.DuplicateHandlingBlameStack;
using BlameStackSnapshotPolicy = com.melsabex.introscope.stat.blame.BlameStackSnapshotPolicy;
using ITransactionTraceFilter = com.melsabex.introscope.spec.server.transactiontrace.ITransactionTraceFilter;
using ConfigurationManager = com.melsabex.util.properties.hot.ConfigurationManager;
using ConfigurationProperty = com.melsabex.util.properties.hot.ConfigurationProperty;
using PositiveIntegerConfigurationProperty = com.melsabex.util.properties.hot.PositiveIntegerConfigurationProperty;
using Module = com.melsabex.util.feedback.Module;
using IModuleFeedbackChannel = com.melsabex.util.feedback.IModuleFeedbackChannel;
using IStringLocalizer = com.melsabex.util.text.IStringLocalizer;
using BooleanGlue = com.melsabex.dotnetglue.java.lang.BooleanGlue;
using IntegerGlue = com.melsabex.dotnetglue.java.lang.IntegerGlue;
using FilterController = com.melsabex.introscope.agent.filter.FilterController;
using KIntroscopeConfigConstants = com.melsabex.introscope.install.KIntroscopeConfigConstants;
namespace com.melsabex.introscope.agent.transactiontrace
{
	
    public class TransactionRecordingBlameStackAllocator : IBlameStackAllocator
    {
        private IModuleFeedbackChannel fFeedback;
        private IStringLocalizer fLocalizer;
        private ITransactionTraceListener fListener;
        /// <summary>
        /// setFilters replaces this reference with a new array rather than changing the old one, so
        /// stacks allocated earlier keep the array they were given.
        /// </summary>
        private ITransactionTraceFilter[] fFilters;
        /// <summary>
        /// Holds at most one listener and stays null until addAllocatorChangeListener runs; it is
        /// read and written only under lock(this).
        /// </summary>
        private IAllocatorChangeListener fChangeListener;

        // these two settings can be configured at runtime.
        private volatile int fComponentCountClamp;
        /// <summary>
        /// Written by configuration callbacks on another thread; volatile so allocateBlameStack
        /// reads the latest value. Used with the old blame configuration only; the default one
        /// takes FilterController's clamps.
        /// </summary>
        private volatile int fHeadFilterClamp;
        /// <summary>
        /// Set once in defineConfigurationProperties and never changed; allocateBlameStack uses it
        /// on every call to pick where the clamps come from.
        /// </summary>
        private bool fOldConfiguration;
        private ITransactionEnvironment fTransactionEnv;
        private IAgent fAgent;

        public TransactionRecordingBlameStackAllocator(IAgent agent, ConfigurationManager configManager, Module module, IModuleFeedbackChannel feedback, IStringLocalizer localizer, ITransactionTraceListener listener, ITransactionTraceFilter[] filters, ITransactionEnvironment transactionEnv)
        {
            fAgent = agent;
            fFeedback = feedback;
            fLocalizer = localizer;
            fListener = listener;
            fFilters = filters;
            fChangeListener = null;
            // fAgent must already be assigned here, because defineConfigurationProperties reads
            // fAgent's runtime type and its configuration property.
            defineConfigurationProperties(configManager, module, feedback, localizer);
            fTransactionEnv = transactionEnv;
        }

        /// <summary>
        /// Takes the caller's array as it is and then notifies the change listener, if any.
        /// </summary>
        public virtual void setFilters(ITransactionTraceFilter[] filters)
        {
            fFilters = filters;
            notifyListener();
        }

        private void defineConfigurationProperties(ConfigurationManager configManager, Module module, IModuleFeedbackChannel feedback, IStringLocalizer localizer)
        {
            // The clamps are this allocator's own properties only when the agent is an ACommonAgent
            // and its blame configuration flag is true; otherwise FilterController defines them.
            fOldConfiguration = typeof(ACommonAgent).IsAssignableFrom(fAgent.GetType()) && ((BooleanGlue) (((ACommonAgent) fAgent).fAgentBlameConfigurationOldProperty.getValue())).booleanValue();
            if (fOldConfiguration)
            {
                // Each property gets a default limit from KIntroscopeConfigConstants and a
                // localization key, and its set_Renamed override writes the matching volatile
                // clamp field.
                configManager.add(new AnonymousClassPositiveIntegerConfigurationProperty(this, "introscope.agent.transactiontrace.componentCountClamp", new IntegerGlue(KIntroscopeConfigConstants.kTransactionTraceComponentCountDefaultLimit), "TT_Component_Count_Limit", feedback, module, localizer));
                configManager.add(new AnonymousClassPositiveIntegerConfigurationProperty1(this, "introscope.agent.transactiontrace.headFilterClamp", new IntegerGlue(KIntroscopeConfigConstants.kTransactionTraceHeadFilterDefaultLimit), "TT_Head_Filter_Limit", feedback, module, localizer));
            }
            else
            {
                // FilterController is initialized with the agent instead, and allocateBlameStack
                // asks it for both limits on every call.
                FilterController.init(fAgent);
            }
        }

        /// <summary>
        /// The override stores each new value in fComponentCountClamp and then notifies the
        /// allocator's change listener; the cast assumes the value is an IntegerGlue.
        /// </summary>
        private class AnonymousClassPositiveIntegerConfigurationProperty : PositiveIntegerConfigurationProperty
        {
            public AnonymousClassPositiveIntegerConfigurationProperty(TransactionRecordingBlameStackAllocator enclosingInstance, string Param1, IntegerGlue Param2, string Param3, IModuleFeedbackChannel Param4, Module Param5, IStringLocalizer Param6)
                : base(Param1, Param2, Param3, Param4, Param5, Param6)
            {
                InitBlock(enclosingInstance);
            }

            private void InitBlock(TransactionRecordingBlameStackAllocator enclosingInstance)
            {
                this.enclosingInstance = enclosingInstance;
            }
            private TransactionRecordingBlameStackAllocator enclosingInstance;

            override public void set_Renamed(System.Object value_Renamed)
            {
                Enclosing_Instance.fComponentCountClamp = ((IntegerGlue) value_Renamed).intValue();
                Enclosing_Instance.notifyListener();
            }

            public TransactionRecordingBlameStackAllocator Enclosing_Instance
            {
                get
                {
                    return enclosingInstance;
                }

            }
        }

        /// <summary>
        /// Does the same job as the component-count property, but for fHeadFilterClamp.
        /// </summary>
        private class AnonymousClassPositiveIntegerConfigurationProperty1 : PositiveIntegerConfigurationProperty
        {
            public AnonymousClassPositiveIntegerConfigurationProperty1(TransactionRecordingBlameStackAllocator enclosingInstance, string Param1, IntegerGlue Param2, string Param3, IModuleFeedbackChannel Param4, Module Param5, IStringLocalizer Param6)
                : base(Param1, Param2, Param3, Param4, Param5, Param6)
            {
                InitBlock(enclosingInstance);
            }

            private void InitBlock(TransactionRecordingBlameStackAllocator enclosingInstance)
            {
                this.enclosingInstance = enclosingInstance;
            }
            private TransactionRecordingBlameStackAllocator enclosingInstance;
            override public void set_Renamed(System.Object value_Renamed)
            {
                Enclosing_Instance.fHeadFilterClamp = ((IntegerGlue) value_Renamed).intValue();
                Enclosing_Instance.notifyListener();
            }

            public TransactionRecordingBlameStackAllocator Enclosing_Instance
            {
                get
                {
                    return enclosingInstance;
                }

            }
        }

        /// <summary>
        /// The policy argument is not read. Both clamps are read at call time and passed as ints,
        /// so a later configuration change does not alter the limits of a stack already allocated.
        /// </summary>
        public virtual IBlameStack allocateBlameStack(BlameStackSnapshotPolicy policy)
        {
            // policies are ignored in the agent.
            int componentCountClamp = fOldConfiguration ? fComponentCountClamp : FilterController.getComponentCountLimit();
            int headFilterClamp = fOldConfiguration ? fHeadFilterClamp : FilterController.getHeadFilterComponentLimit();
            return new DuplicateHandlingBlameStack(new TransactionRecordingBlameStack(fFeedback, fLocalizer, fListener, fFilters, componentCountClamp, headFilterClamp, fTransactionEnv));
        }

        /// <summary>
        /// Returns the field's array itself, not a copy.
        /// </summary>
        internal virtual ITransactionTraceFilter[] debug_getFilters()
        {
            return fFilters;
        }

        /// <summary>
        /// The callback runs while lock(this) is held, so it cannot overlap a call to
        /// addAllocatorChangeListener.
        /// </summary>
        private void notifyListener()
        {
            lock (this)
            {
                if (fChangeListener != null)
                {
                    fChangeListener.allocatorChanged(this);
                }
            }
        }

        /// <summary>
        /// A second registration triggers the assertion failure. If that call returns, the new
        /// listener replaces the old one.
        /// </summary>
        public virtual void addAllocatorChangeListener(IAllocatorChangeListener listener)
        {
            lock (this)
            {
                if (fChangeListener != null)
                {
                    com.melsabex.wilyassert.Assertion.melsabexFail("Error: only one listener currently supported");
                }
                fChangeListener = listener;
            }
        }
    }
}
