using com.melsabex.diagnos.cmp.directives;
namespace com.melsabex.introscope.autoprobe.loading
{
	/// <summary> The IDirectiveLoader interface allows for the retrieval of directive files of a given type
	/// that are then used as part of autoprobing.</summary>
	public interface IDirectiveLoader
	{
		/// <summary>
		/// Works on the masterList passed in and returns nothing.
		/// </summary>
		void loadDirectives(DirectivesFileList masterList);
		int getPrecedence();
		string[] getDirectiveFiles();
	}
}
