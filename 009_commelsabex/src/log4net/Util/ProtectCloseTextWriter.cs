using System.IO;

namespace log4net.Util
{
	#region ProtectCloseTextWriter class

	/// <summary>
	/// A <see cref="ProtectCloseTextWriter"/> prevents the <see cref="Close"/> method being called.
	/// </summary>
	/// <remarks>
	/// <para>
	/// A <see cref="ProtectCloseTextWriter"/> prevents the <see cref="Close"/> method being called.
	/// All other methods can be called on the writer as normal.
	/// </para>
	/// <para>
	/// Use the <see cref="ProtectCloseTextWriter.Attach"/> method to attach a different underlying
	/// <see cref="TextWriter"/> that should be protected, allowing the underlying writer to be closed.
	/// </para>
	/// </remarks>
	public class ProtectCloseTextWriter : TextWriterAdapter 
	{
		#region Constructors

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="writer">The underlying <see cref="TextWriter" /> to protect.</param>
		/// <remarks>
		/// <para>
		/// Create a new <see cref="ProtectCloseTextWriter"/> based on a 
		/// <see cref="TextWriter"/>.
		/// </para>
		/// </remarks>
		public ProtectCloseTextWriter(TextWriter writer) : base(writer) 
		{
		}

        #endregion Constructors
		
		#region Public Instance Methods

		/// <summary>
		/// Attach a different <see cref="TextWriter"/> to this adapter.
		/// </summary>
		/// <param name="writer">The underlying <see cref="TextWriter" /> to protect.</param>
		/// <remarks>
		/// <para>
		/// Adapt a new <see cref="TextWriter"/>.
		/// </para>
		/// </remarks>
		public void Attach(TextWriter writer) 
		{
			// Replacing the target does not close the previous writer, so whoever opened it must
			// close it. Close on this adapter does nothing, so the attached writer stays open
			// until it is closed directly. Attaching again is the only way to change where output
			// goes.
			Writer = writer;
		}
		
		/// <summary>
		/// Does not allow the writer to be closed. 
		/// </summary>
		/// <remarks>
		/// <para>
		/// A <see cref="ProtectCloseTextWriter"/> prevents the <see cref="Close"/> method being called.
		/// All other methods can be called on the writer as normal.
		/// </para>
		/// </remarks>
		public override void Close() 
		{ 
			// do nothing
		}

        #endregion Public Instance Methods
	}

	#endregion ProtectCloseTextWriter class
} // namespace log4net.Util
