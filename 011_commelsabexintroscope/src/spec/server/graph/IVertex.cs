using System;
namespace com.melsabex.introscope.spec.server.graph
{
	/// <summary> Represents a logical node in a graph data structure.  Really alows
	/// you to do isA heirarchies.
	/// </summary>
	public interface IVertex
	{
		/// <summary>
		/// The text shown for this node.
		/// </summary>
		String getLabel();
	}
}
