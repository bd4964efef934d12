/*
 * Keeps one TableInfo per metadata table index for a module, created on first request.
 * Invalidation drops entries, so the next request builds a fresh TableInfo that fetches its row
 * count again.
 */
using System.Collections;

namespace com.melsabex.introscope.autoprobe.dotnet.metadatacache {

    internal class TableCache {

        private readonly ModuleInfo fOwningModule;
        private readonly IDictionary fCache;

        public TableCache (ModuleInfo owningModule) {
            fOwningModule = owningModule;
            fCache = CacheFactory.createDictionaryCache ();
        }

        public ModuleInfo getOwningModule () {
            return fOwningModule;
        }

        public void invalidateTable (uint tableIx) {
            TableInfo info = fCache [tableIx] as TableInfo;
            if (info != null) {
                // Stores null rather than removing the key. getTableInfo treats the null like a
                // missing entry and rebuilds the TableInfo.
                fCache [tableIx] = null;
            }
        }

        public void invalidateAllTables () {
            fCache.Clear ();
        }

        public TableInfo getTableInfo (uint tableIx) {
            TableInfo info = fCache [tableIx] as TableInfo;
            if (info == null) {
                info = new TableInfo (this, tableIx);
                fCache [tableIx] = info;
            }
            return info;
        }
    }
}
