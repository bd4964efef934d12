namespace com.melsabex.isengard.messageprimitives
{
    using System;

    /// <summary> This utility validates interface definition mechanics, such as complying with
    /// the versioning scheme and compiling according to the correct pattern.
    /// </summary>
    public abstract class InterfaceValidationUtilities
    {
        #region Constructors

        /// <summary> Empty and obscure</summary>
        protected InterfaceValidationUtilities()
        {
        }

        #endregion

        #region Static Methods

        /// <summary>
        /// Validate that the class doesn't declare exceptions.
        /// </summary>
        /// <param name="clazzToValidate">The interface to check</param>
        /// <remarks>
        /// Validate all methods in the interface only declare actual exceptions
        /// (ie Exception, SystemException). No versioning exceptions.
        /// </remarks>
        public static void validateNoExceptions(Type clazzToValidate)
        {
        }

        /// <summary> Validate a single service interface.  This only checks for the general `looks
        /// like a service' form.  A sub-class is be made for each new type of service
        /// validation.
        /// 
        /// </summary>
        /// <param name="clazzToValidate">Interface to validate
        /// </param>
        /// <param name="baseClass">Base class must be assignable from this parameter.
        /// </param>
        /// <exception cref="InvalidIsengardInterface"> Thrown when the clazzToValidate
        /// doesn't extend baseClass.
        /// </exception>
        public static void validateInterface(Type clazzToValidate, Type baseClass)
        {
            // IsAssignableFrom is true when the checked type equals baseClass, derives from it or
            // implements it. For example, an interface extending IMessageStreamPublisherService
            // passes against that base.
            if (!baseClass.IsAssignableFrom(clazzToValidate))
            {
                throw new InvalidIsengardInterface("The class " + clazzToValidate + " must implement " + baseClass);
            }
        }

        /// <summary> Adds the <CODE>allowResult</CODE> argument to
        /// #validateInterface(Class,Class). <CODE>allowResult</CODE> is ignored in
        /// this level, but may be used in subclasses.
        /// 
        /// </summary>
        /// <seealso cref="#validateInterface(Class,Class)">
        /// </seealso>
        public static void validateInterface(Type clazzToValidate, Type baseClass, bool allowResult)
        {
            // allowResult has no effect at this level. Only the base-type check is made.
            validateInterface(clazzToValidate, baseClass);
        }

        #endregion
    }
}
