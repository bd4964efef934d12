/*
 * Interns metric prefixes, each an agent name plus an optional metric path, so that equal
 * full-path strings share one MetricPrefix instance. The public getMetricPrefix factories lead to
 * getFromCache. It probes a static cache keyed by an int hash and accepts a hit only if the
 * rebuilt full-path string matches. On a miss it calls addToCache, which rechecks under a
 * class-wide lock, parses the string through the private constructor and stores the result.
 * Deserialization reads the two parts back, and readResolve swaps in the cached instance.
 */
namespace com.melsabex.introscope.spec.metric
{
	using CharSequenceGlue = com.melsabex.dotnetglue.java.lang.CharSequenceGlue;
	using IntegerGlue = com.melsabex.dotnetglue.java.lang.IntegerGlue;
	using ExternalizableGlue = com.melsabex.dotnetglue.java.io.ExternalizableGlue;
	using ObjectInputGlue = com.melsabex.dotnetglue.java.io.ObjectInputGlue;
	using ObjectOutputGlue = com.melsabex.dotnetglue.java.io.ObjectOutputGlue;
	using SerializableGlue = com.melsabex.dotnetglue.java.io.SerializableGlue;
	using IIsengardReadResolve = com.melsabex.isengard.data.IIsengardReadResolve;
	using com.melsabex.introscope.domain;
	using com.melsabex.introscope.spec;
	using com.melsabex.org.apache.commons.collections;
	using CanonicalObjectPool = com.melsabex.util.adt.CanonicalObjectPool;
	using HashCodeUtils = com.melsabex.util.HashCodeUtils;
	using IStringLocalizer = com.melsabex.util.text.IStringLocalizer;
	using System.Text;
	public sealed class MetricPrefix : ExternalizableGlue, SerializableGlue, IIsengardReadResolve
	{
		private const long serialVersionUID = 7885505708569066810L;

		private AgentName fProcess;
		private AgentMetricPrefix fPath;

		/// <summary>
		/// Keys are held strongly and values weakly, so an unused prefix can be reclaimed and a
		/// later lookup rebuilds it. Each key holds one prefix, so storing a colliding hash
		/// replaces the earlier entry.
		/// </summary>
		private static ReferenceMap sFullPathCache = new ReferenceMap(ReferenceMap.HARD, ReferenceMap.WEAK);

		private static MetricPrefix lookupFromCache(IntegerGlue hashCode)
		{
			if (hashCode == null)
			{
				hashCode = new IntegerGlue(0);
			}
			lock (sFullPathCache)
			{
				return (MetricPrefix)sFullPathCache.getValue(hashCode);
			}
		}

		/// <param name="suffix">
		///            ok to pass null </param>
		private static int getHashCode(AgentName process, AgentMetricPrefix path, string suffix)
		{
			// The cache is keyed by this int hash alone, so two different prefixes with the same
			// hash share one entry; a hit is compared against the full path before it is used.
			int hash = process.getProcessURLHashCode();
			hash = HashCodeUtils.appendHashCode(hash, "|");
			hash = HashCodeUtils.appendHashCode(hash, path.GetHashCode(), path.length());
			if (suffix != null)
			{
				hash = HashCodeUtils.appendHashCode(hash, suffix.GetHashCode(), suffix.Length);
			}
			return hash;
		}

		/// <param name="suffix">
		///            ok to pass null </param>
		private static MetricPrefix getFromCache(AgentName process, AgentMetricPrefix path, string suffix)
		{
			int hashCode = getHashCode(process, path, suffix);
			MetricPrefix fp = lookupFromCache(new IntegerGlue(hashCode));
			string fullPathURL = createFullPath(process, path, suffix);
			// A hit is used only if its rebuilt full path equals the requested one; a miss or a
			// collision goes to addToCache.
			if (fp == null || !fullPathURL.Equals(fp.getFullPathURL()))
			{ // !found
				fp = addToCache(fullPathURL);
			}
			return fp;
		}

		private static MetricPrefix getFromCache(AgentName process)
		{
			int hashCode = process.getProcessURLHashCode();
			MetricPrefix fp = lookupFromCache(new IntegerGlue(hashCode));
			if (fp == null || !process.getProcessURL().Equals(fp.getFullPathURL()))
			{ // !found
				fp = addToCache(process.getProcessURL());
			}
			return fp;
		}

