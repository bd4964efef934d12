/*
 * Exposes the agent's dynamic instrumentation operations as synchronous calls that return result
 * objects and as callback calls that return a Callback. The operations cover adding, removing,
 * labelling, making permanent and exporting instrumentation, and querying methods, groups and
 * status. Synchronous calls hand a small operation object to checkAndExecute, checkLabelAndExecute
 * or a class-name variant, then convert the outcome with getInstrumentationInfoResult. Calls that
 * remove, label, make permanent or add permanent instrumentation also pass that result through
 * synchronizePermanentResult. Callback calls build a performance description and run an operation
 * object's execute with the caller's notification. A reentrancy counter shared by isNotBusy and
 * decreaseBusy lets nested calls skip the transformer's busy check.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

using com.melsabex.dotnetglue;
using com.melsabex.dotnetglue.java.io;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.beans;
using com.melsabex.introscope.agent.transformer.dynamic;
using com.melsabex.introscope.spec.agent.beans.dynamicinstrumentation;
using com.melsabex.isengard.messageprimitives.callback;
using com.melsabex.isengard.messageprimitives.pipe;
using com.melsabex.isengard.messageprimitives.service;
using com.melsabex.util;
using com.melsabex.util.classfile;
using com.melsabex.util.feedback;
using com.melsabex.introscope.spec.server.beans.dynamicinstrumentationtrace;

namespace com.melsabex.introscope.autoprobe.dynamic
{
    public partial class AgentDynamicInstrumentationBean : AAgentRemoteBean, IAgentDynamicInstrumentationServiceWithCallbacks, IMessageService
    {
        /// <summary>
        /// Runs the package or assembly listing through checkAndExecute and returns its result as
        /// is, with no info-result conversion and no permanent synchronization.
        /// </summary>
        public virtual DynamicInstrumentationResult getPackagesOrAssemblies()
        {
            return checkAndExecute(new AnonymousClassExecuteInstrumentation6(this));
        }

        /// <summary>
        /// Passes the class and method patterns to checkClassNameAndExecute before the removal
        /// object runs. A removal can change stored instrumentation, so the converted result goes
        /// through synchronizePermanentResult.
        /// </summary>
        public virtual InstrumentationInfoResult removeInstrumentation(string methodPattern, string classPattern, string resourceName, string tracerType, string groupName)
        {
            return synchronizePermanentResult(getInstrumentationInfoResult(checkClassNameAndExecute(classPattern, methodPattern, null, null, null, new AnonymousClassExecuteInstrumentationWithClassNames4(resourceName, tracerType, groupName, this))));
        }

        /// <summary>
        /// Identifies the temporary entry by line number and by class and method objects rather
        /// than by patterns. Like the pattern-based removal, its result is passed through
        /// synchronizePermanentResult.
        /// </summary>
        private InstrumentationInfoResult removeTemporaryInstrumentation(int lineNumber, IClassName className, IMethodName methodName)
        {
            return synchronizePermanentResult(getInstrumentationInfoResult(checkAndExecute(new AnonymousClassExecuteInstrumentation7(lineNumber, className, methodName, this))));
        }

        /// <summary>
        /// The listener receives this bean twice, once as the owning bean and once as the outer
        /// instance, together with the service class.
        /// </summary>
        protected internal override INameChangeListener createChangeListener()
        {
            return new AnonymousClassAAgentBeanNameListener(this, this, getServiceClass());
        }

        /// <summary>
        /// Builds the temporary operation and calls executeTemporary on it, passing this bean. The
        /// result is converted but not passed through synchronizePermanentResult, because temporary
        /// additions leave permanent state alone.
        /// </summary>
        public virtual InstrumentationInfoResult addTemporaryInstrumentation(string methodPattern, string classPattern, string resourceName, string tracerType, string groupName, string labelName)
        {
            return getInstrumentationInfoResult(new AnonymousClassExecuteTemporary3(methodPattern, classPattern, resourceName, tracerType, groupName, labelName, this).executeTemporary(this));
        }

        /// <summary>
        /// Public addition with no calling method or class. It uses the preserved flag and
        /// delegates to the private overload, and its result is not synchronized.
        /// </summary>
        public virtual InstrumentationInfoResult addInstrumentation(string methodPattern, string classPattern, string resourceName, string tracerType, string groupName, string labelName)
        {
            return addInstrumentation(methodPattern, classPattern, null, null, resourceName, tracerType, groupName, labelName, IDynamicInstrumentationImplementationConstants_Fields.kPreservedInstrumentationFlag);
        }

        /// <summary>
        /// Shared by the preserved and permanent additions, with the status flag telling them
        /// apart. The calling patterns are optional and are null for plain additions.
        /// </summary>
        private InstrumentationInfoResult addInstrumentation(string methodPattern, string classPattern, string callingMethodPattern, string callingClassPattern, string resourceName, string tracerType, string groupName, string labelName, int status)
        {
            // Resolves the calling class first so the check receives a concrete class name. The
            // value is null when no calling class pattern is given.
            string actualClass = getActualClassWithMethod(callingClassPattern, callingMethodPattern);
            return getInstrumentationInfoResult(checkClassNameAndLabelAndExecute(labelName, classPattern, methodPattern, actualClass, callingMethodPattern, tracerType, new AnonymousClassExecuteInstrumentationWithClassNames5(labelName, resourceName, tracerType, groupName, status, this)));
        }

        /// <summary>
        /// Checks the label, class, method and tracer type before assigning. Because the assignment
        /// changes labelled state, the result is synchronized.
        /// </summary>
        public virtual InstrumentationInfoResult assignLabel(string methodPattern, string classPattern, string labelName, string resourceName, string tracerType, string groupName)
        {
            return synchronizePermanentResult(getInstrumentationInfoResult(checkClassNameAndLabelAndExecute(labelName, classPattern, methodPattern, null, null, tracerType, new AnonymousClassExecuteInstrumentationWithClassNames6(labelName, resourceName, tracerType, groupName, this))));
        }

        /// <summary>
        /// For a successful result, gathers the labels of every returned instrumentation entry and
        /// asks the transformer to re-emit each label's directives. An error result or a missing
        /// transformer makes this a no-op.
        /// </summary>
        private void synchronizePermanent(AbstractInstrumentationInfoResult result)
        {
            if (!result.isError())
            {
                IDynamicInstrumentationTransformer dynamicInstrumentationTransformer = getDynamicInstrumentationTransformer();
                if (dynamicInstrumentationTransformer != null)
                {
                    // A set, so a label shared by many entries is processed only once. Entries
                    // without a label are skipped.
                    SetGlue labels = new HashSetGlue();
                    ListGlue instrumentationInfos = result.getInstrumentationInfos();
                    IteratorGlue it = instrumentationInfos.iterator();

                    while (it.hasNext())
                    {
                        AbstractInstrumentationInfo instrumentationInfo = (AbstractInstrumentationInfo)it.next();
                        string label = instrumentationInfo.getLabelName();
                        if (label != null)
                        {
                            labels.add(label);
                        }
                    }
                    IteratorGlue labelIt = labels.iterator();
                    while (labelIt.hasNext())
                    {
                        string label = (string)labelIt.next();

                        // An EndpointNotFoundException for one label is swallowed, so the
                        // remaining labels are still processed.
                        try
                        {
                            // Each label gets its own listener, whose notification chain carries
                            // that label so the emitted directives can be tied back to it.
                            DynamicInstrumentationListener listenerCopy = new DynamicInstrumentationListener(getLog(), kModule, getPostOffice(), new AnonymousClassSimpleBaseDINotification(this, new AnonymousClassExportInstrumentationBaseDINotification(this, label)));
                            dynamicInstrumentationTransformer.getDynamicInstrumentationPBD(listenerCopy, label, true);
                        }
                        catch (EndpointNotFoundException)
                        {
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes a label's directive lines to dynamic/&lt;safe label&gt;.pbd beside the agent
        /// configuration, or deletes that file when there are no lines. For example, a
        /// configuration at /agent/conf/x.profile and the label "Web Tier" give
        /// /agent/conf/dynamic/Web_Tier.pbd.
        /// </summary>
        private void synchronizeToFile(string label, ListGlue pbdLines)
        {
            // A null value selects the platform default encoding when the writer is created below.
            string codepage = getCodePage();
            // The output directory is the parent folder of the agent's configuration resource.
            string location = (new FileGlue(getAgent().IAgent_getConfigurationResource().IResource_getLocation())).getParent();
            // The label is sanitized before it becomes part of a file name.
            string safeLabel = safeName(label);

            //Copy the new dynamic PBD file to a tempfile and then move
            //it to the right place.  This way we ensure that a SmartAgent
            //with any refresh interval won't pick up and partially read
            //the pbd file while we're still writing it.
            string pbdFile = location + Path.DirectorySeparatorChar + "dynamic" + Path.DirectorySeparatorChar +
                safeLabel + ".pbd";
            // A non-empty list writes and replaces the file. An empty list only removes any
            // existing file.
            if (pbdLines.size() > 0)
            {
                string dir = location + Path.DirectorySeparatorChar + "dynamic";
                checkExistDirectory(dir);

                string newPbdFile = location + Path.DirectorySeparatorChar + "dynamic" + Path.DirectorySeparatorChar +
                    safeLabel + ".pbd.new";
                // Creates the parent folder of the temporary .pbd.new file if it does not exist
                // yet, before the file stream is opened there.
                if (!(new FileGlue(new FileGlue(newPbdFile).getParent()).exists()))
                {
                    (new FileGlue(new FileGlue(newPbdFile).getParent())).mkdir();
                }

                // With a code page, that named encoding is used, and Encoding.GetEncoding throws
                // if the name is unknown. Without one, the default from CoreCompat is used.
                StreamWriter writer = codepage == null
                    ? new StreamWriter(new FileStream(newPbdFile, FileMode.Create), CoreCompat.EncodingDefault())
                    : new StreamWriter(new FileStream(newPbdFile, FileMode.Create), Encoding.GetEncoding(codepage));
                // A second writer on the same underlying stream and encoding. All lines go through
                // it, and closing it finishes the temporary file before the rename.
                StreamWriter bufferedWriter = new StreamWriter(writer.BaseStream, writer.Encoding);

                IteratorGlue it;

                // Every line is followed by a newline, so a written file always ends with one.
                for (it = pbdLines.iterator(); it.hasNext(); )
                {
                    string line = (string)it.next();
                    bufferedWriter.Write(line);
                    bufferedWriter.WriteLine();
                }

                bufferedWriter.Flush();
                bufferedWriter.Close();

                // Any existing .pbd is deleted first so the rename target is free.
                FileGlue theNewPBDFile = new FileGlue(pbdFile);
                if (theNewPBDFile.exists())
                {
                    theNewPBDFile.delete();
                }

                FileGlue fromFile = new FileGlue(newPbdFile);
                // The rename happens only if the temporary file exists.
                if (fromFile.exists()) fromFile.renameTo(theNewPBDFile);
            }
            else
            {
                // No lines means no directives for the label, so a stale file is removed. If the
                // file is absent, nothing happens.
                FileGlue currentPbdFile = new FileGlue(pbdFile);
                if (currentPbdFile.exists())
                {
                    currentPbdFile.delete();
                }
            }
        }

        /// <summary>
        /// Returns the ibm.system.encoding property only when platform.notASCII is exactly "true",
        /// which is a case-sensitive match. Otherwise it returns null. A missing encoding property
        /// also yields null, which selects the default encoding.
        /// </summary>
        private string getCodePage()
        {
            string codepage = "false";
            codepage = SystemGlue.getProperty("platform.notASCII");
            if (codepage != null && codepage.Equals("true"))
            {
                string encoding = SystemGlue.getProperty("ibm.system.encoding");
                return encoding;
            }

            return null;
        }

        private void checkExistDirectory(string directory)
        {
        }

        /// <summary>
        /// The label is checked before export, and the outcome is converted with
        /// getDatabaseDirectivesResult. Exporting reads state, so no synchronization follows.
        /// </summary>
        public virtual DynamicDirectivesResult exportInstrumentation(IDynamicInstrumentationListener listener, string labelName)
        {
            return getDatabaseDirectivesResult(checkLabelAndExecute(labelName, new AnonymousClassExecuteInstrumentationWithCallback1(listener, labelName, this)));
        }

        /// <summary>
        /// Lists label information for all labels, so no label check is needed.
        /// </summary>
        public virtual InstrumentationInfoResult getLabelInstrumentationInfo()
        {
            return getInstrumentationInfoResult(checkAndExecute(new AnonymousClassExecuteInstrumentation8(this)));
        }

        /// <summary>
        /// Checks the given label before the lookup runs.
        /// </summary>
        public virtual InstrumentationInfoResult getLabelInstrumentationInfo(string labelName)
        {
            return getInstrumentationInfoResult(checkLabelAndExecute(labelName, new AnonymousClassExecuteInstrumentation9(labelName, this)));
        }

        /// <summary>
        /// Making a label permanent changes stored state, so the result is synchronized.
        /// </summary>
        public virtual InstrumentationInfoResult makePermanent(string labelName)
        {
            return synchronizePermanentResult(getInstrumentationInfoResult(checkLabelAndExecute(labelName, new AnonymousClassExecuteInstrumentation10(labelName, this))));
        }

        /// <summary>
        /// Shorthand that passes false for acceptBusyStatus.
        /// </summary>
        public virtual InstrumentationInfoResult removeInstrumentation(string labelName)
        {
            return removeInstrumentation(labelName, false);
        }

        /// <summary>
        /// The acceptBusyStatus flag is forwarded to checkLabelAndExecute, and the removal result
        /// is synchronized.
        /// </summary>
        public virtual InstrumentationInfoResult removeInstrumentation(string labelName, bool acceptBusyStatus)
        {
            return synchronizePermanentResult(getInstrumentationInfoResult(checkLabelAndExecute(labelName, new AnonymousClassExecuteInstrumentation11(labelName, this), acceptBusyStatus)));
        }

        /// <summary>
        /// Returns the prefix constant itself, with nothing appended.
        /// </summary>
        private string getTemporaryLabel()
        {
            return IDynamicInstrumentationService_Fields.kTemporaryLabelPrefix;
        }

        /// <summary>
        /// The regex turns every character that is not a letter, digit or underscore into an
        /// underscore. For example, "Web Tier:2" becomes "Web_Tier_2". A null name makes
        /// Regex.Replace throw.
        /// </summary>
        private string safeName(string name)
        {
            string safe = name;
            safe = Regex.Replace(safe, "\\W", "_").Replace(" ", "_").Replace(":", "_");
            return safe;
        }

        /// <summary>
        /// Callback form. It builds a performance description from the operation name and
        /// arguments, then runs the operation object's execute with the notification and returns
        /// the Callback that execute produces.
        /// </summary>
        public virtual Callback addPermanentInstrumentation(InstrumentationInfoNotification callback, string methodPattern, string classPattern, string resourceName, string tracerType, string groupName)
        {
            string description = getPerformanceDescription("addPermanentInstrumentation", methodPattern, classPattern, resourceName, tracerType, groupName);
            return new AnonymousClassExecuteWithCallback2(methodPattern, classPattern, resourceName, tracerType, groupName, this, this, description).execute(callback);
        }

        /// <summary>
        /// Adds with the permanent flag and no calling patterns. On an error it removes
        /// instrumentation matching the same patterns to undo any partial addition and returns the
        /// original error. On success it synchronizes the result.
        /// </summary>
        public virtual InstrumentationInfoResult addPermanentInstrumentation(string methodPattern, string classPattern, string resourceName, string tracerType, string groupName)
        {
            InstrumentationInfoResult result = addInstrumentation(methodPattern, classPattern, null, null, resourceName, tracerType, groupName, IDynamicInstrumentationImplementationConstants_Fields.kPermanentInstrumentationFlag);

            if (result.isError())
            {
                // The rollback's own result is discarded, so the caller sees only the failed
                // addition.
                removeInstrumentation(methodPattern, classPattern, resourceName, tracerType, groupName);
                return result;
            }
            else
            {
                return synchronizePermanentResult(result);
            }
        }

        /// <summary>
        /// Variant with a calling method and class plus a label. The rollback on error uses only
        /// the target patterns, not the calling ones.
        /// </summary>
        public virtual InstrumentationInfoResult addPermanentInstrumentation(string callingMmethodPattern, string callingClassPattern, string methodPattern, string classPattern, string resourceName, string tracerType, string groupName, string labelName)
        {
            InstrumentationInfoResult result = addInstrumentation(methodPattern, classPattern, callingMmethodPattern, callingClassPattern, resourceName, tracerType, groupName, labelName, IDynamicInstrumentationImplementationConstants_Fields.kPermanentInstrumentationFlag);

            if (result.isError())
            {
                removeInstrumentation(methodPattern, classPattern, resourceName, tracerType, groupName);
                return result;
            }
            else
            {
                return synchronizePermanentResult(result);
            }
        }

        /// <summary>
        /// Callback form of the permanent addition with calling patterns and a label, passing every
        /// argument into the description.
        /// </summary>
        public virtual Callback addPermanentInstrumentation(InstrumentationInfoNotification callback, string callingMethodPattern, string callingClassPattern, string methodPattern, string classPattern, string resourceName, string tracerType, string groupName, string labelName)
        {
            string description = getPerformanceDescription("addPermanentInstrumentation", callingMethodPattern, callingClassPattern, methodPattern, classPattern, resourceName, tracerType, groupName, labelName);
            return new AnonymousClassExecuteWithCallback3(callingMethodPattern, callingClassPattern, methodPattern, classPattern, resourceName, tracerType, groupName, labelName, this, this, description).execute(callback);
        }

        /// <summary>
        /// Callback form of the labelled permanent addition without calling patterns.
        /// </summary>
        public virtual Callback addPermanentInstrumentation(InstrumentationInfoNotification callback, string methodPattern, string classPattern, string resourceName, string tracerType, string groupName, string labelName)
        {
            string description = getPerformanceDescription("addPermanentInstrumentation", methodPattern, classPattern, resourceName, tracerType, groupName, labelName);
            return new AnonymousClassExecuteWithCallback4(methodPattern, classPattern, resourceName, tracerType, groupName, labelName, this, this, description).execute(callback);
        }

        /// <summary>
        /// Takes the introspection service from the current transformer, with no check for a
        /// missing transformer.
        /// </summary>
        private ICodeIntrospectionService getCodeIntrospectionService()
        {
            IDynamicInstrumentationTransformer idit = getDynamicInstrumentationTransformer();
            return idit.getCodeIntrospectionService();
        }

        /// <summary>
        /// Resolves the calling class. A null pattern gives null, and strict mode returns the
        /// pattern unchanged. Otherwise the introspection service is asked for the class that has
        /// the method. For example, a pattern resolves to whichever matching class
        /// findClassWithMethod reports as declaring the method.
        /// </summary>
        private string getActualClassWithMethod(string classPattern, string methodPattern)
        {
            if (classPattern == null)
            {
                return null;
            }

            if (isStrictMethod())
            {
                return classPattern;
            }

            return getCodeIntrospectionService().findClassWithMethod(classPattern, methodPattern);
        }

        /// <summary>
        /// Reads the strict-method agent property and defaults to false when it is not set.
        /// </summary>
        private bool isStrictMethod()
        {
            bool strictMethod = getAgent().IAgent_getIndexedProperties().safeGetBooleanProperty(kRemoteAgentDynamicInstrumentationStrictMethodKey, false, getAgent().IAgent_getModuleFeedback(), getAgent().IAgent_getStringLocalizer());
            return strictMethod;
        }

        /// <summary>
        /// Uses a reentrancy counter. Only the outermost call (counter 0) asks the transformer for
        /// its status, and nested calls report not busy. For example, at counter 0 a status of -1
        /// with acceptUnknownStatus false returns false, and the counter becomes 1.
        /// </summary>
        private bool isNotBusy(bool acceptUnknownStatus)
        {
            // The counter is read before the check. The finally block stores the read value plus
            // one on every path, including nested calls and early returns.
            IntegerGlue reentrant = (IntegerGlue)kBusyReentrancy.getValue();
            try
            {
                if (reentrant.intValue() == 0)
                {
                    getLog().debug(kModule, "Entering");
                    int status = getDynamicInstrumentationTransformer().getDynamicInstrumentationStatusCode(false);
                    getLog().debug(kModule, "status is " + System.Convert.ToString(status));
                    // A non-negative status is treated as a flag set: the call is not busy when
                    // the busy bit is clear.
                    if (status >= 0)
                    {
                        return (status & IDynamicInstrumentConstants_Fields.kFlagDIBusy) == 0;
                    }
                    else if (acceptUnknownStatus)
                    {
                        return true;
                    }
                    return status >= 0;
                }
            }
            finally
            {
                kBusyReentrancy.setValue(new IntegerGlue(reentrant.intValue() + 1));
            }

            // Reached only when the counter was already above zero, so the transformer is not
            // queried again.
            getLog().debug(kModule, "Re-entering: not busy");
            return true;
        }

        /// <summary>
        /// Undoes one increment made by isNotBusy. Calls must be paired, or later outermost calls
        /// see a non-zero counter and skip the busy check.
        /// </summary>
        internal virtual void decreaseBusy()
        {
            IntegerGlue reentrant = (IntegerGlue)kBusyReentrancy.getValue();
            kBusyReentrancy.setValue(new IntegerGlue(reentrant.intValue() - 1));
        }

        /// <summary>
        /// Callback addition with patterns and a resource name only.
        /// </summary>
        public virtual Callback addInstrumentation(InstrumentationInfoNotification callback, string methodPattern, string classPattern, string resourceName)
        {
            string description = getPerformanceDescription("addInstrumentation", methodPattern, classPattern, resourceName);
            return new AnonymousClassExecuteWithCallback5(methodPattern, classPattern, resourceName, this, this, description).execute(callback);
        }

        /// <summary>
        /// Callback addition that also takes a tracer type and group.
        /// </summary>
        public virtual Callback addInstrumentation(InstrumentationInfoNotification callback, string methodPattern, string classPattern, string resourceName, string tracerType, string groupName)
        {
            string description = getPerformanceDescription("addInstrumentation", methodPattern, classPattern, resourceName, tracerType, groupName);
            return new AnonymousClassExecuteWithCallback6(methodPattern, classPattern, resourceName, tracerType, groupName, this, this, description).execute(callback);
        }

        /// <summary>
        /// Callback addition that also carries a label name.
        /// </summary>
        public virtual Callback addInstrumentation(InstrumentationInfoNotification callback, string methodPattern, string classPattern, string resourceName, string tracerType, string groupName, string labelName)
        {
            string description = getPerformanceDescription("addInstrumentation", methodPattern, classPattern, resourceName, tracerType, groupName, labelName);
            return new AnonymousClassExecuteWithCallback7(methodPattern, classPattern, resourceName, tracerType, groupName, labelName, this, this, description).execute(callback);
        }

        /// <summary>
        /// Callback addition with calling method and class patterns in front of the target
        /// patterns.
        /// </summary>
        public virtual Callback addInstrumentation(InstrumentationInfoNotification callback, string callingMethodPattern, string callingClassPattern, string methodPattern, string classPattern, string resourceName, string tracerType, string groupName)
        {
            string description = getPerformanceDescription("addInstrumentation", callingMethodPattern, callingClassPattern, methodPattern, classPattern, resourceName, tracerType, groupName);
            return new AnonymousClassExecuteWithCallback8(callingMethodPattern, callingClassPattern, methodPattern, classPattern, resourceName, tracerType, groupName, this, this, description).execute(callback);
        }

        /// <summary>
        /// Callback form of the temporary addition with patterns and a resource name only.
        /// </summary>
        public virtual Callback addTemporaryInstrumentation(InstrumentationInfoNotification callback, string methodPattern, string classPattern, string resourceName)
        {
            string description = getPerformanceDescription("addTemporaryInstrumentation", methodPattern, classPattern, resourceName);
            return new AnonymousClassExecuteWithCallback9(methodPattern, classPattern, resourceName, this, this, description).execute(callback);
        }

        /// <summary>
        /// Temporary callback addition with a tracer type and group.
        /// </summary>
        public virtual Callback addTemporaryInstrumentation(InstrumentationInfoNotification callback, string methodPattern, string classPattern, string resourceName, string tracerType, string groupName)
        {
            string description = getPerformanceDescription("addTemporaryInstrumentation", methodPattern, classPattern, resourceName, tracerType, groupName);
            return new AnonymousClassExecuteWithCallback10(methodPattern, classPattern, resourceName, tracerType, groupName, this, this, description).execute(callback);
        }

        /// <summary>
        /// Temporary callback addition that also carries a label name.
        /// </summary>
        public virtual Callback addTemporaryInstrumentation(InstrumentationInfoNotification callback, string methodPattern, string classPattern, string resourceName, string tracerType, string groupName, string labelName)
        {
            string description = getPerformanceDescription("addTemporaryInstrumentation", methodPattern, classPattern, resourceName, tracerType, groupName, labelName);
            return new AnonymousClassExecuteWithCallback11(methodPattern, classPattern, resourceName, tracerType, groupName, labelName, this, this, description).execute(callback);
        }

        /// <summary>
        /// Temporary callback addition with calling method and class patterns.
        /// </summary>
        public virtual Callback addTemporaryInstrumentation(InstrumentationInfoNotification callback, string callingMethodPattern, string callingClassPattern, string methodPattern, string classPattern, string resourceName, string tracerType, string groupName)
        {
            string description = getPerformanceDescription("addTemporaryInstrumentation", callingMethodPattern, callingClassPattern, methodPattern, classPattern, resourceName, tracerType, groupName);
            return new AnonymousClassExecuteWithCallback12(callingMethodPattern, callingClassPattern, methodPattern, classPattern, resourceName, tracerType, groupName, this, this, description).execute(callback);
        }

        /// <summary>
        /// The callback form of assignLabel delegates to the labelled permanent addition with null
        /// calling patterns. The label moves to the last argument position.
        /// </summary>
        public virtual Callback assignLabel(InstrumentationInfoNotification callback, string methodPattern, string classPattern, string labelName, string resourceName, string tracerType, string groupName)
        {
            return addPermanentInstrumentation(callback, null, null, methodPattern, classPattern, resourceName, tracerType, groupName, labelName);
        }

        /// <summary>
        /// Export of everything. The notification is given both to the operation's constructor and
        /// to execute.
        /// </summary>
        public virtual Callback exportInstrumentation(DynamicDirectivesNotification callback)
        {
            string description = getPerformanceDescription("exportInstrumentation");
            return new AnonymousClassExecuteWithCallback14(callback, this, this, description).execute(callback);
        }

        /// <summary>
        /// Export limited to one label, with the label and notification captured by the operation
        /// object.
        /// </summary>
        public virtual Callback exportInstrumentation(DynamicDirectivesNotification callback, string labelName)
        {
            string description = getPerformanceDescription("exportInstrumentation", labelName);
            return new AnonymousClassExecuteWithCallback15(labelName, callback, this, this, description).execute(callback);
        }

        /// <summary>
        /// Status query. It carries no arguments beyond the operation name in its description.
        /// </summary>
        public virtual Callback getDynamicInstrumentationStatus(DynamicInstrumentationNotification callback)
        {
            string description = getPerformanceDescription("getDynamicInstrumentationStatus");
            return new AnonymousClassExecuteWithCallback16(this, this, description).execute(callback);
        }

        /// <summary>
        /// Group listing through the callback route.
        /// </summary>
        public virtual Callback getGroups(GroupInstrumentationInfoNotification callback)
        {
            string description = getPerformanceDescription("getGroups");
            return new AnonymousClassExecuteWithCallback17(this, this, description).execute(callback);
        }

        /// <summary>
        /// Instrumentation information filtered by method and class patterns.
        /// </summary>
        public virtual Callback getInstrumentationInfo(InstrumentationInfoNotification callback, string methodPattern, string classPattern)
        {
            string description = getPerformanceDescription("getInstrumentationInfo", methodPattern, classPattern);
            return new AnonymousClassExecuteWithCallback18(methodPattern, classPattern, this, this, description).execute(callback);
        }

        /// <summary>
        /// Instrumentation information filtered by group name.
        /// </summary>
        public virtual Callback getInstrumentationInfo(InstrumentationInfoNotification callback, string groupName)
        {
            string description = getPerformanceDescription("getInstrumentationInfo", groupName);
            return new AnonymousClassExecuteWithCallback19(groupName, this, this, description).execute(callback);
        }

        /// <summary>
        /// Instrumentation information with no filter.
        /// </summary>
        public virtual Callback getInstrumentationInfo(InstrumentationInfoNotification callback)
        {
            string description = getPerformanceDescription("getInstrumentationInfo");
            return new AnonymousClassExecuteWithCallback20(this, this, description).execute(callback);
        }

        /// <summary>
        /// Label information for all labels through the callback route.
        /// </summary>
        public virtual Callback getLabelInstrumentationInfo(InstrumentationInfoNotification callback)
        {
            string description = getPerformanceDescription("getLabelInstrumentationInfo");
            return new AnonymousClassExecuteWithCallback21(this, this, description).execute(callback);
        }

        /// <summary>
        /// Label information for a single label.
        /// </summary>
        public virtual Callback getLabelInstrumentationInfo(InstrumentationInfoNotification callback, string labelName)
        {
            string description = getPerformanceDescription("getLabelInstrumentationInfo", labelName);
            return new AnonymousClassExecuteWithCallback22(labelName, this, this, description).execute(callback);
        }

        /// <summary>
        /// Method calls selected by method and class patterns.
        /// </summary>
        public virtual Callback getMethodCalls(MethodCallsNotification callback, string methodPattern, string classPattern)
        {
            string description = getPerformanceDescription("getMethodCalls", methodPattern, classPattern);
            return new AnonymousClassExecuteWithCallback23(methodPattern, classPattern, this, this, description).execute(callback);
        }

        /// <summary>
        /// Method calls selected by resource name instead of patterns.
        /// </summary>
        public virtual Callback getMethodCalls(MethodCallsNotification callback, string resourceName)
        {
            string description = getPerformanceDescription("getMethodCalls", resourceName);
            return new AnonymousClassExecuteWithCallback24(resourceName, this, this, description).execute(callback);
        }

        /// <summary>
        /// Method listing for the classes matching a pattern.
        /// </summary>
        public virtual Callback getMethods(DynamicInstrumentationNotification callback, string classPattern)
        {
            string description = getPerformanceDescription("getMethods", classPattern);
            return new AnonymousClassExecuteWithCallback25(classPattern, this, this, description).execute(callback);
        }

        /// <summary>
        /// Callback form of the package or assembly listing.
        /// </summary>
        public virtual Callback getPackagesOrAssemblies(DynamicInstrumentationNotification callback)
        {
            string description = getPerformanceDescription("getPackagesOrAssemblies");
            return new AnonymousClassExecuteWithCallback26(this, this, description).execute(callback);
        }
    }
}
