/*
 * Instruments one method body at a time. Unless a system property disables all work,
 * compileOneMethod looks up or creates per-module ammunition in the caller's cache, parses the
 * method's IL into a backing method, applies the method-level compiler settings through a
 * MethodMutator, and re-serializes the IL only when something changed. The return value signals
 * the outcome: new IL bytes when modified, an empty array when disabled or unchanged, and the
 * original bytes when the method is skipped or already instrumented. DelegatingModeledMethod lets
 * the settings applier see the parsed method while annotation queries still go to the caller's
 * modeled method.
 */
using System;
using com.melsabex.diagnos.cmp.directives;
using com.melsabex.util.classfile;
using com.melsabex.util.feedback;
using com.melsabex.util.text;
using com.melsabex.diagnos.personality.dotnet.perwapi.lib;
using com.melsabex.diagnos.cmp.batch;
using com.melsabex.diagnos.cmp.log;
using com.melsabex.diagnos.personality.dotnet.common;
using com.melsabex.diagnos.personality.dotnet.perwapi.model;
using com.melsabex.diagnos.personality.dotnet.perwapi.mutate;
using com.melsabex.diagnos.cmp.mutate;
using com.melsabex.wilyassert;

using com.melsabex.dotnetglue.java.io;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using Console = System.Console;

namespace com.melsabex.diagnos.personality.dotnet.perwapi.compiler
{
    /// <summary>
    /// A method compiler implemented specifically for PERWAPI method compilation.
    /// </summary>
    public class PERWAPIMethodCompiler : IMethodCompiler
    {
        // static methods and fields
        private static int kHit = 0;
        private static int kMiss = 0;
        /// <summary>
        /// One shared zero-length array is returned for every method that is left unchanged.
        /// </summary>
        private static sbyte[] kEmptyILBuffer = new sbyte[0];

        /// <summary>
        /// Static, so the disabled check is made once per process and shared by all instances.
        /// </summary>
        private static bool sDisabledResult = false;
        private static bool sFirstCheck = true;

        // fields
        private readonly DGCompilerSettings fSettings;
        private readonly IModuleFeedbackChannel fFeedback;
        private readonly IStringLocalizer fLocalizer;
        private readonly ICompilerLog fLog;
        private readonly IMetaDataWrapper fWrapper;

        // methods
        public PERWAPIMethodCompiler(DGCompilerSettings settings, ICompilerLog log, IModuleFeedbackChannel feedback, IStringLocalizer localizer, IMetaDataWrapper wrapper)
        {
            this.fSettings = settings;
            this.fFeedback = feedback;
            this.fLocalizer = localizer;
            
            this.fLog = log;
            this.fWrapper = wrapper;
        }

        public DGCompilerSettings getSettings()
        {
            return fSettings;
        }
        public ICompilerLog getLog()
        {
            return fLog;
        }

        public IMetaDataWrapper getMetaDataWrapper()
        {
            return fWrapper;
        }

        /// <summary>
        /// The property is read only on the first call and the notice is printed only then; later
        /// calls return the cached answer, so changing the property afterwards has no effect.
        /// </summary>
        private bool isDisabled()
        {
            // disable all Autoprobe work if the command-line set a special java property.
            if (sFirstCheck)
            {
                sFirstCheck = false;
                sDisabledResult = SystemGlue.getProperty("com.melsabex.introscope.autoprobe.disable") != null;
                if (sDisabledResult)
                {
                    Console.Error.WriteLine("[DEBUG] AutoProbe is disabled.  Remove the 'com.melsabex.introscope.autoprobe.disable' property to re-enable AutoProbe.");
                }
            }


            return sDisabledResult;
        }

