using System;
using System.IO;

namespace com.melsabex.diagnos.personality.dotnet.perwapi.lib
{
	/// <summary>
	/// All reading of the MetaData (from the streams) is done here.
	/// This assumes that a single row of a single table has been written
	/// into an array which has been setup for us by the metadata reader.
	/// We have a series of methods which allow us to read all the columns
	/// of the table, in order, and to assume the type of each.  They will
	/// all be either 16 or 32 bit unsigned quantities or indices (into one
	/// of other tables or heaps.  In the later case we delegate the reading of
	/// the data to the ILReader (passing it an index) (which includes error checking, etc...)
	/// which will in this case return a MetaDataElement (or null).
	/// This is essentially a special purpose reader in that the normal operating
	/// of the ByteReader read etc... is largely not appropriate.
	/// </summary>

	internal class MetaDataReader : BaseReader
	{
		private ILReader fILReader;				// need to be able to callback for reading of metadata heaps
		private uint fTableIx;						// the 0-origin index into the table
		private uint fRowIx;							// the 1-origin index of the row which we are reading
		/// <summary>
		/// Every column read advances this counter, including the ReadUInt16/ReadUInt32 overrides.
		/// Columns must therefore be read strictly in order so the counter stays aligned with
		/// fCols.
		/// </summary>
		private uint fColumnNumber;				// counter to index thru the columns
		private uint fNumColumns;				// count of columns reserved
		private uint[] fCols;						// column widths

		///<summary>
		///Construct a metadata reader by accessing the specific row of the specified table
		///</summary>

		internal MetaDataReader(ILReader ilReader, uint tableIx, uint rowIx) 
										: base(new MemoryStream(ilReader.getTableRow(tableIx,rowIx)))
		{	fILReader = ilReader;
			fTableIx = tableIx;
			fRowIx = rowIx;
			fColumnNumber = 0;
			fCols = new uint[10];		// maybe not enough, but get it assigned below
			// tell the illreader to pull the tableRow off the main metadata and ship it back to us
			fNumColumns = ilReader.getTableColumnData(fTableIx,fRowIx,ref fCols);
			if( fTableIx == 1 )
			{
				PERWAPILog.log("Stream length for table 1 is "+(BaseStream.Length.ToString()));
			}
		}

		///<summary>
		///delegate this back to the reader... 
		///<param name='p'>0-origin table index </param>
		///<param name='x'>1-origin row index</param>
		///<returns> a MetaDataElement</returns>
		///</summary>
		internal MetaDataElement GetMetaDataElementFromReader(uint p, uint x)
		{	return fILReader.GetMetaDataElement(p,x);
		}
		 /// <summary>
		 /// Counts as one column, so a caller that mixes these reads with GetIx keeps the counter
		 /// in step with the stream position.
		 /// </summary>
		 public override ushort ReadUInt16()
		{	PERWAPILog.log("Calling read uint 16");
			fColumnNumber++;
			return base.ReadUInt16();
		}

		public override uint ReadUInt32()
		{
			PERWAPILog.log("Calling read uint 32");
			fColumnNumber++;
			return base.ReadUInt32();
		}

///<summary>
/// Return a string from the "#heaps" collection. Index from table is
/// resolved there and pulls out the string found from the database there
/// </summary>
/// <returns>a String</returns>
internal String GetString()
{	uint index = GetIx();
	// Index 0 means no string and yields null without a heap lookup.
	if( index > 0 )
		return fILReader.getString(index);
	else
		return null;
}
///<summary>
///return a Blob from the "#blob" data base
///The index from the table to the location in blob
///is still buried in the code and resolved in the ILReader
///</summary>
///<returns>a byte[]</returns>
internal byte[] GetBlob()
{	uint index = GetBlobIx();
	return fILReader.getBlob( index );
}
///<summary>
///Straight column value, resolution is done by the caller
///user is GetString() for example
///</summary>
///<returns> A column value (offset into blob or string db normaly)</returns>
internal uint GetIx()
{	uint columnNumber = fColumnNumber++;
	uint cellWidth = 0;
	uint index = 0;
	PERWAPILog.log("index="+index.ToString()+", doing native call for col "+columnNumber.ToString()+" table number "+fTableIx.ToString());
	cellWidth = fCols[ columnNumber ];
	if(cellWidth == 4){
		index = base.ReadUInt32();
	}else{
		index = base.ReadUInt16();
	}
	PERWAPILog.log("----- returning index="+index.ToString()+" width -"+cellWidth.ToString()
					+"-  for col "+columnNumber.ToString()+" table number "+fTableIx.ToString());
	return index;
}
///<summary> same as GetIndex() for clarity in code ...</summary>
///<returns> An offset into MetaDataHeap (maybe same as GetIx())</returns>
internal uint GetBlobIx() { return GetIx(); }
///<summary>
///Return a Guid (that thing with 16 bytes which holds that 128 bit number)
///</summary>
///<returns>A Guid (with any luck)</returns>
internal Guid GetGUID()
{	uint index = GetGUIDIx();
	return new Guid(fILReader.getGuid(index));
}

///<summary> same as GetIndex() for clarity in code ...</summary>
///<returns> An offset into Metadata table (Guid )(maybe same as GetIx())</returns>
internal uint GetGUIDIx() { return GetIx(); }
///<summary>
///Straight table column value, resolution is done by the caller
///user is GetString() for example
///</summary>
///<returns> An row index in a table (same as GetIx())</returns>
internal uint GetIndex( MDTable tableIx )
{	return GetIx();
}
///<summary> Similar to Get Index, should be used for clarity purposes</summary>
///<returns> a coded index (same as GetIx())</returns>
internal uint GetCodedIndex( uint srcTableIndex, uint colIndex )
{	uint columnNumber = fColumnNumber++;
	uint cellWidth = fCols[ columnNumber ];
	uint index = 0;
	if(cellWidth == 4){
		index = base.ReadUInt32();
	}else if(cellWidth == 2){
		index = base.ReadUInt16();
	}
	PERWAPILog.log("!!!!!!!!!! returning index "+index.ToString()+" for width="+cellWidth.ToString());
	return index;
}
///<summary>delegate the resolution of a coded index back to the reader</summary>
///<returns>a MetaDataElement</returns>
internal MetaDataElement GetCodedElement(CIx code, uint ix)
{	return fILReader.GetCodedElement(code, ix);
}
///<summary>first byte of the blob found at the given index</summary>
///<returns>a byte</returns>
internal byte FirstBlobByte(uint ix)
{	byte[] blob = fILReader.getBlob(ix);
	// A missing or empty blob has no first byte, so it throws instead of returning.
	if( blob == null || blob.Length == 0 )
	{	throw new Exception("Expected a non-empty blob at index "+ix.ToString());
	}
	return blob[0];
}
///<summary>skip over num bytes of the row</summary>
internal void ReadZeros(int num)
{	for( int i=0; i<num; i++)
	{	ReadByte();
	}
}
///<summary>delegate the lookup of a class definition back to the reader</summary>
///<returns>a ClassDef</returns>
internal ClassDef FindClassDefByName(string nameSpace, string name)
{	return fILReader.FindClassDefByName(nameSpace, name);
}
}
}
