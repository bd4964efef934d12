/*
 * Pair of a class loader ID and a class name that can be used as a hash key. Both values must be
 * non-null, Equals compares both strings, and the hash code XORs the hash codes of the two
 * strings.
 */
using System;
namespace com.melsabex.isengard.postofficehub.link
{
	
	public class ClassNameAndLoaderNamePair
	{
		public ClassNameAndLoaderNamePair(String classLoader, String className)
		{
			if (classLoader == null)
			{
				throw new System.NullReferenceException("Classloader cannot be null: " + classLoader);
			}
			if (className == null)
			{
				throw new System.NullReferenceException("Class name cannot be null: " + className);
			}

			fClassLoaderID = classLoader;
			fClassName = className;
		}
		
		public  override bool Equals(System.Object obj)
		{
			if (obj is ClassNameAndLoaderNamePair)
			{
				ClassNameAndLoaderNamePair other = (ClassNameAndLoaderNamePair) obj;
				return fClassLoaderID.Equals(other.fClassLoaderID) && fClassName.Equals(other.fClassName);
			}
			
			return false;
		}
		
		
		public override int GetHashCode()
		{
			// Equal pairs always give equal hashes. Swapping the loader and class strings gives
			// the same hash, but Equals still tells those two pairs apart.
			return fClassLoaderID.GetHashCode() ^ fClassName.GetHashCode();
		}
		
		private String fClassLoaderID;
		private String fClassName;
	}
}
