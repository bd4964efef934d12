using System.Text;
using System;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.util.properties;
namespace com.melsabex.util {
	
	/// <summary>
	/// Utility to obtain a value from a property
	/// </summary>
	public class PropertySubstitutionStringParser {
		private const char ESCAPE = '\\';
		private const char JAVA_PROPERTY = '$';
		private const char OPEN_BRACE = '{';
		private const char CLOSE_BRACE = '}';
		
		private System.Text.StringBuilder buffer;
		private int currentIndex;
		private string inputString;
		private bool isEscape;
		private bool acceptEscape;
		private IndexedProperties agentProps;
		
		/// <summary>
		/// Constructor which takes input string and provide property substitution
		/// </summary>
		/// <param name="inputString"></param>
		public PropertySubstitutionStringParser(string inputString) {
			this.buffer = new System.Text.StringBuilder();
			
			this.inputString = inputString;
			this.currentIndex = 0;
			this.isEscape = false;
			
			// The whole input is parsed here, so a bad or unknown property makes the constructor
			// throw.
			while (this.currentIndex < this.inputString.Length)
				this.parseNextChar();
		}
		
		/// <summary>
		/// Constructor which also looks up agent properties
		/// </summary>
		/// <param name="inputString"></param>
		/// <param name="props"></param>
		public PropertySubstitutionStringParser(string inputString, IndexedProperties props) {
			this.buffer = new System.Text.StringBuilder();
			
			this.inputString = inputString;
			this.currentIndex = 0;
			this.isEscape = false;
			this.agentProps = props;

			
			while (this.currentIndex < this.inputString.Length)
				this.parseNextChar();
		}
		
		/// <summary>
		/// Constructor which also looks up agent properties and may keep escape characters
		/// </summary>
		/// <param name="inputString"></param>
		/// <param name="props"></param>
		/// <param name="acceptEscape"></param>
		public PropertySubstitutionStringParser(string inputString, IndexedProperties props, bool acceptEscape) {
			this.buffer = new System.Text.StringBuilder();
			
			this.inputString = inputString;
			this.currentIndex = 0;
			this.isEscape = false;
			this.agentProps = props;
			this.acceptEscape = acceptEscape;
			
			while (this.currentIndex < this.inputString.Length)
				this.parseNextChar();
		}
		
		/// <summary>
		/// Identifying and updating the next character
		/// </summary>
		private void  parseNextChar() {
			
			char c = this.currentChar();
			
			// A dollar after an escape is literal; an unescaped one must begin ${...}.
			if ((c == JAVA_PROPERTY) && (!this.isEscape)) {
				this.processProperty();
			}
			else {
				if ((c == ESCAPE) && (!this.isEscape)) {
					if (acceptEscape) {
						this.buffer.Append(c);
					}
					else {
						this.isEscape = true;
					}
				}
				else {
					// Any copied character ends the escape, so only the single character after a
					// backslash is affected.
					this.isEscape = false;
					this.buffer.Append(c);
				}
				this.currentIndex++;
			}
		}

        /// <summary>
        /// Replacing the property with its value
        /// </summary>
        /// <exception cref="System.ArgumentException"/>
        /// <exception cref="PropertyNotFoundException"/>
        private void processProperty() {
			
			var name = new System.Text.StringBuilder(20);
			this.currentIndex++; // dollar skip
			if (this.currentIndex >= this.inputString.Length)
			{
				throw new System.ArgumentException("Expected '" + OPEN_BRACE + "' after '" + JAVA_PROPERTY + "' in " + inputString);
			}
			char c = this.currentChar();
			
			if (c != OPEN_BRACE)
			{
				throw new System.ArgumentException("Expected '" + OPEN_BRACE + "' after '" + JAVA_PROPERTY + "' in " + inputString);
			}
			
			while (true)
			{
				this.currentIndex++;
				
				if (this.currentIndex >= this.inputString.Length)
				{
					throw new System.ArgumentException("Expected '" + CLOSE_BRACE + "' in " + this.inputString);
				}
				
				c = this.currentChar();
				
				if (c == CLOSE_BRACE)
					break;
				
				if (c == OPEN_BRACE)
				{
					throw new System.ArgumentException("Nested '" + OPEN_BRACE + "' unsupported in " + this.inputString);
				}
				name.Append(c);
			}
			
			this.currentIndex++; // close brace skip
			
			// retrieve the property value
			string replacement = SystemGlue.getProperty(name.ToString());
			
			// System properties take precedence over agent properties with the same name.
			if (replacement == null && agentProps != null){
				replacement = agentProps.getProperty(name.ToString());
			}
			
			// if its neither a .net property nor a agent property, throw an error 
			if (replacement == null)
			{
				throw new PropertyNotFoundException(name);
			}
			
			this.buffer.Append(replacement);

		}
		
		/// <summary>
		/// Current character
		/// </summary>
		/// <returns></returns>
		private char currentChar() {
			return this.inputString[this.currentIndex];
		}
		
		/// <summary>
		/// Buffer to string
		/// </summary>
		/// <returns></returns>
		public override string ToString() {
			return this.buffer.ToString();
		}
		
		/// <summary>
		/// Return the substituited string
		/// </summary>
		/// <returns></returns>
		public virtual string getPropertySubstitutedString() {
			return this.buffer.ToString();
		}
		
		/// <summary>
		/// Main method to check the parser
		/// </summary>
		/// <param name="args"></param>
		[STAThread]
		public static void  Main(System.String[] args) {
			for (int i = 0; i < args.Length; i++)
			{
				PropertySubstitutionStringParser parser = new PropertySubstitutionStringParser(args[i]);
				System.Console.Out.WriteLine(args[i] + " ==> " + parser.ToString());
			}
		}
	}
}
