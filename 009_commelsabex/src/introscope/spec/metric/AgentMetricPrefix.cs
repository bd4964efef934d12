using System;
using System.Text;

using com.melsabex.wilyassert;
using com.melsabex.util.adt;
using com.melsabex.util.exception;
using com.melsabex.dotnetglue.java.io;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.isengard.data;
using System.Runtime.Serialization;

namespace com.melsabex.introscope.spec.metric
{
	/// <summary>This Class uniquely identifies or Locates an agent metric on introscope.
	/// 
	/// </summary>
	[Serializable]
	public sealed class AgentMetricPrefix : ExternalizableGlue, SerializableGlue, IIsengardReadResolve, CharSequenceGlue
	{

		private const long serialVersionUID = 6039670718848422688L;

		public static readonly AgentMetricPrefix[] kEmptyAgentMetricPrefixArray = new AgentMetricPrefix[0];

		/// <summary>
		/// One canonical prefix per path string for the whole process; every access goes through
		/// the lock on this cache.
		/// </summary>
		private static CanonicalObjectPoolWithKey sPathCache = new CanonicalObjectPoolWithKey();

		private AgentMetricPrefixParser fPathParser;

		/// <summary>Default Constructor for ESEAtt
		/// MUST be declared!
		/// 
		/// </summary>
		public AgentMetricPrefix()
		{
		}

		private AgentMetricPrefix(string pathString)
		{
			fPathParser = new AgentMetricPrefixParser(pathString);
		}

		private AgentMetricPrefix(AgentMetricPrefixParser parser)
		{
			fPathParser = parser;
		}

		/// <summary> Returns a boolean indicating whether this path has any fESEPath components.
		/// 
		/// </summary>
		public bool isEmpty()
		{
			return fPathParser.isEmpty();
		}

		/// <summary> Returns a string containing the complete 'path' as a URL - excluding the attribute name.</summary>
		public string getPathURL(StringBuilder sb = null)
		{
			return fPathParser.getEntireString(sb);
		}

		public void buildPathURL(StringBuilder sb)
		{
			fPathParser.buildEntireString(sb);
		}

		public string getSegment(int index)
		{
			return fPathParser.getSegment(index);
		}

		/// <summary> Returns a string that is the last element of this path and an empty string if empty</summary>
		public string getLastSegment()
		{
			// On the root path this asks for segment -1; the summary says an empty string is
			// returned, which relies on the parser handling that index.
			return getSegment(getSegmentCount() - 1);
		}

		public int getSegmentCount()
		{
			return fPathParser.getSegmentCount();
		}

		/// <summary> Returns a string including the first N segments and an empty string if empty</summary>
		public string getPrefixStringIncludingSegmentN(int n)
		{
			return fPathParser.getPrefixIncludingSegmentN(n);
		}

		/// <summary> Returns a string including an arbitrary subsequence of segments starting at <code>start</code>. An empty string if empty.</summary>
		public string getPrefixStringStartingWithSegmentN(int start)
		{
			return fPathParser.getSubSegment(start);
		}

		/// <summary> Returns an ESEPath string including the first N segments and an empty path if empty</summary>
		public AgentMetricPrefix getPrefixPathIncludingSegmentN(int n)
		{
			AgentMetricPrefix returnPath;
			try
			{
				returnPath = getAgentMetricPrefix(getPrefixStringIncludingSegmentN(n));
			}
			catch (BadlyFormedNameException e)
			{
				throw new InternalException(e);
			}
			return returnPath;
		}

		internal AgentMetricPrefixParser getPathParser()
		{
			return fPathParser;
		}

		// this is needed for the test framework, although strictly speaking it should be the same as
		// the return from getPathString(), since there's no fAttributeName component to a fESEPath.
		// That is how the pure-virtual AbstractType base class works, and if we are getting
		// two different things from these guys then we are in big trouble.
		public override string ToString()
		{
			return getPathURL(null);
		}

		public string ToString(StringBuilder sb = null)
		{
			return getPathURL(sb);
		}

		/// <summary> Returns whether this path begins with all the segments of the given path.</summary>
		public bool startsWith(AgentMetricPrefix agentMetricPrefix)
		{
			// The count check comes first, so asking for a prefix longer than this path never
			// happens. An empty argument asks for segment -1 and relies on the parser returning ""
			// for it.
			bool startsWithPrefix = getSegmentCount() >= agentMetricPrefix.getSegmentCount() && getPrefixStringIncludingSegmentN(agentMetricPrefix.getSegmentCount() - 1).Equals(agentMetricPrefix.getPathURL(null));
			return startsWithPrefix;
		}

