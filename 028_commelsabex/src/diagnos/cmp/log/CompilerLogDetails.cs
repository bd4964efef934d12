/*
 * Holds the diagnostic record for one class or method during instrumentation. The record has a
 * class name, an optional method name, a message, a creation timestamp, an int skip cause, and
 * optional detail values that say which directive or matcher caused a skip. Instances are built
 * only within this assembly, by CompilerLogDetailsSession or by logImmediately. They are filled
 * through the setters and then passed to ICompilerLog_logDetails. getDetails turns the non-null
 * detail fields into a label-to-value map, and getDetailsString formats the three core fields as
 * text.
 */
using System;
using System.Text;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.util.classfile;

namespace com.melsabex.diagnos.cmp.log
{
	public class CompilerLogDetails
	{
		/// <summary>
		/// Texts used as the generic message; CompilerLogDetailsSession uses
		/// kNormalMessageForModeledClassAndMethod when the caller gives no message.
		/// </summary>
		public const System.String kNormalMessageForClass = "Normal Processing class";
		public const System.String kNormalMessageForModeledClass = "Normal Processing Modelled Class";
		public const System.String kNormalMessageForModeledClassAndMethod = "Normal Processing Modelled Class and Modelled Method";
		public const System.String kNormalMessageForMatchingClass = "Normal Processing class";
		public const System.String kNormalMessageForModeledMethod = "Normal Processing Modelled Method";
		public const System.String kSkippingBootstrapClass = "Skipping bootstrap class";
		public const System.String kSkippingEmptyNameClass = "Skipping class with null name";
		/// <summary>
		/// Appended after every field in getDetailsString, so each field ends up on its own line.
		/// </summary>
		private const System.String kReturn = "\n";
		
		// skip reasons and details
		public const int kNoSkip = 0x0;
		/// <summary>
		/// Skip cause values stored by setSkipCause. Any value above kNoSkip makes isSkip return
		/// true.
		/// </summary>
		public const int kSkipClasses = 0x01;
		public const int kSkipFilterForClasses = 0x02;
		public const int kSkipContainer = 0x04;
		public const int kSkipContainerPrefix = 0x08;
		public const int kSkipPackage = 0x10;
		public const int kSkipFilterForClassPackage = 0x20;
		public const int kSkipPackagePrefix = 0x40;
		public const int kSkipAllClassMatcher = 0x80;
		public const int kSkipAnnotationClassMatcher = 0x100;
		public const System.String kCommentAnnotationClassMatcher = "DGAnnotationClassMatcher detected the annotation name as annotation in the modelled class";
		public const int kSkipCorbaClassMatcher = 0x200;
		public const int kSkipExactClassMatcher = 0x400;
		public const int kSkipGlobClassMatcher = 0x800;
		public const int kSkipInheritedClassMatcher = 0x1000;
		public const int kSkipMethodAllExceptContructorMatches = 0x2000;
		public const int kSkipAnnotationMethosMatcher = 0x4000;
		public const int kSkipComplexMethodMatcher = 0x8000;
		public const int kSkipInstanceContructorMatcher = 0x10000;
		public const int kSkipNamedMethodMatcher = 0x20000;
		public const int kSkipRemoteMethodMatcher = 0x40000;
		public const int kSkipBootstrapClass = 0x800C8;
		public const int kSkipStaticMethodMatcher = 0x100000;
		
