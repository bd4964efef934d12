using System.IO;

namespace com.melsabex.diagnos.personality.dotnet.perwapi.lib
{
    class MapReader : BaseReader
    {
		ILReader fILReader;
		MDTable fTableIndex;
		uint fRowIndex;
		uint fColumnNumber;
		uint[] fCols;
		uint fNumColumns;

		/// <summary>
		/// Construct a reader wrapping the localBytes passed as a parameter
		/// blobs will be read from it..
		/// </summary>

		internal MapReader(ILReader ilReader, byte[] localBytes, MDTable tableIndex, uint rowIndex)
							: base(new MemoryStream(localBytes))
		{	fILReader = ilReader;
			fTableIndex = tableIndex;
			fRowIndex = rowIndex;
			fColumnNumber = 0;
			fCols = new uint[10];	// no more than 10 cols
			fNumColumns = ilReader.getTableColumnData( (uint) tableIndex, rowIndex, ref fCols);
		}

		/// <summary>
		/// Unlike MetaDataReader.GetIx, width 2 reads a ushort and every other width reads a uint.
		/// The counter only moves forward, so columns must be read in order.
		/// </summary>
		internal uint GetColumnValue()
		{	
			uint columnNumber = fColumnNumber++;
			uint cellWidth = fCols[ columnNumber ];
			uint index = 0;
			if(cellWidth == 2){
				index = ReadUInt16();
			}else{
				index = ReadUInt32();
			}
			return index;
		}

	}
}
