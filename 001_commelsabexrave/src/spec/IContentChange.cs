namespace com.melsabex.rave.spec
{
	
	/// <summary>
	/// </summary>
	public interface IContentChange
	{
		/// <summary>
		/// Return true if this content has a metadata change component.
		/// </summary>
		/// <returns> true if there is a metatdata change or false otherwise
		/// </returns>
		bool hasMetadata();
		
		/// <summary>
		/// Return the Metadata change for this content.
		/// </summary>
		/// <returns> the Metadata change for this content
		/// </returns>
		IContentMetadataItemChange[] getContentMetadataChange();
		
		/// <summary>
		/// Get the previous content prior to this content represents the content before the change.
		/// </summary>
		/// <returns> the previous content represents the content before the change
		/// </returns>
		IContent getPreviousContent();
		
		/// <summary>
		/// Get the now content object represents the content after the change.
		/// </summary>
		/// <returns> the later content represents the content after the change
		/// </returns>
		IContent getLaterContent();
		
		/// <summary>
		/// Method getChangeDetectionTime
		/// </summary>
		/// <returns> the Change Detection Time
		/// </returns>
		long getChangeDetectionTime();
	}
}
