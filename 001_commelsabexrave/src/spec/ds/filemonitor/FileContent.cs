/*
 * Pairs a file's optional content value with a FileContentSummary that holds its name, owner, data
 * source instance, timestamp, size and digest. Every IContent query except getResourceValue and
 * contentsAvailable is answered by the summary. Equals and GetHashCode also use the summary alone,
 * so two contents with equal summaries are equal whatever their values hold. getChange builds a
 * FileContentChange from an earlier FileContent and this one. Serialization writes the value and
 * then the summary, and readExternal reads them in the same order.
 */
using System;
using com.melsabex.util.persistence.perst;
using com.melsabex.dotnetglue.java.io;
using SupportClass=com.melsabex.dotnetglue.java.io.SupportClass;
using com.melsabex.rave.spec.ds;

namespace com.melsabex.rave.spec.ds.filemonitor {
  public class FileContent : IContent, IAutoPersist, ExternalizableGlue, SerializableGlue {
    public FileContent() {
    }
    
    
    /// <summary>
    /// The four constructors cover content with or without a value and with or without a digest;
    /// each builds a fresh summary from the same arguments.
    /// </summary>
    public FileContent(IDataSourceInstance dsInstance, System.String fileName, System.String fileOwner, FileContentValue fileContentValue, long lastModifiedTimestamp, long size) {
      this.contentSummary = new FileContentSummary(dsInstance, fileName, fileOwner, lastModifiedTimestamp, size);
      this.fileContentValue = fileContentValue;
    }
    
    
    public FileContent(IDataSourceInstance dsInstance, System.String fileName, System.String fileOwner, long lastModifiedTimestamp, long size) {
      this.contentSummary = new FileContentSummary(dsInstance, fileName, fileOwner, lastModifiedTimestamp, size);
    }
    
    
    public FileContent(IDataSourceInstance dsInstance, System.String fileName, System.String fileOwner, FileContentValue fileContentValue, long lastModifiedTimestamp, long size, sbyte[] digest) {
      this.contentSummary = new FileContentSummary(dsInstance, fileName, fileOwner, lastModifiedTimestamp, size, digest);
      this.fileContentValue = fileContentValue;
    }
    
    
    public FileContent(IDataSourceInstance dsInstance, System.String fileName, System.String fileOwner, long lastModifiedTimestamp, long size, sbyte[] digest) {
      this.contentSummary = new FileContentSummary(dsInstance, fileName, fileOwner, lastModifiedTimestamp, size, digest);
    }
    
    
    private const long serialVersionUID = 1;
    
    
    /// <summary>
    /// Null when the content was built without a value, which is exactly what contentsAvailable
    /// reports.
    /// </summary>
    private IContentValue fileContentValue;
    
    
    /// <summary>
    /// Holds every identity field; this class answers all identity and metadata queries through it.
    /// </summary>
    private FileContentSummary contentSummary;

    #region ExternalizableGlue Members

    public virtual void writeExternal(ObjectOutputGlue oo)
    {
      // The value may be null and is written as such; readExternal must read it before the
      // summary.
      oo.writeObject(fileContentValue);
      oo.writeObject(contentSummary);
    }

    public virtual void readExternal(ObjectInputGlue oi)
    {
      fileContentValue = (IContentValue)oi.readObject();
      contentSummary = (FileContentSummary)oi.readObject();
    }

    #endregion

    #region IContent Members

    public virtual string getResourceName()
    {
      return contentSummary.getResourceName();
    }

    public virtual bool hasDigest()
    {
      return contentSummary.hasDigest();
    }

    public virtual sbyte[] getDigest()
    {
      return contentSummary.getDigest();
    }

    public virtual IContentValue getResourceValue()
    {
      return fileContentValue;
    }

    public virtual bool contentsAvailable()
    {
      return fileContentValue != null;
    }

    public virtual IDataSourceInstance getDataSourceInstance()
    {
      return contentSummary.getDataSourceInstance();
    }

    public virtual IContentSummary getContentSummary()
    {
      return contentSummary;
    }

    /// <summary>
    /// The argument is the earlier snapshot and this object the later one. Any FileContent subclass
    /// passes the type test, so text and binary contents can be paired, and FileContentChange then
    /// requires the same resource name. A null prior fails the test, and building the message calls
    /// GetType on it, which throws NullReferenceException.
    /// </summary>
    public virtual IContentChange getChange(long changeDetectionTime, IContent priorContent)
    {
      if (!(priorContent is FileContent))
      {
        throw new InvalidContent("Not same type content! This: " +
          typeof(FileContent).FullName + "; prior content: " + priorContent.GetType().FullName);
      }
      FileContent thatPriorContent = (FileContent)priorContent;
      return new FileContentChange(changeDetectionTime, thatPriorContent, this);
    }

    #endregion

    /// <summary>
    /// Matches any FileContent with an equal summary, including one of a different subclass.
    /// </summary>
    public override bool Equals(object other)
    {
      if (this == other)
      {
        return true;
      }

      if (other is FileContent)
      {
        FileContent otherContent = (FileContent)other;
        if (contentSummary.Equals(otherContent.contentSummary))
        {
          return true;
        }
      }
      return false;
    }

    public override int GetHashCode()
    {
      return contentSummary.GetHashCode();
    }

    #region IContent Members


    public virtual com.melsabex.rave.spec.IContentMetadataItem[] getMetadata()
    {
      return contentSummary.getMetadata();
    }

    public virtual bool hasMetadata()
    {
      return contentSummary.hasMetadata();
    }

    public virtual string getResourceOwner()
    {
      return contentSummary.getResourceOwner();
    }

    public virtual long getLastModifiedTimestamp()
    {
      return contentSummary.getLastModifiedTimestamp();
    }

    public virtual long getSize()
    {
      return contentSummary.getSize();
    }

    #endregion
  }
}
