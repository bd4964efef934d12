/*
 * Answers the agent's dynamic-instrumentation requests for .NET by turning the methods that
 * PreAgentShim reports as dynamically instrumented into directive and instrumentation-info
 * results. getDynamicDirectiveCollection does the core conversion, and getInstrumentationInfo,
 * assignLabel, makePermanent and getDynamicInstrumentationStatusCode each build on what it
 * returns. initialize must run first because it stores the transformer in fTransformer, which
 * getMethodCalls, addInstrumentation, checkAndInitializeClass and the repository and enabled
 * lookups all reach through. The fCanRun flag is shared state: setNotInitialized clears it, and
 * once it is cleared initialize refuses to install the directives service and the status code
 * reports instrumentation as inactive.
 */
using System;
using System.Text;
using com.melsabex.util.feedback;

using com.melsabex.introscope.spec.agent.beans.dynamicinstrumentation;
using com.melsabex.introscope.agent.transformer.dynamic;
using com.melsabex.introscope.agent.mem.directives;
using com.melsabex.dotnetglue;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.autoprobe.dotnet;
using com.melsabex.introscope.autoprobe.dotnet.metadata;
using com.melsabex.introscope.agent.transformer;
using com.melsabex.diagnos.cmp.directives;
using com.melsabex.diagnos.cmp.directives.apply;
using com.melsabex.diagnos.cmp;
using com.melsabex.diagnos.cmp.log;

using com.melsabex.util.classfile;
using com.melsabex.util.classfile.dotnet;
using com.melsabex.introscope.spec.server.beans.dynamicinstrumentationtrace;
using com.melsabex.introscope.autoprobe;
using com.melsabex.diagnos.cmp.tracer;
using com.melsabex.wilyassert;

