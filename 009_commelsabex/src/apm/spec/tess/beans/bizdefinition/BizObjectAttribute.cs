/*
 * Describes one attribute of a business object by id, tran type, tran id, collection flag,
 * category, name and type, and streams these values through the externalizable glue in one fixed
 * order.
 */
using com.melsabex.dotnetglue.java.io;

namespace com.melsabex.apm.spec.tess.beans.bizdefinition
{
	public class BizObjectAttribute : ExternalizableGlue, SerializableGlue
	{

		private long id;
		private short tranType;
		private long tranId;
		private bool isCollectionAttr_Renamed_Field;
		private string category;
		private string name;
		private short type;
		
		public BizObjectAttribute()
		{
		}
		
	 public virtual long getId()
	  {
		  return id;
	  }

	  public virtual void setId(long id)
	  {
		  this.id = id;
	  }

	  public virtual short getTranType()
	  {
		  return tranType;
	  }

	  public virtual void setTranType(short tranType)
	  {
		  this.tranType = tranType;
	  }
		
	  public virtual long getTranId()
	  {
		return tranId;
	  }

	  public virtual void setTranId(long tranId)
	  {
		this.tranId = tranId;
	  }

	  public virtual bool isCollectionAttr()
	  {
		return isCollectionAttr_Renamed_Field;
	  }

	  public virtual void setCollectionAttr(bool isCollectionAttr)
	  {
		isCollectionAttr_Renamed_Field = isCollectionAttr;
	  }

	  public virtual string getCategory()
	  {
	return category;
	  }

	  public virtual void setCategory(string category)
	  {
	this.category = category;
	  }

	  public virtual string getName()
	  {
	 return name;
	  }

	  public virtual void setName(string name)
	  {
	 this.name = name;
	  }

	  public virtual short getType()
	  {
	return type;
	  }

	  public virtual void setType(short type)
	  {
	this.type = type;
	  }

	  public virtual void readExternal(ObjectInputGlue in_Renamed)
	  {
		  // Reads in the order writeExternal writes: id, tran type, tran id, collection flag,
		  // category, name, type. Changing one method without the other shifts every later value,
		  // and unlike BizObjectIDParam no version int leads the data.
		  id = in_Renamed.readLong();
		  tranType = in_Renamed.readShort();
		  tranId = in_Renamed.readLong();
		  isCollectionAttr_Renamed_Field = in_Renamed.readBoolean();
		  category = in_Renamed.readUTF();
		  name = in_Renamed.readUTF();
		  type = in_Renamed.readShort();
	  }

	  public virtual void writeExternal(ObjectOutputGlue out_Renamed)
	  {
		  out_Renamed.writeLong(id);
		  out_Renamed.writeShort(tranType);
		  out_Renamed.writeLong(tranId);
		  out_Renamed.writeBoolean(isCollectionAttr_Renamed_Field);
		  // Category and name are the only strings; the other values use fixed-width long, short
		  // and boolean writes.
		  out_Renamed.writeUTF(category);
		  out_Renamed.writeUTF(name);
		  out_Renamed.writeShort(type);
	  }
	}

}
