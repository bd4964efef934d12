using com.melsabex.dotnetglue.java.util;
namespace com.melsabex.util.adt
{
	
	/// <summary> Wrapper class to acess java.util.PropertiesGlue as a IStringDictionaryReader</summary>
	public class PropertiesStringDictionaryReader:IStringDictionaryReader
	{
		private PropertiesGlue fProperties;
		
		public PropertiesStringDictionaryReader(PropertiesGlue properties)
		{
			fProperties = properties;
		}
		
		public virtual string getValue(string key)
		{
			// Lookup goes through getProperty, not a raw map read.
			return fProperties.getProperty(key);
		}
		
		public virtual int size()
		{
			return fProperties.size();
		}
		
		/// <summary> Implements IStringDictionaryReader</summary>
		/// <seealso cref="IStringDictionaryReader.isEmpty">
		/// </seealso>
		public virtual bool isEmpty()
		{
			// Emptiness is judged from size alone, so it agrees with size().
			return fProperties.size() == 0;
		}
		
		/// <summary> Implements IStringDictionaryReader</summary>
		/// <seealso cref="IStringDictionaryReader.containsKey">
		/// </seealso>
		public virtual bool containsKey(string key)
		{
			return fProperties.containsKey(key);
		}
		
		/// <summary> Implements IStringDictionaryReader</summary>
		/// <seealso cref="IStringDictionaryReader.containsValue">
		/// </seealso>
		public virtual bool containsValue(string value_Renamed)
		{
			return fProperties.containsValue(value_Renamed);
		}
		
		/// <summary> Implements IStringDictionaryReader</summary>
		/// <seealso cref="IStringDictionaryReader.newMap">
		/// </seealso>
		public virtual MapGlue newMap()
		{
			// Builds a new map from the properties, so later edits to either side are not shared.
			return new HashMapGlue(fProperties);
		}
	}
}
