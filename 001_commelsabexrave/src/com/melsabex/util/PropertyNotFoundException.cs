using System;
using System.Text;
namespace com.melsabex.util {

    /// <summary>
    /// Generated when a property is neither a .NET property nor an agent property.
    /// </summary>
    [Serializable]
	public class PropertyNotFoundException : System.Exception {
		/// <summary>
		/// Kept for parity with serialized forms; the value is not used in the shown code.
		/// </summary>
		private const long serialVersionUID = 1L;
		
		private string propertyName;
		
		/// <summary>
		/// Creates the exception for the given property name
		/// </summary>
		/// <param name="propertyName">name of the property that was not found</param>
		public PropertyNotFoundException(StringBuilder propertyName) : base(propertyName.ToString()) {
			this.propertyName = propertyName.ToString();
		}
		
		/// <summary>
		/// Returns the property name
		/// </summary>
		/// <returns>the property name</returns>
		public virtual string getPropertyName() {
			return propertyName;
		}
	}
}