		private static MetricPrefix getFromCache(string fullPathURL)
		{
			if (fullPathURL == null)
			{
				fullPathURL = "";
			}
			int hashCode = fullPathURL.GetHashCode();
			MetricPrefix fp = lookupFromCache(new IntegerGlue(hashCode));
			if (fp == null || !fullPathURL.Equals(fp.getFullPathURL()))
			{ // !found
				fp = addToCache(fullPathURL);
			}
			return fp;
		}

		private static MetricPrefix addToCache(string fullPathURL)
		{
			// The class-wide lock makes check-then-insert one step, so two threads missing on the
			// same path don't each build and store an instance. The cache lock is still taken for
			// every map access because lookupFromCache relies on it alone.
			lock (typeof(MetricPrefix))
			{
				// use this string as a toString(), the FullPath constructor has
				// convenient parsing code
				if (fullPathURL == null)
				{
					fullPathURL = "";
				}
				// Inserts are keyed by the string's own hash, whichever getFromCache overload made
				// the call.
				IntegerGlue cacheKey = new IntegerGlue(fullPathURL.GetHashCode());
				MetricPrefix fp = lookupFromCache(cacheKey);
				if (fp == null || !fullPathURL.Equals(fp.getFullPathURL()))
				{ // !found
					fp = new MetricPrefix(fullPathURL);
					lock (sFullPathCache)
					{
						sFullPathCache.put(cacheKey, fp);
					}
				}
				return fp;
			}
		}

		public static MetricPrefix getMetricPrefix(MetricPrefix fullPathToCopy)
		{
			// Returns the argument itself; no copy is made, so callers share one instance.
			return fullPathToCopy;
		}

		public static MetricPrefix[] getMetricPrefixes(AgentName process, AgentMetricPrefix[] paths)
		{
			// An element is null wherever getMetricPrefix gave up on a badly formed name.
			MetricPrefix[] prefixes = new MetricPrefix[paths.Length];
			for (int u = 0; u < prefixes.Length; u++)
			{
				prefixes[u] = getMetricPrefix(process, paths[u]);
			}
			return prefixes;
		}

		public static MetricPrefix getMetricPrefix(AgentName process, AgentMetricPrefix path)
		{
			try
			{

				// An empty path takes the agent-only lookup, whose full path is just the process
				// URL.
				if (path.isEmpty())
				{
					return getFromCache(process);
				}

				return getFromCache(process, path, null);
			}
			catch (BadlyFormedNameException)
			{
				return null;
			}
		}

		/// <returns> a new FullPath consisting of path and a final suffixString </returns>
		public static MetricPrefix getMetricPrefix(MetricPrefix prefixPath, string suffixString)
		{
			return getFromCache(prefixPath.getAgentName(), prefixPath.getAgentMetricPrefix(), suffixString);
		}

		public static MetricPrefix getMetricPrefix(string fullPathString)
		{
			return getFromCache(fullPathString);
		}

		public static MetricPrefix getMetricPrefix(string[] segmentArray)
		{
			// The first kSegmentCount segments name the agent, and the remaining segments form the
			// metric path.
			AgentName process = AgentName.getAgentName(segmentArray, 0, AgentNameParser.kSegmentCount);
			AgentMetricPrefix path = AgentMetricPrefix.getAgentMetricPrefix(segmentArray, AgentNameParser.kSegmentCount, segmentArray.Length - AgentNameParser.kSegmentCount);
			return getMetricPrefix(process, path);
		}

		public MetricPrefix()
		{ // serialization ctor
		}