		/// <summary>The resolveReadObject() method is invoked when an instance of this class is read back in from the wire
		/// If we don't write our own readObject method, then it uses the default method, which will create a brand new
		/// instance. Creating a pure new instance can cause problems when serializing an AgentMetric in different
		/// JVMs, so at the time of deserialization we find an existing AgentMetric that matches our name and use
		/// that check this class for an example of creating serializable/externalizeable metrics. Remember, if you create
		/// a new AgentMetric as the result of readResolve(), it 
		/// 
		/// <p>NOTE This has to remain synchronized in the event that multiple threads could use
		/// it at the same time and they both create their own instances before resolving them
		/// 
		/// </summary>
		public object readResolve()
		{
			// Swaps the deserialized instance for the cached one with the same path string.
			return getFromWireData(fPathParser);
		}

		public void writeExternal(ObjectOutputGlue out_Renamed)
		{
			fPathParser.smartWriteExternal(out_Renamed);
		}

		public void readExternal(ObjectInputGlue in_Renamed)
		{
			fPathParser = AgentMetricPrefixParser.smartReadExternalESEPathParser(in_Renamed);
		}

		internal static string computeAggregatePathString(AgentMetricPrefix prefixPath, AgentMetricPrefix suffixPath)
		{
			if (prefixPath.isEmpty())
			{
				return suffixPath.getPathURL(null);
			}
			if (suffixPath.isEmpty())
			{
				return prefixPath.getPathURL(null);
			}
			// '|' separates path segments; the empty-side checks stop a leading or trailing '|'
			// from appearing.
			return prefixPath.getPathURL(null) + '|' + suffixPath.getPathURL(null);
		}

		internal static string computeAggregatePathString(AgentMetricPrefix prefixPath, string suffixString)
		{
			if (prefixPath.isEmpty())
			{
				return suffixString;
			}
			if (suffixString == null || suffixString.Length == 0)
			{
				return prefixPath.getPathURL(null);
			}
			return prefixPath.getPathURL(null) + '|' + suffixString;
		}

		internal static string computeAggregatePathString(string prefixString, AgentMetricPrefix suffixPath)
		{
			if (prefixString == null || prefixString.Length == 0)
			{
				return suffixPath.getPathURL(null);
			}
			if (suffixPath.isEmpty())
			{
				return prefixString;
			}
			return prefixString + '|' + suffixPath.getPathURL(null);
		}

		private static AgentMetricPrefix getFromWireData(AgentMetricPrefixParser parser)
		{
			try
			{
				return getAgentMetricPrefix(parser);
			}
			catch (BadlyFormedNameException)
			{
				throw new SerializationException("Bad ESEPath name");
			}
		}

		private static AgentMetricPrefix lookupFromCacheNonSync(string pathURL)
		{
			return (AgentMetricPrefix)AgentMetricPrefix.sPathCache.getCanonicalObject(pathURL);
		}

		/// <summary>
		/// The cache key is the full path text, so prefixes built from strings and from parsers
		/// share entries.
		/// </summary>
		private static AgentMetricPrefix lookupFromCacheNonSync(AgentMetricPrefixParser pathParser)
		{
			// ESEPathParser only handles the single-object string
			return AgentMetricPrefix.lookupFromCacheNonSync(pathParser.getEntireString(null));
		}

		private static AgentMetricPrefix getFromCache(string pathURL)
		{
			// Lookup and insert happen under one lock, so each path string gets exactly one
			// instance.
			lock (AgentMetricPrefix.sPathCache)
			{
				AgentMetricPrefix agentMetricPrefix = AgentMetricPrefix.lookupFromCacheNonSync(pathURL);
				if (agentMetricPrefix == null)
				{
					agentMetricPrefix = AgentMetricPrefix.addToCacheNonSync(pathURL);
				}
				return agentMetricPrefix;
			}
		}

		internal static AgentMetricPrefix getFromCache(AgentMetricPrefixParser pathParser)
		{
			lock (AgentMetricPrefix.sPathCache)
			{
				AgentMetricPrefix agentMetricPrefix = AgentMetricPrefix.lookupFromCacheNonSync(pathParser);
				if (agentMetricPrefix == null)
				{
					agentMetricPrefix = AgentMetricPrefix.addToCacheNonSync(pathParser);
				}
				return agentMetricPrefix;
			}
		}

