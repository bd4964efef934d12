/*
 * Serves as the base for directive loaders. It stores the agent's feedback channel, the string
 * localizer, the resource reader, a path, the list of directives file names and a compiler
 * personality, and exposes them through protected getters. Subclasses supply loadDirectives, which
 * adds entries to a DirectivesFileList, and getPrecedence, which returns one of the precedence
 * constants. containsFile goes through the virtual getDirectiveFiles, so a subclass that overrides
 * the file list changes what containsFile reports.
 */
using System;
using com.melsabex.diagnos.cmp.directives;
using com.melsabex.diagnos.personality;
using com.melsabex.introscope;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.autoprobe.properties;
using com.melsabex.util.feedback;
using com.melsabex.util.resource;
using com.melsabex.util.text;

namespace com.melsabex.introscope.autoprobe.loading
{
	
	public abstract class ADirectiveLoader : IDirectiveLoader
	{
		/// <summary>
		/// The three precedence values are distinct: unified is 1, signed JAR is 2 and basic is 3.
		/// Subclasses report one of them from getPrecedence.
		/// </summary>
		protected internal const int kSignedJARPrecedence = 2;
		protected internal const int kBasicPrecedence = 3;
		protected internal const int kUnifiedPrecedence = 1;
		
		private IModuleFeedbackChannel feedback;
		private IStringLocalizer localizer;
		private IResourceReader resourceReader;
		private string[] directivesFiles;
		private ICompilerPersonality personality;
		private string path;
		
		
		public abstract void  loadDirectives(DirectivesFileList masterList);
		
		
		public abstract int getPrecedence();
		
		/// <summary>
		/// The parameterless constructor leaves every field null, so the getters return null and
		/// hasDirectiveFiles returns false.
		/// </summary>
		protected internal ADirectiveLoader()
		{

		}
		
		protected internal ADirectiveLoader(IAgent agent, IStringLocalizer localizer, IResourceReader resourceReader, string path, string[] directivesFiles, ICompilerPersonality personality)
		{
			// The agent is dereferenced right away, so a null agent throws here. The other
			// arguments are stored as given, with no checks.
			this.feedback = agent.IAgent_getModuleFeedback();
			this.localizer = localizer;
			this.resourceReader = resourceReader;
			this.path = path;
			this.directivesFiles = directivesFiles;
			this.personality = personality;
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
		
		protected internal virtual string getPath()
		{
			return path;
		}
		
		protected internal virtual ICompilerPersonality getPersonality()
		{
			return personality;
		}
		
		protected internal virtual bool hasDirectiveFiles()
		{
			// Reads the stored field directly, not getDirectiveFiles, so an override of
			// getDirectiveFiles does not change this result.
			return directivesFiles != null && directivesFiles.Length > 0;
		}
		
		public virtual string[] getDirectiveFiles()
		{
			return directivesFiles;
		}
		
		/// <summary>
		/// Does a linear, case-sensitive ordinal match and stops at the first hit. It returns false
		/// for a null name or a null list. For example, with files {"a.pbd", "b.pbd"} and name
		/// "B.pbd" it returns false.
		/// </summary>
		public virtual bool containsFile(string name)
		{
			bool contains = false;
			string[] files = getDirectiveFiles();
			if (files != null && name != null)
			{
				for (int i = 0; i < files.Length && !contains; i++)
				{
					if (name.Equals(files[i]))
					{
						contains = true;
					}
				}
			}
			return contains;
		}
	}
}