		private MetricPrefix(string fullPathString)
		{
			// process|foo|bar|baz|[|suffix]
			//
			// use the separator at the end, if exists, to indicate where the suffix is
			int pivotSeparatorIndex = AgentName.findIndexOfPivotSeparatorInFullPath(fullPathString, "|");
			string processUrl = null;
			string pathUrl = null;
			// With no pivot separator, the whole string is the agent URL and the path is empty.
			// Otherwise the text before the pivot is the agent and the text after it, without the
			// separator, is the path.
			if (pivotSeparatorIndex == -1)
			{
				processUrl = fullPathString;
				pathUrl = "";
			}
			else
			{
				processUrl = fullPathString.Substring(0, pivotSeparatorIndex);
				pathUrl = fullPathString.Substring(pivotSeparatorIndex + 1);
			}
			fProcess = AgentName.getAgentName(processUrl);
			fPath = AgentMetricPrefix.getAgentMetricPrefix(pathUrl);
		}

		public AgentName getAgentName()
		{
			return fProcess;
		}

		// aka getPath()
		public AgentMetricPrefix getAgentMetricPrefix()
		{
			return fPath;
		}

		public string getFullPathURLWithoutDomain()
		{
			if (getAgentMetricPrefix().isEmpty())
			{
				return getAgentName().getProcessURLWithoutDomain();
			}
			return getAgentName().getProcessURLWithoutDomain() + "|" + getAgentMetricPrefix().getPathURL(null);
		}

		/// <summary>
		/// Rebuilt on each call from the two stored parts; the cache lookups compare against this
		/// string.
		/// </summary>
		public string getFullPathURL()
		{
			// don't use the cache when just trying to getFullPath()
			return createFullPath(getAgentName(), getAgentMetricPrefix(), null);
		}

		/// <param name="suffixString">
		///            ok to pass null </param>
		private static string createFullPath(AgentName process, AgentMetricPrefix path, string suffixString)
		{
			// With an empty path, the process URL is returned alone and any suffix is dropped.
			if (path.isEmpty())
			{
				return process.getProcessURL();
			}
			// else cache the URLs and do this by hand
			string processUrl = process.getProcessURL();
			string pathUrl = path.getPathURL(null);
			// The capacity covers both possible separators. For process "P", path "x|y" and suffix
			// "s" it is 1 + 2 + 3 + 1 = 7, exactly the length of "P|x|y|s".
			StringBuilder cacheKey = new StringBuilder(processUrl.Length + "|".Length * 2 + pathUrl.Length + (suffixString == null ? 0 : suffixString.Length));
			cacheKey.Append(processUrl).Append("|").Append(pathUrl);
			if (suffixString != null)
			{
				cacheKey.Append("|").Append(suffixString);
			}
			return cacheKey.ToString();
		}

		public override string ToString()
		{
			return getFullPathURL();
		}

		// SerializableGlue Methods
		/// <summary>
		/// Indicates that the FullPath should be smart-saved, which means to store
		/// the FullPath in a way that allows FullPath's readResolve to share a cached
		/// copy of itself with the storage subsystem </summary>
		public object readResolve()
		{
			// Runs after readExternal has filled both fields. It replaces the deserialized object
			// with the cached instance for the same agent and path, or with null if the name is
			// badly formed.
			return MetricPrefix.getMetricPrefix(fProcess, fPath);
		}

		public void writeExternal(ObjectOutputGlue out_Renamed)
		{
			// The agent is written first, then the path; readExternal must read them in the same
			// order.
			out_Renamed.writeObject(fProcess);
			out_Renamed.writeObject(fPath);
		}

		public void readExternal(ObjectInputGlue in_Renamed)
		{
			fProcess = (AgentName)in_Renamed.readObject();
			fPath = (AgentMetricPrefix)in_Renamed.readObject();
		}

		public string getFullPathURLWithSimpleDomain(IStringLocalizer localizer)
		{
			string domain = getAgentName().getDomain();
			DomainNameConverter conv = new DomainNameConverter(localizer);
			string simple_domain = DomainNameConverter.convertName(domain); //hardcoded manual conversion
			string agentPropsProcName = getAgentName().getProcessURLWithoutDomain();
			string pathName = getAgentMetricPrefix().getPathURL(null);
			// Unlike getFullPathURLWithoutDomain, this appends the separator and path text even
			// when the path is empty.
			StringBuilder fb = new StringBuilder(simple_domain.Length + 1 + agentPropsProcName.Length + 1 + pathName.Length);
			fb.Append(simple_domain).Append('|').Append(agentPropsProcName).Append('|').Append(pathName);
			return fb.ToString();
		}
	}
}
