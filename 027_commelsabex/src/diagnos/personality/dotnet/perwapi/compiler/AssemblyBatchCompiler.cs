/*
 * Instruments one .NET assembly file. The constructor reads the source PE file, points its output
 * at the destination path and strips strong names. It then builds one EveryTimeAmmunition from the
 * agent assembly name, which every class transform shares. compileClassFiles passes each class to
 * a fresh PERWAPISingleCompiler, honouring pause and stop requests between classes, and writes the
 * PE file only after every class succeeds. If reading fails, fInitializationError is set, the file
 * is copied or skipped, and compileClassFiles does nothing.
 */
using System;
using System.IO;

using com.melsabex.dotnetglue;
using com.melsabex.dotnetglue.java.io;

using com.melsabex.diagnos.cmp;
using com.melsabex.diagnos.cmp.batch;
using com.melsabex.diagnos.cmp.directives;
using com.melsabex.diagnos.cmp.log;
using com.melsabex.diagnos.cmp.ui;

using com.melsabex.diagnos.personality.dotnet.perwapi;
using com.melsabex.diagnos.personality.dotnet.perwapi.ext;
using com.melsabex.diagnos.personality.dotnet.perwapi.lib;

using com.melsabex.diagnos.cmp.classfile;

using com.melsabex.util.feedback;
using com.melsabex.util.text;


namespace com.melsabex.diagnos.personality.dotnet.perwapi.compiler
{
  public class AssemblyBatchCompiler : ABatchCompiler
 {
   private static readonly String kEmptyArchive = "Archive contains no entries";

   /// <summary>
   /// Option codes carried by DGCompilationFailedException. readPEFile treats 10 as copying the
   /// unreadable file and 11 as skipping it, and rethrows any other code.
   /// </summary>
   private const int kHandleException = 10;
   private const int kHandleSkipException = 11;
   private const int kHandleWarningAfterLog = 12;

   public AssemblyBatchCompiler (DGCompilerSettings settings, DGFileSettings fileSettings, ICompilerUI ui, ICompilerLog log,
                                 IModuleFeedbackChannel feedback, IStringLocalizer localizer,
                                 FileInfo sourceAssemblyFile, FileInfo destinationAssemblyFile)
      : base(settings, fileSettings, ui, log)
   {
      fFeedback = feedback;
	  fLocalizer = localizer;
      fInitializationError = false;
      fSourceAssemblyFileInfo = sourceAssemblyFile;
      fDestinationAssemblyFileInfo = destinationAssemblyFile;

      // On a read failure readPEFile returns null and sets fInitializationError. The early return
      // keeps the steps below off a null file, so fCommonAmmunition stays null and prepare is not
      // called.
      fSourcePEFile = readPEFile (fSourceAssemblyFileInfo, fDestinationAssemblyFileInfo);
      if (fInitializationError)
      {
         return;
      }

      // Output directory and file name come from the destination, so the later write targets the
      // destination path rather than the source.
      fSourcePEFile.SetOutputDirectory (fDestinationAssemblyFileInfo.Directory.FullName);
      fSourcePEFile.SetFileName (fDestinationAssemblyFileInfo.Name);
      fSourcePEFile.stripStrongNames ();

      String configuredAgentAssemblyName = findAgentAssemblyName ();
      // Matches the name against assemblies already loaded, so a loaded agent supplies its version
      // and token without Assembly.Load.
      System.Reflection.AssemblyName loadedAgentAssemblyName = getLoadedAgentAssemblyName(configuredAgentAssemblyName);
      fCommonAmmunition = new EveryTimeAmmunition (fFeedback,
                                                   fLocalizer,
                                                   fSettings,
                                                   configuredAgentAssemblyName,
                                                   loadedAgentAssemblyName);

      prepare (fSourcePEFile.Name(), fSourcePEFile.GetClasses().Length);
   }

    /// <summary>
    /// The default simple name is "melsabex.Agent". An empty variable counts as unset.
    /// </summary>
    private String findAgentAssemblyName() {
		String agentAssemblyName = Environment.GetEnvironmentVariable("INTROSCOPE_PROBEBUILDER_AGENT_ASSEMBLY_NAME");
        if (agentAssemblyName != null && agentAssemblyName.Length > 0)
        {
          fLog.ICompilerLog_logMessage(String.Format ("Using Agent assembly name [{0}]", agentAssemblyName));
          return agentAssemblyName;
        } else {
          return "melsabex.Agent";
		}
	}

    /// <summary>
    /// Exact comparison with each loaded assembly's simple name; the first match wins. Null means
    /// none matched, and EveryTimeAmmunition then tries to load the agent itself.
    /// </summary>
    private System.Reflection.AssemblyName getLoadedAgentAssemblyName(String configuredAgentAssemblyNameString)
    {
      System.Reflection.Assembly[] assemblies = CoreCompat.GetCurrentDomainAssemblies ();

      for (int n=0; n<assemblies.Length; ++n) {
       if (configuredAgentAssemblyNameString.Equals (assemblies[n].GetName().Name)) {
        return assemblies[n].GetName();
       }
      }
      return null;
    }


