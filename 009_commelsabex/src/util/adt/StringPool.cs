/*
 * Maps equal strings to one shared instance from a static CanonicalObjectPool; null returns null.
 */
namespace com.melsabex.util.adt
{
	public class StringPool
	{
		public static string getPooled(string s)
		{
			if (s == null)
				return null;
			else
				return (string) fPool.getCanonicalObject(s);
		}
		private static CanonicalObjectPool fPool = new CanonicalObjectPool();
	}
}
