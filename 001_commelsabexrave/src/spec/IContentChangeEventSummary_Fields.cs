namespace com.melsabex.rave.spec
{
    /// <summary>IContentChangeEvent contains a bitset describing the type of IContentChange </summary>
    public struct IContentChangeEventSummary_Fields
	{
		// Identifies an addition to a IContent
		public readonly static int kAddition;
		
		// Identifies a deletion in a IContent
		public readonly static int kDeletion;
		
		// Identifies a modification in the IContent
		public readonly static int kModification;
		
		// Identifies all kinds of changes in the IContent
		public readonly static int kAllChanges;
		/// <summary>
		/// Each kind of change is one bit; kAllChanges is 1|2|4 = 7, the union of the three.
		/// </summary>
		static IContentChangeEventSummary_Fields()
		{
			kAddition = 0x00000001;
			kDeletion = 0x00000002;
			kModification = 0x00000004;
			kAllChanges = (1 << 0x00000000) | (1 << 0x00000001) | (1 << 0x00000002);
		}
	}
}
