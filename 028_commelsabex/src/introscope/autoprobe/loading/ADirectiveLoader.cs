/*
 * Abstract base for directive loaders: the constructor stores the agent's feedback channel and the
 * localizer, resource reader, path, directive file names and personality, and subclasses read them
 * through the protected getters while supplying loadDirectives and getPrecedence. The getters just
 * return what the constructor stored.
 */
using com.melsabex.diagnos.cmp.directives;
using com.melsabex.diagnos.personality;
using com.melsabex.introscope.agent;
using com.melsabex.util.feedback;
using com.melsabex.util.resource;
using com.melsabex.util.text;

namespace com.melsabex.introscope.autoprobe.loading
{
	public abstract class ADirectiveLoader : IDirectiveLoader
	{
		/// <summary>
		/// Matches by exact, case-sensitive string equality against getDirectiveFiles(), so a
		/// subclass override of that method changes the result. A null list or null name gives
		/// false, and the loop stops at the first match.
		/// </summary>
		virtual public bool containsFile(System.String name)
		{
			bool ret = false;
			System.String[] files = getDirectiveFiles();
			if (files != null && name != null)
			{
				for (int i = 0; (i < files.Length && !ret); i++)
				{
					if (name.Equals(files[i]))
					{
						ret = true;
					}
				}
			}
			return ret;
		}
		protected internal virtual IModuleFeedbackChannel getFeedback()
		{
			return feedback;
		}
		protected internal virtual IStringLocalizer getLocalizer()
		{
			return localizer;
		}
		protected internal virtual IResourceReader getResourceReader()
		{
			return resourceReader;
		}
		protected internal virtual System.String getPath()
		{
			return path;
		}
		protected internal virtual ICompilerPersonality getPersonality()
		{
			return personality;
		}

        virtual public string[] getDirectiveFiles()
        {
            return directivesFiles;
        }

        public abstract void loadDirectives(DirectivesFileList masterList);
		public abstract int getPrecedence();
		/// <summary> Gets whether this DirectiveLoader was provided with a set of directive files to load.
		/// This will not check whether those files have been loaded by any of the loaders provided.
		/// </summary>
		/// <returns>true if there are any files, false otherwise</returns>
		protected internal virtual bool hasDirectiveFiles()
		{
			// Reads the field directly rather than the virtual getDirectiveFiles(), so an override
			// of that getter does not change this answer.
			return directivesFiles != null && directivesFiles.Length > 0;
		}
        /// <summary>
        /// Leaves every field null, so all getters return null until a subclass sets nothing else.
        /// </summary>
        protected internal ADirectiveLoader()
        {
        }
        protected internal ADirectiveLoader(IAgent agent, IStringLocalizer localizer, IResourceReader resourceReader, System.String path, System.String[] directivesFiles, ICompilerPersonality personality)
		{
			// Only the feedback channel is taken from the agent, so agent must not be null here.
			this.feedback = agent.IAgent_getModuleFeedback();
			this.localizer = localizer;
			this.resourceReader = resourceReader;
			this.path = path;
			this.directivesFiles = directivesFiles;
			this.personality = personality;
		}
		private IModuleFeedbackChannel feedback;
		private IStringLocalizer localizer;
		private IResourceReader resourceReader;
		private System.String[] directivesFiles;
		private ICompilerPersonality personality;
		private System.String path;
		/// <summary>
		/// Values returned by subclasses from getPrecedence; FallbackDirectiveLoader and
		/// NullDirectiveLoader both return kBasicPrecedence (3).
		/// </summary>
		protected internal const int kSignedJARPrecedence = 2;
		protected internal const int kBasicPrecedence = 3;
		protected internal const int kUnifiedPrecedence = 1;
	}
}
