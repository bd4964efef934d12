using System;

namespace com.melsabex.util
{
    using VectorGlue = com.melsabex.dotnetglue.java.util.VectorGlue;
    using ClassGlue = com.melsabex.dotnetglue.java.lang.ClassGlue;
    using IntegerGlue = com.melsabex.dotnetglue.java.lang.IntegerGlue;
    using MethodGlue = com.melsabex.dotnetglue.java.lang.reflect.MethodGlue;
    using MethodInfo = System.Reflection.MethodInfo;
	
	public abstract class MelsabexUtilities
	{
		/// <summary>
		/// Returns a boolean representing whether or not the two objects
		/// are equal taking into account null values.
		/// 
		/// If both are null then they are considered equal.
		/// If one is null and the other is not they are considered not equal.
		/// Otherwise equal is evaluated using the equals on the first object.
		/// </summary>
		public static bool nullHandlingEquals(object object1, object object2)
		{
			// Equals is called only on a non-null object1. The result therefore follows object1's
			// Equals, and an asymmetric Equals gives order-dependent answers.
			if (object1 == null)
			{
				return object2 == null;
			}
			return object1.Equals(object2);
		}
		
		/// <summary>
		/// Returns an int from the objects compareTo if possible throws an exception
		/// if the underlying types are not compatible.
		/// </summary>
		public static int compare(object obj1, object obj2)
		{
			int result = 0;
			// A null argument throws NullReferenceException here, outside the try, so it is not
			// turned into InvalidCastException.
			System.Type class1  = obj1.GetType();
			System.Type class2  = obj2.GetType();
			try
			{
				MethodInfo compareTo = null;

				try
				{
					// The method lookup uses the exact runtime type of obj2. The lower-case name
					// is tried before "CompareTo".
					compareTo = ClassGlue.getMethod(class1, "compareTo", new System.Type[] { class2 });
				}
				catch(MissingMethodException)
				{ compareTo = ClassGlue.getMethod(class1,"CompareTo", new System.Type[]{class2}); }
				
				IntegerGlue intToReturn = (IntegerGlue) MethodGlue.invoke(compareTo, obj1, new object[] {obj2});
				result = intToReturn.intValue();
			}
			catch (System.Exception)
			{
				// Any failure becomes InvalidCastException with no inner exception. This covers a
				// missing method, an exception inside the call, or a result that is not an
				// IntegerGlue.
				throw new System.InvalidCastException();
			}
			return result;
		}
		
		
		/// <summary>
		/// Given two vectors returns a new vector with the first vector
		/// and the second vector concatenated in order.
		/// 
		/// This was written as a malleable replacement for the removed Vector.addAll.
		/// </summary>
		public static VectorGlue combineVectorContents(VectorGlue srcVector1, VectorGlue srcVector2)
		{
			int size1 = srcVector1.size();
			int size2 = srcVector2.size();
			
			// The result is presized to hold both vectors. Both source vectors are left unchanged.
			VectorGlue combinedVector = new VectorGlue(size1 + size2);
			
			for(int i = 0; i < size1; i++)
			  combinedVector.add(srcVector1.elementAt(i));
			for (int i = 0; i < size2; i++)
				combinedVector.add(srcVector2.elementAt(i));
			return combinedVector;
		}
		public static bool IsAzure
		{
			get {
				bool curResults = false;
                string agentProfile = Environment.GetEnvironmentVariable("com.melsabex.introscope.agentProfile");
                if (agentProfile !=  null)
				{
					// This builds agentProfile, two levels up, then applicationHost.xdt. For
					// example, "X" becomes "X/../../applicationHost.xdt". The environment and the
					// file are checked on every read.
					string potentialConfig = agentProfile+System.IO.Path.DirectorySeparatorChar+".."+System.IO.Path.DirectorySeparatorChar+".."+System.IO.Path.DirectorySeparatorChar+"applicationHost.xdt";
					curResults = System.IO.File.Exists(potentialConfig);
				} 
				return curResults;
			}

		}
		
	}
	
}
