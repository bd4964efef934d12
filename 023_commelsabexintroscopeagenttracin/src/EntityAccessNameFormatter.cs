/*
 * Expands {entity} and {context} placeholders in a metric name template from the traced
 * invocation. It then replaces every character listed in
 * KMetricNameConstants.kIllegalResourceChars with an underscore. Both lookups inspect the
 * invocation's target object, or its first parameter when there is no target. When a lookup
 * resolves nothing, it falls back to Unknown.
 */
using System;
using System.Text;
using System.Reflection;

using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.trace;

using com.melsabex.util;
using com.melsabex.util.feedback;
using Module = com.melsabex.util.feedback.Module;
using com.melsabex.introscope.agent.urlgroup;



namespace com.melsabex.introscope.agent.tracing.ef
{
    public class EntityAccessNameFormatter : INameFormatter
    {
        protected readonly IModuleFeedbackChannel fLogger; 

        protected bool isDebugEnabled;

        private static readonly String EntityPlaceHolder = "{entity}";
        private static readonly String ContextPlaceHolder = "{context}";
        private static readonly String UnknownPlaceHolder = "Unknown";

        private static readonly Module fModule = new Module("EntityAccessNameFormatter");

        private static volatile BackendPathGrouping backendGrouping;

        private static bool backendGroupingInitialized = false;

        public EntityAccessNameFormatter(IAgent agent)
        {
            fLogger = new ModuleFeedbackChannelWrapper(agent.IAgent_getModuleFeedback(), EntityAccessNameFormatter.fModule);
        }

        /// <summary>
        /// The entity name is the simple Name of the first generic argument of the object's runtime
        /// type. For example, Repo&lt;Order,int&gt; yields Order. This requires the runtime type to
        /// be a constructed generic type.
        /// </summary>
        protected virtual String getEntityName(InvocationData data)
        {
            String entityName = UnknownPlaceHolder;
            Object invocationObject = data.getInvocationObject();
            // Calls without a target object have their first argument inspected instead.
            if (invocationObject == null)
            {
                invocationObject = data.getInvocationParameterAsObject(0);
            }
            if (invocationObject != null)
            {
                Type type = invocationObject.GetType();
                Type entityType = type.GenericTypeArguments[0];
                entityName = entityType.Name;
            }
            return entityName;
        }

        private String getEntityContext(InvocationData data)
        {
            String contextName = UnknownPlaceHolder;
            Object invocationObject = data.getInvocationObject();
            if (invocationObject == null)
            {
                invocationObject = data.getInvocationParameterAsObject(0);
            }
            // The context type comes from the object's own _contextType field. Failing that, it
            // comes from the _contextType field of the object held in _exceptionInterceptor.
            Type contextType = ReflectionUtil.GetFieldCached(invocationObject, "_contextType") as Type;
            if (contextType == null)
            {
                Object configurationReader = ReflectionUtil.GetFieldCached(invocationObject, "_exceptionInterceptor");
                contextType = ReflectionUtil.GetFieldCached(configurationReader, "_contextType") as Type;
            }
            if (contextType != null)
            {
                contextName = contextType.Name;
            }
            return contextName;
        }

        public String INameFormatter_format(String name, InvocationData data)
        {
            // A null template yields null rather than an empty or placeholder name.
            if (name == null)
            {
                return null;
            }

            StringBuilder nameSB = new StringBuilder(name);
            // Each lookup runs only when its placeholder appears, and Replace substitutes every
            // occurrence. For example, Ctx {context} {entity}, with context type ShopContext and
            // entity Order, gives Ctx ShopContext Order before the illegal-character pass.
            if (name.IndexOf(EntityPlaceHolder, 0) >= 0)
            {
                String entityName = getEntityName(data);
                nameSB.Replace(EntityPlaceHolder, entityName); 
            }
            if (name.IndexOf(ContextPlaceHolder, 0) >= 0)
            {
                String contextName = getEntityContext(data);
                nameSB.Replace(ContextPlaceHolder, contextName);
            }

            // This runs after substitution, so illegal characters coming from resolved type names
            // are replaced too.
            char[] kIllegalResourceChars = KMetricNameConstants.kIllegalResourceChars;
            foreach (char ch in kIllegalResourceChars)
            {
                nameSB.Replace(ch, '_');
            }

            return nameSB.ToString();
        }
    }
}