		private System.String fGenericMessage;
		/// <summary>
		/// Taken from the local clock when the instance is built, so for the two static shared
		/// instances it is the time the type was initialized.
		/// </summary>
		private System.DateTime fCreationTime;
		private System.String fClassName;
		private System.String fMethodName;
		/// <summary>
		/// Stays kNoSkip until setSkipCause is called.
		/// </summary>
		private int fSkipCause;
		// skip details
		private System.String fNormalizedClassName;
		private System.String fContainerName;
		private System.String fContainerPrefix;
		private System.String fClassPackage;
		/// <summary>
		/// These three are per-instance values set through setFilterForClasses,
		/// setFilterForClassPackage and setPackagePrefix, and are reported by getDetails when
		/// non-null.
		/// </summary>
		private System.String kFilterForClasses;
		private System.String kFilterForClassPackage;
		private System.String kPackagePrefix;
		private BooleanGlue fCheckClass;
		private System.String fAnnotationClassName;
		private System.String fComment;
		private System.String fCorbaName;
		private IClassName fExactMatchPattern;
		private IClassName fInheritedClassName;
		private IMethodName fMethodMatchName;
		
		// singleton instances:
		// * this object has no information (must be handled on decorator logger)
		public static readonly CompilerLogDetails kNullLogDetails = new CompilerLogDetails();
		// * this object ignore details and log none
		public static readonly CompilerLogDetails kSinkLogDetails = new CompilerLogDetails();
		
		/// <summary>
		/// Both other constructors chain here, so every instance gets a creation time and starts
		/// with kNoSkip.
		/// </summary>
		internal CompilerLogDetails()
		{
			fCreationTime = System.DateTime.Now;
			fSkipCause = kNoSkip;
		}
		
		internal CompilerLogDetails(System.String className, System.String message):this()
		{
			fClassName = className;
			fGenericMessage = message;
		}
		
		/// <summary>
		/// Chains through the two-argument constructor, so the class name, message, time and skip
		/// cause are all set before the method name.
		/// </summary>
		internal CompilerLogDetails(System.String className, System.String methodName, System.String message):this(className, message)
		{
			fMethodName = methodName;
		}
		
		/// <summary>
		/// Returns the shared kNullLogDetails, the same object endSession returns when no session
		/// was open; callers can detect it by reference comparison.
		/// </summary>
		public static CompilerLogDetails getNullObject()
		{
			return kNullLogDetails;
		}
		
		/// <summary>
		/// Null fields append nothing after their label. For example, class "a.B" with no method
		/// and message "m" gives "fClassName: a.B\nfMethodName: \nfGenericMessage: m\n".
		/// </summary>
		virtual public System.String getDetailsString()
		{
			System.Text.StringBuilder result = new System.Text.StringBuilder();
			result.Append("fClassName: ").Append(fClassName).Append(kReturn);
			result.Append("fMethodName: ").Append(fMethodName).Append(kReturn);
			result.Append("fGenericMessage: ").Append(fGenericMessage).Append(kReturn);
			return result.ToString();
		}
		
		virtual public void  setNormalizedClassName(System.String fNormalizedClassName)
		{
			this.fNormalizedClassName = fNormalizedClassName;
		}
		
		virtual public System.String getNormalizedClassName()
		{
			return fNormalizedClassName;
		}
		
		/// <summary>
		/// The int is stored as given, without validation. For example, kSkipPackage (0x10) makes
		/// isSkip true.
		/// </summary>
		virtual public void  setSkipCause(int cause)
		{
			fSkipCause = cause;
		}
		
		virtual public void  setContainerName(System.String containerName)
		{
			fContainerName = containerName;
		}
		
		virtual public void  setContainerPrefix(System.String prefix)
		{
			fContainerPrefix = prefix;
		}
		
		virtual public void  setClassPackage(System.String classPackage)
		{
			fClassPackage = classPackage;
		}
		
		virtual public void  setFilterForClasses(System.String filterForClasses)
		{
			kFilterForClasses = filterForClasses;
		}
		
		virtual public void  setFilterForClassPackage(System.String filterForClassPackage)
		{
			kFilterForClassPackage = filterForClassPackage;
		}
		
		virtual public void  setPackagePrefix(System.String prefix)
		{
			kPackagePrefix = prefix;
		}
		
		virtual public void  setCheckClassAlso(BooleanGlue checkClass)
		{
			fCheckClass = checkClass;
		}
		
