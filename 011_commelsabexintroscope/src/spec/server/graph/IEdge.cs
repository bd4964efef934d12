using System;
namespace com.melsabex.introscope.spec.server.graph
{
	/// <summary> Represents a logical connection between two vertices</summary>
	public interface IEdge
	{
		String getLabel();
		/// <summary>
		/// The weight of the connection between the two vertices.
		/// </summary>
		int getWeight();
	}
}
