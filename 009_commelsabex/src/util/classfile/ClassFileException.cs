/*
 * Defines the root exception for class-name and descriptor errors, which carries a localizable
 * user message and optionally an internal message, along with two subclasses. It also holds static
 * matching helpers and two value types that pair a class name with a field or method name. The
 * matching helpers nest: a fully qualified name matches when both its class part and its member
 * part match. A member name matches when the names are equal and, if the pattern has a signature,
 * the signatures match too. Signatures are compared by return slot and then parameter by
 * parameter.
 */
namespace com.melsabex.util.classfile
{
	using System;

	using FormattedLocalizableMessage = com.melsabex.util.text.FormattedLocalizableMessage;
	using ALocalizableException = com.melsabex.util.text.ALocalizableException;
	using ILocalizableMessage = com.melsabex.util.text.ILocalizableMessage;
	using SimpleLocalizableMessage = com.melsabex.util.text.SimpleLocalizableMessage;
	
	/// <summary> Root class for class file related exceptions.
	/// </summary>
	public class ClassFileException : ALocalizableException
	{
		private const long serialVersionUID = 5127258489992526587L;

		public ClassFileException(ILocalizableMessage userMessage) : base(userMessage)
		{
			// nothing (just a constructor chainer)
		}

		public ClassFileException(String internalMessage, ILocalizableMessage userMessage) : base(internalMessage, userMessage)
		{
			// nothing (just a constructor chainer)
		}
	}
	
	/// <summary> Thrown when an invalid descriptor is encountered.</summary>
	public class ClassFileInvalidDescriptorException : ClassFileException
	{
		private const long serialVersionUID = 1087512231585473204L;
		private const String kInternalMessage = "An invalid descriptor was supplied";

		private String fDescriptor;
		
		/// <summary>
		/// The internal message is always the fixed text. The user message is built from the
		/// localization key, with the rejected descriptor as its argument, and the same descriptor
		/// is kept for getDescriptor.
		/// </summary>
		public ClassFileInvalidDescriptorException(String invalidDescriptor) : base(kInternalMessage, new FormattedLocalizableMessage("Class_File_Parsing_Invalid_Descriptor", invalidDescriptor))
		{
			fDescriptor = invalidDescriptor;
		}
		
		public virtual String getDescriptor()
		{
			return fDescriptor;
		}
	}


	/// <summary>Thrown when the end of the signature string has been reached and another 
	/// parameter was requested.
	/// </summary>
	public class ClassFileNoMoreParametersException : ClassFileException
	{
		private const long serialVersionUID = - 8299146935545095951L;
		private const String kInternalMessage = "There are no more parameters";

		/// <summary>
		/// No argument is needed, so the user message is the bare key with nothing formatted into
		/// it.
		/// </summary>
		public ClassFileNoMoreParametersException() : base(kInternalMessage, new SimpleLocalizableMessage("Class_File_Parsing_No_More_Parameters"))
		{
		}
	}

    /// <summary>Utilities for processing classfiles.
    /// </summary>
    public abstract class ClassFileUtilities
    {
        /// <summary>
        /// Every member is static. The private constructor, together with the abstract modifier,
        /// keeps the class from being instantiated.
        /// </summary>
        private ClassFileUtilities()
        {
            // Non-instantiable...
        }

        /// <summary>
        /// Container names get no special relaxation: a match is whatever that type's own Equals
        /// decides.
        /// </summary>
        public static bool looselyMatches(IContainerName pattern, IContainerName candidate)
        {
            return pattern.Equals(candidate);
        }


        /// <summary>
        /// Only the containers' simple names are compared, and then the package-and-name strings.
        /// Two classes whose containers differ in anything other than the simple name therefore
        /// still match if both parts agree.
        /// </summary>
        public static bool matchPartialAssemblyName(IClassName pattern, IClassName candidate)
        {
            String simplePatternAssemblyName = pattern.getContainerName().getSimpleName();
            String simpleCandidateAssemblyName = candidate.getContainerName().getSimpleName();

            if (!simplePatternAssemblyName.Equals(simpleCandidateAssemblyName))
            {
                return false;
            }

            return pattern.getPackageAndNameString().Equals(candidate
                    .getPackageAndNameString());
        }

        public static bool looselyMatches(IClassName pattern, IClassName candidate)
        {
            return pattern.looselyMatches(candidate);
        }

