namespace com.melsabex.rave.spec.ds.filemonitor
{
	
	using com.melsabex.util.persistence.perst;
	using System.Text;
	using ExternalizableGlue = com.melsabex.dotnetglue.java.io.ExternalizableGlue;
	using ObjectInputGlue = com.melsabex.dotnetglue.java.io.ObjectInputGlue;
	using ObjectOutputGlue = com.melsabex.dotnetglue.java.io.ObjectOutputGlue;
	using SerializableGlue = com.melsabex.dotnetglue.java.io.SerializableGlue;


	/// <summary>
	/// A scheme for the representation of the content value part of a content object that is produced by a file monitor
	/// data source.
	/// </summary>
	public class FileContentValue : IContentValue, IAutoPersist, ExternalizableGlue, SerializableGlue
	{
        /// <summary>
        /// Encoding name used by Encoding.GetEncoding in both directions. Bytes built from a string
        /// and strings read back from bytes must use the same name, or round trips change the text.
        /// </summary>
        public const string DEFAULT_ENCODING = "UTF-8";

		private const long serialVersionUID = 1L;
		private sbyte[] completeContent;

		/// <summary>
		/// This constructor is for Perst recreation only.
		/// </summary>
		public FileContentValue() : base()
		{
		}
		
		/// <summary>
		/// Constructs a new FileContentValue.
		/// </summary>
		/// <param name="content"> the complete content of the results of the file's contents </param>
		/// <exception cref="System.ArgumentException"> if the content is null </exception>
		public FileContentValue(sbyte[] content) : base()
		{
			// Only null is refused. An empty array is accepted, so values built this way never
			// return null from getItemContentData.
			if (content == null)
			{
				throw new System.ArgumentException("Content must not be null!");
			}
			this.completeContent = content;
		}
		
		/// <summary>
		/// Constructs a new FileContentValue.
		/// 
		/// <para>It will transform the content into the default encoding and store the content in his format.
		/// </para>
		/// </summary>
		/// <param name="content"> the complete content of the results of the file's contents </param>
		/// <exception cref="System.SystemException"> if the default encoding is not supported on this machine </exception>
		public FileContentValue(string content) : this(getBytes(content))
		{
			
		}
		
		/// <summary>
		/// Layout is a four-byte length followed by the raw bytes. readExternal expects exactly
		/// this order.
		/// </summary>
		public virtual void writeExternal(ObjectOutputGlue oo)
		{
			((com.melsabex.dotnetglue.java.io.DataOutputGlue)oo).writeInt(completeContent.Length);
			((com.melsabex.dotnetglue.java.io.DataOutputGlue)oo).write(completeContent);
		}
		
		/// <summary>
		/// Allocates exactly the stored length and then reads fully, so a stream shorter than the
		/// length fails instead of giving a short array.
		/// </summary>
		public virtual void readExternal(ObjectInputGlue oi)
		{
			int length = ((com.melsabex.dotnetglue.java.io.DataInputGlue)oi).readInt();
			completeContent = new sbyte[length];
			((com.melsabex.dotnetglue.java.io.DataInputGlue)oi).readFully(completeContent);
		}

		private static sbyte[] getBytes(string content)
		{
			try
			{
				return SupportClass.ToSByteArray(System.Text.Encoding.GetEncoding(DEFAULT_ENCODING).GetBytes(content));
			}
			catch (System.NotSupportedException e)
			{
				// Shouldn't happen
				throw new System.SystemException("Unexpected encoding exception!" + e.Message);
			}
		}
		
		/* (non-Javadoc)
	 * @see com.melsabex.rave.spec.filemonitor.IContentValue#getItemContentData()
	 */
		public virtual sbyte[] getItemContentData()
		{
			return completeContent;
		}
		
		/* (non-Javadoc)
	 * @see com.melsabex.rave.data.IContentValue#toShortString()
	 */
		public virtual string toShortString()
		{
			string out_Renamed = "";
			// Empty content skips decoding and yields an empty string.
			if (completeContent.Length != 0)
			{
				try
				{
					out_Renamed = System.Text.Encoding.GetEncoding(DEFAULT_ENCODING).GetString(SupportClass.ToByteArray(completeContent));
				}
				catch (System.NotSupportedException e)
				{
					// Should never happen
					throw new System.SystemException("This should never happen..." + e.Message);
				}
			}
			
			// Caps the result at 100 characters. A 250-character text returns only its first 100;
			// a 40-character text is returned whole.
			return out_Renamed.Substring(0, System.Math.Min(100, out_Renamed.Length));
		}
		
		/* (non-Javadoc)
	 * @see java.lang.Object#toString()
	 */
		public override string ToString()
		{
			// Remove newlines for formatting
			return toShortString().Replace('\n', ' ');
		}
		
		public virtual string getStringValue()
		{
			try
			{
				return System.Text.Encoding.GetEncoding(DEFAULT_ENCODING).GetString(SupportClass.ToByteArray(completeContent));
			}
			catch (System.NotSupportedException e)
			{
				// Should never happen
				throw new System.SystemException("This should never happen..." + e.Message);
			}
		}
	}
}
