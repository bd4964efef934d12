using System;
using System.IO;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.introscope.probebuilder;

namespace com.melsabex.introscope.probebuilder {

	/// <summary> The InternalDirectivesLoader class loads the directives that originate
	/// within the Probe Builder or Introscope.
	/// </summary>
	public class InternalDirectivesLoader
	{
		/// <summary> Constant indicating the path to the resource containing the required
		/// directives, those directives needed for all agents.
		/// </summary>
		private const System.String kRequiredDirectivesResource = "/com/melsabex/introscope/probebuilder/pbd/required.pbd";
		
		/// <summary> Singleton loader.
		/// </summary>
		private static InternalDirectivesLoader fSingleInstance = new InternalDirectivesLoader();
		
		/// <summary> Cache storing the required directives to ensure we only load those once.
		/// </summary>
		private static com.melsabex.diagnos.cmp.directives.DirectivesFile fLoadedDirectives = null;

		private InternalDirectivesLoader()
		{
		}
		
		/// <summary>
		/// Only the first loading call's personality is used; later callers get that same set
		/// whatever they pass. Returns null if the resource is not found.
		/// </summary>
		public static com.melsabex.diagnos.cmp.directives.DirectivesFile loadRequiredDirectives(com.melsabex.diagnos.personality.ICompilerPersonality personality)
		{
			if (fLoadedDirectives == null)
			{
				loadRequiredDirectivesSynch(personality);
			}
			
			return fLoadedDirectives;
		}
		
		private static void  loadRequiredDirectivesSynch(com.melsabex.diagnos.personality.ICompilerPersonality personality)
		{
			lock (typeof(InternalDirectivesLoader))
			{
				// Checked again under the lock so only one thread parses the resource; threads
				// that waited get the set it cached.
				if (fLoadedDirectives == null)
				{
					fLoadedDirectives = fSingleInstance.loadDirectives(personality);
				}
			}
		}
		
		private com.melsabex.diagnos.cmp.directives.DirectivesFile loadDirectives(com.melsabex.diagnos.personality.ICompilerPersonality personality)
		{
			System.IO.Stream requiredStream = ClassGlue.getResourceAsStream(this.GetType(), InternalDirectivesLoader.kRequiredDirectivesResource);
			com.melsabex.diagnos.cmp.directives.DirectivesFile requiredDirectives = null;
			
			if (requiredStream != null)
			{
				try
				{
					requiredDirectives = new com.melsabex.diagnos.cmp.directives.DirectivesFile(personality, InternalDirectivesLoader.kRequiredDirectivesResource, true, requiredStream);
				}
				finally
				{
					// Closed even if parsing throws; the cache then stays null, so a later call
					// tries again.
					requiredStream.Close();
				}
			}
			
			return requiredDirectives;
		}
	}
}
