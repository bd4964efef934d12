/*
 * Instruments one .NET assembly file as a batch. The constructor reads the source PE file, points
 * its output at the destination file, resolves the agent assembly name, and builds one
 * EveryTimeAmmunition that every class shares. compileClassFiles then hands each class to its own
 * PERWAPISingleCompiler working on that same PE file and ammunition, and writes the modified file
 * once after the last class. If reading fails, a flag set during construction makes
 * compileClassFiles do nothing, and the file is copied or skipped instead; a failure on any class
 * becomes a STOP that aborts the whole assembly.
 */
using System;
using System.IO;

using com.melsabex.diagnos.cmp;
using com.melsabex.diagnos.cmp.batch;
using com.melsabex.diagnos.cmp.directives;
using com.melsabex.diagnos.cmp.log;
using com.melsabex.diagnos.cmp.ui;

using com.melsabex.diagnos.personality.dotnet.perwapi.ext;
using com.melsabex.diagnos.personality.dotnet.perwapi.lib;

using com.melsabex.util.classfile;
using com.melsabex.util.feedback;
using com.melsabex.util.text;

using System.Reflection;
using Uri = System.Uri;

namespace com.melsabex.diagnos.personality.dotnet.perwapi.compiler
{
    /// <summary>
    ///  Batch compiler designed to compile an instrumentable class file.
    /// </summary>
    public class AssemblyBatchCompiler : ABatchCompiler
    {
        // fields
        private readonly IModuleFeedbackChannel fFeedback;
        /// <summary>
        /// Feedback channel and localizer are passed on to the ammunition and to each per-class
        /// compiler.
        /// </summary>
        private readonly IStringLocalizer fLocalizer;
        private readonly FileInfo fSourceAssemblyFileInfo;
        private readonly FileInfo fDestinationAssemblyFileInfo;
        private readonly EveryTimeAmmunition fCommonAmmunition;
        private readonly PEFile fSourcePEFile;
        /// <summary>
        /// Set only by readPEFile on a read failure; when true, most other fields stay unset and
        /// compileClassFiles returns at once.
        /// </summary>
        private bool fInitializationError;

        // methods
        public AssemblyBatchCompiler(DGCompilerSettings settings, DGFileSettings fileSettings, ICompilerUI ui,
                                     ICompilerLog log, IModuleFeedbackChannel feedback, IStringLocalizer localizer, FileInfo sourceAssemblyFile,
                                     FileInfo destinationAssemblyFile)
            : base(settings, fileSettings, ui, log)
        {
            this.fFeedback = feedback;
            this.fLocalizer = localizer;
            fInitializationError = false;

            fSourceAssemblyFileInfo = sourceAssemblyFile;
            fDestinationAssemblyFileInfo = destinationAssemblyFile;

            // readPEFile returns null on failure, so the flag must be checked before the PE file
            // is used below.
            fSourcePEFile = readPEFile(fSourceAssemblyFileInfo, fDestinationAssemblyFileInfo);

            if (fInitializationError)
            {
                return;
            }

            // Output directory and file name come from the destination, so the later WritePEFile
            // call writes there rather than over the source.
            fSourcePEFile.SetOutputDirectory(fDestinationAssemblyFileInfo.Directory.FullName);
            fSourcePEFile.SetFileName(fDestinationAssemblyFileInfo.Name);

            fSourcePEFile.stripStrongNames(); // Actually solve strong name issues.

            String configuredAgentAssemblyNameString = findAgentAssemblyName();

            // Null when no assembly with that name is loaded in the current domain; the ammunition
            // receives it as is.
            AssemblyName loadedAgentAssemblyName = getLoadedAgentAssemblyName(configuredAgentAssemblyNameString);

            fCommonAmmunition = new EveryTimeAmmunition(this.fFeedback, this.fLocalizer, fSettings, configuredAgentAssemblyNameString, loadedAgentAssemblyName);

            // The base class is given the PE file name and the number of classes it contains.
            prepare(fSourcePEFile.Name(), fSourcePEFile.GetClasses().Length);
        }

        private static readonly string kEmptyArchive = "Archive contains no entries";

        private String findAgentAssemblyName()
        {
            // A non-empty environment value overrides the built-in default name and is logged; an
            // unset or empty value falls back to the default.
            String newAgentNameString = Environment.GetEnvironmentVariable("INTROSCOPE_PROBEBUILDER_AGENT_ASSEMBLY_NAME");
            if (newAgentNameString != null && newAgentNameString.Length > 0)
            {
                fLog.logMessage("Using Agent assembly name [" + newAgentNameString + "]");
                return newAgentNameString;
            }
            return "melsabex.Agent";
        }

