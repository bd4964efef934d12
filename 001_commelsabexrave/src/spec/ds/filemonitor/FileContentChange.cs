/*
 * Records how a file changed between two FileContent snapshots of the same resource at a given
 * detection time. The constructor throws InvalidContent when the snapshots' resource names differ.
 * getContentMetadataChange builds its result once and caches it in a non-serialized field, so it
 * is rebuilt from the restored contents after deserialization. Serialization order is previous
 * content, then later content, then detection time.
 */
using System;
using com.melsabex.util.persistence.perst;
using com.melsabex.dotnetglue.java.io;
using com.melsabex.rave.spec.ds;
using MD5Glue=com.melsabex.dotnetglue.rave.MD5Glue;

namespace com.melsabex.rave.spec.ds.filemonitor {
  public class FileContentChange : IContentChange, ExternalizableGlue, SerializableGlue {
    public FileContentChange() {
    }
    
    
    /// <summary>
    /// Argument order is detection time, then earlier content, then later content. Names are
    /// compared with string Equals, so case differences count as different resources.
    /// </summary>
    public FileContentChange(long changeDetectionTime, FileContent previousContent, FileContent laterContent) {
      if (!previousContent.getContentSummary().getResourceName().Equals( laterContent.getContentSummary().getResourceName())) {
        throw new InvalidContent("Not same resources! Prior: " + previousContent.getContentSummary().getResourceName() + "; Later: " + laterContent.getContentSummary().getResourceName());
      }
      this.previousContent = previousContent;
      this.laterContent = laterContent;
      this.changeDetectionTime = changeDetectionTime;
    }
    
    
    private const long serialVersionUID = 1;

    #region ExternalizableGlue Members

    public virtual void writeExternal(ObjectOutputGlue oo)
    {
      oo.writeObject(previousContent);
      oo.writeObject(laterContent);
      oo.writeLong(changeDetectionTime);
    }

    public virtual void readExternal(ObjectInputGlue oi)
    {
      previousContent = (FileContent)oi.readObject();
      laterContent = (FileContent)oi.readObject();
      changeDetectionTime = oi.readLong();
    }

    #endregion

    /// <summary>
    /// Cache for getContentMetadataChange: null until the first call, and null again after
    /// readExternal.
    /// </summary>
    [NonSerialized()]
    private IContentMetadataItemChange[] metadataChange;
    
    
    public virtual bool hasMetadata() {
      return true;
    }
    
    
    public virtual IContentMetadataItemChange[] getContentMetadataChange() {
      if (metadataChange == null) {
        // Example: if only the later snapshot has a digest, two items are built and the earlier
        // digest shows as an empty string. With no digest on either side, only the size item is
        // built.
        int metadataLen = ((previousContent.hasDigest() || laterContent.hasDigest())) ? 2 : 1;
        metadataChange = new IContentMetadataItemChange[metadataLen];
        // The size item always comes first, with both sizes as decimal text.
        metadataChange[0] = new SimpleContentMetadataItemChange("File Size", System.Convert.ToString(previousContent.getSize()), System.Convert.ToString(laterContent.getSize()));
        if (metadataLen == 2) {
          System.String priorDigest = "";
          System.String laterDigest = "";
          if (previousContent.hasDigest()) {
            // Digest bytes are turned into text by MD5Glue.getMd5Hash, matching the form used in
            // FileContentSummary metadata.
            priorDigest = MD5Glue.getMd5Hash(SupportClass.ToByteArray(previousContent.getDigest()));
          }
          if (laterContent.hasDigest()) {
            laterDigest = MD5Glue.getMd5Hash(SupportClass.ToByteArray(laterContent.getDigest()));
          }
          metadataChange[1] = new SimpleContentMetadataItemChange("Digest", priorDigest, laterDigest);
        }
      }
      return this.metadataChange;
    }
    
    
    public virtual IContent getPreviousContent() {
      return this.previousContent;
    }
    
    
    public virtual IContent getLaterContent() {
      return this.laterContent;
    }
    
    
    public virtual long getChangeDetectionTime() {
      return this.changeDetectionTime;
    }
    
    
    private com.melsabex.rave.spec.ds.filemonitor.FileContent previousContent;
    
    
    private com.melsabex.rave.spec.ds.filemonitor.FileContent laterContent;
    
    
    private long changeDetectionTime;
  }
}
