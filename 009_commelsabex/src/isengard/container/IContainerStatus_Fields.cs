/*
 * Holds the interface version constant, set to 1, as a static field.
 */
namespace com.melsabex.isengard.container
{
	public struct IContainerStatus_Fields
	{
		public static readonly int kInterfaceVersion = 1;
	}
}
