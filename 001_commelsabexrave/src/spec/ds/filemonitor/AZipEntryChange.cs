/*
 * Describes one entry of a zip archive that was added, modified or deleted. The static factories
 * return one of three private subclasses. Each subclass overrides just one of isAdd, isModify or
 * isDelete to return true, so exactly one flag is true for any instance they produce. Only the
 * entry's file name is serialized, and readExternal interns it.
 */
using System;
using com.melsabex.util.persistence.perst;
using com.melsabex.dotnetglue.java.io;
using SupportClass=com.melsabex.dotnetglue.java.io.SupportClass;
using com.melsabex.rave.spec.ds;

namespace com.melsabex.rave.spec.ds.filemonitor {
  public abstract class AZipEntryChange : ExternalizableGlue, SerializableGlue {
    private const long serialVersionUID = 1;
    private System.String fileName;
    public AZipEntryChange() {
    }
    
    
    /// <summary>
    /// Private, so only the nested subclasses can set a file name; the public parameterless
    /// constructor leaves it null until readExternal.
    /// </summary>
    private AZipEntryChange(System.String fileName) {
      this.fileName = fileName;
    }

    #region ExternalizableGlue Members

    public virtual void writeExternal(ObjectOutputGlue oo)
    {
      oo.writeUTF(fileName);
    }

    public virtual void readExternal(ObjectInputGlue oi)
    {
      // Interning makes equal names read from storage share one string instance.
      fileName = string.Intern(oi.readUTF());
    }

    #endregion
    /// <summary>
    /// The factory chosen decides the kind of change, which the returned object then reports
    /// through isAdd, isModify and isDelete.
    /// </summary>
    public static AZipEntryChange getDeletionEntry(System.String fileName) {
      return new ZipEntryDelete(fileName);
    }
    
    
    public static AZipEntryChange getAdditionEntry(System.String fileName) {
      return new ZipEntryAdd(fileName);
    }
    
    
    public static AZipEntryChange getModificationEntry(System.String fileName) {
      return new ZipEntryModify(fileName);
    }
    
    
    public virtual System.String getFileSpec() {
      return fileName;
    }
    
    
    public virtual bool isAdd() {
      return false;
    }
    
    
    public virtual bool isModify() {
      return false;
    }
    
    
    public virtual bool isDelete() {
      return false;
    }
    
    
    private class ZipEntryAdd: AZipEntryChange {
      internal ZipEntryAdd(System.String fileName)
          : base(fileName) {
      }
      
      
      private const long serialVersionUID = 1;
      
      
      public override bool isAdd() {
        return true;
      }
    }
    
    
    private class ZipEntryModify: AZipEntryChange {
      internal ZipEntryModify(System.String fileName)
          : base(fileName) {
      }
      
      
      private const long serialVersionUID = 1;
      
      
      public override bool isModify() {
        return true;
      }
    }
    
    
    private class ZipEntryDelete: AZipEntryChange {
      internal ZipEntryDelete(System.String fileName)
          : base(fileName) {
      }
      
      
      private const long serialVersionUID = 1;
      
      
      public override bool isDelete() {
        return true;
      }
    }
  }
}
