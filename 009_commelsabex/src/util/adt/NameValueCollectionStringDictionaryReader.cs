using System.Collections.Specialized;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.wilyassert;
namespace com.melsabex.util.adt
{
	
	/// <summary> Abstracts Platform (.Net vs Java) Specific Implementations Of reading
	/// key/value pairs from a given property source, and allows potential
	/// property stores to be converted to MapGlues (Maps). (i.e: PropertyGlue and
	/// StringMap).
	/// </summary>
	public class NameValueCollectionStringDictionaryReader:IStringDictionaryReader
	{
		private readonly NameValueCollection fNameValueCollection;
		
		public NameValueCollectionStringDictionaryReader(NameValueCollection nvc)
		{
			fNameValueCollection = nvc;
		}
		
		/// <summary> Implements IStringDictionaryReader</summary>
		/// <seealso cref="IStringDictionaryReader.getValue">
		/// </seealso>
		public string getValue(string key)
		{
			// Returns null when the key is absent; several values under one key come back as one
			// comma-joined string.
			return fNameValueCollection[key];
		}
		
		/// <summary> Implements IStringDictionaryReader</summary>
		/// <seealso cref="IStringDictionaryReader.size">
		/// </seealso>
		public int size()
		{
			// Count is the number of distinct keys, not the number of stored values.
			return fNameValueCollection.Count;
		}
		
		/// <summary> Implements IStringDictionaryReader</summary>
		/// <seealso cref="IStringDictionaryReader.isEmpty">
		/// </seealso>
		public bool isEmpty()
		{
			return fNameValueCollection.Count == 0;
		}
		
		/// <summary> Implements IStringDictionaryReader</summary>
		/// <seealso cref="IStringDictionaryReader.containsKey">
		/// </seealso>
		public bool containsKey(string key)
		{
			Assertion.unimplemented();
			return false;
		}
		
		/// <summary> Implements IStringDictionaryReader</summary>
		/// <seealso cref="IStringDictionaryReader.containsValue">
		/// </seealso>
		public bool containsValue(string value_Renamed)
		{
			Assertion.unimplemented();
			return false;
		}
		
		/// <summary> Implements IStringDictionaryReader</summary>
		/// <seealso cref="IStringDictionaryReader.newMap">
		/// </seealso>
		public MapGlue newMap()
		{
			HashMapGlue map = new HashMapGlue();
			// AllKeys may include a null key; it is copied like any other key.
			string[] keys = fNameValueCollection.AllKeys;
			for (int i = 0; i < keys.Length; ++i)
				map.put(keys[i], fNameValueCollection[keys[i]]);
			return map;
		}
	}
}