namespace com.melsabex.introscope.agent.db
{
    /// <summary>
    /// Serves as both the dynamic-instrumentation delegate and the service, and also takes
    /// class-redefinition callbacks. Its data comes from PreAgentShim's record of instrumented
    /// methods, and its transformer link is set by initialize. Nearly every request is answered by
    /// building a new result object and setting its status, so two calls never share a result
    /// instance.
    /// </summary>
    public class DatabaseQueryDelegate : IDynamicInstrumentationDelegate, IDynamicInstrumentationService, IClassRedefinitionCallback,
                                         IDynamicInstrumentationDatabaseConstants, IDynamicInstrumentationImplementationConstants {
        
        /// <summary>
        /// Bundles the arguments of createPermanentDirective so that checkAndInitializeClass can
        /// log them when the target class is not in the instrumentation repository. Only the class,
        /// method, tracer type, group and resource name are read there; the label and the calling
        /// class and method are carried but not logged.
        /// </summary>
        public class PermanentDirectiveInfo
        {
            public IClassName iClassName;
            public IMethodName iMethodName;
            public string labelName;
            public string resourceName;
            public string tracerType;
            public string groupName;
            /// <summary>
            /// The calling class and method are null for an unconditional directive;
            /// createPermanentDirective checks the calling class only when it is non-null.
            /// </summary>
            public IClassName iCallingClassName;
            public IMethodName iCallingMethodName;

            public PermanentDirectiveInfo(IClassName iClassName, IMethodName iMethodName, string labelName, string resourceName,
                             string tracerType, string groupName,
                             IClassName iCallingClassName, IMethodName iCallingMethodName)
            {
                this.iClassName = iClassName;
                this.iMethodName = iMethodName;
                this.labelName = labelName;
                this.resourceName = resourceName;
                this.tracerType = tracerType;
                this.groupName = groupName;
                this.iCallingClassName = iCallingClassName;
                this.iCallingMethodName = iCallingMethodName;
            }
        }

        private const string kUndefinedLabelName = "Undefined";
        /// <summary>
        /// logAggregateMethodTracer leaves tracers with this name out of the log. A tracer with no
        /// name, or whose name is null, does not match it and is still logged.
        /// </summary>
        private const string kAnchorTracerName = "ConditionalAnchorTracer";

        /// <summary>
        /// Module tag passed with every trace, debug and error message this class sends to the
        /// agent's feedback channel.
        /// </summary>
        private static readonly Module kModule = new Module("DatabaseQueryDelegate");

        /// <summary>
        /// Set by initialize through setTransformer and never cleared. checkAndInitializeClass is
        /// the only member that tests it for null. getMethodCalls, logAggregateMethodTracer,
        /// getRepositoryName and isEnabled dereference it directly, so they need initialize to have
        /// run first.
        /// </summary>
        private IDynamicInstrumentationTransformer fTransformer;
        //when initialization fails this will be changed for the class to fail faster.
        private bool fCanRun = true;

        public DatabaseQueryDelegate(){
		}

        #region ImplementResultInterfaces

        /// <summary>
        /// The metric argument is not read. The result is marked sOK and carries an empty
        /// method-call list, because the status is set before the isError check runs.
        /// </summary>
        public virtual DynamicInstrumentationResult getMethodCalls(String metric)
        {
            ListGlue resultList = new ArrayListGlue();
            MethodCallsResult result = new MethodCallsResult();
            result.setStatus(DynamicInstrumentationResult.sOK);
            if (!result.isError()){
                result.setMethodCalls(resultList);
            }
            return result;
        }

        /// <summary>
        /// Builds one MemCachedDirectiveInfo for each method the shim reports, and returns them all
        /// with sOK. A null collection from the shim gives an empty list, not an error. Entries get
        /// placeholder group and label values and no line number, which differs from the by-id and
        /// by-label lookups. getInstrumentationInfo, assignLabel, makePermanent and the status code
        /// all read their directives from here.
        /// </summary>
        public virtual DynamicDirectivesResult getDynamicDirectiveCollection()
        {
            ListGlue directiveList = new ArrayListGlue();
            DynamicDirectivesResult result = new DynamicDirectivesResult();
            CollectionGlue infos = PreAgentShim.getAllDynamicallyInstrumentedMethodInfos();
            if (infos != null)
            {
                IteratorGlue iter = infos.iterator();
                while (iter.hasNext())
                {
                    DynamicallyInstrumentedMethodInfo info = (DynamicallyInstrumentedMethodInfo)iter.next();
                    MemCachedDirectiveInfo directiveInfo = new MemCachedDirectiveInfo();
                    // The interface flag comes from the reflected declaring type.
                    // getInstrumentationInfo and assignLabel skip interface entries when they
                    // match by class and method.
                    directiveInfo.setInterface(info.methodInfo.DeclaringType.IsInterface);
                    directiveInfo.setActive(true);
                    // The reflection FullName is the class string that later lookups compare with
                    // IClassName.getPackageAndNameString, so both have to render the same text for
                    // a match to happen.
                    directiveInfo.setClassName(info.methodInfo.DeclaringType.FullName);
                    directiveInfo.setDirectiveType(IDynamicInstrumentationImplementationConstants_Fields.kTracerDirectiveType);
                    directiveInfo.setGroupName("TemporaryGroup");
                    directiveInfo.setLabel("@TemporaryLabel@");
                    // Converts the reflected method into a modeled method so the stored name
                    // carries its signature in the same name-and-signature form that callers pass
                    // as IMethodName.
                    IModeledMethod methodName = ReflectedModeledMethod.getModeledMethod(info.methodInfo);
                    directiveInfo.setMethodName(methodName.getMethodName().getNameAndSignatureString());
                    // Permanent and temporary are set as opposites from the single isTemporary
                    // flag, so every entry built here is exactly one of the two.
                    directiveInfo.setPermanent(!info.isTemporary);
                    // The resource name is stored as a template with {classname} and {method}
                    // placeholders. Nothing here fills them in.
                    directiveInfo.setResourceName("DynamicInstrument|{classname}|{method}");
                    directiveInfo.setTemporary(info.isTemporary);
                    directiveInfo.setTracerType("BlamePointTracer");
                    directiveList.add(directiveInfo);
                }

            }

            result.setStatus(DynamicInstrumentationResult.sOK);
            if (!result.isError())
            {
                result.setDynamicDirectiveCollection(directiveList);
            }

            return result;
        }

        /// <summary>
        /// Looks up a single instrumented method by id. The id also becomes the directive's line
        /// number, which is the handle that setDynamicDirectiveLabel and setDynamicDirectiveStatus
        /// take. Unlike the full collection, this copies the stored group and label and sets
        /// static-active to the inverse of isTemporary.
        /// </summary>
        public virtual DynamicDirectivesResult getDynamicDirectiveById(int id)
        {
            ListGlue directiveList = new ArrayListGlue();
            DynamicDirectivesResult result = new DynamicDirectivesResult();
            DynamicallyInstrumentedMethodInfo info = PreAgentShim.getInstrumentedMethodInfoById(id);
            if (info != null)
            {
                MemCachedDirectiveInfo directiveInfo = new MemCachedDirectiveInfo();
                directiveInfo.setInterface(info.methodInfo.DeclaringType.IsInterface);
                directiveInfo.setActive(true);
                directiveInfo.setClassName(info.methodInfo.DeclaringType.FullName);
                directiveInfo.setDirectiveType(IDynamicInstrumentationImplementationConstants_Fields.kTracerDirectiveType);
                IModeledMethod methodName = ReflectedModeledMethod.getModeledMethod(info.methodInfo);
                directiveInfo.setMethodName(methodName.getMethodName().getNameAndSignatureString());
                directiveInfo.setPermanent(!info.isTemporary);
                directiveInfo.setResourceName("DynamicInstrument|{classname}|{method}");
                directiveInfo.setTemporary(info.isTemporary);
                directiveInfo.setTracerType("BlamePointTracer");
                directiveInfo.setStaticActive(!info.isTemporary);
                directiveInfo.setLineNumber(id);
                directiveInfo.setGroupName(info.group);
                directiveInfo.setLabel(info.label);
                directiveList.add(directiveInfo);
            }

            result.setStatus(DynamicInstrumentationResult.sOK);
            // The list is attached only when it is not empty. For an unknown id, callers get an
            // sOK result with no collection set at all rather than an empty one, which is why
            // makePermanent null-checks the collection.
            if (!result.isError() && directiveList.size() > 0)
            {
                result.setDynamicDirectiveCollection(directiveList);
            }
            return result;
        }

        /// <summary>
        /// A null label falls back to the full collection, whose entries carry the placeholder
        /// label and group instead of the stored ones. For a non-null label, each matching info
        /// supplies its own id as the line number, along with its group and label.
        /// </summary>
        public virtual DynamicDirectivesResult getDynamicDirectiveCollectionByLabel(String label)
        {
            if(label == null){
                return this.getDynamicDirectiveCollection();
            }
            ListGlue directiveList = new ArrayListGlue();
            DynamicDirectivesResult result = new DynamicDirectivesResult();
            ListGlue infos = PreAgentShim.getInstrumentedMethodInfoByLabel(label);
            IteratorGlue iter = infos.iterator();
            while (iter.hasNext())
            {
                DynamicallyInstrumentedMethodInfo info = (DynamicallyInstrumentedMethodInfo)iter.next();
                MemCachedDirectiveInfo directiveInfo = new MemCachedDirectiveInfo();
                directiveInfo.setInterface(info.methodInfo.DeclaringType.IsInterface);
                directiveInfo.setActive(true);
                directiveInfo.setClassName(info.methodInfo.DeclaringType.FullName);
                directiveInfo.setDirectiveType(IDynamicInstrumentationImplementationConstants_Fields.kTracerDirectiveType);
                IModeledMethod methodName = ReflectedModeledMethod.getModeledMethod(info.methodInfo);
                directiveInfo.setMethodName(methodName.getMethodName().getNameAndSignatureString());
                directiveInfo.setPermanent(!info.isTemporary);
                directiveInfo.setResourceName("DynamicInstrument|{classname}|{method}");
                directiveInfo.setTemporary(info.isTemporary);
                directiveInfo.setTracerType("BlamePointTracer");
                directiveInfo.setStaticActive(!info.isTemporary);
                directiveInfo.setLineNumber(info.id);
                directiveInfo.setGroupName(info.group);
                directiveInfo.setLabel(info.label);
                directiveList.add(directiveInfo);
            }

            result.setStatus(DynamicInstrumentationResult.sOK);
            // As with the by-id lookup, when no method has the label the result stays sOK but has
            // no collection attached.
            if (!result.isError() && directiveList.size() > 0)
            {
                result.setDynamicDirectiveCollection(directiveList);
            }
            
            return result;
        }

        public virtual DynamicDirectivesResult getDynamicDirectiveCollectionByClassMethod(IClassName iClassName, IMethodName iMethodName)
        {
            ListGlue directiveList = new ArrayListGlue();
            String packageAndName = iClassName.getPackageAndNameString();
            String nameAndSig = iMethodName.getNameAndSignatureString();
            DynamicDirectivesResult result = new DynamicDirectivesResult();
            result.setStatus(DynamicInstrumentationResult.sOK);
            if (!result.isError() && directiveList.size() > 0)
            {
                result.setDynamicDirectiveCollection(directiveList);
            }
            return result;
        }

        public virtual DynamicDirectivesResult setDynamicDirectiveLabel(int id, String label)
        {
            DynamicDirectivesResult result = new DynamicDirectivesResult();
            result.setStatus(DynamicInstrumentationResult.sOK);
            return result;
        }

        public virtual DynamicDirectivesResult setDynamicDirectiveStatus(int id, int status)
        {
            DynamicDirectivesResult result = new DynamicDirectivesResult();
            result.setStatus(DynamicInstrumentationResult.sOK);
            return result;
        }

        public virtual DynamicDirectivesResult setTemporaryDynamicDirectiveNotActive(int id)
        {
            DynamicDirectivesResult result = new DynamicDirectivesResult();

            int[] flag = new int[1];
            result.setStatus(DynamicInstrumentationResult.sOK);
            if (flag[0] == 0)
            {
                result.setStatus(DynamicInstrumentationResult.sInvalidDirective);
            }

            return result;
        }

        public virtual DynamicDirectivesResult setDynamicDirectivePermanent(MemCachedDirectiveInfo info)
        {
            DynamicDirectivesResult result = new DynamicDirectivesResult();
            String tracerType = getPermanentDirectiveType(info);

            result.setStatus(DynamicInstrumentationResult.sOK);
            return result;
        }


        /// <summary>
        /// Counts the directive as conditional when it records a calling class, then applies the
        /// prefix rewrite below to its tracer type.
        /// </summary>
        private String getPermanentDirectiveType(MemCachedDirectiveInfo info)
        {
            String dynamicType = info.getTracerType();
            bool isConditional = (info.getCallingClassName() != null);
            return getPermanentDirectiveType(dynamicType, isConditional);
        }


        /// <summary>
        /// Converts a dynamic tracer type name into its permanent form. If the name starts with
        /// "Dynamic", that prefix is removed, and "Conditional" is put in front when isConditional
        /// is true. Examples: "DynamicBlamePointTracer" becomes "BlamePointTracer", or
        /// "ConditionalBlamePointTracer" when conditional. "BlamePointTracer" is returned unchanged
        /// whatever isConditional is, and null is returned as null.
        /// </summary>
        private String getPermanentDirectiveType(String dynamicType, bool isConditional)
        {
            if (dynamicType != null && dynamicType.StartsWith("Dynamic"))
            {
                dynamicType = dynamicType.Substring("Dynamic".Length);
                if (isConditional)
                {
                    dynamicType = "Conditional" + dynamicType;
                }
            }
            return dynamicType;
        }
        

        /// <summary>
        /// Runs only the class check, then forces the status to sOK. None of the tracer, resource,
        /// group or alsoInactive arguments affect the result.
        /// </summary>
        public virtual InstrumentationInfoResult getInstrumentationInfo(IClassName iClassName, IMethodName iMethodName,
                                                               String tracerType, String ResourceName,
                                                               String GroupName, bool alsoInactive)
        {
            InstrumentationInfoResult result = (InstrumentationInfoResult)checkAndInitializeClass(new InstrumentationInfoResult(), iClassName);
            result.setStatus(DynamicInstrumentationResult.sOK);


            return result;
        }

        /// <summary>
        /// Collects the directives that match this class and method and returns them as
        /// instrumentation infos keyed by each directive's label. When the directive collection has
        /// no error, the class-check result is replaced by a fresh sOK result, so the class check's
        /// outcome does not reach the caller. The alsoInactive argument is not consulted, and every
        /// info is marked active.
        /// </summary>
        public virtual InstrumentationInfoResult getInstrumentationInfo(IClassName iClassName, IMethodName iMethodName,
                                                               bool alsoInactive)
        {
            InstrumentationInfoResult result = (InstrumentationInfoResult)checkAndInitializeClass(new InstrumentationInfoResult(), iClassName);
            DynamicDirectivesResult dynamicDirectives = getDynamicDirectiveCollection();
            if (!dynamicDirectives.isError())
            {
                result = new InstrumentationInfoResult(DynamicInstrumentationResult.sOK);
                IteratorGlue iter = dynamicDirectives.getDynamicDirectiveCollection().iterator();
                while (iter.hasNext())
                {
                    MemCachedDirectiveInfo info = (MemCachedDirectiveInfo)iter.next();
                    // A match needs a non-interface declaring type, the same package-and-name
                    // class string and the same name-and-signature method string. The Equals calls
                    // are made on the stored values, which getDynamicDirectiveCollection always
                    // fills in.
                    if (!info.isInterface() &&
                        info.getClassName().Equals(iClassName.getPackageAndNameString()) &&
                        info.getMethodName().Equals(iMethodName.getNameAndSignatureString()))
                    {

                        InstrumentationInfo instrInfo = null;
                        // Only the three conditional directive types get a
                        // ConditionalInstrumentationInfo, which is the one subclass that can hold
                        // the calling class and method copied below.
                        if (info.getDirectiveType() == IDynamicInstrumentationImplementationConstants_Fields.kTracerConditionalDirectiveType ||
                            info.getDirectiveType() == IDynamicInstrumentationImplementationConstants_Fields.kTracerConditionalInheritDirectiveType ||
                            info.getDirectiveType() == IDynamicInstrumentationImplementationConstants_Fields.kTracerConditionalImplicitDirectiveType)
                        {

                            instrInfo = new ConditionalInstrumentationInfo();
                        }
                        else
                        {
                            instrInfo = new InstrumentationInfo();
                        }
                        instrInfo.setActive(true);
                        instrInfo.setPermanent(info.isPermanent());
                        instrInfo.setTemporary(info.isTemporary());
                        instrInfo.setClassName(info.getClassName());
                       instrInfo.setMethodName(info.getMethodName());
                        instrInfo.setLabelName(info.getLabel());
                        instrInfo.setTracerType(info.getTracerType());
                        instrInfo.setResourceName(info.getResourceName());
                        instrInfo.setGroupName(info.getGroupName());
                        instrInfo.setLineNumber(info.getLineNumber());
                        // Results are keyed by label. Entries from the full collection all share
                        // the placeholder label, so several matches are added under that one key.
                        result.addInstrumentationInfo(info.getLabel(), instrInfo);

                        if (instrInfo is ConditionalInstrumentationInfo)
                        {
                            ((ConditionalInstrumentationInfo)instrInfo).setCallingClassName(info.getCallingClassName());
                            ((ConditionalInstrumentationInfo)instrInfo).setCallingMethodName(info.getCallingMethodName());
                        }
                    }
                }
            }

            return result;
        }

        public virtual InstrumentationInfoResult getInstrumentationInfo(bool alsoInactive)
        {
            InstrumentationInfoResult result = new InstrumentationInfoResult(DynamicInstrumentationResult.sOK);
            result.setStatus(DynamicInstrumentationResult.sOK);
            return result;
        }

        public virtual InstrumentationInfoResult getInstrumentationInfoByGroup(String group, bool alsoInactive)
        {
            InstrumentationInfoResult result = new InstrumentationInfoResult(DynamicInstrumentationResult.sOK);
            result.setStatus(DynamicInstrumentationResult.sOK);
            return result;
        }

        public virtual InstrumentationInfoResult getInstrumentationInfoByLabel(String label, bool alsoInactive)
        {
            InstrumentationInfoResult result = new InstrumentationInfoResult(DynamicInstrumentationResult.sOK);
            result.setStatus(DynamicInstrumentationResult.sOK);

            return result;
        }

        /// <summary>
        /// The method name is ignored; cleaning is done per class.
        /// </summary>
        public virtual DynamicInstrumentationResult cleanTransientData(IClassName className, IMethodName methodName)
        {
            return cleanTransientClassData(className);
        }

        /// <summary>
        /// Returns the class-check result as it stands when it reports an error, for example
        /// kServiceNotAvailable when no transformer is set; otherwise it returns that same result
        /// marked sOK.
        /// </summary>
        public virtual DynamicInstrumentationResult cleanTransientClassData(IClassName className)
        {
            DynamicInstrumentationResult result = checkAndInitializeClass(new DynamicInstrumentationResult(), className);

            if (result.isError())
            {
                return result;
            }

            result.setStatus(DynamicInstrumentationResult.sOK);

            return result;
        }

        /// <summary>
        /// Relabels every directive that matches all six of class, method, resource, tracer type
        /// and group. For each one it returns an active info under the new label and, when the
        /// directive had a label before, an inactive info under the old label, so the caller sees
        /// the move. Example: a match labelled "A" that is relabelled "B" produces an active entry
        /// keyed "B" and an inactive entry keyed "A". If the directive collection reports an error,
        /// a generic-error result that imports the collection's details is returned instead.
        /// </summary>
        public virtual InstrumentationInfoResult assignLabel(IClassName className, IMethodName methodName, String labelName,
                                                    String resourceName, String tracerType, String groupName)
        {
            InstrumentationInfoResult iir = null;
            DynamicDirectivesResult ddr = getDynamicDirectiveCollection();
            if (!ddr.isError())
            {
                iir = new InstrumentationInfoResult(DynamicInstrumentationResult.sOK);
                IteratorGlue iter = ddr.getDynamicDirectiveCollection().iterator();
                while (iter.hasNext())
                {
                    MemCachedDirectiveInfo info = (MemCachedDirectiveInfo)iter.next();
                    // Equals is called on the stored values. A null argument therefore does not
                    // throw; it just makes that directive fail to match.
                    if (!info.isInterface() &&
                        info.getClassName().Equals(className.getPackageAndNameString()) &&
                        info.getMethodName().Equals(methodName.getNameAndSignatureString()) &&
                        info.getResourceName().Equals(resourceName) &&
                        info.getTracerType().Equals(tracerType) &&
                        info.getGroupName().Equals(groupName))
                    {

                        // The old label is read before setDynamicDirectiveLabel runs, so the
                        // inactive entry below still carries the label the directive had before
                        // this call.
                        String oldLabel = info.getLabel();
                        // The directive is addressed by its line number. Entries from the full
                        // collection are built without one, so this passes whatever default
                        // MemCachedDirectiveInfo holds.
                        setDynamicDirectiveLabel(info.getLineNumber(), labelName);

                        InstrumentationInfo instrInfo = null;

                        if ((info.getDirectiveType() == IDynamicInstrumentationImplementationConstants_Fields.kTracerConditionalDirectiveType) ||
                            (info.getDirectiveType() == IDynamicInstrumentationImplementationConstants_Fields.kTracerConditionalInheritDirectiveType) ||
                            (info.getDirectiveType() == IDynamicInstrumentationImplementationConstants_Fields.kTracerConditionalImplicitDirectiveType))
                        {
                            instrInfo = new ConditionalInstrumentationInfo();
                        }
                        else
                        {
                            instrInfo = new InstrumentationInfo();
                        }
                        instrInfo.setActive(true);
                        instrInfo.setPermanent(info.isPermanent());
                        instrInfo.setTemporary(info.isTemporary());
                        instrInfo.setClassName(info.getClassName());
                        instrInfo.setMethodName(info.getMethodName());
                        instrInfo.setLabelName(labelName);
                        instrInfo.setTracerType(info.getTracerType());
                        instrInfo.setResourceName(info.getResourceName());
                        instrInfo.setGroupName(info.getGroupName());
                        instrInfo.setLineNumber(info.getLineNumber());
                        iir.addInstrumentationInfo(labelName, instrInfo);

                        if (instrInfo is ConditionalInstrumentationInfo)
                        {
                            ((ConditionalInstrumentationInfo)instrInfo).setCallingClassName(info.getCallingClassName());
                            ((ConditionalInstrumentationInfo)instrInfo).setCallingMethodName(info.getCallingMethodName());
                        }

                        // The inactive entry describes the same directive under its previous
                        // label. It copies the permanent flag but not the temporary flag, and it
                        // is marked inactive.
                        if (oldLabel != null)
                        {
                            if ((info.getDirectiveType() == IDynamicInstrumentationImplementationConstants_Fields.kTracerConditionalDirectiveType) ||
                                (info.getDirectiveType() == IDynamicInstrumentationImplementationConstants_Fields.kTracerConditionalInheritDirectiveType) ||
                                (info.getDirectiveType() == IDynamicInstrumentationImplementationConstants_Fields.kTracerConditionalImplicitDirectiveType))
                            {
                                instrInfo = new ConditionalInstrumentationInfo();
                            }
                            else
                            {
                                instrInfo = new InstrumentationInfo();
                            }

                            instrInfo.setActive(false);
                            instrInfo.setPermanent(info.isPermanent());
                            instrInfo.setClassName(info.getClassName());
                            instrInfo.setMethodName(info.getMethodName());
                            instrInfo.setLabelName(oldLabel);
                            instrInfo.setTracerType(info.getTracerType());
                            instrInfo.setResourceName(info.getResourceName());
                            instrInfo.setGroupName(info.getGroupName());
                            instrInfo.setLineNumber(info.getLineNumber());
                            
                            
                  
                            if (instrInfo is ConditionalInstrumentationInfo)
                            {
                                ((ConditionalInstrumentationInfo)instrInfo).setCallingClassName(info.getCallingClassName());
                                ((ConditionalInstrumentationInfo)instrInfo).setCallingMethodName(info.getCallingMethodName());
                            }
                            
                            
                            iir.addInstrumentationInfo(oldLabel, instrInfo);
                        }
                    }
                }
            }
            else
            {
                iir = new InstrumentationInfoResult(DynamicInstrumentationResult.kGenericErrorStatus);
                iir.importAll(ddr);
            }
            return iir;
        }

        /// <summary>
        /// Tracer listing is answered with the shared not-implemented result, for any class and
        /// method.
        /// </summary>
        public virtual DynamicInstrumentationResult getAvailableTracers(IClassName className, IMethodName methodName)
        {
            return DynamicInstrumentationResult.kNotImplemented;
        }

        /// <summary>
        /// Forwards to the labelled overload, using the temporary label prefix on its own as the
        /// whole label.
        /// </summary>
        public virtual InstrumentationInfoResult addInstrumentation(IClassName iClassName, IMethodName iMethodName,
                                                           String resourceName, String tracerType, String groupName,
                                                           int status, int type, IClassName callingClassName,
                                                           IMethodName callingMethodName)
        {

            return addInstrumentation(iClassName, iMethodName, resourceName, tracerType, groupName,
                                      getTemporaryLabel(),
                                      status, type, callingClassName, callingMethodName);
        }
        private String getTemporaryLabel()
        {
            return IDynamicInstrumentationService_Fields.kTemporaryLabelPrefix;
        }

        /// <summary>
        /// Adds instrumentation for a class and method in five steps. It checks the class, finds
        /// the matching method among those the shim reports, stores the label and group on it, asks
        /// the shim to make it permanent, and then has the transformer confirm the directive by the
        /// line number the shim returned. A failed confirmation marks the directive not active and
        /// returns sDirectiveDifferenceError. On success, the new info is keyed by group name,
        /// unlike the label keys used by getInstrumentationInfo.
        /// </summary>
        public virtual InstrumentationInfoResult addInstrumentation(IClassName iClassName, IMethodName iMethodName,
                                                           String labelName, String resourceName, String tracerType,
                                                           String groupName, int status, int type,
                                                           IClassName iCallingClassName,
                                                           IMethodName iCallingMethodName)
        {

            // Stops early on a class-check error. With a null transformer this is where
            // kServiceNotAvailable is returned, before getTransformer is dereferenced below.
            InstrumentationInfoResult result = (InstrumentationInfoResult)checkAndInitializeClass(new InstrumentationInfoResult(), iClassName);
            if (result.isError())
            {
                return result;
            }

            // Uses the container-qualified form for the names returned in the infos. The shim
            // lookup below uses the reflection-friendly form instead.
            String packageAndClassName = iClassName.getContainerAndPackageAndNameString();
            String nameAndSig = iMethodName.getNameAndSignatureString();
            String callingPackageAndClassName = (iCallingClassName == null) ? null : iCallingClassName.getContainerAndPackageAndNameString();
            String callingNameAndSig = (iCallingMethodName == null) ? null : iCallingMethodName.getNameAndSignatureString();

            // One-element arrays serve as output slots. error[0] is read after the lookup, and
            // lineNumberRef[0] carries the line number the shim assigns.
            string[] error = new string[1];
            int[] lineNumberRef = new int[1];
            ListGlue statusList = new ArrayListGlue();
            String dynamicDirType = tracerType;

            // Only a permanent request rewrites the tracer type, using the same prefix rule as
            // makePermanent. For example, a permanent "DynamicBlamePointTracer" with a calling
            // class becomes "ConditionalBlamePointTracer". Any other status keeps the type exactly
            // as given.
            if (status == IDynamicInstrumentationImplementationConstants_Fields.kPermanentInstrumentationFlag)
            {
                bool isConditional = (callingPackageAndClassName != null);
                dynamicDirType = getPermanentDirectiveType(dynamicDirType, isConditional);
            }


            DynamicallyInstrumentedMethodInfo dim = null;

            CollectionGlue dmiCollection = PreAgentShim.getAllDynamicallyInstrumentedMethodInfos();
            if (dmiCollection != null)
            {

                // Both sides of the comparison are put into the reflection-friendly qualified name
                // plus name-and-signature form. Each shim entry goes through the modeled class and
                // method, so the text formats line up with the requested IClassName and
                // IMethodName.
                DynamicDirectivesResult.ClassMethodPair testPair = new DynamicDirectivesResult.ClassMethodPair(iClassName.getReflectionFriendlyQualifiedNameString(), iMethodName.getNameAndSignatureString());
                IteratorGlue iter = dmiCollection.iterator();
                while (iter.hasNext())
                {
                    DynamicallyInstrumentedMethodInfo curDynInstrument = (DynamicallyInstrumentedMethodInfo)iter.next();
                    IClassName className = ReflectedModeledClass.getClassName(curDynInstrument.methodInfo.DeclaringType);
                    IMethodName methodName = ReflectedModeledMethod.getMethodName(curDynInstrument.methodInfo);
                    DynamicDirectivesResult.ClassMethodPair curPair = new DynamicDirectivesResult.ClassMethodPair(
                       className.getReflectionFriendlyQualifiedNameString(),
                       methodName.getNameAndSignatureString()
                       );
                    // The comparison depends on ClassMethodPair equality. The first matching
                    // method is taken and the scan stops, so any later duplicates are left
                    // untouched.
                    if (testPair.Equals(curPair))
                    {
                        dim = curDynInstrument;
                        // The label and group are written onto the matched info before it is
                        // handed to makeInstrumentationPermanent, so the shim sees the requested
                        // values.
                        dim.label = labelName;
                        dim.group = groupName;
                        break;
                    }
                    }
                }

            if (dim != null)
            {
                // The shim's return value becomes the directive's line number. If no method
                // matched, lineNumberRef[0] stays 0, and that 0 is what the transformer check and
                // the returned info receive.
                lineNumberRef[0] = PreAgentShim.makeInstrumentationPermanent(dim);

                result.setStatus(DynamicInstrumentationResult.sOK);
            }
            
            if (!result.isError())
            {
                if (error[0] != null)
                {
                    result.setException(new System.Exception(error[0]));
                    result.setStatus(DynamicInstrumentationResult.sExternalError);
                }
                else
                {
                    // The transformer validates the directive by its line number and may write
                    // into result. If it rejects the directive, the directive is switched off so
                    // it does not remain half-applied.
                    if (!getTransformer().checkDynamicInstrumentationDirective(lineNumberRef[0], result))
                    {
                        setDynamicDirectiveStatus(lineNumberRef[0], IDynamicInstrumentationImplementationConstants_Fields.kNotActiveFlag);
                        result.setStatus(DynamicInstrumentationResult.sDirectiveDifferenceError);
                    }
                    else
                    {

                        InstrumentationInfo instrInfo = null;
                        // The info class is chosen from the requested type argument, not from any
                        // stored directive. Only conditional types keep the calling class and
                        // method.
                        if ((type == IDynamicInstrumentationImplementationConstants_Fields.kTracerConditionalDirectiveType) ||
                            (type == IDynamicInstrumentationImplementationConstants_Fields.kTracerConditionalInheritDirectiveType) ||
                            (type == IDynamicInstrumentationImplementationConstants_Fields.kTracerConditionalImplicitDirectiveType))
                        {
                            instrInfo = new ConditionalInstrumentationInfo();
                        }
                        else
                        {
                            instrInfo = new InstrumentationInfo();
                        }
                        instrInfo.setActive(true);
                        instrInfo.setClassName(packageAndClassName);                       
                        instrInfo.setGroupName(groupName);
                        instrInfo.setLabelName(labelName);
                        instrInfo.setMethodName(nameAndSig);
                        // Permanent and temporary come from two separate flag comparisons. A
                        // status that is neither flag, such as preserved, leaves both false.
                        instrInfo.setPermanent((status == IDynamicInstrumentationImplementationConstants_Fields.kPermanentInstrumentationFlag));
                        instrInfo.setTemporary((status == IDynamicInstrumentationImplementationConstants_Fields.kTemporaryInstrumentationFlag));
                        instrInfo.setResourceName(resourceName);
                        instrInfo.setTracerType(tracerType);
                        instrInfo.setLineNumber(lineNumberRef[0]);
                        if (instrInfo is ConditionalInstrumentationInfo)
                        {
                            ((ConditionalInstrumentationInfo)instrInfo).setCallingClassName(callingPackageAndClassName);
                            ((ConditionalInstrumentationInfo)instrInfo).setCallingMethodName(callingNameAndSig);
                        }
                        result.addInstrumentationInfo(groupName, instrInfo);

                        // Reads statusList in groups of five consecutive entries per existing
                        // directive: directive type as IntegerGlue, line number as IntegerGlue,
                        // tracer type and label as objects turned into strings, and the permanence
                        // status as IntegerGlue. The order of the next() calls must stay in step
                        // with that layout.
                        IteratorGlue iter = statusList.iterator();
                        while (iter.hasNext())
                        {
                            IntegerGlue directiveType = (IntegerGlue)iter.next();
                            if (directiveType.intValue() == IDynamicInstrumentationImplementationConstants_Fields.kTracerConditionalDirectiveType ||
                                (type == IDynamicInstrumentationImplementationConstants_Fields.kTracerConditionalInheritDirectiveType) ||
                                (type == IDynamicInstrumentationImplementationConstants_Fields.kTracerConditionalImplicitDirectiveType))
                            {
                                instrInfo = new ConditionalInstrumentationInfo();
                            }
                            else
                            {
                                instrInfo = new InstrumentationInfo();
                            }
                            IntegerGlue lineNumberStatus = (IntegerGlue)iter.next();
                            instrInfo.setClassName(packageAndClassName);
                            instrInfo.setGroupName(groupName);
                            instrInfo.setTracerType(((Object)iter.next()).ToString());
                            instrInfo.setLabelName(((Object)iter.next()).ToString());
                            instrInfo.setMethodName(nameAndSig);
                            IntegerGlue isPermanent = (IntegerGlue)iter.next();
                            instrInfo.setPermanent(isPermanent.intValue() == IDynamicInstrumentationImplementationConstants_Fields.kPermanentInstrumentationFlag);
                            instrInfo.setResourceName(resourceName);
                            instrInfo.setLineNumber(lineNumberStatus.intValue());

                            // When allowUpgrade approves, the older directive is switched off by
                            // its line number and reported as inactive. Otherwise it is reported
                            // as still active next to the new one.
                            if (allowUpgrade(status, isPermanent.intValue()))
                            {
                                setDynamicDirectiveInactive(lineNumberStatus.intValue());
                                instrInfo.setActive(false);
                            }
                            else
                            {
                                instrInfo.setActive(true);
                            }

                            result.addInstrumentationInfo(groupName, instrInfo);
                        }
                    }
                }
            }

            return result;
        }
       
        /// <summary>
        /// Decides whether a new directive supersedes an existing one with the same target. An
        /// existing temporary directive is always superseded. An existing preserved directive is
        /// superseded only by a permanent request. An existing permanent directive is never
        /// superseded. Examples: (permanent, temporary) is true, (temporary, preserved) is false,
        /// and (permanent, preserved) is true.
        /// </summary>
        private bool allowUpgrade(int status, int duplicateDirectiveStatus)
        {
            if (duplicateDirectiveStatus == IDynamicInstrumentationImplementationConstants_Fields.kTemporaryInstrumentationFlag)
            {
                return true;
            }
            return ((duplicateDirectiveStatus == IDynamicInstrumentationImplementationConstants_Fields.kPreservedInstrumentationFlag) &&
                        (status == IDynamicInstrumentationImplementationConstants_Fields.kPermanentInstrumentationFlag));

        }

        /// <summary>
        /// Resolves the Type through the transformer's class-redefinition delegate, then the method
        /// through the code-introspection service, and collects the calls that method makes. A
        /// missing method or a failed collection gives sExternalError. A missing class sets no
        /// status, so the result keeps the status it was constructed with. The cast to
        /// ACodeIntrospectionService throws if the transformer supplies any other service type.
        /// </summary>
        public virtual MethodCallsResult getMethodCalls(IClassName className, IMethodName methodName)
        {
            MethodCallsResult result = new MethodCallsResult();

            String classNameString = className.getReflectionFriendlyQualifiedNameString();
            Type clazz = getTransformer().getClassRedefinitionDelegate().getInstrumentableClass(classNameString);

            if (clazz != null)
            {
                ACodeIntrospectionService service = (ACodeIntrospectionService)getTransformer().getCodeIntrospectionService();
                // The method is looked up by its name-and-signature string, in the same form used
                // throughout this class.
                System.Reflection.MethodInfo method = (System.Reflection.MethodInfo)service.getMethod(clazz, methodName.getNameAndSignatureString());

                if (method != null)
                {
                    ListGlue methodCalls = new ArrayListGlue();
                    if (service.getMethodCallsFromMethod(methodCalls, method))
                    {
                        result.setMethodCalls(methodCalls);
                        result.setStatus(DynamicInstrumentationResult.sOK);
                    }
                    else
                    {
                        result.setStatus(DynamicInstrumentationResult.sExternalError);
                    }
                }
                else
                {
                    result.setStatus(DynamicInstrumentationResult.sExternalError);
                }
            }

            return result;
        }

        /// <summary>
        /// Reports the service as active regardless of fCanRun or the transformer state.
        /// </summary>
        public virtual DynamicInstrumentationResult isActive()
        {
            return new DynamicInstrumentationResult(DynamicInstrumentationResult.sOK).setActive(BooleanGlue.kTrue);
        }

        /// <summary>
        /// Only the class check affects the outcome. On success the result is marked sOK, and the
        /// resource, tracer, group and redefineTree arguments are not consulted.
        /// </summary>
        public virtual InstrumentationInfoResult removeInstrumentation(IClassName iClassName, IMethodName iMethodName,
                                                              String resourceName, String tracerType,
                                                              String groupName, bool redefineTree)
        {

            InstrumentationInfoResult result = (InstrumentationInfoResult)checkAndInitializeClass(new InstrumentationInfoResult(), iClassName);
            if (result.isError())
            {
                return result;
            }

            result.setStatus(DynamicInstrumentationResult.sOK);
            return result;
        }

        /// <summary>
        /// The transformer is stored before any check, so it stays set even when initialization
        /// fails. Success needs fCanRun still true and a transformer that implements
        /// ICompilerLogger; the transformer is then given a new MemCachedDynamicDirectivesService
        /// and the call returns true. Trace messages are built only when tracing is enabled, so the
        /// string work is skipped otherwise.
        /// </summary>
        public virtual bool initialize(IDynamicInstrumentationTransformer transformer)
        {
            setTransformer(transformer);
            if (fCanRun && transformer is ICompilerLogger)
            {
                IAgent agent = transformer.getAgent();
                if (agent.IAgent_getModuleFeedback().isTraceEnabled())
                {
                    agent.IAgent_getModuleFeedback().trace(kModule, "Adding MemCached directives service to dynamic transformer");
                }

                IDynamicDirectivesService service = new MemCachedDynamicDirectivesService();

                transformer.setDynamicDirectivesService(service);
                if (agent.IAgent_getModuleFeedback().isTraceEnabled())
                {
                    agent.IAgent_getModuleFeedback().trace(kModule, "Added MemCached directives service to dynamic transformer");
                }
                return true;
            }
            // The failure path calls getAgent on the transformer, so a null transformer throws
            // here instead of returning false.
            transformer.getAgent().IAgent_getModuleFeedback().error(kModule,
                                          "Unable to initialize dynamic instrumentation: no ICompilerLogger available or no database connection available");

            return false;
        }

        /// <summary>
        /// Disables the delegate for good. Afterwards initialize always fails and the status code
        /// reports only the not-active value.
        /// </summary>
        public virtual void setNotInitialized()
        {
            this.fCanRun = false;
        }

        private bool initializeDatabase(IAgent agent)
        {
            return true;
        }

        public virtual void setRepositoryName(String name)
        {
        }

        /// <summary>
        /// Delegates to the transformer's own dynamic-instrumentation service, so initialize must
        /// have run first.
        /// </summary>
        public virtual String getRepositoryName()
        {
            return fTransformer.getDynamicInstrumentationService().getRepositoryName();
        }
        #endregion

        #region Helpers

        /// <summary>
        /// Runs the class check with no permanent-directive info, so nothing is written to the
        /// compiler memory log when the class is missing.
        /// </summary>
        public DynamicInstrumentationResult checkAndInitializeClass(DynamicInstrumentationResult result, IClassName className)
        {
            return checkAndInitializeClass(result, className, null);
        }


        /// <summary>
        /// Writes the outcome into the result object it is given and returns that same object,
        /// which lets callers cast it back to the type they passed in. The only non-sOK status it
        /// sets is kServiceNotAvailable, when no transformer is set. A class the redefinition
        /// delegate cannot find is logged at debug level and still reported as sOK. When
        /// permanent-directive info is supplied, that directive is also recorded in a
        /// DGCompilerMemoryLog for the agent.
        /// </summary>
        public DynamicInstrumentationResult checkAndInitializeClass(
           DynamicInstrumentationResult result, IClassName className,
           PermanentDirectiveInfo info)
        {

            if (getTransformer() != null)
            {
                String name = className.getReflectionFriendlyQualifiedNameString();
                StringBuilder tmpBuffer = new StringBuilder();

                result.setStatus(DynamicInstrumentationResult.sOK);

                if (tmpBuffer.Length == 0)
                {
                    Type clazz = getTransformer().getClassRedefinitionDelegate().getInstrumentableClass(name);
                    if (clazz != null)
                    {
                        result.setStatus(DynamicInstrumentationResult.sOK);
                    }
                    else
                    {
                        getTransformer().getAgent().IAgent_getModuleFeedback().debug(kModule,
                                         "Class " + className.getContainerAndPackageAndNameString() + " not found in instrumentation repository");
                        if (info != null)
                        {
                            DGCompilerMemoryLog log = new DGCompilerMemoryLog(getTransformer().getAgent());
                            // Passes the method in its name-and-signature form. The two null
                            // arguments fill the calling-class and calling-method positions of the
                            // log call; only the target's details from PermanentDirectiveInfo are
                            // recorded.
                            log.logPermanentDirectiveInfo(
                                info.iClassName, info.iMethodName.getNameAndSignatureString(),
                                info.tracerType, info.groupName,
                                null, null, info.resourceName);
                        }
                        result.setStatus(DynamicInstrumentationResult.sOK);
                    }
                }
                else
                {
                    getTransformer().getAgent().IAgent_getModuleFeedback().trace(kModule,
                                     "Class has been processed");
                    result.setStatus(DynamicInstrumentationResult.sOK);
                }
            }
            else
            {
                result.setStatus(DynamicInstrumentationResult.kServiceNotAvailable);
            }
            return result;
        }
        
        /// <summary>
        /// Acts only when the transformer implements IAutoProbeConfig. A ClassSettingsApplier built
        /// from the compiler settings and the modeled class produces a map from methods to their
        /// tracers, and that map is logged through logAggregateMethodTracer.
        /// </summary>
        private void logClassTracers(DGCompilerMemoryLog log, IModeledClass dgCls)
        {
            if (fTransformer is IAutoProbeConfig)
            {
                IAutoProbeConfig transformer = (IAutoProbeConfig)fTransformer;
                DGCompilerSettings settings = transformer.getCompilerSettings();
                ClassSettingsApplier applier = new ClassSettingsApplier(settings, log, dgCls, null);

                MapGlue m = applier.getTracersMap();

                logAggregateMethodTracer(log, m);

            }
        }

        /// <summary>
        /// Walks a map whose keys are IModeledMethod and whose values are collections of
        /// MethodTracer, and logs each tracer against its method with 0 as the second argument.
        /// Anchor tracers are skipped. Debug enablement is read once before the loop. When it is
        /// on, a tracer whose name or name string is null gets a debug line before it is logged.
        /// </summary>
        public virtual void logAggregateMethodTracer(ICompilerLog log, MapGlue m)
        {
            IModuleFeedbackChannel ch = getTransformer().getAgent().IAgent_getModuleFeedback();
            bool debugEnabled = (ch.isDebugEnabled(kModule));
            IteratorGlue iter = m.entrySet().iterator();
            while (iter.hasNext())
            {
                MapEntryGlue entry = (MapEntryGlue)iter.next();
                IModeledMethod method = (IModeledMethod)entry.getKey();
                CollectionGlue tracers = (CollectionGlue)entry.getValue();
                IteratorGlue valueIter = tracers.iterator();
                while (valueIter.hasNext())
                {
                    MethodTracer tracer = (MethodTracer)valueIter.next();
                    TracerName tracerName = tracer.getTracerName();
                    // The condition is true for a null tracer name and for any name that is not
                    // the anchor name, including a null name string, because Equals(null) on a
                    // string returns false.
                    if ((tracerName == null) || (!kAnchorTracerName.Equals(tracerName.getName())))
                    {
                        if (debugEnabled)
                        {
                            if (tracerName == null)
                            {
                                ch.debug(kModule, "For tracer " + tracer.getInfo() + ";" +
                                                           tracer.getTracerResource() + ";" +
                                                           tracer.getTracerParameters() + " tracerName is null");

                            }
                            else if (tracerName.getName() == null)
                            {
                                ch.debug(kModule, "For tracer " + tracer.getInfo() + ";" +
                                                           tracer.getTracerResource() + ";" +
                                                           tracer.getTracerParameters() + " tracerName.getName() is null");

                            }
                        }
                        log.ICompilerLog_logMethodTracer(method,
                                                   0,
                                                   tracer);
                    }
                }
            }
        }

        private void markProcessed(IClassName className)
        {

           

        }

        /// <summary>
        /// Stores the transformer that later calls reach through getTransformer. initialize calls
        /// this before it checks any condition.
        /// </summary>
        internal virtual void setTransformer(IDynamicInstrumentationTransformer transformer)
        {
            fTransformer = transformer;
        }

        private IDynamicInstrumentationTransformer getTransformer()
        {
            return fTransformer;
        }

        /// <summary>
        /// Takes the class-redefinition callback and does nothing with the type or the stream.
        /// </summary>
        public virtual void executeOnRedefinition(Type cls, System.IO.MemoryStream stream)
        {
        }
        #endregion //End Helpers

        #region NotUsedonExtLoader

        /// <summary>
        /// Makes every non-permanent directive with the given label permanent; a null label means
        /// every directive. Each one is passed to setDynamicDirectivePermanent. The first error
        /// copies its status and exception onto the lookup result and stops the loop. Otherwise the
        /// directive's tracer type is rewritten to its permanent form and it is flagged permanent
        /// in place, so the second pass, which converts the same collection into infos keyed by
        /// label, sees the updated values.
        /// </summary>
        public virtual InstrumentationInfoResult makePermanent(String labelName)
        {
            DynamicDirectivesResult ddr = getDynamicDirectiveCollectionByLabel(labelName);
            if (!ddr.isError())
            {
                CollectionGlue collection = ddr.getDynamicDirectiveCollection();
                // The collection can be null because the lookups attach a list only when it is not
                // empty. An unknown label then gives an sOK result with no infos.
                if (collection != null)
                {

                    IteratorGlue iter = collection.iterator();
                    while (iter.hasNext())
                    {
                        MemCachedDirectiveInfo info = (MemCachedDirectiveInfo)iter.next();
                        if (!info.isPermanent())
                        {
                            DynamicDirectivesResult dir = setDynamicDirectivePermanent(info);
                            if (dir.isError())
                            {
                                ddr.setStatus(dir.getStatus());
                                ddr.setException(dir.getException());
                                break;
                            }
                            // The rewrite uses the directive's own calling class to choose the
                            // conditional prefix. For example, "DynamicBlamePointTracer" with no
                            // calling class becomes "BlamePointTracer".
                            info.setTracerType(getPermanentDirectiveType(info));
                            info.setPermanent(true);
                        }
                    }
                }
                if (!ddr.isError())
                {
                    InstrumentationInfoResult iir = new InstrumentationInfoResult(ddr);
                    collection = ddr.getDynamicDirectiveCollection();
                    if (collection != null)
                    {
                        IteratorGlue iter = collection.iterator();
                        while (iter.hasNext())
                        {
                            MemCachedDirectiveInfo info = (MemCachedDirectiveInfo)iter.next();
                            InstrumentationInfo instrInfo = getInstrumentationInfoFromDatabaseInfo(info);
                            // Clears the inherited flag that the conversion derives from the
                            // directive type, so every returned info is reported as not inherited.
                            instrInfo.setInherited(false);
                            iir.addInstrumentationInfo(info.getLabel(), instrInfo);
                        }
                    }
                    return iir;
                }
            }
            // Reached when the lookup or one of the permanence calls failed. The returned result
            // carries that failure's status.
            return new InstrumentationInfoResult(ddr);
        }
        
        /// <summary>
        /// True only for the two inherit directive types, plain and conditional. The implicit types
        /// do not count here.
        /// </summary>
        private bool isAffectingTreeByType(MemCachedDirectiveInfo info)
        {
            return info.getDirectiveType() == IDynamicInstrumentationImplementationConstants_Fields.kTracerInheritDirectiveType ||
               info.getDirectiveType() == IDynamicInstrumentationImplementationConstants_Fields.kTracerConditionalInheritDirectiveType;
        }

        /// <summary>
        /// An unparsable name returns null instead of throwing InvalidClassNameException, so
        /// callers must check for null.
        /// </summary>
        public virtual IClassName getClassName(String className)
        {
            try
            {
                return com.melsabex.util.classfile.dotnet.ClassName.getClassName(className);
            }
            catch (InvalidClassNameException)
            {
                return null;
            }
        }

        /// <summary>
        /// A malformed descriptor or method name returns null instead of throwing, so callers must
        /// check for null.
        /// </summary>
        public virtual IMethodName getMethodName(String methodName)
        {
            try
            {
                return com.melsabex.util.classfile.dotnet.MethodName.getMethodName(methodName);
            }
            catch (InvalidMethodDescriptorException)
            {
                return null;
            }
            catch (InvalidMethodNameException)
            {
                return null;
            }
        }

        /// <summary>
        /// Switches a directive off by its line number. addInstrumentation uses it when a new
        /// directive supersedes an older one.
        /// </summary>
        public virtual void setDynamicDirectiveInactive(int lineNumber)
        {
            setDynamicDirectiveStatus(lineNumber, IDynamicInstrumentationImplementationConstants_Fields.kNotActiveFlag);
        }

        /// <summary>
        /// Copies a directive into an InstrumentationInfo and keeps its active state. Inherited is
        /// true for the two implicit types, and affecting-class-tree is true for interface
        /// directives or either inherit type. Examples: a conditional-inherit directive becomes a
        /// ConditionalInstrumentationInfo with inherited false and affecting tree true. A
        /// conditional-implicit one on a class becomes a ConditionalInstrumentationInfo with
        /// inherited true and affecting tree false.
        /// </summary>
        private InstrumentationInfo getInstrumentationInfoFromDatabaseInfo(MemCachedDirectiveInfo info)
        {
            InstrumentationInfo instrInfo = null;
            if (info.getDirectiveType() == IDynamicInstrumentationImplementationConstants_Fields.kTracerConditionalDirectiveType ||
                info.getDirectiveType() == IDynamicInstrumentationImplementationConstants_Fields.kTracerConditionalInheritDirectiveType ||
                info.getDirectiveType() == IDynamicInstrumentationImplementationConstants_Fields.kTracerConditionalImplicitDirectiveType)
            {

                instrInfo = new ConditionalInstrumentationInfo();
            }
            else
            {
                instrInfo = new InstrumentationInfo();
            }

            instrInfo.setActive(info.isActive());
            instrInfo.setClassName(info.getClassName());
            instrInfo.setGroupName(info.getGroupName());
            instrInfo.setInherited(info.getDirectiveType() == IDynamicInstrumentationImplementationConstants_Fields.kTracerImplicitDirectiveType ||
                                   info.getDirectiveType() == IDynamicInstrumentationImplementationConstants_Fields.kTracerConditionalImplicitDirectiveType);
            instrInfo.setLabelName(info.getLabel());
            instrInfo.setLineNumber(info.getLineNumber());
            instrInfo.setMethodName(info.getMethodName());
            instrInfo.setPermanent(info.isPermanent());
            instrInfo.setTemporary(info.isTemporary());
            instrInfo.setResourceName(info.getResourceName());
            instrInfo.setTracerType(info.getTracerType());
            instrInfo.setAffectingClassTree(info.isInterface() || isAffectingTreeByType(info));

            if (instrInfo is ConditionalInstrumentationInfo)
            {
                ((ConditionalInstrumentationInfo)instrInfo).setCallingClassName(info.getCallingClassName());
                ((ConditionalInstrumentationInfo)instrInfo).setCallingMethodName(info.getCallingMethodName());
            }

            return instrInfo;
        }

        /// <summary>
        /// Checks the target class with the directive's details attached, so a missing target class
        /// is recorded in the compiler memory log. It then checks the calling class, when there is
        /// one, without that logging. Either check's error is returned as is; otherwise the call
        /// ends with sOK.
        /// </summary>
        public virtual DynamicInstrumentationResult createPermanentDirective(IClassName iClassName, IMethodName iMethodName,
                                                String labelName, String resourceName, String tracerType,
                                                String groupName, IClassName iCallingClassName, IMethodName iCallingMethodName)
        {
            PermanentDirectiveInfo info = new PermanentDirectiveInfo(iClassName, iMethodName,
                                                                      labelName,
                                                                      resourceName, tracerType, groupName,
                                                                      iCallingClassName, iCallingMethodName);
            InstrumentationInfoResult result = (InstrumentationInfoResult)checkAndInitializeClass(new InstrumentationInfoResult(), iClassName, info);
            if (result.isError())
            {
                return result;
            }

            if (iCallingClassName != null)
            {
                InstrumentationInfoResult cResult = (InstrumentationInfoResult)checkAndInitializeClass(new InstrumentationInfoResult(),
                                                                  iCallingClassName);
                if (cResult.isError())
                {
                    return cResult;
                }
            }

            String packageAndClassName = iClassName.getContainerAndPackageAndNameString();
            String nameAndSig = iMethodName.getNameAndSignatureString();
            String callingPackageAndClassName = (iCallingClassName == null) ? null : iCallingClassName.getContainerAndPackageAndNameString();
            String callingNameAndSig = (iCallingMethodName == null) ? null : iCallingMethodName.getNameAndSignatureString();

            String[] error = new string[1];
            if (!result.isError() && error[0] != null)
            {
                result.setException(new System.Exception(error[0]));
                result.setStatus(DynamicInstrumentationResult.sExternalError);
            }

            result.setStatus(DynamicInstrumentationResult.sOK);
            return result;
        }

        /// <summary>
        /// Wraps the result of setTemporaryDynamicDirectiveNotActive for that line number as an
        /// InstrumentationInfoResult. The class and method arguments are not consulted.
        /// </summary>
        public virtual InstrumentationInfoResult removeTemporaryInstrumentation(
                                                int lineNumber, IClassName className, IMethodName methodName)
        {
            DynamicDirectivesResult result = setTemporaryDynamicDirectiveNotActive(lineNumber);
            InstrumentationInfoResult iir = new InstrumentationInfoResult(result);
            return iir;
        }

        /// <summary>
        /// Builds a status code by adding flag values to the not-active base. It returns just the
        /// base when fCanRun is false. Otherwise it adds the DI-active flag plus 128, then scans
        /// the directives for any that are permanent, temporary, or neither. Any directive at all
        /// adds the export and remove flags, and a temporary one also adds make-permanent. Example:
        /// one temporary directive gives base + kFlagDIActive + 128 + kFlagExportActive +
        /// kFlagRemoveActive + kFlagMakePermanentActive.
        /// </summary>
        public virtual int getDynamicInstrumentationStatusCode(bool refresh)
        {
            int status = IDynamicInstrumentConstants_Fields.kValueDINotActive;
            if (fCanRun)
            {
                status += IDynamicInstrumentConstants_Fields.kFlagDIActive + 128;
                DynamicDirectivesResult ddr = getDynamicDirectiveCollection();
                bool isPermanent = false;
                bool isTemporary = false;
                bool isRemovable = false;
                if (!ddr.isError())
                {
                    CollectionGlue collection = ddr.getDynamicDirectiveCollection();
                    if (collection != null)
                    {
                        IteratorGlue iter = collection.iterator();
                        while (iter.hasNext())
                        {
                            MemCachedDirectiveInfo info = (MemCachedDirectiveInfo)iter.next();
                            if (!isPermanent && info.isPermanent())
                            {
                                isPermanent = true;
                            }
                            if (!isTemporary && info.isTemporary())
                            {
                                isTemporary = true;
                            }
                            if (!isRemovable && !info.isTemporary() && !info.isPermanent())
                            {
                                isRemovable = true;
                            }
                            // The scan stops early once all three kinds have been seen, because
                            // further entries cannot change any flag.
                            if ((isTemporary && isPermanent && isRemovable))
                            {
                                break;
                            }
                        }
                    }
                    // Each flag is added at most once, so every flag value enters the sum no more
                    // than a single time even when many directives match.
                    if (isRemovable || isTemporary || isPermanent)
                    {
                        status += IDynamicInstrumentConstants_Fields.kFlagExportActive;
                        status += IDynamicInstrumentConstants_Fields.kFlagRemoveActive;
                    }
                    if (isTemporary)
                    {
                        status += IDynamicInstrumentConstants_Fields.kFlagMakePermanentActive;
                    }
                }
            }
            return status;
        }

        /// <summary>
        /// Delegates to the transformer's dynamic-instrumentation service, so initialize must have
        /// run first.
        /// </summary>
        public virtual bool isEnabled()
        {
            return fTransformer.getDynamicInstrumentationService().isEnabled();
        }

        /// <summary>
        /// Same as the filtered overload with a null group filter.
        /// </summary>
        public virtual GroupInstrumentationInfoResult getGroupsDirectives()
        {

            return getGroupsDirectives(null);
        }

        /// <summary>
        /// Builds group results in two passes over the directive list. The first adds each
        /// directive's group info and asserts that the group name is set and is not the default
        /// temporary group. The second buckets directives by group name, dropping those with no
        /// group, and then updates or creates one entry per group. The filterGroupName argument is
        /// not read.
        /// </summary>
        public virtual GroupInstrumentationInfoResult getGroupsDirectives(String filterGroupName)
        {
            ListGlue resultMemCached = new ArrayListGlue();
            GroupInstrumentationInfoResult result = new GroupInstrumentationInfoResult();
            result.setStatus(DynamicInstrumentationResult.sOK);
            IteratorGlue iter;
            if (!result.isError())
            {
                iter = resultMemCached.iterator();
                while (iter.hasNext())
                {
                    MemCachedDirectiveInfo info = (MemCachedDirectiveInfo)iter.next();
                    Assertion.melsabexAssert((info.getGroupName() != null) && (!info.getGroupName().Equals(IDynamicInstrumentConstants_Fields.kDefaultTemporaryGroup)));
                    result.addGroupIntrumentationInfo(info.getLineNumber(), info.getGroupName(),
                                                      info.isActive(), info.isStaticActive(), info.isPermanent(), info.getLabel(), true,
                                                      info.isPermanent());
                }
            }
            resultMemCached.clear();
            InstrumentationInfoResult groupedResult = new InstrumentationInfoResult();
            groupedResult.setStatus(DynamicInstrumentationResult.sOK);
            if (!groupedResult.isError())
            {
                MapGlue tracers = new HashMapGlue();
                iter = resultMemCached.iterator();
                while (iter.hasNext())
                {
                    MemCachedDirectiveInfo info = (MemCachedDirectiveInfo)iter.next();
                    String groupName = info.getGroupName();

                    CollectionGlue tracersList = null;
                    if (groupName != null)
                    {
                        // A group's list is created the first time its name appears and reused
                        // after that, so every directive of a group ends up in one bucket.
                        if (!tracers.containsKey(groupName))
                        {
                            tracersList = new ArrayListGlue();
                            tracers.put(groupName, tracersList);
                        }
                        else
                        {
                            tracersList = (ArrayListGlue)tracers.getValue(groupName);
                        }
                        tracersList.add(info);
                    }
                }

                SetGlue setOfGroupNames = (SetGlue)tracers.entrySet();
                iter = setOfGroupNames.iterator();
                while (iter.hasNext())
                {
                    MapEntryGlue value = (MapEntryGlue)iter.next();
                    GroupInstrumentationInfo info = (GroupInstrumentationInfo)result.getIntrumentationInfo().getValue(value.getKey());

                    bool hasPerm = false;
                    IteratorGlue iterAgain = resultMemCached.iterator();
                    while (iterAgain.hasNext())
                    {
                        MemCachedDirectiveInfo imi = (MemCachedDirectiveInfo)iterAgain.next();
                        if (imi.isPermanent())
                        {
                            hasPerm = true;
                            break;
                        }
                    }
                    // A group with no entry from the first pass is added with line number 0, the
                    // default group label, active, and static-active and permanent both equal to
                    // hasPerm. The default temporary group is never added here.
                    if (info == null)
                    {
                        String groupName = (String)value.getKey();
                        if (!groupName.Equals(IDynamicInstrumentConstants_Fields.kDefaultTemporaryGroup))
                        {
                            result.addGroupIntrumentationInfo(0, (String)value.getKey(), true, hasPerm, hasPerm,
                                                              IDynamicInstrumentationImplementationConstants_Fields.kDefaultGroupLabel, true, false);
                        }
                    }
                    else
                    {
                        info.setHasPermanentInstrumentation(hasPerm);
                        bool isPerm = info.isPermanent();
                        // An existing non-permanent group is promoted to permanent and
                        // static-active when hasPerm is true. An already permanent group keeps its
                        // flag.
                        if (!info.isPermanent() && hasPerm)
                        {
                            isPerm = true;
                            info.setStaticActive(true);
                        }
                        info.setPermanent(isPerm);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the unfiltered group listing whenever the initial status is not an error. No
        /// group is changed here.
        /// </summary>
        public virtual GroupInstrumentationInfoResult makePermanentGroupDirectives()
        {
            GroupInstrumentationInfoResult result = new GroupInstrumentationInfoResult();
            result.setStatus(DynamicInstrumentationResult.sOK);

            if (!result.isError())
            {
                result = getGroupsDirectives();
            }
            return result;
        }

        /// <summary>
        /// Imports the group listing for the named group into a fresh sOK result. The turnOn and
        /// status arguments do not change anything.
        /// </summary>
        public virtual GroupInstrumentationInfoResult setGroupDirective(String groupName, bool turnOn, int status)
        {
            GroupInstrumentationInfoResult result = new GroupInstrumentationInfoResult();
            result.setStatus(DynamicInstrumentationResult.sOK);
            if (!result.isError())
            {

                GroupInstrumentationInfoResult result2 = getGroupsDirectives(groupName);

                result.importAll(result2);


            }
            return result;
        }

        /// <summary>
        /// Delivers one directives result to the listener with sApplicationNotRunning, whatever the
        /// label or permanentOnly flag.
        /// </summary>
        public virtual void getDynamicInstrumentationPBD(IDynamicInstrumentationListener listener,
                                                String label, bool permanentOnly)
        {
            listener.deliverResult(new DynamicDirectivesResult(DynamicInstrumentationResult.sApplicationNotRunning));
        }


        /// <summary>
        /// Class lookup by method pattern always answers sApplicationNotRunning, wrapped in a
        /// directives result.
        /// </summary>
        public virtual DynamicInstrumentationResult getClasses(String methodPattern)
        {
            return new DynamicDirectivesResult(DynamicInstrumentationResult.sApplicationNotRunning);
        }

        /// <summary>
        /// Method lookup by class pattern always answers sApplicationNotRunning.
        /// </summary>
        public virtual DynamicInstrumentationResult getMethods(String classPattern)
        {
            return new DynamicDirectivesResult(DynamicInstrumentationResult.sApplicationNotRunning);
        }

        /// <summary>
        /// The package or assembly listing always answers sApplicationNotRunning.
        /// </summary>
        public virtual DynamicInstrumentationResult getPackagesOrAssemblies()
        {
            return new DynamicDirectivesResult(DynamicInstrumentationResult.sApplicationNotRunning);
        }

        /// <summary>
        /// Returns null for any name, so callers must handle a null result.
        /// </summary>
        public virtual GroupInstrumentationInfoResult createPermanentGroupDirective(String name, bool isActive)
        {
            return null;
        }

        /// <summary>
        /// Always false, so no broadcast is forced for this delegate.
        /// </summary>
        public virtual bool isForcedBroadcast()
        {
            return false;
        }

        public virtual void notifyTransformed(String className, Type classBeingRedefined)
        {
        }

        public virtual void forceBroadcast()
        {
        }


        #endregion //End NonUse on ExtLoader

        #region MaybeStillNeed
        public virtual void addServiceDelegate(IDynamicInstrumentationDelegate service)
        {
        }

        /// <summary>
        /// Always null; no deep-inheritance helper is kept, and the setter below ignores its
        /// argument.
        /// </summary>
        public virtual IDeepInheritanceHelper getDeepInheritanceHelper()
        {
            return null;
        }

        public virtual void setDeepInheritanceHelper(IDeepInheritanceHelper helper)
        {
        }

        /// <summary>
        /// Identical to setGroupDirective; no busy-state handling is done in either path.
        /// </summary>
        public virtual GroupInstrumentationInfoResult setGroupDirectiveWithoutBusy(String groupName, bool turnOn, int status)
        {
            return setGroupDirective(groupName, turnOn, status);
        }

        /// <summary>
        /// The unsupported-operation callback ignores the exception, the candidate type and the
        /// stream.
        /// </summary>
        public virtual void executeOnUnsupportedOperation(UnsupportedDIOperationException exception, Type candidate,
                                                 System.IO.MemoryStream stream)
        {

        }

        #endregion
    }
}
