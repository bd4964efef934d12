/*
 * Holds the identity and metadata of a monitored file: interned name, owner, data source instance,
 * last-modified time, size and optional digest bytes. writeExternal writes the name, a marker
 * string, the owner, version 2, the digest length and bytes, the data source instance, the time
 * and the size. readExternal reads that layout and also two shorter ones. If the object after the
 * name is not a string, the owner becomes empty and that object is taken as either a version
 * number or the data source instance. Equals compares name, data source instance, time, size and
 * digest bytes, while the hash uses only whether a digest exists. getMetadata builds its items
 * once and caches them in a non-serialized field.
 */
using System;
using com.melsabex.util.persistence.perst;
using com.melsabex.dotnetglue.java.io;
using ObjectInputGlue=com.melsabex.dotnetglue.java.io.ObjectInputGlue;
using ObjectOutputGlue=com.melsabex.dotnetglue.java.io.ObjectOutputGlue;
using ObjectInputStreamGlue=com.melsabex.dotnetglue.java.io.ObjectInputStreamGlue;
using IntegerGlue=com.melsabex.dotnetglue.java.lang.IntegerGlue;
using LongGlue=com.melsabex.dotnetglue.java.lang.LongGlue;
using com.melsabex.rave.spec.ds;
using HashCodeUtils=com.melsabex.rave.utils.HashCodeUtils;
using MD5Glue=com.melsabex.dotnetglue.rave.MD5Glue;

namespace com.melsabex.rave.spec.ds.filemonitor {
  public class FileContentSummary : IContentSummary, IAutoPersist, ExternalizableGlue, SerializableGlue {
    internal const string LAST_MODIFIED_TIME = "Last Time Modified";
    internal const string CURRENT_SIZE = "File Size";
    internal const string DIGEST_STRING = "Digest";
    
    private static readonly IContentMetadataItem[] EMPTY_CONTENT_METADATA_ARRAY = new IContentMetadataItem[0];
    private System.String fFileName ;
    private IDataSourceInstance fDataSourceInstance ;
    private System.String fFileOwner ;
    /// <summary>
    /// Both default to -1, so an instance whose fields were never filled keeps a negative size, and
    /// getMetadata returns no items for it.
    /// </summary>
    private System.Int64 lastModifiedTimestamp = -1;
    private System.Int64 size = -1;
    private sbyte[] digestByteArray ;
    public FileContentSummary() {
      if (lastModifiedTimestamp == size) {
        this.lastModifiedTimestamp = size;
      }
    }
    
    
    internal FileContentSummary(IDataSourceInstance dsInstance, System.String fileName, System.String fileOwner, long lastModifiedTimestamp, long size) {
      this.fDataSourceInstance = dsInstance;
      // The name is interned here, in the other constructor, in readExternal and in readObject, so
      // equal names share one string.
      this.fFileName = string.Intern(fileName);
      this.lastModifiedTimestamp = lastModifiedTimestamp;
      this.fFileOwner = fileOwner;
      this.size = size;
    }
    
    
    internal FileContentSummary(IDataSourceInstance dsInstance, System.String fileName, System.String fileOwner, long lastModifiedTimestamp, long size, sbyte[] digest) {
      this.fDataSourceInstance = dsInstance;
      this.fFileName = string.Intern(fileName);
      this.fFileOwner = fileOwner;
      this.lastModifiedTimestamp = lastModifiedTimestamp;
      this.size = size;
      // The array is stored as given; hasDigest is true whenever it is non-null, even if it is
      // empty.
      this.digestByteArray = digest;
    }
    public virtual void writeExternal(ObjectOutputGlue oo) {
        oo.writeUTF(fFileName);
      // readExternal recognizes this layout by finding a string in this position; the marker text
      // itself is not checked.
      oo.writeObject("FileContentSummary_8.0");
      oo.writeObject(fFileOwner);
      oo.writeLong(serialVersionUID);
      // A missing digest is written as length 0, and readExternal turns length 0 back into null,
      // so an empty digest array also comes back as null.
      oo.writeInt(((digestByteArray != null) ? digestByteArray.Length : 0));
      if (digestByteArray != null) {
        oo.write(digestByteArray);
      }
      oo.writeObject(fDataSourceInstance);
      oo.writeLong(lastModifiedTimestamp);
      oo.writeLong(size);
    }
    
    
    public virtual void readExternal(ObjectInputGlue oi) {
        fFileName = string.Intern(oi.readUTF());
      object versionObject = null;
      object firstObject = oi.readObject();
      // Layout with a marker: the owner and a version number follow it.
      if (firstObject is System.String) {
        fFileOwner = (System.String) oi.readObject();
        long serialVersion = oi.readLong();
        versionObject = new LongGlue(serialVersion);
      }
      else {
        // Layout without an owner: the object already read is treated as the version number or the
        // data source instance.
        fFileOwner = "";
        versionObject = firstObject;
      }
      if (versionObject is LongGlue) {
        long serialVersion2 = ((LongGlue) versionObject).longValue();
        // Only version 2 is accepted; it is followed by the digest length, the digest bytes and
        // the data source instance. Any other version throws TypeLoadException.
        if (serialVersion2 == 2L) {
                int digestBytes = oi.readInt();
          versionObject = new IntegerGlue(digestBytes);
          int digestBytes2 = ((IntegerGlue) versionObject).intValue();
          if (digestBytes2 == 0) {
            digestByteArray = null;
          }
          else {
            digestByteArray = new sbyte[digestBytes2];
            oi.readFully(digestByteArray);
          }
                    fDataSourceInstance = (IDataSourceInstance)oi.readObject();
        }
        else {
          throw new System.TypeLoadException("Unknown serialVersionUID for FileContentSummary: " + serialVersion2);
        }
      }
      else if (versionObject is IDataSourceInstance) {
                fDataSourceInstance = (IDataSourceInstance)versionObject;
      }
            // Every layout ends with the last-modified time and then the size.
            this.lastModifiedTimestamp = oi.readLong();
            this.size = oi.readLong();
    }
    
    
    public virtual string getResourceOwner() {
      return fFileOwner;
    }
    
    
    /// <summary>
    /// The last-modified time serves as the change time.
    /// </summary>
    public virtual long getChangeTimestamp() {
            return this.lastModifiedTimestamp;
    }

