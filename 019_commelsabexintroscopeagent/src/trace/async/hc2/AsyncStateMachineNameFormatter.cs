/*
 * Expands placeholders in a trace name by replacing each key of the state machine context's
 * formatter cache with its value. The context is found on the InvocationData under the helper
 * tracer's TransactionContextKey, so formatting depends on loadStartTraceData having stored it
 * first.
 */
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.trace.@async.hc2;
using System;
using com.melsabex.util.feedback;
using System.Text;

namespace com.melsabex.introscope.agent.trace.@async.hc2
{
    class AsyncStateMachineNameFormatter : INameFormatter
    {
        private readonly IAgent fAgent;
        private readonly IModuleFeedbackChannel logger;
        private readonly com.melsabex.util.feedback.Module kModule = new com.melsabex.util.feedback.Module("Async");

        public AsyncStateMachineNameFormatter(IAgent agent)
        {
            this.fAgent = agent;
            this.logger = agent.IAgent_getModuleFeedback();
        }

        /// <summary>
        /// Returns the name unchanged when there is no context. For example, with "{method}" mapped
        /// to "Run", the name "Async|{method}" becomes "Async|Run".
        /// </summary>
        public String INameFormatter_format(String name, InvocationData data)
        {
            try
            {
                StringBuilder nameb = new StringBuilder(name);
                Boolean IsDebugEnabled = logger.isDebugEnabled();
                StateMachineTransactionContext context = data.get_Renamed(AsyncStateMachineHelperTracer.TransactionContextKey) as StateMachineTransactionContext;
                if (context == null)
                {
                    if (IsDebugEnabled)
                    {
                        String StateMachineFullName = ((object)data.getInvocationObject()).GetType().AssemblyQualifiedName;
                        logger.debug(kModule,String.Format("AsyncStateMachineNameFormatter: context is null for the statemachine = {0}", StateMachineFullName));
                    }
                    return name;
                }

                HashMapGlue formatterCache = context.FormatterCache;

                IteratorGlue formatterCacheEntrySeta = ((AbstractMapGlue)formatterCache).entrySet().iterator();

                while (formatterCacheEntrySeta.hasNext())
                {
                    object formatterCacheEntrySet = formatterCacheEntrySeta.next();
                    MapEntryGlue Entry = formatterCacheEntrySet as MapEntryGlue;
                    // Replacements follow the cache's iteration order. If one value contains
                    // another key, the result depends on that order. A value that is not a string
                    // becomes null, and its key is removed from the name.
                    nameb.Replace(Entry.getKey() as string, Entry.getValue() as string);
                }

                name = nameb.ToString();

                if (IsDebugEnabled)
                    logger.debug(kModule, String.Format("AsyncStateMachineNameFormatter: formatted Name = {0}", name));
            }
            catch (Exception error)
            {
                // On any exception, the name before formatting is returned, because name is
                // reassigned only after all replacements succeed.
                logger.error(kModule, "Exception during formatting the state machine fragment. StackTrace =  " + error.StackTrace);
            }
            return name;
        }
     }
}
