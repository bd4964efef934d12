/*
 * Reads one metadata table row, fetched from the ILReader, as a sequence of columns whose byte
 * widths come from getTableColumnData. fColumnNumber tracks the next column, so the read methods
 * must be called in the row's column order. Each index read uses that column's width to choose
 * between a 2-byte and a 4-byte value. String, blob and GUID reads turn the index into data
 * through the ILReader, and element lookups are passed on to it.
 */
namespace com.melsabex.diagnos.personality.dotnet.perwapi.lib
{
    using System;
    using System.IO;

    // MetaDataReader provides functions to read portions of metadata.
    // Unlike BlobReader which reads from a fat array, MetaDataReader
    // only reads blocks one at at time, so has to do more house-keeping.
    internal class MetaDataReader : BaseReader
    {
        private ILReader fILReader;
        private uint fTableIx;
        private uint fRowIx;
        private uint fColumnNumber;
        private uint fNumColumns;
        /// <summary>
        /// Column widths filled in by getTableColumnData, with room for ten columns.
        /// </summary>
        private uint[] fCols;

        internal MetaDataReader(ILReader ilReader, uint tableIx, uint rowIx) : base(new MemoryStream(ilReader.getTableRow(tableIx, rowIx)))
		{
			fILReader = ilReader;
            this.fTableIx = tableIx;
            this.fRowIx = rowIx;
            this.fColumnNumber = 0;
			this.fCols = new uint[10];
			this.fNumColumns = ilReader.getTableColumnData( fTableIx, fRowIx, ref fCols );
			if ( fTableIx == 1 )
				PERWAPILog.log("Stream length for table 1 is " + base.BaseStream.Length );
		}
	
		internal MetaDataElement GetMetaDataElementFromReader(uint p, uint x)
		{
			return fILReader.GetMetaDataElement(p, x);
		}

        public override ushort ReadUInt16()
        {
            PERWAPILog.log("Calling read uint 16");
			// The public 16-bit and 32-bit reads also advance the column counter, so direct reads
			// keep later index reads on the right column.
			fColumnNumber++;
            return base.ReadUInt16();
        }

        public override uint ReadUInt32()
        {
            PERWAPILog.log("Calling read uint 32");
			fColumnNumber++;
            return base.ReadUInt32();
        }

        internal string GetString()
        {
            uint ix = GetIx();
            // Index 0 returns null instead of a string.
            if (ix > 0)
                return fILReader.getString(ix);
            else
                return null;
        }

        internal byte[] GetBlob()
        {
            uint ix = GetBlobIx();
            return fILReader.getBlob(ix);
        }

        internal uint GetIx()
        {
			fColumnNumber ++;
			uint col_number = fColumnNumber - 1;
			uint width = 0;
			uint ix = 0;

			PERWAPILog.log( "index=" + ix + ", doing native call for col "
				+ col_number + " table number " + fTableIx);
			
			width = fCols[col_number];

			// A width of 4 reads 32 bits; any other width reads 16.
			if ( width == 4 )
			{
				// Calls the base read so the overridden ReadUInt32 and ReadUInt16 do not advance
				// fColumnNumber a second time.
				ix = base.ReadUInt32();
			}
			else
			{
				ix = base.ReadUInt16();
			}

			PERWAPILog.log( "----- returning index=" + ix + " width -" + width 
				+ "-  for col " + col_number + " table number " + fTableIx);
            return ix;
        }

        internal uint GetBlobIx()
        {
            return GetIx();
        }

        internal System.Guid GetGUID()
        {
            uint ix = GetGUIDIx();
            return new System.Guid(fILReader.getGuid(ix));
        }

        internal uint GetGUIDIx()
        {
            return GetIx();
        }

        internal uint GetIndex(MDTable tableIx)
        {
            return GetIx();
        }

        internal uint GetCodedIndex(uint srcTableIndex, uint colIndex)
        {
			fColumnNumber ++;
			uint col_number = fColumnNumber - 1;
			uint width = fCols[col_number];
			uint ix = 0;

			if ( width == 4 )
			{
				ix = base.ReadUInt32();
			}
			else if (width == 2)
			{
				ix = (uint)base.ReadUInt16();
			}

			PERWAPILog.log( "!!!!!!!!!! returning index " + ix + " for width=" + width);
			return ix;
        }

        internal MetaDataElement GetCodedElement(CIx code, uint ix)
        {
            return fILReader.GetCodedElement(code, ix);
        }

        internal byte FirstBlobByte(uint ix)
        {
            byte[] bytes = fILReader.getBlob(ix);
            // A null or empty blob throws, since there is no first byte to return.
            if (bytes == null || bytes.Length == 0)
            {
                throw new Exception("Expected a non-empty blob at index " + ix);
            }
            return bytes[0];
        }

        /// <summary>
        /// Skips num bytes one at a time.
        /// </summary>
        internal void ReadZeros(int num)
        {
            for (int i = 0; i < num; i++)
                ReadByte();
        }

        internal ClassDef FindClassDefByName(string nameSpace, string name)
        {
            return fILReader.FindClassDefByName(nameSpace, name);
        }
	}
}
