namespace com.melsabex.diagnos.personality.dotnet.perwapi
{
	/// <summary>
	/// The references that instrumented code needs into the agent assembly and the system
	/// library: EveryTimeAmmunition holds the ones made once per module, Ammunition the ones
	/// added per class. Nothing is called through this type; it names what both are.
	/// </summary>
	public interface IAmmunition
	{
	}
}
