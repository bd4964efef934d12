using com.melsabex.util.feedback;
using com.melsabex.util.text;

namespace com.melsabex.util.validate
{
    /// <summary> A ValidationNoContentsException is thrown when a supposed to have
    /// contents container has none.
    /// </summary>
    public class ValidationNoContentsException:IdentifiableObjectValidationException
    {
        private const long serialVersionUID = 8601667048683128618L;

        /// <summary> Initializes a new instance of the ValidationNoContentsException class with
        /// a default identity.
        /// 
        /// </summary>
        public ValidationNoContentsException() : base(new SimpleLocalizableMessage("Validation_Msg_Requires_Contents"), false, false)
        {
        }

        /// <summary> Initializes a new instance of the ValidationNoContentsException class with
        /// a specified identity of the object.
        /// 
        /// </summary>
        /// <param name="">invalidObjectTitleKey
        /// A UI name for the Validated object or composite type
        /// description, or &lt;code&gt;null&lt;/code&gt; if the calling
        /// method wishes to use a default.
        /// </param>
        public ValidationNoContentsException(ILocalizableMessage invalidObjectTitleKey) : base(invalidObjectTitleKey, new SimpleLocalizableMessage("Validation_Requires_Contents_Condition"))
        {
        }
    }
}
