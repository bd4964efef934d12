using System;
using java = com.melsabex.dotnetglue.java;
using com.melsabex.rave.utils;
using System.Collections;

namespace com.melsabex.rave.spec
{
	using HashMap = com.melsabex.dotnetglue.java.util.HashMapGlue;
	using Map = com.melsabex.dotnetglue.java.util.MapGlue;
	using boolean = com.melsabex.dotnetglue.java.lang.BooleanGlue;
	
	/// <summary>After all db objects are read from disk, perhaps a different copy of the 
	/// 
	/// db object have been read from an Object stream, and the new db object may be 
	/// 
	/// added to the map and the DB. The result is to have two copies of the same 
	/// 
	/// object in the map. One from disk, the other from object stream
	/// 
	/// </summary>
	public class FindDBObjects
	{
		// Hashtable of all hashtables for each class. Not perst persistant
		private static Map dbObjectClazMap;
		
		/// <summary>Initialize structures. Should be called when the database is initialized before
		/// 
		/// any structures are added.
		/// 
		/// </summary>
		public static void  init()
		{
			// Must run before any lookup; once a lookup has fixed the state as unavailable, a
			// later call throws.
			lock(typeof(FindDBObjects))
			{
				if (dbAvailable_Renamed_Field != null)
					throw new System.SystemException("DB initialized too late! Unchecked objects served!");
				dbObjectClazMap = new HashMap();
				dbAvailable_Renamed_Field = boolean.kTrue;
			}
		}
		
		/// <summary>Has DB been initialized with disk image.  dbAvailable_Renamed_Field may be null if you 
		/// 
		/// call this method at the class initialization time.
		/// 
		/// </summary>
		private static bool dbAvailable()
		{
			// The first query made before init fixes the state as unavailable, which makes any
			// later init fail.
			if (dbAvailable_Renamed_Field == null)
				dbAvailable_Renamed_Field = boolean.kFalse;
			
			return dbAvailable_Renamed_Field.booleanValue();
		}
		
		private static boolean dbAvailable_Renamed_Field = null;
		
		public static void  registerDBObjectClazMap(System.Type claz, Map map)
		{
			lock(typeof(FindDBObjects))
			{
				// Throws if init has not run, because the map of maps is created there.
				dbObjectClazMap.put(claz, map);
			}
		}

        /// <summary>Add given object to db, unless an object has already
        /// been loaded from the disk, which will be returned.
        /// </summary>
        public static Object getDBObject(System.IComparable key, System.Type objectClass, Object obj)
        {
            // The class lock only guards finding the per-class map; the map's own lock then guards
            // the check-and-insert, so unrelated classes do not block each other.
            Map map;
            lock (typeof(FindDBObjects))
            {
                // Null means the persistent store is not in use; callers then fall back to their
                // own cache.
                if (dbAvailable() == false)
                    return null;
                map = (Map)dbObjectClazMap.getValue(objectClass);
                if (map == null)
                    throw new System.SystemException("Attempt to lookup a non-registered map! [" + objectClass.FullName + "]");
            }

            lock (map)
            {
                Object storedObj = map.getValue(key);
                if (null == storedObj)
                {
                    // The first object stored under a key becomes the shared one, and later
                    // callers get it back.
                    map.put(key, obj);
                    return obj;
                }
                else
                {
                    return storedObj;
                }
            }
        }
	}
}