        public sbyte[] compileOneMethod(IModeledClass modeledClass, IModeledMethod modeledMethod, MethodCompilerSettingsCache cache, sbyte[] methodBytes)
        {
            EveryTimeAmmunition common = null;
            ILReader reader = null;
            BackendMethod method = null;
            ModeledMethod newMethod = null;
            IMethodMutator mutator = null;
            bool wasModified = false;

            // The log's current class and method are set before the disabled check, so log context
            // is updated even when no work is done.
            getLog().ICompilerLog_setCurrentMethod(modeledClass.getClassName(), modeledMethod.getMethodName());

            if (isDisabled())
            {
                // We're not going to do anything!
                return kEmptyILBuffer;
            }

            try
            {
                Object moduleID = fWrapper.getInquisitor().getModuleID();

                // Ammunition is cached per module ID, so the first method seen in a module creates
                // it and later methods of that module reuse it.
                common = (EveryTimeAmmunition)cache.getAmmunitionCache().getAmmunition(moduleID);
                
                if (common == null)
                {
                    common = new EveryTimeAmmunition(this.fFeedback, this.fLocalizer, fSettings, fWrapper.getAgentInjectionInfo().getConfiguredAgentName(), fWrapper.getAgentInjectionInfo().getLoadedAgentAssemblyName());

                    cache.getAmmunitionCache().putAmmunition(moduleID, common);
                }

                // The IL arrives as signed bytes and is converted to unsigned for the reader; the
                // writer's output is converted back before returning.
                byte[] methodBytesAsBytes = ByteSignUtils.convertSByteToByte(methodBytes);

                reader = new ILReader(getMetaDataWrapper().getInquisitor(), modeledClass, modeledMethod, methodBytesAsBytes);
                method = reader.GetBackingMethod(modeledClass, modeledMethod);
                // Wraps the parsed backing method while keeping annotation lookups on the original
                // modeled method.
                newMethod = new DelegatingModeledMethod(fLog, modeledClass, method, modeledMethod);

                mutator = new MethodMutator(common, fLog);

                com.melsabex.diagnos.cmp.directives.apply.MethodSettingsApplier applier = new com.melsabex.diagnos.cmp.directives.apply.MethodSettingsApplier(fSettings, fLog, cache.getMethodSpanningCache(), newMethod, mutator);

                // The applier runs the configured directives against the wrapped method through
                // the mutator and reports whether anything was changed.
                wasModified = applier.apply();

                if (wasModified)
                {
                    // The writer re-serializes from the same reader and backing method the
                    // mutations were applied to.
                    ILWriter writer = new ILWriter(reader, method);
                    writer.Write();

                    byte[] byteArray = writer.ToArray();

                    var sbyteArray = ByteSignUtils.convertByteToSByte(byteArray);
                    return sbyteArray;
                }
                else
                {
                    return kEmptyILBuffer;
                }
            }
            catch (DGSetAsSkippedException sse)
            {
                // A skipped method is logged by class and method name, then falls through to
                // return the original bytes.
                fLog.ICompilerLog_logSkippedMethod(modeledMethod.getModeledClass().getClassName(), modeledMethod.getMethodName());
            }
            catch (com.melsabex.diagnos.cmp.classfile.DGAlreadyInstrumentedException aie)
            {
                fLog.ICompilerLog_logMessage(aie.Message + " No additional Changes will be attempted");
            }

            // Reached only from the two catch blocks; any other exception propagates to the
            // caller.
            return methodBytes;
        }
    }

    /// <summary>
    /// Inherits all behaviour from ModeledMethod over the backing method except containsAnnotation,
    /// which it answers from the delegate.
    /// </summary>
    internal class DelegatingModeledMethod : ModeledMethod
    {
        // fields
        private readonly IModeledMethod fDelegateMethod;

        // methods
        public DelegatingModeledMethod(ICompilerLog log, IModeledClass modeledClass, IBackendMethod backingMethod, IModeledMethod delegateMethod)
            : base(log, modeledClass, backingMethod)
        {
            this.fDelegateMethod = delegateMethod;
        }

        public override bool containsAnnotation(IClassName annotationName)
        {
            return fDelegateMethod.containsAnnotation(annotationName);
        }
    }
}
