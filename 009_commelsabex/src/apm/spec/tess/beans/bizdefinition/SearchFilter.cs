using com.melsabex.dotnetglue.java.io;

namespace com.melsabex.apm.spec.tess.beans.bizdefinition
{
	/// <summary>
	/// One condition of a business definition query sent to the server: a field (or filter
	/// type) name, the type of its value and an operator (IBizDefinitionConstants_Fields), and
	/// the value to compare with. Its write order must match its read order.
	/// </summary>
	public class SearchFilter : ExternalizableGlue, SerializableGlue
	{
		private string fFieldName;
		private int fFieldType;
		private int fOperatorType;
		private string fValue;

		/// <summary>Serialization constructor.</summary>
		public SearchFilter()
		{
		}

		public SearchFilter(string fieldName, int fieldType, int operatorType, string value)
		{
			fFieldName = fieldName;
			fFieldType = fieldType;
			fOperatorType = operatorType;
			fValue = value;
		}

		public virtual void writeExternal(ObjectOutputGlue out_Renamed)
		{
			out_Renamed.writeUTF(fFieldName);
			out_Renamed.writeInt(fFieldType);
			out_Renamed.writeInt(fOperatorType);
			out_Renamed.writeObject(fValue);
		}

		public virtual void readExternal(ObjectInputGlue in_Renamed)
		{
			fFieldName = in_Renamed.readUTF();
			fFieldType = in_Renamed.readInt();
			fOperatorType = in_Renamed.readInt();
			fValue = (string) in_Renamed.readObject();
		}

		public override string ToString()
		{
			return fFieldName + " " + fOperatorType + " " + fValue;
		}
	}
}
