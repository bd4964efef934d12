/*
 * Class-file exception for a rejected package name: the localizable message goes to the base
 * exception, and the name itself is kept for getPackageName.
 */
using com.melsabex.util.text;

namespace com.melsabex.util.classfile
{
	public sealed class InvalidPackageNameException : ClassFileException
	{
		public InvalidPackageNameException(ILocalizableMessage userMessage, string packageName)
			: base(userMessage)
		{
			fPackageName = packageName;
		}

		public string getPackageName()
		{
			return fPackageName;
		}

		private const long serialVersionUID = (-9039471896012328742L);

		private string fPackageName;
	}
}
