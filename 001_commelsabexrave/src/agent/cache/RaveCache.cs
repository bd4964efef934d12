/*
 * Holds key/value data in an in-memory hash map backed by a PersistentState for a path and file,
 * and tracks whether the map changed since the last commit. Setters, remove and clear mark the map
 * dirty; writeAndCommit and commit clear the flag, while write saves without clearing it.
 * deSerialize builds a cache from already stored data, and destroy drops both the map and the
 * persistent state, so the instance cannot be used afterwards.
 */
using System;
using com.melsabex.util.feedback;
using com.melsabex.rave.agent;
using com.melsabex.rave.utils;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.io;

namespace com.melsabex.rave.agent.cache {
    public class RaveCache : IRaveContentFullCache {
    
        private PersistentState fPersistedData;
        private HashMapGlue fDataMap;
        /// <summary>
        /// True after any change to the map until writeAndCommit or commit runs.
        /// </summary>
        private bool fMemDirty;
    
        private RaveCache(PersistentState persistedData, HashMapGlue dataMap) {
            this.fPersistedData = persistedData;
            this.fDataMap = dataMap;
            this.fMemDirty = false;
        }
    
        private RaveCache(String path, String file, HashMapGlue dataMap): this(new PersistentState(path, file, true), dataMap) {
        }
    
        /// <summary>
        /// Starts with an empty map; nothing is loaded from storage until read is called.
        /// </summary>
        public RaveCache(String path, String file): this(path, file, new HashMapGlue()) {
        }
    
        public virtual Object get_Renamed(Object key) {
            return fDataMap.getValue(key);
        }
    
        public virtual void set_Renamed(Object key, Object data) {
            fDataMap.put(key, data);
            fMemDirty = true;
        }
    
        public virtual void remove(Object key) {
            fDataMap.remove(key);
            fMemDirty = true;
        }
    
        public virtual bool dirty() {
            return fMemDirty;
        }
    
        public virtual SetGlue keySet() {
            return fDataMap.keySet();
        }
    
        public virtual CollectionGlue values() {
            return fDataMap.values();
        }
    
        public virtual void clear() {
            fDataMap.clear();
            fMemDirty = true;
        }
    
        /// <summary>
        /// Saves the map but leaves the dirty flag set.
        /// </summary>
        public virtual void write() {
            fPersistedData.write(fDataMap);
        }
    
        public virtual void writeAndCommit() {
            fPersistedData.writeAndCommit(fDataMap);
            fMemDirty = false;
        }
    
        /// <summary>
        /// Reloads from storage only when the in-memory map has uncommitted changes, discarding
        /// those changes; a clean cache keeps its current map.
        /// </summary>
        public virtual void read() {
            if (fMemDirty) {
                fDataMap = (HashMapGlue) fPersistedData.read();
                fMemDirty = false;
            }
        }
    
        /// <summary>
        /// Commits storage only if it reports pending data, and clears the dirty flag in either
        /// case.
        /// </summary>
        public virtual void commit() {
            if (fPersistedData.isDirty()) {
                fPersistedData.commit();
            }
            fMemDirty = false;
        }
    
        public static RaveCache deSerialize(String path, String name) {
            PersistentState pd = new PersistentState(path, name, true);
            HashMapGlue data = (HashMapGlue) pd.read();
            // Null signals that nothing is stored, instead of returning an empty cache.
            if (data == null) {
                return null;
            }
            return new RaveCache(pd, data);
        }
        
        public virtual void destroy() {
            fDataMap = null;
            fPersistedData.destroy();
            fPersistedData = null;
        }
    }
}
