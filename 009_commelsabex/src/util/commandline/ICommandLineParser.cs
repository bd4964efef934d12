using com.melsabex.util.texthelp;

namespace com.melsabex.util.commandline
{
    /// <summary>Individual command line parser interface, keyed off a command string.</summary>
    public interface ICommandLineParser : ISingleCommandHelpProvider
    {
        /// <summary>
        /// One parser may answer to several command strings.
        /// </summary>
        string[] ICommandLineParser_getCommandStrings();

        bool ICommandLineParser_matchesCommandString(string commandString);

        void ICommandLineParser_parseCommand(CommandLine commandLineState, string currentCommand);
    }
}
