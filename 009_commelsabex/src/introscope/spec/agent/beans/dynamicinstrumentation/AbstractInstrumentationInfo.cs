/*
 * Holds the common settings of one instrumentation entry: a group name, a label name, active,
 * permanent and temporary flags, and a line number that defaults to -1. A subclass can fill these
 * through the constructor, the setters or readExternal. writeExternal and readExternal must handle
 * the fields in the same order, because each reads back exactly what the other wrote. canBeRemoved
 * looks only at the label: an entry can be removed only when it has a label other than
 * kUndefinedLabel.
 */
using System;
namespace com.melsabex.introscope.spec.agent.beans.dynamicinstrumentation
{
	
	public abstract class AbstractInstrumentationInfo : com.melsabex.dotnetglue.java.io.ExternalizableGlue, com.melsabex.dotnetglue.java.io.SerializableGlue
	{
		/// <summary>
		/// Leaves both names null and all three flags false, with fLineNumber at -1, until the
		/// setters or readExternal fill them in.
		/// </summary>
		protected internal AbstractInstrumentationInfo()
		{
		}
		
		/// <summary>
		/// The temporary flag is not a parameter here, so it stays false until setTemporary or
		/// readExternal changes it.
		/// </summary>
		protected internal AbstractInstrumentationInfo(int lineNumber, bool isActive, bool isPermanent, String groupName, String labelName)
		{
			fLineNumber = lineNumber;
			isActive_Renamed_Field = isActive;
			isPermanent_Renamed_Field = isPermanent;
			this.groupName = groupName;
			this.labelName = labelName;
		}

		/// <summary>
		/// canBeRemoved treats a label equal to this value the same way as a missing label.
		/// </summary>
		public const String kUndefinedLabel = "Undefined";
		
		private String groupName;
		private String labelName;
		private bool isActive_Renamed_Field;
		private bool isPermanent_Renamed_Field;
		private bool isTemporary_Renamed_Field;
		/// <summary>
		/// -1 is the value when no line number has been given; the no-argument constructor keeps
		/// it.
		/// </summary>
		private int fLineNumber = - 1;
		
		/// <summary>
		/// The order here (two strings, three booleans, one int) must stay in step with
		/// writeExternal. Changing one without the other shifts every later read onto the wrong
		/// field.
		/// </summary>
		public virtual void  readExternal(com.melsabex.dotnetglue.java.io.ObjectInputGlue in_Renamed)
		{
			groupName = (String) in_Renamed.readObject();
			labelName = (String) in_Renamed.readObject();
			isActive_Renamed_Field = in_Renamed.readBoolean();
			isPermanent_Renamed_Field = in_Renamed.readBoolean();
			isTemporary_Renamed_Field = in_Renamed.readBoolean();
			fLineNumber = in_Renamed.readInt();
		}
		/// <summary>
		/// Writes the fields in the order readExternal reads them. A subclass that overrides this
		/// must call it first, so that its own fields follow these.
		/// </summary>
		public virtual void  writeExternal(com.melsabex.dotnetglue.java.io.ObjectOutputGlue out_Renamed)
		{
			out_Renamed.writeObject(groupName);
			out_Renamed.writeObject(labelName);
			out_Renamed.writeBoolean(isActive_Renamed_Field);
			out_Renamed.writeBoolean(isPermanent_Renamed_Field);
			out_Renamed.writeBoolean(isTemporary_Renamed_Field);
			out_Renamed.writeInt(fLineNumber);
		}
		
		public virtual void  setGroupName(String groupName)
		{
			this.groupName = groupName;
		}
		public virtual String getGroupName()
		{
			return groupName;
		}
		
		public virtual void  setLabelName(String labelName)
		{
			this.labelName = labelName;
		}
		public virtual String getLabelName()
		{
			return labelName;
		}
		public virtual void  setActive(bool isActive)
		{
			isActive_Renamed_Field = isActive;
		}
		public virtual bool isActive()
		{
			return isActive_Renamed_Field;
		}
		public virtual void  setPermanent(bool isPermanent)
		{
			isPermanent_Renamed_Field = isPermanent;
		}
		public virtual bool isPermanent()
		{
			return isPermanent_Renamed_Field;
		}
		public virtual bool isTemporary()
		{
			return isTemporary_Renamed_Field;
		}
		public virtual void  setTemporary(bool isTemporary)
		{
			isTemporary_Renamed_Field = isTemporary;
		}
		public virtual void  setLineNumber(int i)
		{
			fLineNumber = i;
		}
		public virtual int getLineNumber()
		{
			return fLineNumber;
		}
		/// <summary>
		/// Example: a null label gives false, "Undefined" gives false, and "Checkout" gives true.
		/// String.Equals is case-sensitive, so "undefined" in lower case counts as removable.
		/// </summary>
		public virtual bool canBeRemoved()
		{
			return (labelName != null && !labelName.Equals(kUndefinedLabel));
		}
	}
}
