using System.IO;
using System.Text;

namespace log4net.Util
{
	/// <summary>
	/// Extends <see cref="StringWriter" /> with the ability to be reused
	/// </summary>
	public class ReusableStringWriter : StringWriter
	{
		/// <summary>
		/// Override Dispose to prevent closing of writer
		/// </summary>
		/// <param name="disposing">flag</param>
		/// <remarks>
		/// <para>
		/// Do not close this writer underlying writer.
		/// </para>
		/// </remarks>
		override protected void Dispose(bool disposing)
		{
		}

		/// <summary>
		/// Reset this writer ready for reuse
		/// </summary>
		/// <param name="maxCapacity">the maximum capacity to allow</param>
		/// <param name="defaultSize">the default size to make the <see cref="StringBuilder" /> if it is resized</param>
		/// <remarks>
		/// <para>
		/// Reset this writer so it can be reused.
		/// Currently only the <see cref="StringBuilder" /> is reset,
		/// the <see cref="Encoding" /> is <i>not</i> reset.
		/// </para>
		/// </remarks>
		public void Reset(int maxCapacity, int defaultSize)
		{
			// Works on the live builder. Dispose does nothing, so the same buffer survives using
			// blocks and can be reset here.
			StringBuilder sb = this.GetStringBuilder();

			// Clear the string builder
			sb.Length = 0;

			// Check capacity
			if (sb.Capacity > maxCapacity)
			{
				// Length is zeroed first so a capacity below the old length cannot throw. The
				// buffer only shrinks when it has grown past maxCapacity: capacity 5000 with max
				// 1024 and default 256 becomes 256, while a smaller buffer keeps its memory.
				sb.Capacity = defaultSize;
			}
		}
	}
}
