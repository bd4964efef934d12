namespace com.melsabex.rave.agent.ds.file.fileSpec
{
	using com.melsabex.dotnetglue.java.lang;
	
	public class FileFactory
	{
		
		/// <summary> The name of the default native library.</summary>
		private const string NATIVE_LIB_NAME_DEFAULT = "cdnativefile_32";
		
		private const string NATIVE_LIB_NAME_DEFAULT_32 = "cdnativefile_32";
		private const string NATIVE_LIB_NAME_DEFAULT_64 = "cdnativefile_64";
		
		/// <summary> The property that you can set to change the name of the native library</summary>
		private const string NATIVE_LIB_NAME_PROP = "com.libjava.libnativefile";
		
		
		/// <summary> Only instance that should be retrieved</summary>	
		private static FileFactory singleton;
		
		/// <summary> The name of the native library that we will be retrieving from the 
		/// environment.
		/// </summary>
		private static string nativeLibName;
		
		private bool useJavaFile;
		
		/// <summary> Hide the constructor</summary>
		private FileFactory()
		{
		}
		
		/// <summary> Set the name of the library to open in the native environment. This should
		/// NOT include any prefix or suffix (like .dll, ddl or lib).  This can only be
		/// set ONCE, and it also must be set BEFORE any other calls are made to 
		/// <code>getFileFactory</code>
		/// 
		/// </summary>
		/// <param name="nativeLibName">- the name of the library to open in the native environment.
		/// </param>
		public static void  setNativeLibName(string nativeLibName)
		{
			// A second non-null name throws. Passing null is always allowed and clears the name.
			if (nativeLibName != null && FileFactory.nativeLibName != null)
				throw new System.SystemException("Can't set the library name after it has been set once!");
			
			FileFactory.nativeLibName = nativeLibName;
		}
		
		/// <returns> The singleton version of this object.
		/// 
		/// </returns>
		public static FileFactory getFileFactory()
		{
			if (singleton == null)
			{					
				try
				{
					// For now leave native disable until further testing is done.
					singleton = new FileFactory();
					// Both branches set useJavaFile; every file comes from JavaDefaultFile, and
					// the native library name is not used here.
					singleton.useJavaFile = true;
				}
				catch (System.Exception)
				{
					// Ignore and load built-in library.
					singleton = new FileFactory();
					singleton.useJavaFile = true;
				}
			}
			return singleton;
		}
		
		/// <returns> <code>NATIVE_LIB_NAME_DEFAULT</code> if the property <code>NATIVE_LIB_NAME_PROP</code> has not be defined,
		/// or the value of the <code>NATIVE_LIB_NAME_PROP</code> property.
		/// </returns>
		private static string getNativeLibName()
		{
			if (nativeLibName == null)
			{
				nativeLibName = SystemGlue.getProperty(NATIVE_LIB_NAME_PROP);
				if (nativeLibName == null)
				{
					// Pick libarary based on architecture
                    if (System.IntPtr.Size == 4)
					{
						nativeLibName = NATIVE_LIB_NAME_DEFAULT_32;
					}
					else if (System.IntPtr.Size == 8)
					{
						nativeLibName = NATIVE_LIB_NAME_DEFAULT_64;
					}
					else
					{
						nativeLibName = NATIVE_LIB_NAME_DEFAULT_32;
					}
				}
			}
			return nativeLibName;
		}
		
		/// <summary> Retrieve a <code>File</code> instance based on what the
		/// factory has been configured to created.
		/// </summary>
		/// <returns> the created file object.
		/// </returns>
		public virtual JavaDefaultFile getFile(string path)
		{
			return new JavaDefaultFile(path);
		}
	}
}
