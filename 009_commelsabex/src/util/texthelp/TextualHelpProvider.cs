using System.Text;
using com.melsabex.dotnetglue.java.io;
using com.melsabex.dotnetglue.java.util;

namespace com.melsabex.util.texthelp
{
    /// <summary> A generator class to print help messages to an output source.
    /// 
    /// </summary>
    public class TextualHelpProvider
    {
		/// <summary>
		/// Every command line starts with this indentation, and it counts toward the name column.
		/// </summary>
		private const System.String kIndentationString = "  ";
		
		/// <summary> Constant - how wide should the commands column be (how wide to indent help).</summary>
		private const int kDefaultNameLength = 25;
		
		/// <summary>Constant - how wide are lines.</summary>
		private const int kDefaultLineLength = 79;
		
		/// <summary> the command provider, from which we fetch info to print.
		/// 
		/// </summary>
		private IHelpProviderListSupplier fListSupplier;
		
		/// <summary> how wide is left indentation per commands.
		/// 
		/// </summary>
		private int fNameLength;
		
		/// <summary> hw wide are lines.
		/// 
		/// </summary>
		private int fLineLength;
		
		/// <summary> Build a Textual help provider from another provider.
		/// 
		/// </summary>
		/// <param name="fListSupplier">an IHelpProviderListSupplier from which
		/// information is obtained.
		/// </param>
		public TextualHelpProvider(IHelpProviderListSupplier listSupplier, int nameColumnWidth)
            : base()
		{
			fListSupplier = listSupplier;
            // Help text wraps at the line length minus this width, which is 79 - 25 = 54 by
            // default.
            fNameLength = nameColumnWidth;
			fLineLength = kDefaultLineLength;
		}
		
		/// <summary> Build a Textual help provider from another provider.
		/// 
		/// </summary>
		/// <param name="fListSupplier">an IHelpProviderListSupplier from which
		/// information is obtained.
		/// </param>
		public TextualHelpProvider(IHelpProviderListSupplier listSupplier):this(listSupplier, kDefaultNameLength)
		{
		}
		
		/// <summary> Produce a formatted help message to an output channel.
		/// 
		/// </summary>
		/// <param name="outputChannel">Where the output is to be printed.
		/// 
		/// </param>
		public virtual void printHelp(PrintWriterGlue outputChannel)
		{

			ISingleCommandHelpProvider[] commands = fListSupplier.ICommandListSupplier_getHelpProviders();
			for (int i = 0; i < commands.Length; i++)
			{
				printSingleHelp(outputChannel, commands[i]);
			}
		}
		
		private void printSingleHelp(PrintWriterGlue outputChannel, ISingleCommandHelpProvider provider)
		{
			if (!provider.ISingleCommandHelpProvider_shouldSuppress())
			{
				int strLen;
				
				// start by printing out the indentation, and all options
				
				strLen = printCommands(outputChannel, provider);

                // For example, indentation 2 plus " -h" 3 gives 5 characters, so 20 spaces of
                // padding reach column 25.
                if (strLen < fNameLength)
                {

                    // pad out the buffer with spaces so that help text is on the same line
                    outputChannel.Write(padString("", fNameLength - strLen));

                }
                else
                {
                    // spill onto next line
                    outputChannel.WriteLine();
					
                    // pad with fNameLength spaces
                    outputChannel.Write(padString("", fNameLength));
                }
				
				printHelpText(outputChannel, provider);
				
				// print out a newline, otherwise the next command will have no vertical separator.
				outputChannel.WriteLine();
			}
		}
		
		private int printCommands(PrintWriterGlue outputChannel, ISingleCommandHelpProvider provider)
		{
			System.String argumentPrompt = provider.ISingleCommandHelpProvider_getArgumentPrompt();
			
			// print tab
			outputChannel.Write(kIndentationString);
			
			// This count must equal the characters actually written, because the padding relies on
			// it.
			int totalStrLen = kIndentationString.Length;
			
			totalStrLen += printList(outputChannel, provider.ISingleCommandHelpProvider_getCommands());
			
			// intermediate token " "
			if (argumentPrompt != null)
			{
				outputChannel.Write(" ");
				totalStrLen++;
				
				outputChannel.Write(argumentPrompt);
				totalStrLen += argumentPrompt.Length;
			}
			
			return totalStrLen;
		}
		
		
		/// <summary> Prints out only the help text portion of a command.
		/// Do NOT use to commands and help text on the same line.
		/// 
		/// Use instead to print out multiple help texts, when navigating
		/// commands with a help switch.
		/// </summary>
		public virtual void printHelpText(PrintWriterGlue outputChannel, ISingleCommandHelpProvider provider)
		{
			if (!provider.ISingleCommandHelpProvider_shouldSuppress())
			{
                string text = provider.ISingleCommandHelpProvider_getHelpText();
                if (text == null)
                {
                    return ;
                }
                // Wraps to the space left after the name column.
                string[] parsedtext = StringUtils.wordWrap(text, this.fLineLength - this.fNameLength);
                for (int i = 0; i < parsedtext.Length; i++)
                {
                    // Continuation lines are indented to the name column to line up under the
                    // first line.
                    if (i > 0)
                    {
                        outputChannel.WriteLine();
                        outputChannel.Write(padString("", this.fNameLength));
                    }
                    outputChannel.Write(parsedtext[i]);
                }
			}
		}
		
		/// <summary> Returns a string made up of the spaces (as few as possible)
		/// needed to make source contain length characters.
		/// </summary>
		private System.String padString(System.String source, int length)
		{
			StringBuilder sb = new StringBuilder(length);

			sb.Append(source);

			// A null source counts as empty.
			int originalLen = (source == null)?0:source.Length;
			
			for (int i = originalLen; i < length; i++)
			{
				sb.Append(" ");
			}
			
			return sb.ToString();
		}
		
		/// <summary> Print a list of space delimited strings
		/// to an output buffer.
		/// 
		/// </summary>
		/// <returns> the number of characters that have been printed.
		/// </returns>
		private int printList(PrintWriterGlue output, System.String[] list)
		{
			int totalStrLen = 0;
				
			if (list != null)
			{
				for (int i = 0; i < list.Length; i++)
				{
					// Null entries are skipped and add nothing to the count.
					if (list[i] != null)
					{
						// intermediate token " "
						output.Write(" ");
						totalStrLen++;

						output.Write(list[i]);
						totalStrLen += list[i].Length;
					}
				}
			}

			return totalStrLen;
		}
	}
}
