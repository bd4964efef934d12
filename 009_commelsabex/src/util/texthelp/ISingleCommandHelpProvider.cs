namespace com.melsabex.util.texthelp
{
	/// <summary>
	/// The help of one command: the switches that name it, the prompt for its argument, and its
	/// help text.
	/// </summary>
	public interface ISingleCommandHelpProvider
	{
		/// <summary>True when the command is left out of the help.</summary>
		bool ISingleCommandHelpProvider_shouldSuppress();

		/// <summary>The prompt printed after the switches, or null when the command takes no argument.</summary>
		System.String ISingleCommandHelpProvider_getArgumentPrompt();

		System.String ISingleCommandHelpProvider_getHelpText();

		/// <summary>The switches that name the command.</summary>
		System.String[] ISingleCommandHelpProvider_getCommands();
	}
}
