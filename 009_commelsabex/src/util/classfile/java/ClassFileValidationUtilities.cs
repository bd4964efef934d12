/*
 * Checks one identifier string against Java's identifier rules and throws
 * InvalidIdentifierException with a message key naming the rule it broke. The checks run in a
 * fixed order: empty, first character, remaining characters, the literals null, true and false,
 * then the keyword set. The first failing check decides the message. Character classes come from
 * .NET's Char methods, so any Unicode letter passes.
 */
using System;
using System.Collections.Generic;
using com.melsabex.util.text;

namespace com.melsabex.util.classfile.java
{
	/// <summary>
	/// Checks the names that directives give to tracers and flags against the Java language's
	/// rule for identifiers.
	/// </summary>
	public sealed class ClassFileValidationUtilities
	{
		/// <summary>
		/// Lookups are case-sensitive, so "Class" or "INT" is not treated as a keyword.
		/// </summary>
		private static readonly HashSet<string> sJavaLanguageKeywords = new HashSet<string>(new string[]
		{
			"abstract", "assert", "boolean", "break", "byte", "case", "catch", "char", "class", "const",
			"continue", "default", "do", "double", "else", "enum", "extends", "final", "finally", "float",
			"for", "goto", "if", "implements", "import", "instanceof", "int", "interface", "long", "native",
			"new", "package", "private", "protected", "public", "return", "short", "static", "strictfp", "super",
			"switch", "synchronized", "this", "throw", "throws", "transient", "try", "void", "volatile", "while"
		});

		private ClassFileValidationUtilities()
		{
		}

		/// <summary>
		/// Throws InvalidIdentifierException unless the name is a Java identifier: a letter, '_' or
		/// '$' followed by letters, digits, '_' or '$', and neither a keyword nor the literal null,
		/// true or false.
		/// </summary>
		public static void validateCoreJavaIdentifier(string identifier)
		{
			// Null must be tested before identifier[0] is read; null and "" share one message.
			if (identifier == null || identifier.Length == 0)
			{
				throw new InvalidIdentifierException(new SimpleLocalizableMessage("Class_File_Empty_Identifier"), identifier);
			}
			if (!isIdentifierStart(identifier[0]))
			{
				throw new InvalidIdentifierException(new FormattedLocalizableMessage("Class_File_Invalid_Identifier_Start", identifier), identifier);
			}
			// Index 0 was already held to the stricter start rule, so "a1$" passes while "1a"
			// failed above.
			for (int i = 1; i < identifier.Length; i++)
			{
				if (!isIdentifierPart(identifier[i]))
				{
					throw new InvalidIdentifierException(new FormattedLocalizableMessage("Class_File_Invalid_Identifier_Part", identifier), identifier);
				}
			}
			if (identifier.Equals("null"))
			{
				throw new InvalidIdentifierException(new SimpleLocalizableMessage("Class_File_Identifier_Is_Null_Literal"), identifier);
			}
			if (identifier.Equals("true") || identifier.Equals("false"))
			{
				throw new InvalidIdentifierException(new FormattedLocalizableMessage("Class_File_Identifier_Is_Boolean_Literal", identifier), identifier);
			}
			// Keywords are checked last: "int" fails here, "int2" or "Int" pass.
			if (sJavaLanguageKeywords.Contains(identifier))
			{
				throw new InvalidIdentifierException(new FormattedLocalizableMessage("Class_File_Identifier_Is_Java_Language_Keyword", identifier), identifier);
			}
		}

		private static bool isIdentifierStart(char c)
		{
			return Char.IsLetter(c) || c == '_' || c == '$';
		}

		private static bool isIdentifierPart(char c)
		{
			// Unlike the start rule, digits are allowed here.
			return Char.IsLetterOrDigit(c) || c == '_' || c == '$';
		}
	}
}
