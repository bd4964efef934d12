/*
 * Extends the class summary with the path and version of the assembly the class came from. It
 * declares its own copies of every base field and overrides every accessor, the metadata builder,
 * serialization and equality to use them. The serialized form puts the assembly path and version
 * first as text, then follows the base layout of name, version 1, data source instance, digest and
 * size. Equality checks the assembly path only when this instance has one, and otherwise compares
 * the same four fields as the base.
 */
using System;
using com.melsabex.util.persistence.perst;
using com.melsabex.dotnetglue.java.io;
using SupportClass=com.melsabex.dotnetglue.java.io.SupportClass;
using IntegerGlue=com.melsabex.dotnetglue.java.lang.IntegerGlue;
using LongGlue=com.melsabex.dotnetglue.java.lang.LongGlue;
using HashCodeUtils=com.melsabex.rave.utils.HashCodeUtils;
using com.melsabex.rave.spec.ds;

namespace com.melsabex.rave.spec.ds.classmonitor
{

  /// <summary>
  /// Both constructors run the base class's parameterless constructor, so the base class's private
  /// fields are never filled; all state lives in the fields declared below.
  /// </summary>
  public class DotnetClassContentSummary : ClassContentSummary, IContentSummary, IAutoPersist, ExternalizableGlue, SerializableGlue
  {
    /// <summary>
    /// These hide the base constants with identical text, so metadata item names match those of
    /// plain class summaries.
    /// </summary>
    internal new const string CLASS_DIGEST = "Class Digest";
    internal new const string CURRENT_SIZE = "Class Size";

    private static readonly IContentMetadataItem[] EMPTY_CONTENT_METADATA_ARRAY = new IContentMetadataItem[0];

    private System.String className;
    private IDataSourceInstance dsInstance;
    private System.Int64 size;
    private Digest digest;
    private System.String assemblyPath;
    private System.String assemblyVersion;
    public DotnetClassContentSummary()
    {
    }


    /// <summary>
    /// Leaves assembly path and version null; writeExternal writes each as an empty string.
    /// </summary>
    public DotnetClassContentSummary(System.String className, long size, sbyte[] digest, IDataSourceInstance dsInstance)
    {
      this.className = className;
      this.dsInstance = dsInstance;
      this.size = size;
      this.digest = new Digest(digest);
    }

    /// <summary>
    /// Parameter order differs from the shorter constructor: assembly path and version come before
    /// the class name.
    /// </summary>
    public DotnetClassContentSummary(System.String assemblyPath, System.String version, System.String className, long size, sbyte[] digest, IDataSourceInstance dsInstance)
    {
      this.className = className;
      this.dsInstance = dsInstance;
      this.size = size;
      this.digest = new Digest(digest);
      this.assemblyPath = assemblyPath;
      this.assemblyVersion = version;
    }

    public override System.Int64 getChangeTimestamp()
    {
      return -1;
    }


    public override System.String getResourceName()
    {
      return className;
    }



    public override bool hasMetadata()
    {
      return true;
    }


    public override System.String getDigestString()
    {
      return digest.ToString();
    }


    private const long serialVersionUID = 1;


    [NonSerialized()]
    private IContentMetadataItem[] metadataContent;


    /// <summary>
    /// Builds the same layout as the base class: empty when size is negative, otherwise the digest
    /// text at index 0 and the size at index 1.
    /// </summary>
    public override IContentMetadataItem[] getMetadata()
    {
      if (this.metadataContent == null)
      {
        if (size < 0)
        {
          this.metadataContent = EMPTY_CONTENT_METADATA_ARRAY;
        }
        else
        {
          this.metadataContent = new IContentMetadataItem[2];
          this.metadataContent[1] = new SimpleContentMetadataItem(CURRENT_SIZE, System.Convert.ToString(size));
          this.metadataContent[0] = new SimpleContentMetadataItem(CLASS_DIGEST, digest.ToString());
        }
      }
      return metadataContent;
    }


    public override IDataSourceInstance getDataSourceInstance()
    {
      return this.dsInstance;
    }


    public override sbyte[] getDigest()
    {
      return digest.getBytes();
    }


    public override long getSize()
    {
      return size;
    }


    public override void writeExternal(ObjectOutputGlue out_Renamed)
    {
      // Because a null path or version is written as an empty string, such a summary holds ""
      // rather than null after readExternal.
      out_Renamed.writeUTF(assemblyPath == null ? "" : assemblyPath);
      out_Renamed.writeUTF(assemblyVersion == null ? "" : assemblyVersion);
      out_Renamed.writeUTF(className);
      out_Renamed.writeLong(1);
      out_Renamed.writeObject(dsInstance);
      out_Renamed.writeObject(digest);
      out_Renamed.writeLong(size);
    }

    public override void readExternal(ObjectInputGlue in_Renamed)
    {
      assemblyPath = in_Renamed.readUTF();
      assemblyVersion = in_Renamed.readUTF();
      className = in_Renamed.readUTF();
      long versionOrTimeStamp = in_Renamed.readLong();
      object o = new LongGlue(versionOrTimeStamp);
      if (o is LongGlue)
      {
        long serialVersion = ((LongGlue)o).longValue();
        // As in the base class, the stored version must be 1, and any other value throws
        // TypeLoadException.
        if (serialVersion != 1)
        {
          throw new System.TypeLoadException("Unknown serialVersionUID for ClassContentSummary: " + serialVersion);
        }
        dsInstance = (IDataSourceInstance)in_Renamed.readObject();
      }
      else if (o is IDataSourceInstance)
      {
        dsInstance = (IDataSourceInstance)o;
      }
      digest = (Digest)in_Renamed.readObject();
      size = in_Renamed.readLong();
    }

    /// <summary>
    /// The assembly path and version are left out of the hash, as a summary without a path can
    /// equal one with a path.
    /// </summary>
    public override int GetHashCode()
    {
      int res = HashCodeUtils.accumulateHashCode(dsInstance.GetHashCode(), className);
      res = HashCodeUtils.accumulateHashCode(res, size);
      return res;
    }

    /// <summary>
    /// Example: when this path is null, a summary with path "a.dll" and equal name, data source
    /// instance, size and digest is equal. When this path is "a.dll", the other path must also be
    /// "a.dll".
    /// </summary>
    public override bool Equals(object other)
    {
      if (this == other)
      {
        return true;
      }

      // A plain ClassContentSummary never matches here, because the type test requires this
      // subclass.
      if (other is DotnetClassContentSummary)
      {
        DotnetClassContentSummary otherContent = (DotnetClassContentSummary)other;
        bool res = true;
        if (assemblyPath != null)
        {
          res = assemblyPath.Equals(otherContent.assemblyPath);
        }
        if (res)
        {
          res = className.Equals(otherContent.className) && dsInstance.Equals((object)otherContent.dsInstance)
          && size == otherContent.size && digest.Equals((object)otherContent.digest);
        }
        return res;
      }
      return false;
    }

    public override System.String getAssemblyPath()
    {
      // Null when built with the four-argument constructor, and an empty string after a round trip
      // through writeExternal and readExternal.
      return assemblyPath;
    }

    public override System.String getAssemblyVersion()
    {
      return assemblyVersion;
    }
  }
}
