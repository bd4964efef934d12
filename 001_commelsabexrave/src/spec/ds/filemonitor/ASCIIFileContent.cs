/*
 * Marks file content as text. It adds no fields or behavior, and each constructor passes its
 * arguments unchanged to the matching FileContent constructor. Storage, serialization, equality
 * and change detection therefore all come from FileContent.
 */
using System;
using com.melsabex.util.persistence.perst;
using com.melsabex.dotnetglue.java.io;
using SupportClass=com.melsabex.dotnetglue.java.io.SupportClass;
using com.melsabex.rave.spec.ds;

namespace com.melsabex.rave.spec.ds.filemonitor {
  public class ASCIIFileContent : FileContent {
    public ASCIIFileContent() {
    }
    
    
    /// <summary>
    /// Keeps the given content value, so contentsAvailable reports true when it is non-null.
    /// </summary>
    public ASCIIFileContent(IDataSourceInstance dsInstance, System.String fileName, System.String fileOwner, FileContentValue fileContentValue, long lastModifiedTimestamp, long size)
        : base(dsInstance, fileName, fileOwner, fileContentValue, lastModifiedTimestamp, size) {
    }
    
    
    /// <summary>
    /// Without a content value, contentsAvailable reports false and getResourceValue returns null.
    /// </summary>
    public ASCIIFileContent(IDataSourceInstance dsInstance, System.String fileName, System.String fileOwner, long lastModifiedTimestamp, long size)
        : base(dsInstance, fileName, fileOwner, lastModifiedTimestamp, size) {
    }
    
    
    /// <summary>
    /// With a non-null digest, hasDigest is true and the summary's metadata gains a digest item.
    /// </summary>
    public ASCIIFileContent(IDataSourceInstance dsInstance, System.String fileName, System.String fileOwner, FileContentValue fileContentValue, long lastModifiedTimestamp, long size, sbyte[] digest)
        : base(dsInstance, fileName, fileOwner, fileContentValue, lastModifiedTimestamp, size, digest) {
    }
    
    
    public ASCIIFileContent(IDataSourceInstance dsInstance, System.String fileName, System.String fileOwner, long lastModifiedTimestamp, long size, sbyte[] digest)
        : base(dsInstance, fileName, fileOwner, lastModifiedTimestamp, size, digest) {
    }
    
    
    private const long serialVersionUID = 1;
  }
}