		virtual public void  setAnnotationName(System.String string_Renamed)
		{
			fAnnotationClassName = string_Renamed;
		}
		
		virtual public void  setComment(System.String comment)
		{
			fComment = comment;
		}
		
		virtual public void  setCorbaName(System.String corbaName)
		{
			fCorbaName = corbaName;
		}
		
		virtual public void  setExactClassMatcherPattern(IClassName pattern)
		{
			fExactMatchPattern = pattern;
		}
		
		virtual public void  setInheritedClassName(IClassName className)
		{
			fInheritedClassName = className;
		}
		
		virtual public System.String getClassName()
		{
			return fClassName;
		}
		
		virtual public void  setMethodMatchName(IMethodName name)
		{
			fMethodMatchName = name;
		}
		
		/// <summary>
		/// The comparison is strictly greater than kNoSkip, so a negative cause counts as not
		/// skipped.
		/// </summary>
		virtual public bool isSkip()
		{
			return fSkipCause > kNoSkip;
		}
		
		virtual public System.String getMethodName()
		{
			return fMethodName;
		}
		
		virtual public int getSkipCause()
		{
			return fSkipCause;
		}
		
		virtual public System.DateTime getCreationTime()
		{
			return fCreationTime;
		}
		
		/// <summary>
		/// Builds a new map on each call and adds only the detail fields that are non-null. If only
		/// fContainerName is set to "lib", the map has the single entry "Container Name from
		/// directives" → "lib".
		/// </summary>
		virtual public MapGlue getDetails()
		{
			HashMapGlue details = new HashMapGlue();
			if (fNormalizedClassName != null)
			{
				details.put("Normalized Class Name", fNormalizedClassName);
			}
			if (fContainerName != null)
			{
				details.put("Container Name from directives", fContainerName);
			}
			if (fContainerPrefix != null)
			{
				details.put("Container prefix from directives", fContainerPrefix);
			}
			if (fClassPackage != null)
			{
				details.put("Class Package from directives", fClassPackage);
			}
			if (kFilterForClasses != null)
			{
				details.put("Filter for classes from directives", kFilterForClasses);
			}
			if (kFilterForClassPackage != null)
			{
				details.put("Filter for class package from directives", kFilterForClassPackage);
			}
			if (kFilterForClassPackage != null)
			{
				details.put("Filter for class package from directives", kFilterForClassPackage);
			}
			if (kFilterForClassPackage != null)
			{
				details.put("Filter for class package from directives", kFilterForClassPackage);
			}
			if (kPackagePrefix != null)
			{
				details.put("Package prefix from directives", kPackagePrefix);
			}
			if (fAnnotationClassName != null)
			{
				details.put("Annotation class name from directives", fAnnotationClassName);
			}
			if (fCorbaName != null)
			{
				details.put("Corba class name", fCorbaName);
			}
			// Name objects are turned into strings at the time of the call, through their own
			// formatting methods.
			if (fExactMatchPattern != null)
			{
				details.put("Class name pattern matched", fExactMatchPattern.getReflectionFriendlyQualifiedNameString());
			}
			if (fMethodMatchName != null)
			{
				details.put("Method name pattern matched", fMethodMatchName.getNameAndSignatureString());
			}
			if (fInheritedClassName != null)
			{
				details.put("Class name that class inherit from", fInheritedClassName.getReflectionFriendlyQualifiedNameString());
			}
			return details;
		}
		
		/// <summary>
		/// Builds a separate record outside any session, so a session open on the current thread is
		/// left untouched. targetLog is not checked for null.
		/// </summary>
		public static void logImmediately(ICompilerLog targetLog, System.String className, System.String methodName, System.String message, int cause)
		{
			CompilerLogDetails currentLogDetails = new CompilerLogDetails(className, methodName, message);
			currentLogDetails.setSkipCause(cause);
			targetLog.ICompilerLog_logDetails(currentLogDetails);
		}
	}
}