        /// <summary>
        /// A pattern with no signature matches every candidate of the same name, so a bare "Foo"
        /// matches every overload of Foo. When the pattern has a signature, the decision passes to
        /// the signature overload.
        /// </summary>
        public static bool looselyMatches(IMethodName pattern, IMethodName candidate)
        {
            if (pattern.getNameString().Equals(candidate.getNameString()))
            {

                if (!(pattern.hasSignature()))
                {
                    return true;
                }
                else
                {

                    return looselyMatches(pattern.getSignature(), candidate
                        .getSignature());
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// This follows the same rule as the method overload: the names must be equal, and the
        /// signature is checked only when the pattern has one.
        /// </summary>
        public static bool looselyMatches(IFieldName pattern, IFieldName candidate)
        {
            if (pattern.getNameString().Equals(candidate.getNameString()))
            {

                if (!(pattern.hasSignature()))
                {
                    return true;
                }
                else
                {

                    return looselyMatches(pattern.getSignature(), candidate
                        .getSignature());
                }
            }
            else
            {
                return false;
            }
        }


        /// <summary>
        /// Both halves must match, and the class half uses the pattern's own looselyMatches. The
        /// argument order is therefore significant, and swapping pattern and candidate can change
        /// the result.
        /// </summary>
        public static bool looselyMatches(FullyQualifiedFieldName pattern, FullyQualifiedFieldName candidate)
        {
            return looselyMatches(pattern.getClassName(), candidate.getClassName()) &&
                looselyMatches(pattern.getFieldName(), candidate.getFieldName());
        }


        public static bool looselyMatches(FullyQualifiedMethodName pattern,
                FullyQualifiedMethodName candidate)
        {

            return looselyMatches(pattern.getClassName(), candidate.getClassName()) &&
                looselyMatches(pattern.getMethodName(), candidate.getMethodName());
        }

        public static bool looselyMatches(ISlotSignature pattern, ISlotSignature candidate)
        {
            return pattern.looselyMatches(candidate);
        }

        /// <summary>
        /// A null on either side counts as no match. The parameter count is checked first as a
        /// cheap rejection; for example, a pattern (int, string) against a candidate (int) fails
        /// there before any slot is compared. After that the return slot is compared, then each
        /// index in order, and the first mismatch stops the loop.
        /// </summary>
        public static bool looselyMatches(IMethodSignature pattern, IMethodSignature candidate)
        {
            if (pattern == null || candidate == null)
            {
                return false;
            }

            if (pattern.getParameterCount() != candidate.getParameterCount())
            {
                return false;
            }

            if (!looselyMatches(pattern.getReturnSlotSignature(), candidate
                    .getReturnSlotSignature()))
            {
                return false;
            }

            for (int i = 0; i < pattern.getParameterCount(); i++)
            {
                if (!looselyMatches(pattern.getParameterSignatureByIndex(i), candidate
                        .getParameterSignatureByIndex(i)))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// This strips a leading bracketed container. For "[mscorlib]System.String", indexLeft is 0
        /// and indexRight is 10, so the result is "System.String". With no brackets both indexes
        /// are -1, and the input comes back unchanged.
        /// </summary>
        public static String filterForClasses(String fullClassName)
        {
            int indexLeft = 0;
            int indexRight = 0;
            String className = null;

            // Look for ContainerName and get rid of it if it exists.
            indexLeft = fullClassName.IndexOf("[", 0);
            indexRight = fullClassName.IndexOf("]", (indexLeft) + 1);

            if (indexRight > indexLeft && indexRight < fullClassName.Length)
            {

                className = fullClassName.Substring(indexRight + 1);

                // Remove the [..]
                fullClassName = className;
            }

            return fullClassName;
        }
    }

    /// <summary>
    /// Equality and the hash are both derived from the single "class.field" string. Two instances
    /// are therefore equal exactly when those strings are equal, which keeps Equals and GetHashCode
    /// consistent.
    /// </summary>
    public sealed class FullyQualifiedFieldName
    {
        public FullyQualifiedFieldName(IClassName className, IFieldName fieldName)
        {
            fClassName = className;
            fFieldName = fieldName;
        }

        public IClassName getClassName()
        {
            return fClassName;
        }

        public IFieldName getFieldName()
        {
            return fFieldName;
        }

        public String getFullyQualifiedNameString()
        {
            // The field name enters the string through its ToString, by way of concatenation. Its
            // text form is therefore what equality depends on.
            return fClassName.ToString() + "." + fFieldName;
        }

        public override String ToString()
        {
            return getFullyQualifiedNameString();
        }

        public override bool Equals(Object obj)
        {
            if (obj is FullyQualifiedFieldName)
            {
                FullyQualifiedFieldName other = (FullyQualifiedFieldName)obj;

                return getFullyQualifiedNameString().Equals(other
                        .getFullyQualifiedNameString());
            }
            else
            {

                return false;
            }
        }

        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }

        private IClassName fClassName;
        private IFieldName fFieldName;
    }

    /// <summary>
    /// Unlike the field variant, equality here compares the class and method components directly,
    /// and the hash is combined from their hashes. Consistency therefore depends on those component
    /// types pairing Equals with GetHashCode.
    /// </summary>
    public sealed class FullyQualifiedMethodName
    {
        private IClassName fClassName;
        private IMethodName fMethodName;

        public FullyQualifiedMethodName(IClassName className, IMethodName methodName)
        {
            fClassName = className;
            fMethodName = methodName;
        }

        public IClassName getClassName()
        {
            return fClassName;
        }

        public IMethodName getMethodName()
        {
            return fMethodName;
        }

        public String getFullyQualifiedNameString()
        {
            // This builds the text from the container-qualified class string and the method name
            // with its signature, so it differs from the field variant's class ToString.
            return fClassName.getContainerAndPackageAndNameString() + "."
                + fMethodName.getNameAndSignatureString();
        }

        public override String ToString()
        {
            return getFullyQualifiedNameString();
        }

        public override bool Equals(Object obj)
        {
            if (obj is FullyQualifiedMethodName)
            {
                FullyQualifiedMethodName ofmn = (FullyQualifiedMethodName)obj;

                return getClassName().Equals(ofmn.getClassName())
                    && getMethodName().Equals(ofmn.getMethodName());
            }
            else
            {
                return false;
            }
        }

        public override int GetHashCode()
        {
            // The hash starts from the seed 17 and folds in the class hash and then the method
            // hash, so the order of the two calls affects the value.
            int answer = 17;
            answer = HashCodeUtils.accumulateHashCode(answer, getClassName().GetHashCode());
            answer = HashCodeUtils.accumulateHashCode(answer, getMethodName().GetHashCode());
            return answer;
        }
    }
}
