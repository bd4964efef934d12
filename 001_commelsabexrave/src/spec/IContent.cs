namespace com.melsabex.rave.spec
{
	
	using IAutoPersist = com.melsabex.util.persistence.perst.IAutoPersist;
	
	/// <summary>The IContent interface describes the implementation behaviors for
	/// all instances of Content objects.
	/// </summary>
	public interface IContent : IAutoPersist
	{
		
		/// <returns> the name of the content
		/// </returns>
		string getResourceName();
		
		/// <returns> true if the content has metadata
		/// </returns>
		bool hasMetadata();
		
		/// <returns> the metadata of the content
		/// </returns>
		IContentMetadataItem[] getMetadata();
		
		/// <returns> the data source instance that produced this content
		/// </returns>
		IDataSourceInstance getDataSourceInstance();
		
		/// <returns> the value of the content
		/// </returns>
		IContentValue getResourceValue();
		
		/// <returns>  the content summary
		/// </returns>
		IContentSummary getContentSummary();
		
		/// <returns> the description of change between this and prior content
		/// </returns>
		IContentChange getChange(long changeDetectionTime, IContent priorContent);

		/// <returns> the owner of the process </returns>
		string getResourceOwner();
	}
	
}
