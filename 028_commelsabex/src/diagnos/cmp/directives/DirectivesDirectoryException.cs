using System;
using com.melsabex.util.text;

namespace com.melsabex.diagnos.cmp.directives
{
	///<summary>
	///DirectivesDirectoryException is the exception thrown when an
	///error is encountered while scanning a directory of directive files.
	///For example, if the specified directory does not exist, or it exists
	///but is not a directory.
	///</summary>
	///<seealso cref="DirectivesFileList" />
	public class DirectivesDirectoryException : DirectivesException
	{
		/// <summary>
		/// Carries an internal message for the logs and a localizable message for the user, which
		/// includes the absolute path.
		/// </summary>
		private const long serialVersionUID = 8508451736957209639L;

        public DirectivesDirectoryException(String internalMessage, ILocalizableMessage userMessage)
            : base(internalMessage, userMessage)
		{
		}
	}
}