        /// <summary>
        /// Scans the assemblies loaded in the current domain and returns the first whose simple
        /// name equals the configured name exactly, using ordinal, case-sensitive string
        /// comparison.
        /// </summary>
        private AssemblyName getLoadedAgentAssemblyName(String configuredAgentAssemblyNameString)
        {
            Assembly[] assemblies = com.melsabex.dotnetglue.CoreCompat.GetCurrentDomainAssemblies();

            for (int assemblyToCheckIndex = 0; assemblyToCheckIndex < assemblies.Length; assemblyToCheckIndex++)
            {
                var assemblyName = assemblies[assemblyToCheckIndex].GetName();
                
                if (configuredAgentAssemblyNameString.Equals(assemblyName.Name))
                {
                    return assemblyName;
                }
            }

            return null;
        }

        /// <summary>
        /// On a PEFileException the exception is logged and shown on the progress UI, then resolved
        /// by option. The locally thrown exception carries COPY, but if the UI handler itself
        /// throws a DGCompilationFailedException, that one's option decides: COPY copies the source
        /// unchanged to the destination, SKIP records a skip, and any other option propagates out
        /// of the constructor.
        /// </summary>
        private PEFile readPEFile(FileInfo source, FileInfo dest)
        {
            try
            {
                return PERWAPIGlue.ReadPEFile(fSourceAssemblyFileInfo);
            }
            catch (PEFileException pex)
            {
                fInitializationError = true;

                logException(source.FullName, pex);

                try
                {
                    if (fProgressUI != null)
                    {
                        fProgressUI.handleExceptionProcessingFile(source.FullName, pex);
                    }

                    throw new DGCompilationFailedException(DGCompilationFailedException.COPY);
                }
                catch (DGCompilationFailedException dgcfe)
                {
                    switch (dgcfe.getOption())
                    {
                        case DGCompilationFailedException.COPY:
                            this.fileCopy(new com.melsabex.dotnetglue.java.io.FileGlue(source.FullName), new com.melsabex.dotnetglue.java.io.FileGlue(dest.FullName));
                            break;
                        case DGCompilationFailedException.SKIP:
                            this.skipFile(source.FullName);
                            break;
                        default:
                            throw dgcfe;
                    }
                }

                // Reached only after a copy or skip; the error flag already tells
                // compileClassFiles to do nothing.
                return null;
            }
        }

        protected internal override void compileClassFiles()
        {
            if (fInitializationError)
            {
                return;
            }

            ICompilerLog log = getLog();

            if (log != null)
            {
                log.startArchive(fSourceAssemblyFileInfo.FullName);
            }

            // An assembly with no classes is logged as empty but still goes on to be written out
            // below.
            ClassDef[] classArray = fSourcePEFile.GetClasses();

            if (classArray.Length == 0)
            {
                logMessage(kEmptyArchive);
            }

            try
            {
                foreach (ClassDef nextClass in classArray)
                {
                    // Pause and stop requests are honoured between classes, never in the middle of
                    // one.
                    this.pauseIfNecessary();

                    if (this.shouldStop())
                    {
                        if (log != null)
                        {
                            // On a stop the method returns before WritePEFile, so no output file
                            // is written for this assembly.
                            log.finishAborted(fSourceAssemblyFileInfo.FullName);
                        }

                        cancel();
                        return;
                    }

                    transformOneClass(nextClass);
                }

                // Written only once, after every class has been transformed in memory, since all
                // per-class compilers share this one PE file.
                fSourcePEFile.WritePEFile(false);

                if (log != null)
                {
                    log.finishArchive(fSourceAssemblyFileInfo.FullName);
                }
            }
            catch (DGCompilationFailedException pe)
            {
                // Marks the archive as failed in the log and rethrows; exceptions of other types
                // leave without this log entry.
                if (log != null)
                {
                    log.finishException(fSourceAssemblyFileInfo.FullName);
                }

                throw pe;
            }
        }

        /// <summary>
        /// Each class gets a new PERWAPISingleCompiler, but all of them share the same PE file and
        /// ammunition.
        /// </summary>
        protected void transformOneClass(ClassDef classIn)
        {
            String nameOfClassToTransform = classIn.Name();
            updateStatusBar(nameOfClassToTransform);

            try
            {
                PERWAPISingleCompiler singleCompiler = new PERWAPISingleCompiler(fSettings, fLog, fFeedback, fLocalizer, fSourcePEFile, fCommonAmmunition, classIn);

                singleCompiler.compileOneClass();
            }
            catch (com.melsabex.diagnos.cmp.classfile.DGClassException pe)
            {
                logException(nameOfClassToTransform, pe);

                if (fProgressUI != null)
                {
                    fProgressUI.handleExceptionProcessingFile(nameOfClassToTransform, pe);
                }

                // A class failure becomes STOP, which compileClassFiles logs and rethrows, so the
                // assembly is not written.
                throw new DGCompilationFailedException(DGCompilationFailedException.STOP);
            }
            catch (IOException ioe)
            {
                logException(nameOfClassToTransform, ioe);

                if (fProgressUI != null)
                {
                    fProgressUI.handleExceptionProcessingFile(nameOfClassToTransform, ioe);
                }

                throw new DGCompilationFailedException(DGCompilationFailedException.STOP);
            }
        }
    }
}
