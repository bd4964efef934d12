/*
 * Flag identifier that keeps the name as given but compares and hashes on a lower-cased copy, so
 * "Foo" and "foo" are equal keys. Instances come only from getFlagName, which first checks the
 * name as a core Java identifier and turns a rejection into DGInvalidFlagNameException.
 */
using com.melsabex.diagnos.cmp.directives.parser;
using com.melsabex.util.classfile; using com.melsabex.util.classfile.java;
namespace com.melsabex.diagnos.cmp.directives
{
	public sealed class FlagName
	{
		private string fName;
		private string fCaseInsensitiveName;
		private FlagName(string name)
		{
			fName = string.Intern(name);
			// ToLower without arguments uses the current culture, so equality follows that
			// culture's casing rules.
			fCaseInsensitiveName = string.Intern(name.ToLower());
		}
		public string getName()
		{
			return fName;
		}
		public override string ToString()
		{
			return getName();
		}
		public override bool Equals(object obj)
		{
			if (this == obj)
			{
				return true;
			}
			return obj is FlagName && (fCaseInsensitiveName.Equals(((FlagName)obj).fCaseInsensitiveName));
		}
		public override int GetHashCode()
		{
			// Hashes the same lower-cased value that Equals compares, so equal names land in the
			// same hash bucket.
			return fCaseInsensitiveName.GetHashCode();
		}
		/// <exception cref="DGInvalidFlagNameException"></exception>
		public static FlagName getFlagName(string name)
		{
			try
			{
				com.melsabex.util.classfile.java.ClassFileValidationUtilities.validateCoreJavaIdentifier(name);
			}
			catch (com.melsabex.util.classfile.InvalidIdentifierException ex)
			{
				throw new com.melsabex.diagnos.cmp.directives.parser.DGInvalidFlagNameException(ex.getIdentifier());
			}
			return new FlagName(name);
		}
	}
}