		private static AgentMetricPrefix addToCacheNonSync(string pathURL)
		{
			// Parsing in the constructor runs before insertion, so a badly formed path throws and
			// nothing is cached.
			return (AgentMetricPrefix)AgentMetricPrefix.sPathCache.getCanonicalObject(pathURL, new AgentMetricPrefix(pathURL));
		}

		private static AgentMetricPrefix addToCacheNonSync(AgentMetricPrefixParser pathParser)
		{
			// ESEPathParser only handles the single-object string
			return (AgentMetricPrefix)AgentMetricPrefix.sPathCache.getCanonicalObject(pathParser.getEntireString(null), new AgentMetricPrefix(pathParser));
		}

		public static AgentMetricPrefix getRootAgentMetricPrefix()
		{
			try
			{
				// The root is the prefix for the empty path string.
				return AgentMetricPrefix.getFromCache("");
			}
			catch (BadlyFormedNameException)
			{
				throw new UnexpectedExceptionError("Unable to get the root agent metric prefix");
			}
		}

		/// <summary> Returns an AgentMetricPrefix object corresponding to the specified path string.
		/// 
		/// </summary>
		/// <throws>  BadlyFormedNameException </throws>
		public static AgentMetricPrefix getAgentMetricPrefix(string pathString)
		{
			return AgentMetricPrefix.getFromCache(pathString);
		}

		/// <summary> Returns an AgentMetricPrefix object corresponding to the specified string array.
		/// 
		/// </summary>
		/// <throws>  BadlyFormedNameException </throws>
		public static AgentMetricPrefix getAgentMetricPrefix(string[] stringArray)
		{
			return AgentMetricPrefix.getAgentMetricPrefix(stringArray, 0, stringArray.Length);
		}

		/// <summary> Returns an AgentMetricPrefix object corresponding to the specified string array.
		/// 
		/// </summary>
		/// <throws>  BadlyFormedNameException </throws>
		public static AgentMetricPrefix getAgentMetricPrefix(string[] stringArray, int startIndex, int count)
		{
			AgentMetricPrefixParser parser = new AgentMetricPrefixParser(stringArray, startIndex, count);
			return AgentMetricPrefix.getFromCache(parser);
		}

		/// <summary> Returns an AgentMetricPrefix object corresponding that is the same as the specified path.
		/// 
		/// </summary>
		/// <throws>  BadlyFormedNameException  </throws>
		public static AgentMetricPrefix getAgentMetricPrefix(AgentMetricPrefix path)
		{
			// Prefixes are canonical, so the same instance is returned.
			return path;
		}

		/// <summary> Verifies that the specified resource name is well formed.</summary>
		/// <throws>  BadlyFormedNameException </throws>
		public static void verifyValidResource(string resourceName)
		{
			// The parser is built only for its validation and then discarded.
			new AgentMetricPrefixParser(resourceName); // we know this will throw if there's an error
		}

		/// <summary> Returns an AgentMetricPrefix object with the end of the first path and the beginning of the second path.
		/// 
		/// </summary>
		/// <throws>  BadlyFormedNameException  </throws>
		public static AgentMetricPrefix getAgentMetricPrefix(AgentMetricPrefix prefixPath, AgentMetricPrefix suffixPath)
		{
			AgentMetricPrefixParser parser = new AgentMetricPrefixParser(prefixPath, suffixPath);
			return AgentMetricPrefix.getFromCache(parser);
		}

		/// <summary> Returns an AgentMetricPrefix object with the end of the first path and the beginning of the second string.
		/// 
		/// </summary>
		/// <throws>  BadlyFormedNameException  </throws>
		public static AgentMetricPrefix getAgentMetricPrefix(AgentMetricPrefix prefixPath, string suffixString)
		{
			AgentMetricPrefixParser parser = new AgentMetricPrefixParser(prefixPath, suffixString);
			return AgentMetricPrefix.getFromCache(parser);
		}

		private static AgentMetricPrefix getAgentMetricPrefix(AgentMetricPrefixParser parser)
		{
			return AgentMetricPrefix.getFromCache(parser);
		}

		public char charAt(int index)
		{
			return fPathParser.charAt(index);
		}

		public int length()
		{
			return fPathParser.length();
		}

		public CharSequenceGlue subSequence(int start, int end)
		{
			return fPathParser.subSequence(start, end);
		}
	}
}
