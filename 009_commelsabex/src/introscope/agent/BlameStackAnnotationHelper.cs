/*
 * Keeps a process-wide registry of blame stack annotators keyed by IntegerGlue values, in a static
 * concurrent map that threads share for registering, looking up and deregistering.
 */
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.EDU.oswego.cs.dl.util.concurrent;

namespace com.melsabex.introscope.agent
{
	/// <summary>helper class that manages registration of blame stack annotators</summary>
	public class BlameStackAnnotationHelper
	{
		private static readonly ConcurrentHashMap KBlameStackAnnoatorsMap;

        static BlameStackAnnotationHelper()
        {
            KBlameStackAnnoatorsMap = new ConcurrentHashMap();
        }

		/// <summary>
		/// Predefined keys for registration, though any other key is accepted as well.
		/// </summary>
		public static readonly IntegerGlue kDefaultBackendBlameStackAnnotator = new IntegerGlue(1);
		public static readonly IntegerGlue kRegularBackendBlameStackAnnotator = new IntegerGlue(2);

		private BlameStackAnnotationHelper()
		{
		}
		
		public static void  deRegisterBlameStackAnnotator(IntegerGlue key)
		{
			KBlameStackAnnoatorsMap.remove(key);
		}
		
		public static void  registerBlameStackAnnotator(IntegerGlue key, IBlameStackAnnotator blameStackAnnotator)
		{
			// Registering under a key already present replaces the earlier annotator.
			KBlameStackAnnoatorsMap.put(key, blameStackAnnotator);
		}
		
		public static IBlameStackAnnotator getBlameStackAnnotator(IntegerGlue key)
		{
			// Yields null when no annotator is registered under the key.
			return (IBlameStackAnnotator) KBlameStackAnnoatorsMap.get_Renamed(key);
		}
		
	}
}
