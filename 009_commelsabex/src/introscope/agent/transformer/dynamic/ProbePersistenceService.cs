using System;
using System.Collections.Generic;
using System.IO;
using com.melsabex.util.resource;

namespace com.melsabex.introscope.agent.transformer.dynamic
{
	/// <summary>
	/// Keeps the directives added at run time that must survive a restart (for example the state
	/// machine tracers of async methods). They are appended, one per line, to a .pbd file of the
	/// "persistedprobes" folder beside the agent profile, which AutoProbe loads with its dynamic
	/// directives. The entries read from the file are cached until FlushDirectives drops them.
	/// </summary>
	public class ProbePersistenceService
	{
		public const String kPersistedProbesDirectory = "persistedprobes";
		public const String kPersistedProbesFileName = "persistedprobes.pbd";

		private static volatile ProbePersistenceService sService;

		/// <summary>
		/// Null when the profile is not a file: directives are then only held in memory.
		/// </summary>
		private readonly String fFilePath;

		private HashSet<String> fDirectives;

		/// <summary>
		/// The folder is resolved against the agent's profile (IAgent_getConfigurationResource);
		/// the last service made is the one that FlushDirectives flushes.
		/// </summary>
		public ProbePersistenceService(IResource profile)
		{
			if (profile != null && profile.IResource_isFileResource())
			{
				String directory = FileBasedResource.getRelativeResource(kPersistedProbesDirectory, profile).IResource_getLocation();
				fFilePath = Path.Combine(directory, kPersistedProbesFileName);
			}
			sService = this;
		}

		/// <summary>
		/// Drops the cached entries, so the next query reads the file again (called before the
		/// directives are reloaded).
		/// </summary>
		public static void FlushDirectives()
		{
			ProbePersistenceService service = sService;
			if (service != null)
			{
				lock (service)
				{
					service.fDirectives = null;
				}
			}
		}

		public bool isInstrumentationAdded(String directive)
		{
			lock (this)
			{
				return getDirectives().Contains(directive.Trim());
			}
		}

		/// <summary>
		/// Persists the directive unless it is already there. Returns true when the directive is
		/// persisted (it takes effect at the next start); alreadyAdded tells whether it was there
		/// before this call. Returns false when the file can't be written.
		/// </summary>
		public bool addInstrumentation(String directive, out bool alreadyAdded)
		{
			String line = directive.Trim();
			lock (this)
			{
				HashSet<String> directives = getDirectives();
				alreadyAdded = directives.Contains(line);
				if (alreadyAdded)
				{
					return true;
				}
				if (fFilePath != null)
				{
					try
					{
						Directory.CreateDirectory(Path.GetDirectoryName(fFilePath));
						File.AppendAllText(fFilePath, line + Environment.NewLine);
					}
					catch (IOException)
					{
						return false;
					}
					catch (UnauthorizedAccessException)
					{
						return false;
					}
				}
				directives.Add(line);
				return true;
			}
		}

		private HashSet<String> getDirectives()
		{
			if (fDirectives == null)
			{
				fDirectives = new HashSet<String>();
				if (fFilePath != null && File.Exists(fFilePath))
				{
					foreach (String line in File.ReadAllLines(fFilePath))
					{
						String directive = line.Trim();
						if (directive.Length > 0 && !directive.StartsWith("#"))
						{
							fDirectives.Add(directive);
						}
					}
				}
			}
			return fDirectives;
		}
	}
}
