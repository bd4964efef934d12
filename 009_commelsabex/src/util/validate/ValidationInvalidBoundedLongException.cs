/*
 * A validation failure for a long value outside a minimum and maximum. Its required-condition
 * message formats both bounds with DateTimeUtilities.getHoursMinutesSecondsDuration and inserts
 * them into the "Validation_Invalid_Bounded_Long_Condition" localized message.
 */
using com.melsabex.util.datetime;
using com.melsabex.util.feedback;
using com.melsabex.util.text;

namespace com.melsabex.util.validate
{
	/// <summary> A time selection exceeded bounds.</summary>
	public class ValidationInvalidBoundedLongException:IdentifiableObjectValidationException
	{
        private const long serialVersionUID = -4180257098802039639L;

        private long fMin;
        private long fMax;

		/// <summary> Builds a ValidationInvalidBoundedLongException.
		/// 
		/// </summary>
		public ValidationInvalidBoundedLongException(long min, long max)
		{
            fMin = min;
            fMax = max;
        }

        public ValidationInvalidBoundedLongException(ILocalizableMessage invalidObjectIdentifier, long min, long max) : base(invalidObjectIdentifier)
        {
            fMin = min;
            fMax = max;
        }

        public override ILocalizableMessage getInvalidObjectRequiredCondition()
        {
            // Bounds are read through the virtual getMin and getMax rather than the fields, so a
            // subclass can change the values shown in the message.
            ILocalizableMessage minimum = DateTimeUtilities.getHoursMinutesSecondsDuration(getMin());
            ILocalizableMessage maximum = DateTimeUtilities.getHoursMinutesSecondsDuration(getMax());
			
            return new FormattedLocalizableMessage("Validation_Invalid_Bounded_Long_Condition", minimum, maximum);
        }

		/// <summary> The minimum value that would be valid.</summary>
		protected internal virtual long getMin()
		{
			return fMin;
		}
		
		/// <summary> The maximum value that would be valid.</summary>
		protected internal virtual long getMax()
		{
			return fMax;
		}
	}
}
