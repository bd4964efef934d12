using com.melsabex.diagnos.cmp.directives;
using com.melsabex.diagnos.personality;
using com.melsabex.introscope.agent;
using com.melsabex.util.feedback;
using com.melsabex.util.resource;
using com.melsabex.util.text;

namespace com.melsabex.introscope.autoprobe.loading
{
	///
	/// <summary>  Contains logic and interpretation for reading the directives files.
	/// This is used as a fallback when no other specific directive loader
	/// takes it upon themselves to load the files.
	/// </summary>
	public class FallbackDirectiveLoader:ADirectiveLoader, IDirectiveLoader
	{
		public FallbackDirectiveLoader(IAgent agent, IStringLocalizer localizer, IResourceReader resourceReader, System.String path, System.String[] directivesFiles, ICompilerPersonality personality):base(agent, localizer, resourceReader, path, directivesFiles, personality)
				{ 
		}
        #region IDirectiveLoader Members

        /// <summary>
        /// Adds each file's resolved location in list order; a null file list adds nothing.
        /// </summary>
        public override void loadDirectives(DirectivesFileList masterList)
        {
            System.String[] files = getDirectiveFiles();
            if (files != null)
            {
                for (int i = 0; i < files.Length; i++)
                {
                    System.String fileLocation = getResourceReader().IResourceReader_getResourceLocation(files[i]);
                    masterList.add(fileLocation);
                }
            }
        }

        /// <summary>
        /// Uses the basic precedence, 3.
        /// </summary>
        public override int getPrecedence()
        {
            return kBasicPrecedence;
        }

        #endregion
    }
}
