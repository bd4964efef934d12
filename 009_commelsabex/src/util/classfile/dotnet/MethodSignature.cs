/*
 * Represents a method's return and parameter types as slot signatures plus one interned text built
 * from them. The public constructors turn nothing, class names or a descriptor string into slot
 * signatures, and all of them end in the private constructor, which builds the text from each
 * slot's own signature string. Parsing a descriptor tracks bracket depth to find the top-level '('
 * and to split the parameter list at top-level commas. Equality and hashing compare only the built
 * text.
 */
using System;
using System.Collections.Generic;
using com.melsabex.util.text;

namespace com.melsabex.util.classfile.dotnet
{
	/// <summary>
	/// The return type and parameter types of a method. Its descriptor text is the return type
	/// followed by the parameter types in parentheses, separated by commas, each as a possibly
	/// assembly-qualified class name: "[mscorlib]System.Void([mscorlib]System.String,[mscorlib]System.Int32)".
	/// Commas and parentheses inside brackets, angle brackets or braces belong to the type.
	/// </summary>
	public class MethodSignature : IMethodSignature
	{
		private const char kStartParameterList = '(';

		private const char kEndParameterList = ')';

		private const char kParameterSeparator = ',';

		private readonly ISlotSignature fReturnSignature;

		private readonly ISlotSignature[] fParameterSignatures;

		/// <summary>
		/// Built in the constructor from the slot signatures, not copied from a parsed descriptor;
		/// Equals and GetHashCode use only this.
		/// </summary>
		private readonly string fSignatureString;

		/// <summary>A method that takes nothing and returns void.</summary>
		public MethodSignature() : this(SlotSignature.getVoidSignature(), new ISlotSignature[0])
		{
		}

		/// <summary>
		/// Each class name becomes a slot signature through SlotSignature, in a new array rather
		/// than the one passed in.
		/// </summary>
		public MethodSignature(IClassName returnType, IClassName[] parameterTypes) : this(SlotSignature.getSlotSignatureFromClassName(returnType), toSlotSignatures(parameterTypes))
		{
		}

		/// <summary>Parses a descriptor; throws InvalidMethodDescriptorException when it is malformed.</summary>
		public MethodSignature(string methodDescriptor) : this(parseReturnSignature(methodDescriptor), parseParameterSignatures(methodDescriptor))
		{
		}

		/// <summary>
		/// Example: a void return and String, Int32 parameters give the return string, '(', the two
		/// parameter strings joined by ',' and ')'; no parameters give the return string followed
		/// by "()".
		/// </summary>
		private MethodSignature(ISlotSignature returnSignature, ISlotSignature[] parameterSignatures)
		{
			fReturnSignature = returnSignature;
			fParameterSignatures = parameterSignatures;
			MelsabexStringBuilder sb = new MelsabexStringBuilder(returnSignature.getSignatureString());
			sb.append(kStartParameterList);
			for (int i = 0; i < parameterSignatures.Length; i++)
			{
				if (i > 0)
				{
					sb.append(kParameterSeparator);
				}
				sb.append(parameterSignatures[i].getSignatureString());
			}
			sb.append(kEndParameterList);
			fSignatureString = string.Intern(sb.ToString());
		}

		private static ISlotSignature[] toSlotSignatures(IClassName[] parameterTypes)
		{
			ISlotSignature[] result = new ISlotSignature[parameterTypes.Length];
			for (int i = 0; i < parameterTypes.Length; i++)
			{
				result[i] = SlotSignature.getSlotSignatureFromClassName(parameterTypes[i]);
			}
			return result;
		}

		/// <summary>The index of the '(' that opens the parameter list, outside any nested type text.</summary>
		private static int findParameterListStart(string descriptor)
		{
			if (descriptor == null || descriptor.Length == 0)
			{
				throw new InvalidMethodDescriptorException(new SimpleLocalizableMessage("Class_File_Method_Descriptor_Empty"), descriptor);
			}
			int depth = 0;
			for (int i = 0; i < descriptor.Length; i++)
			{
				char c = descriptor[i];
				// The depth check comes before nestingChange, so the opening '(' itself is never
				// counted. For "[mscorlib]System.Void([mscorlib]System.String)", '[' and ']' take
				// the depth to 1 and back to 0, and the '(' at index 21 is returned.
				if (c == kStartParameterList && depth == 0)
				{
					if (descriptor[descriptor.Length - 1] != kEndParameterList)
					{
						throw new InvalidMethodDescriptorException(new SimpleLocalizableMessage("Class_File_Method_Descriptor_Invalid_Parameter"), descriptor);
					}
					return i;
				}
				depth += nestingChange(c);
			}
			throw new InvalidMethodDescriptorException(new SimpleLocalizableMessage("Class_File_Method_Descriptor_Missing_Start_Parameter_List"), descriptor);
		}

