using com.melsabex.isengard.util.tree;
using System;

namespace com.melsabex.isengard.util.tree
{

	
	/// <summary>A node was added that already exists.     
	/// 
	/// </summary>
	public class NodeAlreadyExistsException:System.Exception
	{
		private const long serialVersionUID = -1197249391440468021L;
	
		public NodeAlreadyExistsException()
		{
		}
	}
}
