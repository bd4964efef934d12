/*
 * Holds a class's raw bytes as a content value with no text form, so getStringValue returns null.
 * The bytes are serialized as an int length followed by the bytes. readExternal allocates an array
 * of that length and fills it completely.
 */
using com.melsabex.util.persistence.perst;
using com.melsabex.dotnetglue.java.io;
using SupportClass=com.melsabex.dotnetglue.java.io.SupportClass;
using com.melsabex.rave.spec.ds;

namespace com.melsabex.rave.spec.ds.classmonitor {
  public class ClassContentValue: IContentValue, IAutoPersist, ExternalizableGlue, SerializableGlue {
    private const long serialVersionUID = 1;
    private sbyte[] content ;
    public ClassContentValue() {
    }
    
    
    public ClassContentValue(sbyte[] content) {
      this.content = content;
    }
    
    
    public virtual string getStringValue() {
      return null;
    }
    
    
    public virtual sbyte[] getByteValue() {
      return this.content;
    }
    #region ExternalizableGlue Members

    public virtual void writeExternal(ObjectOutputGlue oo)
    {
      oo.writeInt(this.content.Length);
      oo.write(this.content);
    }

    public virtual void readExternal(ObjectInputGlue oi)
    {
      // The length prefix sets the array size; a stored length of 0 yields an empty array.
      int contentSize = oi.readInt();
      this.content = new sbyte[contentSize];
      oi.readFully(this.content);
    }

    #endregion
  }
}
