/*
 * Directive loader that hands its arguments to the base class but reports an empty file list, adds
 * nothing to the master list and returns the basic precedence.
 */
using com.melsabex.dotnetglue.java.io;
using com.melsabex.diagnos.cmp.directives;
using com.melsabex.diagnos.personality;
using com.melsabex.introscope.agent;
using com.melsabex.util.feedback;
using com.melsabex.util.resource;
using com.melsabex.util.text;
using System;

namespace com.melsabex.introscope.autoprobe.loading
{
	///
	/// <summary>  Does nothing directive-wise but still adheres to the DirectiveLoader interface
	/// </summary>
	public class NullDirectiveLoader:ADirectiveLoader, IDirectiveLoader
	{
		System.String[] fFiles;
		
		public NullDirectiveLoader(IAgent agent, IStringLocalizer localizer, IResourceReader reader, System.String path, System.String[] directivesFiles, ICompilerPersonality personality):base(agent, localizer, reader, path, directivesFiles, personality)
				{
			// An empty array rather than null, so containsFile finds no name; hasDirectiveFiles
			// still reads the base field and reflects the files passed in.
			fFiles = new System.String[0];
		}
        #region IDirectiveLoader Members

        public override String[] getDirectiveFiles()
        {
            return fFiles;
        }

        public override int getPrecedence()
        {
            return kBasicPrecedence;
        }

        public override void loadDirectives(DirectivesFileList masterList)
        {
        }

        #endregion
    }
}
