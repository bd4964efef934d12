/*
 * Describes one metadata table of a module. Its row count is fetched once in the constructor, and
 * its rows are fetched on demand and cached by row index. Both fetches go through the owning
 * module's manipulator.
 */
using System.Collections;

namespace com.melsabex.introscope.autoprobe.dotnet.metadatacache {

    internal class TableInfo {

        private readonly TableCache fOwningCache;
        private readonly uint fTableIndex;
        private readonly uint fRowCount;
        private readonly Hashtable fRowCache;

        public TableInfo (TableCache owningCache, uint tableIx) {
            fOwningCache = owningCache;
            fTableIndex = tableIx;
            // Never refreshed; TableCache must replace this object to obtain a new count.
            fRowCount = fOwningCache.getOwningModule ().getManipulator ().getTableRowCount (fOwningCache.getOwningModule ().getModuleID (), tableIx);
            fRowCache = new Hashtable ();
        }

        public uint getRowCount () {
            return fRowCount;
        }

        public byte[] getRow (uint rowIx) {
            byte[] row = fRowCache [rowIx] as byte[];
            if (row == null) {
                row = fOwningCache.getOwningModule ().getManipulator ().getTableRow (fOwningCache.getOwningModule ().getModuleID (), fTableIndex, rowIx);
                // A null row is asserted against before caching, so only real rows are stored.
                com.melsabex.wilyassert.Assertion.melsabexAssert (row != null);
                fRowCache [rowIx] = row;
            }
            return row;
        }
    }
}
