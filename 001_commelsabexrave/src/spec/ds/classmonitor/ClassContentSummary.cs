/*
 * Describes a monitored class by its name, size, digest and data source instance, and exposes
 * these as metadata for comparison. getMetadata builds its item array once and caches it in a
 * non-serialized field. It returns no items when size is negative, and otherwise the digest text
 * at index 0 and the size at index 1. writeExternal writes the name, a version number of 1, the
 * data source instance, the digest and the size. readExternal reads them back in that order and
 * rejects any other version. Equality needs all four fields to match, while the hash uses name,
 * data source instance and size, so equal summaries always hash alike.
 */
using System;
using com.melsabex.util.persistence.perst;
using com.melsabex.dotnetglue.java.io;
using SupportClass=com.melsabex.dotnetglue.java.io.SupportClass;
using IntegerGlue=com.melsabex.dotnetglue.java.lang.IntegerGlue;
using LongGlue=com.melsabex.dotnetglue.java.lang.LongGlue;
using HashCodeUtils=com.melsabex.rave.utils.HashCodeUtils;

namespace com.melsabex.rave.spec.ds.classmonitor {
  public class ClassContentSummary : IContentSummary, IAutoPersist, ExternalizableGlue, SerializableGlue {
    /// <summary>
    /// Item names used by getMetadata; DotnetClassContentSummary declares the same names again.
    /// </summary>
    internal const string CLASS_DIGEST = "Class Digest";
    internal const string CURRENT_SIZE = "Class Size";
    
    /// <summary>
    /// Shared zero-length result for every summary whose size is negative.
    /// </summary>
    private static readonly IContentMetadataItem[] EMPTY_CONTENT_METADATA_ARRAY = new IContentMetadataItem[0];
    private System.String className ;
    private IDataSourceInstance dsInstance ;
    private System.Int64 size ;
    private Digest digest ;
    public ClassContentSummary() {
    }
    
    
    /// <summary>
    /// The raw digest bytes are wrapped in a Digest, which supplies the text used by
    /// getDigestString and getMetadata.
    /// </summary>
    public ClassContentSummary(System.String className, System.Int64 size, sbyte[] digest, IDataSourceInstance dsInstance) {
      this.className = className;
      this.dsInstance = dsInstance;
      this.size = size;
      this.digest = new Digest(digest);
    }
    
    
    public virtual System.Int64 getChangeTimestamp() {
      // No change time is kept for classes, so the value is fixed at -1.
      return -1;
    }
    
    
    public virtual System.String getResourceName() {
      return className;
    }
    
    
    public virtual System.String getResourceOwner() {
      return null;
    }
    
    
    public virtual bool hasMetadata() {
      return true;
    }
    
    
    public virtual System.String getDigestString() {
      return digest.ToString();
    }
    
    
    private const long serialVersionUID = 1;
    
    
    [NonSerialized()]
    private IContentMetadataItem[] metadataContent;
    
    
    public virtual IContentMetadataItem[] getMetadata() {
      if (this.metadataContent == null) {
        // Example: size -1 gives an empty array; size 2048 gives "Class Digest" with the digest
        // text at index 0 and "Class Size" with "2048" at index 1.
        if (size < 0) {
          this.metadataContent = EMPTY_CONTENT_METADATA_ARRAY;
        }
        else {
          this.metadataContent = new IContentMetadataItem[2];
          this.metadataContent[1] = new SimpleContentMetadataItem(CURRENT_SIZE, System.Convert.ToString(size));
          this.metadataContent[0] = new SimpleContentMetadataItem(CLASS_DIGEST, digest.ToString());
        }
      }
      return metadataContent;
    }
    
    
    public virtual IDataSourceInstance getDataSourceInstance() {
      return this.dsInstance;
    }
    
    
    public virtual sbyte[] getDigest() {
      return digest.getBytes();
    }
    
    
    public virtual long getSize() {
      return size;
    }
    
    #region ExternalizableGlue Members

    public virtual void writeExternal(ObjectOutputGlue out_Renamed)
    {
      out_Renamed.writeUTF(className);
      // The literal 1 is the format version that readExternal checks.
      out_Renamed.writeLong(1);
      out_Renamed.writeObject(dsInstance);
      out_Renamed.writeObject(digest);
      out_Renamed.writeLong(size);
    }

    public virtual void readExternal(ObjectInputGlue in_Renamed)
    {
      className = in_Renamed.readUTF();
      long versionOrTimeStamp = in_Renamed.readLong();
      object o = new LongGlue(versionOrTimeStamp);
      if (o is LongGlue) {
        long serialVersion = ((LongGlue)o).longValue();
        // Any stored version other than 1 stops reading with a TypeLoadException before the
        // remaining fields are consumed.
        if (serialVersion != 1) {
          throw new System.TypeLoadException("Unknown serialVersionUID for ClassContentSummary: " + serialVersion);
        }
        dsInstance = (IDataSourceInstance)in_Renamed.readObject();
      }
      else if (o is IDataSourceInstance) {
        dsInstance = (IDataSourceInstance)o;
      }
      digest = (Digest)in_Renamed.readObject();
      size = in_Renamed.readLong();
    }

    #endregion

    public override int GetHashCode()
    {
      // GetHashCode is called directly on the data source instance, so a summary without one
      // cannot be hashed.
      int res = HashCodeUtils.accumulateHashCode(dsInstance.GetHashCode(), className);
      res = HashCodeUtils.accumulateHashCode(res, size);
      return res;
    }

    public override bool Equals(object other)
    {
      if (this == other)
      {
        return true;
      }

      if (other is ClassContentSummary)
      {
        ClassContentSummary otherContent = (ClassContentSummary)other;
        return className.Equals(otherContent.className) && dsInstance.Equals((object)otherContent.dsInstance)
          && size == otherContent.size && digest.Equals((object)otherContent.digest);
      }
      return false;
    }

    /// <summary>
    /// Plain class summaries have no assembly path or version; DotnetClassContentSummary returns
    /// its stored values instead.
    /// </summary>
    public virtual System.String getAssemblyPath()
    {
      return null;
    }

    public virtual System.String getAssemblyVersion()
    {
      return null;
    }
  }
}
