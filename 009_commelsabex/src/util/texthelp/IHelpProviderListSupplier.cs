namespace com.melsabex.util.texthelp
{
	/// <summary>
	/// Supplies the commands whose help TextualHelpProvider prints, in the order printed.
	/// </summary>
	public interface IHelpProviderListSupplier
	{
		ISingleCommandHelpProvider[] ICommandListSupplier_getHelpProviders();
	}
}
