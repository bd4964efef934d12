/*
 * Serves dynamic directives only from a fixed list of directories: the constructor makes sure each
 * listed directory exists, and addDynamicDirectiveCollection hands every one of them to the
 * caller's callback and reports status 0. The two methods that would fetch or add a single
 * directive ignore their inputs. Instead they report the database-not-available status, one
 * through the listener and one as a return value. The agent argument is not kept.
 */
namespace com.melsabex.introscope.agent.transformer.dynamic{

  using System;
  
using IAgent = com.melsabex.introscope.agent.IAgent;
using DynamicDirectivesResult = com.melsabex.introscope.spec.agent.beans.dynamicinstrumentation.DynamicDirectivesResult;
using IDynamicInstrumentationListener = com.melsabex.introscope.spec.agent.beans.dynamicinstrumentation.IDynamicInstrumentationListener;

using FileGlue = com.melsabex.dotnetglue.java.io.FileGlue;  
using com.melsabex.util.classfile;
using Module = com.melsabex.util.feedback.Module;
using IModuleFeedbackChannel = com.melsabex.util.feedback.IModuleFeedbackChannel;
  public class ADynamicDirectivesService : IDynamicDirectivesService {
    /// <summary>
    /// Holds the array passed to the constructor by reference, and the collection callback receives
    /// its entries in this same order.
    /// </summary>
    internal String[] directories;

    
    public ADynamicDirectivesService(IAgent agent, string[] input) {
      directories = input;
      for (int i = 0; i < directories.Length; i++) {
          String temp = directories[i];
          char s = System.IO.Path.DirectorySeparatorChar;
          // Adding a placeholder file name makes getParent return the listed directory itself, so
          // "pbd" becomes "pbd/dummy", whose parent "pbd" is created when it is missing.
          this.checkExistDirectory(temp + s + "dummy");
      }

    }

    // Create the parent directory if it does not exist yet
    private void checkExistDirectory(String string_Renamed) {
      if (!new FileGlue(new FileGlue(string_Renamed).getParent()).exists()) {
          new FileGlue(new FileGlue(string_Renamed).getParent()).mkdir();
      }
    }
    
    public virtual void getDynamicInstrumentationPBD(IDynamicInstrumentationListener listener, string label, bool permanentOnly, IDynamicInstrumentationService dynamicInstrumentationService, IClassSchemaPolicy policy, IModuleFeedbackChannel feedback)
    {
      listener.deliverResult(new DynamicDirectivesResult(DynamicDirectivesResult.kDatabaseNotAvailableErrorStatus));
    }

    
    public virtual DynamicDirectivesResult addDynamicDirectiveCollection(IDynamicInstrumentationService dynamicInstrumentationService, IClassSchemaPolicy policy, IDynamicDirectivesServiceCallback collectionCallback, IModuleFeedbackChannel feedback)
    {
      for (int i = 0; i < directories.Length; i++)
        collectionCallback.addToCollection(directories[i]);
      return new DynamicDirectivesResult(0);
    }

    public virtual DynamicDirectivesResult addDynamicInstrumentationDirective(int id, IDynamicInstrumentationService dynamicInstrumentationService, IClassSchemaPolicy policy, IDynamicDirectivesServiceCallback collectionCallback, IModuleFeedbackChannel feedback)
    {
      return new DynamicDirectivesResult(DynamicDirectivesResult.kDatabaseNotAvailableErrorStatus);
    }
  }
}
