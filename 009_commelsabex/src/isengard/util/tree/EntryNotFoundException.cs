using com.melsabex.isengard.util.tree;
using System;

namespace com.melsabex.isengard.util.tree
{

	
	/// <summary>A path is specified for a Directory or Leaf that does not exist.
	/// 
	/// </summary>
	public class EntryNotFoundException:IsengardException
	{
		private const long serialVersionUID = -1164763249579699482L;
		private System.String fPath;
		
		public EntryNotFoundException(System.String path)
		{
			fPath = path;
		}
		
		public virtual System.String getPath()
		{
			return fPath;
		}
		
		/// <summary>
		/// The path is appended here because no message is passed to the base constructor.
		/// </summary>
		public override System.String ToString()
		{
			return base.ToString() + " for entry: " + fPath;
		}
	}
}
