/*
 * Records how one class snapshot changed into another at a given detection time, and turns the two
 * snapshots' metadata into item-by-item changes on demand. The item changes are built on the first
 * call to getContentMetadataChange and cached in a field that is not serialized, so after
 * readExternal they are rebuilt from the restored contents. writeExternal and readExternal handle
 * the detection time, then the later content, then the previous content, and the two must keep
 * that order.
 */
using System;
using com.melsabex.util.persistence.perst;
using com.melsabex.dotnetglue.java.io;
using SupportClass=com.melsabex.dotnetglue.java.io.SupportClass;
using com.melsabex.rave.spec.ds;
using MD5Glue=com.melsabex.dotnetglue.rave.MD5Glue;
using com.melsabex.wilyassert;

namespace com.melsabex.rave.spec.ds.classmonitor {
  public class ClassContentChange : IContentChange, ExternalizableGlue, SerializableGlue {
    private long detectionTime;
    public ClassContentChange() {
    }
    
    
    /// <summary>
    /// The first content argument is the later snapshot and the second the earlier one, so the
    /// newer content must be passed first.
    /// </summary>
    internal ClassContentChange(ClassContent content, ClassContent priorContent, long detectionTime) {
      this.laterContent = content;
      this.previousContent = priorContent;
      this.detectionTime = detectionTime;
    }
    
    
    /// <summary>
    /// Cache for getContentMetadataChange: null until the first call, and null again after
    /// deserialization.
    /// </summary>
    [NonSerialized()]
    private IContentMetadataItemChange[] metadataChange;
    
    
    public virtual bool hasMetadata() {
      return true;
    }
    
    
    public virtual IContentMetadataItemChange[] getContentMetadataChange() {
      if (this.metadataChange == null) {
        IContentMetadataItem[] priorMetadata = this.previousContent.getMetadata();
        IContentMetadataItem[] laterMetadata = this.laterContent.getMetadata();
        // Items are paired by index, so both snapshots must yield arrays of equal length with the
        // same item name at each index. The assertions check this before each pair is built.
        Assertion.melsabexAssert(priorMetadata.Length == laterMetadata.Length);
        metadataChange = new SimpleContentMetadataItemChange[priorMetadata.Length];
        for (int i = 0; (i < priorMetadata.Length); i++) {
          Assertion.melsabexAssert(priorMetadata[i].getItemName().Equals(laterMetadata[i].getItemName()));
          // Both item values are turned into text with ToString, so the change holds before and
          // after strings rather than the original values.
          this.metadataChange[i] = new SimpleContentMetadataItemChange(priorMetadata[i].getItemName(), priorMetadata[i].getItemValue().ToString(), laterMetadata[i].getItemValue().ToString());
        }
      }
      return this.metadataChange;
    }
    
    
    public virtual IContent getPreviousContent() {
      return previousContent;
    }
    
    
    public virtual IContent getLaterContent() {
      return this.laterContent;
    }
    
    
    public virtual long getChangeDetectionTime() {
      return this.detectionTime;
    }
    
    
    private const long serialVersionUID = 1;
    
    
    private ClassContent laterContent;
    
    
    private ClassContent previousContent;
    
    #region ExternalizableGlue Members

    public virtual void writeExternal(ObjectOutputGlue out_Renamed)
    {
      out_Renamed.writeLong(detectionTime);
      out_Renamed.writeObject(laterContent);
      out_Renamed.writeObject(previousContent);

    }

    public virtual void readExternal(ObjectInputGlue in_Renamed)
    {
      detectionTime = in_Renamed.readLong();
      laterContent = (ClassContent)in_Renamed.readObject();
      previousContent = (ClassContent)in_Renamed.readObject();

    }

    #endregion
  }
}