   // try to read the PE file, throws up a dialog for special options if the PE is malformed
   private PEFile readPEFile (FileInfo source, FileInfo dest)
   {
      try
      {
         // Reads the field rather than the source parameter; the constructor passes the same
         // object.
         return PERWAPIGlue.ReadPEFile (fSourceAssemblyFileInfo);
      }
      catch (PEFileException except)
      {
         fInitializationError = true;
         logException (source.FullName, except);
         try
         {
            if (fProgressUI != null)
            {
               fProgressUI.ICompilerUI_handleExceptionProcessingFile (source.FullName, except);
            }
            // The UI handler may throw its own DGCompilationFailedException carrying the user's
            // choice. If it returns normally, or no UI exists, this throw makes copying the file
            // the default.
            throw new DGCompilationFailedException (kHandleException);
         }
         catch (DGCompilationFailedException errCopyOrSkip)
         {
            switch (errCopyOrSkip.getOption ())
            {
               case kHandleException:
                  // assume the user wants to copy the malformed file, but not exit the build process
                  fileCopy (new FileGlue (source.FullName), new FileGlue (dest.FullName));
                  break;
               case kHandleSkipException:
                  // the user wants to skip this file
                  skipFile (source.FullName);
                  break;
               // Any other option propagates out of the constructor.
               default:
                  throw errCopyOrSkip;
            }
         }
         return null;
      }
   }

   protected internal override void compileClassFiles ()
   {
      // Returns before the archive start is logged.
      if (fInitializationError)
      {
         // an error showed up during initialization - likely a "malformed file" exception from PERWAPI
         return;
      }

      ICompilerLog log = getLog ();
      if (log != null)
      {
         log.ICompilerLog_startArchive (fSourceAssemblyFileInfo.FullName);
      }

      ClassDef[] entries = fSourcePEFile.GetClasses ();

      // if this Assembly has no classes, log that fact
      if (entries.Length == 0)
      {
         logMessage (kEmptyArchive);
      }

      try
      {
        // install probe hooks into each of the monitorable classes
        foreach (ClassDef entry in entries)
        {
          // if we're paused, delay
          pauseIfNecessary();

          // if we've been told to stop
          if (shouldStop())
          {
            if (log != null)
              log.ICompilerLog_finishAborted(fSourceAssemblyFileInfo.FullName);
            cancel();
            return;
          }

          transformOneClass(entry);
        }
        // Reached only when every class transformed without throwing, so the file is written once
        // with all changes.
        fSourcePEFile.WritePEFile (false);

        if (log != null)
          log.ICompilerLog_finishArchive(fSourceAssemblyFileInfo.FullName);
      }
      catch(DGCompilationFailedException e)
      {
        if (log != null)
          log.ICompilerLog_finishException(fSourceAssemblyFileInfo.FullName);
        throw e;
      }
    }

    /// <summary>
    /// A new compiler per class shares the PE file and ammunition, so references created for one
    /// class are reused by later ones. DGClassException and IOException are logged, shown to the UI
    /// and converted to kHandleWarningAfterLog. That exception leaves the class loop before the
    /// write. Other exceptions propagate unchanged.
    /// </summary>
    protected void transformOneClass(ClassDef classIn) {
      String klassName = classIn.Name();
      updateStatusBar (klassName);
      try {
        PERWAPISingleCompiler oneCompilerReset = new PERWAPISingleCompiler (fSettings,
                                                                            fLog,
                                                                            fFeedback,
                                                                            fLocalizer,
                                                                            fSourcePEFile, fCommonAmmunition, classIn);
        oneCompilerReset.compileOneClass ();
      } catch (DGClassException dgce) {
        logException(klassName, dgce);
        if (fProgressUI != null)
            fProgressUI.ICompilerUI_handleExceptionProcessingFile (klassName, dgce);
        throw new DGCompilationFailedException (kHandleWarningAfterLog);
      }
      catch (IOException e)
      {
        logException(klassName, e);
        if (fProgressUI != null)
            fProgressUI.ICompilerUI_handleExceptionProcessingFile (klassName, e);
        throw new DGCompilationFailedException (kHandleWarningAfterLog);
      }
    }


   // --------------- instance variables -----------

   private IModuleFeedbackChannel  fFeedback;
   private IStringLocalizer        fLocalizer;

   private FileInfo                fSourceAssemblyFileInfo;
   private FileInfo                fDestinationAssemblyFileInfo;

   private EveryTimeAmmunition     fCommonAmmunition;
   private PEFile                  fSourcePEFile;


   // indicates a problem while initializing, at which point a message is logged and compilation is abandoned
   private bool                    fInitializationError;
  }
}
