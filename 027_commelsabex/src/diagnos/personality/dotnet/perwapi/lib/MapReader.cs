namespace com.melsabex.diagnos.personality.dotnet.perwapi.lib
{
    using System.IO;

    // The tables index into the #~ section of the metadata.  To read these tables,
    // it was easier to have a small wrapper around ILReader.getTableColumnData, so
    // the MapReader is a BaseReader that does nothing but still provides some
    // handy wrapper functions.
    internal class MapReader : BaseReader
    {
        private ILReader fILReader;
        private MDTable fTableIndex;
        private uint fRowIndex;
        private uint fColumnNumber;
        private uint[] fCols;
        private uint fNumColumns;

        /// <summary>
        /// As in MetaDataReader, column widths come from getTableColumnData and must be consumed in
        /// column order.
        /// </summary>
        internal MapReader(ILReader ilReader, byte[] localBytes, MDTable tableIndex, uint rowIndex) : base(new MemoryStream(localBytes))
        {
			fILReader = ilReader;
			fTableIndex = tableIndex;
			fRowIndex = rowIndex;
			fColumnNumber = 0;
			this.fCols = new uint[10];
            this.fNumColumns = ilReader.getTableColumnData((uint)tableIndex, rowIndex, ref this.fCols);
        }

        /// <summary>
        /// A width of 2 reads 16 bits and any other width reads 32 bits, which is the reverse of
        /// MetaDataReader.GetIx's default.
        /// </summary>
        internal uint GetColumnValue()
        {
			fColumnNumber ++;
			uint col_number = fColumnNumber - 1;
			uint width = fCols[col_number];
			uint ix = 0;
	
			if ( width == 2 )
			{
				ix = ReadUInt16();
			}
			else
			{
				ix = ReadUInt32();
			}
            return ix;
        }
    }
}
