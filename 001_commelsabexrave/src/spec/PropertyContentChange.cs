using System;
namespace com.melsabex.rave.spec
{
	using Externalizable = com.melsabex.dotnetglue.java.io.ExternalizableGlue;
	using ObjectInput = com.melsabex.dotnetglue.java.io.ObjectInputGlue;
	using ObjectOutput = com.melsabex.dotnetglue.java.io.ObjectOutputGlue;
	
	/// <summary> PropertyContentChange provides the ability to identify which properties have changed in a resource via a comparison of two PropertyContent types.
	/// 
	/// </summary>
	public class PropertyContentChange : IContentChange, Externalizable
	{
		/// <summary>This is for Externalizable support </summary>
		private const long serialVersionUID = 1L;
		
		/// <summary>References to the two types of PropertyContent.</summary>
		private PropertyContent previousContent, laterContent;
		
		/// <summary>Holds the change detection time that this IContentChange was detected. </summary>
		private long changeDetectionTime;
		
		/// <summary>Constructor for deserialization.</summary>
		public PropertyContentChange()
		{
		}
		
		/// <summary> Compares two PropertyContent types and creates a PropertyContentChange class which reports the changes between two contents.
		/// 
		/// </summary>
		/// <param name="changeDetectionTime">is the time of the change detection (i.e. laterContent creation time)
		/// </param>
		/// <param name="previousContent">reference of PropertyContent to compare to.
		/// </param>
		/// <param name="laterContent">reference to PropertyContent to compare with.
		/// 
		/// </param>
		/// <throws>  InvalidContent if the contents aren't for the same resource </throws>
		///
		/// <seealso cref="IContentChange">
		/// </seealso>
		public PropertyContentChange(long changeDetectionTime, PropertyContent previousContent, PropertyContent laterContent)
		{
			// Both contents must name the same property; otherwise the pairing is refused.
			if (!previousContent.getResourceName().Equals(laterContent.getResourceName()))
				throw new InvalidContent("Not same resource! Prior: " + previousContent.getResourceName() + "; later: " + laterContent.getResourceName());
			
			this.changeDetectionTime = changeDetectionTime;
			this.previousContent = previousContent;
			this.laterContent = laterContent;
		}
		
		
		// From java.io.Externalizable
		public virtual void  writeExternal(ObjectOutput oo)
		{
			// The order here must match readExternal: previous, later, then the time.
			oo.writeObject(previousContent);
			oo.writeObject(laterContent);
			oo.writeLong(changeDetectionTime);
		}
		
		// From java.io.Externalizable
		public virtual void  readExternal(ObjectInput oi)
		{
			previousContent = (PropertyContent) oi.readObject();
			laterContent = (PropertyContent) oi.readObject();
			changeDetectionTime = oi.readLong();
		}
		
		
		/// <summary> Used to determine if a change occurred in the metadata values of the resource.
		/// 
		/// </summary>
		public virtual bool hasMetadata()
		{
			return false;
		}
		
		/// <summary> Returns the IContentMetadataItemChange array of the metadata changes, or null if hasMetadata returns false. </summary>
		public virtual IContentMetadataItemChange[] getContentMetadataChange()
		{
			return null;
		}
		
		// From IContentChange
		public virtual IContent getPreviousContent()
		{
			return previousContent;
		}
		
		// From IContentChange
		public virtual IContent getLaterContent()
		{
			return laterContent;
		}
		
		// From IContentChange
		public virtual long getChangeDetectionTime()
		{
			return changeDetectionTime;
		}
	}
}
