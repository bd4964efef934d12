using System;
using com.melsabex.util.texthelp;
using com.melsabex.util.exception;
using com.melsabex.dotnetglue.java.io;
namespace com.melsabex.util.commandline {
	/// <summary> CommandLine can hold and process the arguments passed into CLR (CommandLineParserLoaderMain).
	/// CommandLine knows about various CommandLineParsers. Given a list of parsers and a command line,
	/// pull the "commands" from the command line and apply them to the parsers;
	///
	/// </summary>
	/// <seealso cref="ICommandLineParser">
	/// </seealso>
	/// <seealso cref="ParsingException">
	/// </seealso>
	public class CommandLine
	{
		/// <summary>
		/// Arguments are read strictly left to right; fNextIndex only moves forward, so a parser
		/// that consumes extra values shifts where the next command starts.
		/// </summary>
		private System.String[] fOriginalCommandLine;
		private int fNextIndex = 0;
		private System.String fCurrentString = null;
		private ICommandLineParser[] fParsers;
		
		/// <summary>
		/// Until setParsers is called the parser list is empty, so parse throws on the first
		/// argument and help prints nothing.
		/// </summary>
		public CommandLine(System.String[] commandLineStrings)
		{
			fOriginalCommandLine = commandLineStrings;
			fParsers = new ICommandLineParser[0];
		}
		
		public void  setParsers(ICommandLineParser[] parsers)
		{
			fParsers = parsers;
		}
		
		public System.String getCurrentCommand()
		{
			return fCurrentString;
		}
		
		/// <summary>
		/// Returns the next argument and advances past it; when none remain the index stays put and
		/// errorMessage is thrown as a ParsingException.
		/// </summary>
		public System.String consumeNextCommand(System.String errorMessage)
		{
			System.String nextStr = null;
			try
			{
				nextStr = fOriginalCommandLine[fNextIndex];
				fNextIndex++;
			}
			catch (System.Exception)
			{
				// Rethrown through the virtual hook so a subclass can change how failures are
				// reported; if it returns instead, null is returned and the index is unchanged.
				throwParsingException(errorMessage);
			}
			return nextStr;
		}
		public System.String consumeNextCommand()
		{
			return consumeNextCommand("Command line could not be parsed.");
		}
		
		private bool unparsedCommandsRemain()
		{
			return fNextIndex < fOriginalCommandLine.Length;
		}
		
		public virtual void  throwParsingException(System.String message)
		{
			throw new ParsingException(message);
		}
		
		/// <summary>
		/// Each loop pass consumes at least one argument, so parsing ends once the array is
		/// exhausted or a parser throws.
		/// </summary>
		public virtual void  parse()
		{
			while (unparsedCommandsRemain())
			{
				parseNextCommand();
			}
		}
		
		/// <summary>
		/// The first matching parser wins, so parser order decides which one handles a command two
		/// parsers both accept.
		/// </summary>
		private ICommandLineParser findMatchingParser(System.String command)
		{
			for (int i = 0; i < fParsers.Length; i++)
			{
				if (fParsers[i].ICommandLineParser_matchesCommandString(command))
				{
					return fParsers[i];
				}
			}
			throw new ParsingException("unexpected option: " + command);
		}
		
		private void  parseNextCommand()
		{
			System.String nextCommand = consumeNextCommand();
			ICommandLineParser parser = findMatchingParser(nextCommand);
			// The parser gets this CommandLine so it can call consumeNextCommand to read its own
			// values after the option.
			parser.ICommandLineParser_parseCommand(this, nextCommand);
		}
		
		
		public virtual void  iterateParserHelp(PrintWriterGlue output)
		{
			TextualHelpProvider helpProvider = new TextualHelpProvider(new ParserHelpListSupplier(this));
			helpProvider.printHelp(output);
			output.Flush();
		}
		private class ParserHelpListSupplier : com.melsabex.util.texthelp.IHelpProviderListSupplier
		{
			public ParserHelpListSupplier(CommandLine enclosingInstance)
			{
				InitBlock(enclosingInstance);
			}
			private void  InitBlock(CommandLine enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}
			private CommandLine enclosingInstance;
			public CommandLine Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}
			/// <summary>
			/// Copies the parsers into a new array, so help lists them in the same order they are
			/// matched.
			/// </summary>
			public virtual ISingleCommandHelpProvider[] ICommandListSupplier_getHelpProviders()
			{
				ISingleCommandHelpProvider[] tmp = new ISingleCommandHelpProvider[Enclosing_Instance.fParsers.Length];
				for (int i = 0; i < Enclosing_Instance.fParsers.Length; i++)
				{
					tmp[i] = Enclosing_Instance.fParsers[i];
				}
				return tmp;
			}
		}
	}
}
namespace com.melsabex.util.commandline {
	///<summary>This exception should be thrown for all those exceptions related to
	///parsing command lines (e.g. malformed command lines, unparseable
	///command line argument values - such as NaN for an integer value).
	///</summary>
	public class ParsingException:com.melsabex.util.exception.AChainingException
	{
		private const long serialVersionUID = 2177971717756813484L;
		public ParsingException()
		{
		}
		public ParsingException(System.String message):base(message)
		{
		}
		public ParsingException(System.String message, System.Exception ex):base(message, ex)
		{
		}
	}
}