    public virtual string getResourceName() {
      return this.fFileName;
    }
        public virtual bool hasDigest() {
            return this.digestByteArray != null;
    }

    public virtual sbyte[] getDigest() {
            return this.digestByteArray;
    }

    public virtual IDataSourceInstance getDataSourceInstance() {
            return this.fDataSourceInstance;
    }
    
    
    /// <summary>
    /// The number that writeExternal writes and readExternal requires.
    /// </summary>
    private const long serialVersionUID = 2;
    
    
    public override bool Equals(object other) {
      if (this == other) {
        return true;
      }
      if (other is FileContentSummary) {
        FileContentSummary otherContent = (FileContentSummary) other;
        // Example: two summaries with equal name, data source instance, time and size are equal
        // when both lack a digest or both hold the same bytes. If one has a digest and the other
        // does not, they are not equal.
        if (fFileName.Equals(otherContent.fFileName) && fDataSourceInstance.Equals(otherContent.fDataSourceInstance) && lastModifiedTimestamp == otherContent.lastModifiedTimestamp && size == otherContent.size) {
          System.SByte[] thisDigest = digestByteArray;
          System.SByte[] thatDigest = otherContent.digestByteArray;
          if (thisDigest == null) {
            if (thatDigest == null) {
              return true;
            }
            return false;
          } // if
          if (thatDigest == null) {
            return false;
          }
          // Both digests are converted to byte arrays and compared element by element.
          return SupportClass.ArraySupport.Equals(SupportClass.ToByteArray(thisDigest), SupportClass.ToByteArray(thatDigest));
        } // if
      }
      return false;
    }
    
    
    public override int GetHashCode() {
      int hash = HashCodeUtils.accumulateHashCode(fDataSourceInstance.GetHashCode(), fFileName);
      hash = HashCodeUtils.accumulateHashCode(hash, lastModifiedTimestamp);
      hash = HashCodeUtils.accumulateHashCode(hash, size);
      // Only the presence of a digest enters the hash. This stays consistent with Equals, because
      // equal summaries either both have a digest or both lack one.
      hash = HashCodeUtils.accumulateHashCode(hash, digestByteArray != null);
      return hash;
    }
    
    
    [NonSerialized()]
    private IContentMetadataItem[] metadataContent;
    
    
    public virtual IContentMetadataItem[] getMetadata() {
      if (metadataContent == null) {
        if (size < 0) {
          this.metadataContent = EMPTY_CONTENT_METADATA_ARRAY;
        }
        else {
          // Example: size 512 with a digest gives "File Size" = "512" at index 0 and "Digest" with
          // the MD5Glue text at index 1; size 512 without a digest gives only the size item.
          int metadataLen = ((digestByteArray != null)) ? 2 : 1;
          metadataContent = new IContentMetadataItem[metadataLen];
          metadataContent[0] = new SimpleContentMetadataItem(CURRENT_SIZE,System.Convert.ToString(size));
          if (digestByteArray != null) {
            metadataContent[1] = new SimpleContentMetadataItem(DIGEST_STRING, MD5Glue.getMd5Hash(SupportClass.ToByteArray(digestByteArray)));
          }
        }
      }
      return this.metadataContent;
    }
    
    
    public virtual bool hasMetadata() {
      return true;
    }
    
    
    public virtual long getSize() {
      return this.size;
    }
    
    
    public virtual long getLastModifiedTimestamp() {
      return lastModifiedTimestamp;
    }
    
    
    /// <summary>
    /// After the default field reading, the name is interned again, so objects restored this way
    /// also share name strings.
    /// </summary>
    private void readObject(ObjectInputStreamGlue in_Renamed) {
      in_Renamed.defaultReadObject();
        fFileName = string.Intern(fFileName);
    }
  }
}
