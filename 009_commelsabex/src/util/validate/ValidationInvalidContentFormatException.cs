/*
 * A validation failure for content that does not match a required format. It keeps a string key
 * naming the format type and builds the required-condition message from that key.
 */
using com.melsabex.util.feedback;
using com.melsabex.util.text;


namespace com.melsabex.util.validate
{
	public class ValidationInvalidContentFormatException:IdentifiableObjectValidationException
	{
        private const long serialVersionUID = -8810626189017049288L;

        private string fRequiredFormatTypeNameKey;

        public ValidationInvalidContentFormatException(string requiredFormatTypeNameKey)
        {
            fRequiredFormatTypeNameKey = requiredFormatTypeNameKey;
        }

        public ValidationInvalidContentFormatException(ILocalizableMessage invalidObjectIdentifier, string requiredFormatTypeNameKey) : base(invalidObjectIdentifier)
        {
            fRequiredFormatTypeNameKey = requiredFormatTypeNameKey;
        }

        public override ILocalizableMessage getInvalidObjectRequiredCondition()
        {
            // The format-type key is handed to FormattedLocalizableMessage as a string together
            // with a true flag, and it is not localized in this class.
            return new FormattedLocalizableMessage("Validation_Invalid_Content_Format_Condition", fRequiredFormatTypeNameKey, true);
        }
	}
}
