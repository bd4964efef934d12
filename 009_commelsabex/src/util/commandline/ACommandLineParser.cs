using com.melsabex.wilyassert;

using com.melsabex.dotnetglue.java.lang;

using com.melsabex.util.texthelp;


namespace com.melsabex.util.commandline {
	
	/// <summary>
	/// CommandLineParser is an interface that defines the behavior of something
	/// that can parse a command line and tell the command line what its state is.
	/// </summary>
	public abstract class ACommandLineParser : ICommandLineParser, ISingleCommandHelpProvider {

		private string[] fCommandStrings;


		/// <summary>
		/// Main interface method to parse the command line and update the
		/// command line state.
		/// </summary>
		public abstract void ICommandLineParser_parseCommand(CommandLine commandLineState, string currentCommand);

		
		public ACommandLineParser (string singleCommandString) : this(new string[]{singleCommandString}) {
		}
		
		public ACommandLineParser (string[] commandStrings) {
			fCommandStrings = commandStrings;
		}
		
		/// <summary>
		/// Return the command strings that this command line paraser handles.
		/// +++-help+++ for instance is the one command string for a class that would handle the
		/// help on command line command.
		/// </summary>
		public virtual string[] ICommandLineParser_getCommandStrings() {
			return fCommandStrings;
		}

		/// <summary>
		/// A convenience routine to return true if one of my command strings
		/// matches the incoming command string. Ignores case, so it would return
		/// true if I had a command string of AnAlPha and the incoming command string
		/// was anAlPha.
		/// </summary>
		public virtual bool ICommandLineParser_matchesCommandString(string commandString) {
			// Matching ignores case. A null command array throws here.
			for (int i = 0; i < fCommandStrings.Length; i++)  {
				if (StringGlue.equalsIgnoreCase (commandString, fCommandStrings[i])) {
					return true;
				}
			}
			return false;
		}



		/// <summary>
		/// Return true if we should suppress this option from showing up in the help.
		/// This is useful for private command line options that are for debugging, for instance.
		/// </summary>
		public virtual bool ISingleCommandHelpProvider_shouldSuppress() {
			return false;
		}

		/// <summary>
		/// Return the argument prompt that this command line option uses or null if it has no
		/// command prompt
		/// </summary>
		public virtual string ISingleCommandHelpProvider_getArgumentPrompt() {
			return null;
		}

		public abstract  string ISingleCommandHelpProvider_getHelpText();

		/// <summary>
		/// Return all of the commands that this provider provides help on.
		/// </summary>
		public virtual string[] ISingleCommandHelpProvider_getCommands() {
			// The help commands are the same as the parse command strings.
			return ICommandLineParser_getCommandStrings();
		}
	}
}
