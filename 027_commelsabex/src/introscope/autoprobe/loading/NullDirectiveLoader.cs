/*
 * Acts as a loader that contributes nothing. It reports an empty file list and adds nothing to the
 * master list, but still reports basic precedence, which is 3. It passes its arguments to the base
 * constructor, so the agent must still be non-null.
 */
using com.melsabex.diagnos.cmp.directives;
using com.melsabex.diagnos.personality;
using com.melsabex.introscope.agent;
using com.melsabex.util.resource;
using com.melsabex.util.text;

namespace com.melsabex.introscope.autoprobe.loading
{
	public class NullDirectiveLoader:ADirectiveLoader, IDirectiveLoader
	{
		private string[] fFiles;
		
		public NullDirectiveLoader(IAgent agent, IStringLocalizer localizer, IResourceReader reader, string path, string[] directivesFiles, ICompilerPersonality personality):base(agent, localizer, reader, path, directivesFiles, personality)
		{
			// An empty array rather than null, so callers can loop over getDirectiveFiles without
			// a null check, and containsFile always returns false.
			fFiles = new string[0];
		}
		
		public override string[] getDirectiveFiles()
		{
			return fFiles;
		}
		
		public override int getPrecedence()
		{
			// kBasicPrecedence is the base class constant, reached here through
			// FallbackDirectiveLoader. It is the same value, 3.
			return FallbackDirectiveLoader.kBasicPrecedence;
		}
		
		public override void  loadDirectives(DirectivesFileList masterList)
		{
		}
	}
}
