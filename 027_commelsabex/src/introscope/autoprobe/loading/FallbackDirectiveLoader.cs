/*
 * Loads directives by turning each configured file name into a location through the resource
 * reader and adding that location to the master list, in the configured order. A null file list
 * adds nothing. The loader reports basic precedence, which is 3.
 */
using com.melsabex.diagnos.cmp.directives;
using com.melsabex.diagnos.personality;
using com.melsabex.introscope.agent;
using com.melsabex.util.resource;
using com.melsabex.util.text;

namespace com.melsabex.introscope.autoprobe.loading
{
	public class FallbackDirectiveLoader:ADirectiveLoader, IDirectiveLoader
	{
		
		public FallbackDirectiveLoader(IAgent agent, IStringLocalizer localizer, IResourceReader resourceReader, string path, string[] directivesFiles, ICompilerPersonality personality):base(agent, localizer, resourceReader, path, directivesFiles, personality)
		{

		}
		
		public override void  loadDirectives(DirectivesFileList masterList)
		{
			string[] files = getDirectiveFiles();
			if (files != null)
			{
				for (int i = 0; i < files.Length; i++)
				{
					// The location the reader returns is added as is, without a null check. So
					// whatever the reader yields for a missing resource is what goes into the
					// master list.
					string file = getResourceReader().IResourceReader_getResourceLocation(files[i]);
					masterList.add(file);
				}
			}
		}
		
		public override int getPrecedence()
		{
			return ADirectiveLoader.kBasicPrecedence;
		}
	}
}
