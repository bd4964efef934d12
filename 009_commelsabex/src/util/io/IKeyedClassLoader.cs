namespace com.melsabex.util.io
{
	/// <summary>
	/// Finds types by a key that names the loader they came from, so a serialized object can be
	/// read back with the types of the loader that wrote it.
	/// </summary>
	public interface IKeyedClassLoader
	{
		/// <summary>The key of the loader that the type belongs to.</summary>
		System.String getClassLoaderKey(System.Type clazz);

		/// <summary>The type of that name in the loader of that key, or null.</summary>
		System.Type forName(System.String classLoaderKey, System.String className);
	}
}
