using System;
using com.melsabex.util.text;

namespace com.melsabex.diagnos.cmp.directives
{
	///<summary>
	///DirectivesException is the base class for all exceptions that may
	///be thrown with regards to the directives package.  This class will
	///most likely never be thrown directly, but can be used to catch
	///several different kind of errors.
	///</summary>
    public abstract class DirectivesException : ALocalizableException
	{
        /// <summary>
        /// Every directives exception supplies both an internal message and a localizable user
        /// message.
        /// </summary>
        public DirectivesException(String internalMessage, ILocalizableMessage userMessage)
            : base(internalMessage, userMessage)
		{
		}
	}
}