		/// <summary>
		/// Openers add one to the depth and closers subtract one, so a '(' or ',' inside
		/// "&lt;...&gt;", "[...]", "{...}" or "(...)" isn't taken as structure.
		/// </summary>
		private static int nestingChange(char c)
		{
			switch (c)
			{
				case '[':
				case '<':
				case '{':
				case '(':
					return 1;
				case ']':
				case '>':
				case '}':
				case ')':
					return -1;
				default:
					return 0;
			}
		}

		private static ISlotSignature parseReturnSignature(string descriptor)
		{
			int start = findParameterListStart(descriptor);
			// Everything before the '(' is the return type, trimmed, so " X (" gives "X"; nothing
			// left throws.
			string returnType = descriptor.Substring(0, start).Trim();
			if (returnType.Length == 0)
			{
				throw new InvalidMethodDescriptorException(new SimpleLocalizableMessage("Class_File_Method_Descriptor_Missing_Return_Type"), descriptor);
			}
			try
			{
				return SlotSignature.getSlotSignatureFromPossiblyQualifiedClassNameString(returnType);
			}
			catch (ClassFileException e)
			{
				throw new InvalidMethodDescriptorException(e.Message, new SimpleLocalizableMessage("Class_File_Method_Descriptor_Invalid_Return_Type"), descriptor);
			}
		}

		private static ISlotSignature[] parseParameterSignatures(string descriptor)
		{
			int start = findParameterListStart(descriptor);
			// Drops the '(' and the ')' that findParameterListStart required as the last
			// character: for "V(A,B)" with start 1 this takes 6-1-2=3 characters, "A,B".
			string parameters = descriptor.Substring(start + 1, descriptor.Length - start - 2);
			List<ISlotSignature> result = new List<ISlotSignature>();
			// A blank list such as "V()" or "V( )" yields an empty array.
			if (parameters.Trim().Length == 0)
			{
				return result.ToArray();
			}
			int depth = 0;
			int parameterStart = 0;
			// Running one past the end adds the text after the last top-level comma as the final
			// parameter. For "A<B,C>,D" the comma inside "<>" is at depth 1, so "A<B,C>" stays
			// whole and "D" follows.
			for (int i = 0; i <= parameters.Length; i++)
			{
				if (i == parameters.Length || (parameters[i] == kParameterSeparator && depth == 0))
				{
					result.Add(parseParameter(parameters.Substring(parameterStart, i - parameterStart).Trim(), descriptor));
					parameterStart = i + 1;
				}
				else
				{
					depth += nestingChange(parameters[i]);
				}
			}
			return result.ToArray();
		}

		private static ISlotSignature parseParameter(string parameter, string descriptor)
		{
			// An empty piece comes from a leading, trailing or doubled comma, as in "V(A,,B)".
			if (parameter.Length == 0)
			{
				throw new InvalidMethodDescriptorException(new SimpleLocalizableMessage("Class_File_Method_Descriptor_Invalid_Parameter"), descriptor);
			}
			try
			{
				return SlotSignature.getSlotSignatureFromPossiblyQualifiedClassNameString(parameter);
			}
			catch (ClassFileException e)
			{
				throw new InvalidMethodDescriptorException(e.Message, new SimpleLocalizableMessage("Class_File_Method_Descriptor_Invalid_Parameter"), descriptor);
			}
		}

		public int getParameterCount()
		{
			return fParameterSignatures.Length;
		}

		public ISlotSignature getParameterSignatureByIndex(int index)
		{
			return fParameterSignatures[index];
		}

		public ISlotSignature getReturnSlotSignature()
		{
			return fReturnSignature;
		}

		public string getSignatureString()
		{
			return fSignatureString;
		}

		public override string ToString()
		{
			return fSignatureString;
		}

		public override bool Equals(object obj)
		{
			// Signatures built from class names and from a descriptor are equal when their slots
			// give the same text.
			return this == obj || (obj is MethodSignature && fSignatureString.Equals(((MethodSignature) obj).fSignatureString));
		}

		public override int GetHashCode()
		{
			return fSignatureString.GetHashCode();
		}
	}
}
