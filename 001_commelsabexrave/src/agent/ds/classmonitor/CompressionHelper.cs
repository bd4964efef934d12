namespace com.melsabex.rave.agent.ds.classmonitor
{
	/// <summary> 
	/// Handles the classBytes which are placed in the ClassInfoContainer. 
	/// The bytes are passed through unchanged.
	/// </summary>
	public class CompressionHelper
	{
		
        private static CompressionHelper kInstance = new CompressionHelper();
		
        private CompressionHelper()
		{
		}
		
		
		public sbyte[] decompress(sbyte[] classBytes)
		{
            return classBytes;
		}
		
		public sbyte[] substituteBytes(sbyte[] classBytes)
		{
            return classBytes;
		}
		
		public ClassInfoContainer compress(ClassInfoContainer c)
		{
            return c;
		}
		
		public static CompressionHelper getInstance()
		{
			return CompressionHelper.kInstance;
		}
	}
}
