/*
 * The three kinds of map: event, property and nested class.
 */
namespace com.melsabex.diagnos.personality.dotnet.perwapi.lib
{
	internal enum MapType
	{
	  eventMap = 0,
	  propertyMap = 1,
	  nestedClass = 2
	}
}
