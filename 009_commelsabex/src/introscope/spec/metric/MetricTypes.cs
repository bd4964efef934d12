namespace com.melsabex.introscope.spec.metric
{
	using CharSequenceGlue = com.melsabex.dotnetglue.java.lang.CharSequenceGlue;
	using ExternalizableGlue = com.melsabex.dotnetglue.java.io.ExternalizableGlue;
	using ObjectInputGlue = com.melsabex.dotnetglue.java.io.ObjectInputGlue;
	using ObjectOutputGlue = com.melsabex.dotnetglue.java.io.ObjectOutputGlue;
	using SerializableGlue = com.melsabex.dotnetglue.java.io.SerializableGlue;
	using CanonicalObjectPool = com.melsabex.util.adt.CanonicalObjectPool;

	/// <summary> This class contains all the possible metric types.
	/// </summary>
	
	public abstract class MetricTypes
	{
		/// <summary>
		/// Defined by referring to kUnknownType, which is declared after it; kUnknownType is a
		/// constant, so this holds 15 whatever the order of the static initializers.
		/// </summary>
		public static readonly int kBindLaterType = MetricTypes.kUnknownType;
		public const int kUnknownType = 15;
		public static readonly int kIntegerConstant = 17;
		// an Integer that has the property to fluctuate up and down,
		// like # of current connections
		public static readonly int kIntegerFluctuatingCounter = 257;
		public static readonly int kIntegerAggregatingFluctuatingCounter = 385;
		public static readonly int kIntegerMonotonicallyIncreasingCounter = 1048833;
		// normalized, 0-100
		public static readonly int kIntegerSaturation = 16385;
		
		public static readonly int kLongConstant = 18;
		
		// an Long that has the property to fluctuate up and down
		public static readonly int kLongFluctuatingCounter = 258;
		
		// an Long that has the property to increase over time like hit count, until
		// own wraps around, then start over, eg connectionsCreated
		public static readonly int kLongMonotonicallyIncreasingCounter = 1048834;
		public static readonly int kLongTimestamp = 2050;
		public static readonly int kLongTimestampConstant = 2066;
		
		public static readonly int kFloatCounter = 259;
		public static readonly int kFloatPercentage = 4099;
		
		public static readonly int kIntegerPercentage = 4097;
		public static readonly int kIntegerRate = 513;
		public static readonly int kIntegerDuration = 1025;
		
		public static readonly int kLongDuration = 1026;
		public static readonly int kLongIntervalCounter = 8194;
		
		public static readonly int kStringConstant = 21;
		public static readonly int kStringIndividualEvents = 4101;
		public static readonly int kStringCollating = 8197;
		/// <summary>
		/// Flag bits are ORed onto a base code. For example 8197 | 256 = 8453, and 4101 | 512 =
		/// 4613.
		/// </summary>
		public static readonly int kStringSystemLog = MetricTypes.kStringCollating | 256;
		public static readonly int kStringThrownException = MetricTypes.kStringIndividualEvents | 512;
		public static readonly int kStringCaughtException = MetricTypes.kStringIndividualEvents | 1024;
		
		public static readonly int kBooleanBaseType = 6;
		public static readonly int kStringBaseType = 5;
		public static readonly int kDoubleBaseType = 4;
		public static readonly int kDoNotAggregateType = 32;
		public static readonly int kTreatZeroCountAsHole = 64;
		
		/// <summary>
		/// Bit 28 (268435456) marks frontend variants, bit 29 (536870912) backend variants and bit
		/// 30 (1073741824) business-transaction variants. For example 1025 | 268435456 = 268436481.
		/// </summary>
		public static readonly int kFrontendIntegerDuration = MetricTypes.kIntegerDuration | 268435456;
		public static readonly int kFrontendLongIntervalCounter = MetricTypes.kLongIntervalCounter | 268435456;
		public static readonly int kFrontendIntegerFluctuatingCounter = MetricTypes.kIntegerFluctuatingCounter | 268435456;
		public static readonly int kFrontendIntegerAggregatingFluctuatingCounter = MetricTypes.kIntegerAggregatingFluctuatingCounter | 268435456;
		
		public static readonly int kBackendIntegerDuration = MetricTypes.kIntegerDuration | 536870912;
		public static readonly int kBackendLongIntervalCounter = MetricTypes.kLongIntervalCounter | 536870912;
		public static readonly int kBackendIntegerFluctuatingCounter = MetricTypes.kIntegerFluctuatingCounter | 536870912;
		public static readonly int kBackendIntegerAggregatingFluctuatingCounter = MetricTypes.kIntegerAggregatingFluctuatingCounter | 536870912;
		
		public static readonly int kBizTrxIntegerDuration = MetricTypes.kIntegerDuration | 1073741824;
		public static readonly int kBizTrxLongIntervalCounter = MetricTypes.kLongIntervalCounter | 1073741824;
		public static readonly int kBizTrxIntegerFluctuatingCounter = MetricTypes.kIntegerFluctuatingCounter | 1073741824;
		public static readonly int kBizTrxIntegerAggregatingFluctuatingCounter = MetricTypes.kIntegerAggregatingFluctuatingCounter | 1073741824;
		
		protected MetricTypes()
		{
		}
	}
	
	/// <summary>
	/// Builds regular-expression text for metric names. '|' separates segments and ':' separates
	/// the metric name.
	/// </summary>
	public class RegularExpressionBuilder
	{
		
		public const string kKleeneClosureString = "*";
		public const string kPositiveClosureString = "+";
		public const string kOrString = "|";
		private static readonly System.String kAllLegalCharactersExceptSeparatorsGroup = "[^|:]";
		private static readonly System.String kAllLegalCharactersWithSegmentSeparatorGroup = "[^:]";
		private static readonly System.String kAllLegalCharactersWithMetricSeparatorGroup = "[^|]";
		private const System.String kAllLegalCharactersWithBothSeparatorsGroup = ".";
		private const System.String kSpecialChars = "^$[]().?*{},+|&";
		
		/// <summary> Concatenates regex1 and regex2 with a Or between them
		/// 
		/// </summary>
		/// <param name="regex1">
		/// </param>
		/// <param name="regex2">
		/// </param>
		/// <returns> a builder containing the concatenated Regular Expressions
		/// </returns>
		public static RegularExpressionBuilder or(System.String regex1, System.String regex2)
		{
			// Each operand is wrapped in a group, so or("a","b") gives "(a)|(b)". An empty array
			// gives an empty expression.
			return or(new System.String[]{regex1, regex2});
		}
		
		/// <summary> Concatenates the Regular Expressions with a Or separating them
		/// 
		/// </summary>
		/// <param name="regExp">
		/// </param>
		/// <returns> a builder containing the concatenated Regular Expressions
		/// </returns>
		public static RegularExpressionBuilder or(System.String[] regExp)
		{
			RegularExpressionBuilder result = new RegularExpressionBuilder();
			for (int i = 0; i < regExp.Length; i++)
			{
				if (i > 0)
				{
					result.append(kOrString);
				}
				result.append("(");
				result.append(regExp[i]);
				result.append(")");
			}
			return result;
		}
		
		private System.Text.StringBuilder fBuffer;
		
		/// <summary> Default constructor
		/// 
		/// </summary>
		public RegularExpressionBuilder()
		{
			fBuffer = new System.Text.StringBuilder();
		}
		
		/// <summary> Creates a Regular Expression builder initialized with a Regular Expression (usually an empty String).
		/// 
		/// </summary>
		/// <param name="initialRegExp">
		/// </param>
		public RegularExpressionBuilder(System.String initialRegExp)
					: this()
		{
			append(initialRegExp);
		}
		
		/// <summary> Appends a string to the Regular Expression buffer
		/// 
		/// </summary>
		/// <param name="text">
		/// </param>
		public virtual void  append(System.String text)
		{
			fBuffer.Append(text);
		}
		
		/// <summary> Return the contents of the internal buffer
		/// 
		/// </summary>
		/// <returns>
		/// </returns>
		public override System.String ToString()
		{
			return fBuffer.ToString();
		}
		
		/// <summary> Appends the chars that represent the separator
		/// 
		/// </summary>
		public virtual void  appendSegmentSeparator()
		{
			// The bar is escaped so it matches a literal segment separator rather than acting as
			// alternation.
			append("\\");
			append("|");
		}
		
		/// <summary> Appends the chars that represent the metric name separator
		/// 
		/// </summary>
		public virtual void  appendMetricSeparator()
		{
			append(":");
		}
		
		// various utilities to enable the caller to not have to use special
		// characters.
		
		/// <summary> Appends a Kleene closure expression to the Regular Expression
		/// 
		/// </summary>
		/// <param name="text">
		/// </param>
		public virtual void  appendKleeneClosure(System.String text)
		{
			append("(");
			append(text);
			// The closure applies to the whole appended text because it sits inside the group:
			// "ab" becomes "(ab*)", so the star binds to 'b' only.
			append(kKleeneClosureString);
			append(")");
		}
		
		/// <summary> Appends a positive closure expression to the Regular Expression
		/// 
		/// </summary>
		/// <param name="text">
		/// </param>
		public virtual void  appendPositiveClosure(System.String text)
		{
			append("(");
			append(text);
			append(kPositiveClosureString);
			append(")");
		}
		
		/// <summary> Gets the characters that can appear in the name of a metric, but
		/// excludes the separators for segmentation, which are '\|','\:'
		/// 
		/// </summary>
		/// <returns>
		/// </returns>
		public static System.String getAllLegalCharactersNoSeparatorsExpression()
		{
			return kAllLegalCharactersExceptSeparatorsGroup;
		}
		
		/// <summary> Gets the characters that can appear in the name of a metric, but
		/// excludes the metric name separator, which is '\:'
		/// 
		/// </summary>
		/// <returns>
		/// </returns>
		public static System.String getAllLegalCharactersWithSegmentSeparatorExpression()
		{
			return kAllLegalCharactersWithSegmentSeparatorGroup;
		}
		
		/// <summary> Gets the characters that can appear in the name of a metric, but
		/// excludes the segmentation separator, which is '\|'
		/// 
		/// </summary>
		/// <returns>
		/// </returns>
		public static System.String getAllLegalCharactersWithMetricSeparatorExpression()
		{
			return kAllLegalCharactersWithMetricSeparatorGroup;
		}
		
		/// <summary> Gets the expression that includes all possible characters, including
		/// the special ones '\|' and '\:'
		/// 
		/// </summary>
		/// <returns>
		/// </returns>
		public static System.String getAllLegalCharactersIncludingSeparatorsExpression()
		{
			return kAllLegalCharactersWithBothSeparatorsGroup;
		}
		
		/// <summary> Gets the expression that includes all possible characters, including
		/// the special ones '\|', and '\:'
		/// 
		/// </summary>
		/// <returns>
		/// </returns>
		public static System.String getAllLegalCharactersExpression()
		{
			return kAllLegalCharactersWithBothSeparatorsGroup;
		}
		
		/// <summary> Gets an Expression that will match anything
		/// 
		/// </summary>
		/// <returns>
		/// </returns>
		public static System.String getMatchAny()
		{
			return "(.*)";
		}
		
		/// <summary> Gets an Expression that will match nothing at all (empty string)
		/// 
		/// </summary>
		/// <returns>
		/// </returns>
		public static System.String getMatchNone()
		{
			// The empty pattern matches the empty string at every position, so it only matches
			// nothing when the whole input is required to match.
			return "";
		}
		
		// Use this only when you need to convert clear text into a regexp
		// You cannot use this on a regexp after the regexp has been created
		/// <param name="input">
		/// </param>
		public virtual void  appendConvertingEscapeSequences(System.String input)
		{
			System.String result = convertClearTextToRegExp(input);
			append(result);
		}

		// Use this method when you have to dynamically create a regular expression
		// where you know part of the regexp must be taken literally and not as a
		// regexp
		// (e.g., using a LayoutTemplate to dynamically match).
		// For example, matching .* means anything, \. means .
		public static System.String convertClearTextToRegExp(System.String clearText)
		{
			// Only the characters listed in requiresEscape get a backslash. For example "a.b|c"
			// becomes "a\.b\|c".
			System.Text.StringBuilder answerBuf = new System.Text.StringBuilder();
			
			int count = clearText.Length;
			for (int i = 0; i < count; i++)
			{
				char c = clearText[i];
				// escape any chars that need to be escaped
				if (requiresEscape(c))
				{
					// if char is special, add the backslash
					answerBuf.Append("\\");
				}
				answerBuf.Append(c);
			}
			return answerBuf.ToString();
		}
		
		private static bool requiresEscape(char inputCharacter)
		{
			switch (inputCharacter)
			{
				
				case '$': 
				case '&': 
				case '(': 
				case ')': 
				case '*': 
				case '+': 
				// '-' is escaped too, although it is not in kSpecialChars.
				case '-': 
				case '.': 
				case '?': 
				case '[': 
				case '\\': 
				case ']': 
				case '^': 
				case '{': 
				case '|': 
				case '}': 
					return true;
				
				
				default: 
					return false;
				
			}
		}
	}
	
	/// <summary> This class enables you to parse a String along one type of segmentation. 
	/// Once you know the details about the segments in which you are interested,
	/// then you create a StringParser instance. This enables you to get fast
	/// access to the segments without having to incur the overhead of parsing each
	/// time, or using a StringTokenizer.
	/// 
	/// To save space in storage and transmission of StringParser s, this class is
	/// Serializable and will be serialized/deserialized as the String that was
	/// parsed to create the StringParser.
	/// </summary>
	public class StringParser:ExternalizableGlue, SerializableGlue, CharSequenceGlue
	{
		/// <summary>
		/// Parsed once into segments so they can be read repeatedly without scanning the text
		/// again. Serialized as separator plus the joined string.
		/// </summary>
		private const long serialVersionUID = 6302697429361907728L;
		
		private static readonly System.String[] kEmptyStringArray = new System.String[0];
		
		/// <summary>
		/// The hash of an empty string, so a parser built from null or "" hashes the same as one
		/// built from an empty array.
		/// </summary>
		private static readonly int kEmptyStringHashCode = (new System.Text.StringBuilder()).ToString().GetHashCode();
		
		private char fSeparator;
		private System.String[] fSegments;
		private int fHashCode; // hash code is the one from the entire string
		
		/// <summary> This creates a StringParser object out of the String, split up by the
		/// segmenter.
		/// </summary>
		public StringParser(char separator, System.String entireString)
		{
			initializeFromString(separator, entireString);
		}

		public StringParser(char separator, System.String[] segments)
		{
			initializeFromStringArray(separator, segments, 0, segments.Length);
		}

		/// <summary> Constructor lets you create the StringParser from an array that
		/// contains all the segments that you want it to parse.
		/// </summary>
		public StringParser(char separator, System.String[] segments, int startIndex, int count)
		{
			initializeFromStringArray(separator, segments, startIndex, count);
		}

		public StringParser()
		{
		}

		/// <summary> Returns the entire String as had been passed in the constructor.</summary>
		public virtual System.String getEntireString(System.Text.StringBuilder b = null)
		{
			if (b == null)
				b = new System.Text.StringBuilder(256);
			// A supplied builder is cleared first, so any earlier contents are lost.
			b.Length = 0;
			buildEntireString(b);
			return b.ToString();
		}
		
		public void  buildEntireString(System.Text.StringBuilder b)
		{
			for (int counter = 0; counter < fSegments.Length; counter++)
			{
				if (counter > 0)
				{
					b.Append(fSeparator);
				}
				b.Append(fSegments[counter]);
			}
		}
		
		/// <summary> Returns the requested segment of the original String.</summary>
		public virtual System.String getSegment(int index)
		{
			return fSegments[index];
		}
		
		/// <summary> Returns the number of segments contained within the original String.</summary>
		public virtual int getSegmentCount()
		{
			return fSegments.Length;
		}

		public virtual bool isEmpty()
		{
			return (fSegments.Length == 0);
		}
		
		/// <returns> The first <= n segments of the array - inclusive
		/// </returns>
		public virtual System.String getPrefixIncludingSegmentN(int n)
		{
			// n is inclusive. With segments a|b|c, n=1 gives "a|b" and n=3 throws.
			if (n >= getSegmentCount())
				throw new System.IndexOutOfRangeException(n + " >= " + getSegmentCount());
			System.Text.StringBuilder b = new System.Text.StringBuilder();
			for (int counter = 0; counter <= n; counter++)
			{
				if (counter != 0)
				{
					b.Append(fSeparator);
				}
				b.Append(getSegment(counter));
			}
			return b.ToString();
		}
		
		/// <returns> The array completely with the first start segments removed
		/// </returns>
		public virtual System.String getSubSegment(int start)
		{
			// start equal to the segment count is allowed and gives "".
			if (start > getSegmentCount())
				throw new System.IndexOutOfRangeException(start + " > " + getSegmentCount());
			System.Text.StringBuilder b = new System.Text.StringBuilder();
			for (int i = getSegmentCount(), counter = start; counter < i; counter++)
			{
				if (counter != start)
				{
					b.Append(fSeparator);
				}
				b.Append(getSegment(counter));
			}
			return b.ToString();
		}
		
		/// <summary>
		/// <pre>
		/// example | a | b | c
		/// getSuffixStartingWithSegmentN (1) returns "b|c"
		/// getSuffixStartingWithSegmentN (0) returns "a|b|c"
		/// getSuffixStartingWithSegmentN (3) returns ""
		/// getSuffixStartingWithSegmentN (4) throws IndexOutOfRangeException
		/// </pre>
		/// 
		/// </summary>
		public virtual System.String getSuffixStartingWithSegmentN(int n)
		{
			if (n > getSegmentCount())
				throw new System.IndexOutOfRangeException(n + " > " + getSegmentCount());
			System.Text.StringBuilder b = new System.Text.StringBuilder();
			for (int counter = n; counter < getSegmentCount(); counter++)
			{
				if (counter != n)
				{
					b.Append(fSeparator);
				}
				b.Append(getSegment(counter));
			}
			return b.ToString();
		}
		
		private void  initializeFromString(char separator, System.String entireString)
		{
			fSeparator = separator;
			// Null and "" both give zero segments, but a single separator "|" gives two empty
			// segments.
			if ((entireString == null) || (entireString.Length == 0))
			{
				fHashCode = StringParser.kEmptyStringHashCode;
				fSegments = StringParser.kEmptyStringArray;
				return ;
			}
			
			// use own parsing, because StringTokenizer won't let you
			// find empty strings if more than one separator exist in an area.
			System.Collections.ArrayList segmentList = new System.Collections.ArrayList(32);
			// counter marks the start of the current segment.
			int counter = 0;
			
			int i;
			for (i = 0; i < entireString.Length; i++)
			{
				// Get the indicated character
				char currentCharacter = entireString[i];
				// Add string to array when we find a separator character
				if (currentCharacter == separator)
				{
					// Canonicalize the string in the pool and reuse it
					System.String oneSegment = entireString.Substring(counter, i - counter);
					// Empty segments between adjacent separators are kept. For example "a||b"
					// gives "a", "", "b".
					segmentList.Add(CanonicalObjectPool.getCanonicalString(oneSegment));
					// Make sure to skip over the separator
					counter = i + 1;
				}
			}
			// We're at the end of the string and this is really the last 
			//      segment -- so do add it.
			System.String oneSegmentLast = entireString.Substring(counter, i - counter);
			// The tail after the last separator is always added, so "a|" ends with an empty
			// segment.
			segmentList.Add(CanonicalObjectPool.getCanonicalString(oneSegmentLast));
			
			fSegments = (System.String[]) segmentList.ToArray(typeof(System.String));

			// Hashing the whole string makes this match a parser built from the same segments,
			// since both hash the joined text.
			fHashCode = entireString.GetHashCode();
		}

		private void  initializeFromStringArray(char separator, System.String[] segments, int startIndex, int count)
		{
			fSeparator = separator;
			fSegments = new System.String[count];
			System.Text.StringBuilder builder = new System.Text.StringBuilder();
			for (int i = 0; i < count; i++)
			{
				// Canonicalize the strings in the segments for runtime efficiency
				fSegments[i] = CanonicalObjectPool.getCanonicalString(segments[startIndex++]);
				if (i != 0)
				{
					builder.Append(separator);
				}
				builder.Append(fSegments[i]);
			}
			fHashCode = builder.ToString().GetHashCode();
		}

		public override System.String ToString()
		{
			return (getEntireString(null));
		}
		
		/// <summary> Returns the hash code of the entire string
		/// 
		/// </summary>
		public override int GetHashCode()
		{
			return fHashCode;
		}

		/// <summary> Returns true if other o is a StringParser and that other string parser is
		/// equal, according to SupportClass static Array Equals method, to this
		/// one. In other words, the separators must be the same, and the segments
		/// must be the same.
		/// </summary>
		public override bool Equals(System.Object o)
		{
			if (!(o is StringParser))
			{
				return false;
			}
			// Equality compares segments and separator, while the hash covers only the joined
			// text. Parsers that differ only in separator can share a hash but are not equal.
			return SupportClass.ArraySupport.Equals(fSegments, ((StringParser) o).fSegments) && (((StringParser) o).fSeparator == fSeparator);
		}

		// SerializableWrapper Methods
		/// <summary> Store this StringParser as the character and the entire string, which
		/// will reparse it on the other side.
		/// </summary>
		public virtual void  writeExternal(ObjectOutputGlue out_Renamed)
		{
			out_Renamed.writeChar(fSeparator);
			out_Renamed.writeObject(getEntireString(null));
		}
		
		public virtual void  readExternal(ObjectInputGlue in_Renamed)
		{
			initializeFromString(in_Renamed.readChar(), (System.String) in_Renamed.readObject());
		}
		
		public virtual void  readExternal(ObjectInputGlue in_Renamed, sbyte b)
		{
			// The separator arrives as a signed byte and is cast to char, so only single-byte
			// separators survive this form.
			initializeFromString((char) b, (System.String) in_Renamed.readObject());
		}
		
		public virtual void  smartWriteExternal(ObjectOutputGlue out_Renamed)
		{
			writeExternal(out_Renamed);
		}
		
		public virtual char charAt(int pIndex)
		{
			// The index walks through segment lengths, plus one for each separator between them.
			// For example, in "ab|c" index 2 returns '|' and index 3 returns 'c'.
			int index = pIndex;
			for (int i = 0; i < this.fSegments.Length; i++)
			{
				if (index >= this.fSegments[i].Length)
				{
					index -= this.fSegments[i].Length;
				}
				else
				{
					return this.fSegments[i][index];
				}
				if (index == 0)
				{
					return (fSeparator);
				}
				index--;
			}
			
			throw new System.IndexOutOfRangeException("Index " + pIndex + " out of bounds with StringParser len " + getEntireString(null).Length);
		}
		
		public virtual int length()
		{
			// Counts segment lengths plus one separator for each segment after the first, which
			// equals the joined string's length.
			int count = 0;
			for (int i = 0; i < this.fSegments.Length; i++)
			{
				count += this.fSegments[i].Length;
				if (i > 0)
				{
					count++;
				}
			}
			return count;
		}
		
		public virtual CharSequenceGlue subSequence(int start, int end)
		{
			// The substring is parsed again with the same separator, so the result may have a
			// different number of segments.
			return new StringParser(fSeparator, getEntireString(null).Substring(start, (end) - (start)));
		}
		
		public static StringParser smartReadExternalESEStringParser(ObjectInputGlue in_Renamed)
		{
			StringParser esp = new StringParser();
			esp.readExternal(in_Renamed);
			return esp;
		}
	}
}
