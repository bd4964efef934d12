/*
 * Defines a directive that, on apply, adds a NoticeConstructorCompletionTransformationBuilder
 * bound to one flag's tracer group and a notification method. The method is checked in the
 * constructor, so a directive object exists only for a method with exactly one parameter, which is
 * exactly an object reference, and a void return type.
 */
using com.melsabex.diagnos.cmp.directives.builder;
using com.melsabex.diagnos.cmp.transform.builder;
using com.melsabex.util.classfile;
using com.melsabex.util.text;

namespace com.melsabex.diagnos.cmp.directives
{
	public sealed class NoticeConstructorCompletionIfFlaggedDirective : ADirective
	{
		private const string kMethodMustHaveExactlyOneParameterMessage = "Method must have exactly one parameter: ";
		private const string kParameterMustBeObjectReferenceMessage = "Method must have an object reference type for the parameter: ";
		private const string kReturnTypeMustBeVoidMessage = "Return type for the method must be void";
		private FlagName fFlagName;
		private FullyQualifiedMethodName fNotificationMethod;
		public NoticeConstructorCompletionIfFlaggedDirective(string source, int lineNumber, FlagName flagName, FullyQualifiedMethodName methodToCall) : base(source, lineNumber)
		{
			// Validation runs before any field is set. A rejected method throws
			// InvalidDirectiveException out of the constructor, and no directive object is
			// created.
			validateParameters(methodToCall);
			fFlagName = flagName;
			fNotificationMethod = methodToCall;
		}
		private void validateParameters(FullyQualifiedMethodName notificationMethod)
		{
			IMethodSignature signature = notificationMethod.getMethodName().getSignature();
			// The count is checked first so that index 0, read just below, is known to exist. A
			// two-parameter method fails here before its parameter types are examined.
			if (signature.getParameterCount() != 1)
			{
				// Each failure carries a plain message plus a localizable one keyed by resource
				// name, both built from the method's name-and-signature string.
				throw new InvalidDirectiveException(kMethodMustHaveExactlyOneParameterMessage + notificationMethod.getMethodName().getNameAndSignatureString(), new FormattedLocalizableMessage("Diagnos_Exception_Parsing_Notification_Method_One_Parameter_Only", notificationMethod.getMethodName().getNameAndSignatureString(), false));
			}
			ISlotSignature parameterSignatureByIndex = signature.getParameterSignatureByIndex(0);
			if (!parameterSignatureByIndex.isExactlyObject())
			{
                throw new InvalidDirectiveException(kParameterMustBeObjectReferenceMessage + notificationMethod.getMethodName().getNameAndSignatureString(), new FormattedLocalizableMessage("Diagnos_Exception_Parsing_Notification_Method_Parameter_Must_Be_Java_Lang_Object", notificationMethod.getMethodName().getNameAndSignatureString(), false));
			}
			ISlotSignature returnSlotSignature = signature.getReturnSlotSignature();
			if (!returnSlotSignature.isVoid())
			{
				throw new InvalidDirectiveException(kReturnTypeMustBeVoidMessage + notificationMethod.getMethodName().getNameAndSignatureString(), new FormattedLocalizableMessage("Diagnos_Exception_Parsing_Notification_Method_Return_Type_Must_Be_Void", notificationMethod.getMethodName().getNameAndSignatureString(), false));
			}
		}
		private FlagName getFlagName()
		{
			return fFlagName;
		}
		private FullyQualifiedMethodName getNotificationMethod()
		{
			return fNotificationMethod;
		}
		protected internal override void applyToSettings(CompilerSettingsBuilder builder)
		{
			TracerGroupBuilder tracerGroupBuilder = builder.getTracerGroupBuilder(getFlagName());
			// The group is looked up by flag name only at apply time, then handed with the stored
			// method to a new transformation builder.
			builder.addTransformation(new NoticeConstructorCompletionTransformationBuilder(tracerGroupBuilder, getNotificationMethod()));
		}
	}
}
