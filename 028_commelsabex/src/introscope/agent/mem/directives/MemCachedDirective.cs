/*
 * Turns one in-memory custom trace record into a compiler directive. The constructor copies the
 * record's fields once, converting the class and method strings through the schema policy and the
 * tracer type into a TracerName, and keeps no link to the record afterwards.
 * IDirective_applyToSettings registers an optional tracer group and one dynamic method tracer on
 * the settings builder, choosing an exact-class or an inheritance-based class matcher from the
 * interface flag. getText and getTextLines render the same fields as a single directive line whose
 * keyword also depends on that flag.
 */
using System;
using com.melsabex.diagnos.cmp.directives;
using com.melsabex.diagnos.cmp.directives.builder;
using com.melsabex.diagnos.cmp.directives.parser;
using com.melsabex.diagnos.cmp.tracer.builder;
using com.melsabex.diagnos.cmp.classmatcher;
using com.melsabex.diagnos.cmp.methodmatcher;
using com.melsabex.introscope.agent.db;
using com.melsabex.introscope.spec.agent.beans.dynamicinstrumentation;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.util.classfile;
using com.melsabex.util.feedback;
using com.melsabex.util.text;
using com.melsabex.util.validate;
namespace com.melsabex.introscope.agent.mem.directives
{
    public class MemCachedDirective : IMemCachedDirective, IDirective, IDynamicInstrumentationDatabaseConstants, IDynamicInstrumentationImplementationConstants
    {

        private const String kInvalidFlag
            = "Diagnos_Parsing_Invalid_Flag_Name_Key";
        /// <summary>
        /// True when the directive should match the named type and its subtypes; the collection
        /// sets it on the record for inherit-type directives before construction.
        /// </summary>
        internal bool fIsInterfaces;

        internal int fLineNumber;
        internal IMethodName fMethodName;
        internal IClassName fClassName;
        internal TracerName fTracerName;
        internal String fFlagName;
        private String fTracerResourceName;
        private String fLabelName;
        private bool fPermanent;
        private bool fTemporary;

        public MemCachedDirective(IClassSchemaPolicy policy,
            IModuleFeedbackChannel moduleFeedbackChannel,
            MemCachedDirectiveInfo element)
        {

            // Conversion errors from the policy or TracerName propagate out of the constructor;
            // the collection catches invalid class, method and tracer name exceptions and drops
            // that record.
            fLineNumber = element.getLineNumber();
            fClassName = policy.getClassName(element.getClassName());
            fMethodName = policy.getMethodName(element.getMethodName());
            fTracerResourceName = element.getResourceName();
            fTracerName = TracerName.getTracerName(element.getTracerType());
            fFlagName = element.getGroupName();
            fPermanent = element.isPermanent();
            fLabelName = element.getLabel();
            fTemporary = element.isTemporary();
            fIsInterfaces = element.isInterface();
        }

        public virtual void IDirective_applyToSettings(CompilerSettingsBuilder builder)
        {
            TracerGroupBuilder tracerGroup = null;
            try
            {
                // A group is declared only when the group name resolves to a FlagName; otherwise
                // tracerGroup stays null and the tracer below is added without a group.
                if (getFlagName() != null)
                {
                    tracerGroup = builder.getTracerGroupBuilder(getFlagName());
                    tracerGroup.setDeclared(true);
                    tracerGroup.setEnabled(true);
                    // The group's class matcher is exact even for inherit directives, unlike the
                    // tracer matcher chosen below.
                    tracerGroup.addClassMatcher(new DGExactClassMatcher(getClassName()));
                }
            }
            catch (DGInvalidFlagNameException)
            {
                // An invalid group name from either the lookup or the builder becomes a validation
                // error carrying the localizable key and the raw name, and no tracer is added in
                // that case.
                throw new ValidationException(
                    new FormattedLocalizableMessage(kInvalidFlag, fFlagName));
            }

            // Both branches pass identical arguments except the class matcher: an exact match on
            // the class name here, a deep inheritance match on it in the else branch.
            if (!fIsInterfaces)
            {
                builder.addTracer(new DynamicMethodTracerBuilder(
                    IDirective_getSource(),
                    IDirective_getLineNumber(),
                    new DGDynamicExactClassMatcher(getClassName()),
                    new NamedMethodMatcher(getMethodName()),
                    getTracerName(),
                    getTracerResourceName(),
                    tracerGroup,
                    fLabelName,
                    fTemporary,
                    fPermanent,
                    getClassName()));
            }
            else
            {
                builder.addTracer(new DynamicMethodTracerBuilder(
                    IDirective_getSource(),
                    IDirective_getLineNumber(),
                    new DGDeepInheritedClassMatcher(getClassName()),
                    new NamedMethodMatcher(getMethodName()),
                    getTracerName(),
                    getTracerResourceName(),
                    tracerGroup,
                    fLabelName,
                    fTemporary,
                    fPermanent,
                    getClassName()));
            }
        }

        private FlagName getFlagName()
        {
            return FlagName.getFlagName(fFlagName);
        }
        private TracerName getTracerName()
        {
            return fTracerName;
        }
        private IMethodName getMethodName()
        {
            return fMethodName;
        }
        private IClassName getClassName()
        {
            return fClassName;
        }

        /// <summary>
        /// Placeholders are filled from getText's array as 0 class, 1 method signature, 2 tracer, 3
        /// resource, 4 label, 5 group, so the output order is class, method, quoted label, group,
        /// tracer, quoted resource.
        /// </summary>
        private static readonly String kSmallTextFormat = "TraceOneMethodWithlabelOfClass: {0} {1} \"{4}\" {5} {2} \"{3}\"";

        private static readonly String kInheritTextFormat = "TraceOneMethodWithlabelIfInherits: {0} {1} \"{4}\" {5} {2} \"{3}\"";
        public virtual int IDirective_getLineNumber()
        {
            return fLineNumber;
        }

        public virtual string IDirective_getSource()
        {
            return "MemCached";
        }

        private String getTracerResourceName()
        {
            return fTracerResourceName;
        }

        public virtual String getText()
        {
            // For example, with label L, group G, tracer T and resource R the inherit form reads
            // TraceOneMethodWithlabelIfInherits: Class Method "L" G T "R".
            if (fIsInterfaces)
            {
                return String.Format(
                    kInheritTextFormat,
                    new Object[]
                    {
                        fClassName.getReflectionFriendlyQualifiedNameString(),
                        fMethodName.getNameAndSignatureString(),
                        fTracerName,
                        fTracerResourceName,
                        fLabelName,
                        fFlagName
                    }
                    );
            }
            else
            {
                return String.Format(
                    kSmallTextFormat,
                    new Object[]
                    {
                        fClassName.getReflectionFriendlyQualifiedNameString(),
                        fMethodName.getNameAndSignatureString(),
                        fTracerName,
                        fTracerResourceName,
                        fLabelName,
                        fFlagName
                    }
                    );
            }
        }

        /// <summary>
        /// Always a one-element list, which lets the collection merge it into its per-label lists.
        /// </summary>
        public virtual ListGlue getTextLines()
        {
            ListGlue list = new ArrayListGlue();

            list.add(getText());

            return list;
        }

        public virtual String getLabel()
        {
            return fLabelName;
        }

    }
}
