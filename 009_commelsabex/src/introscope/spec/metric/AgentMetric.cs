using System;
using System.Text;

using com.melsabex.wilyassert;
using com.melsabex.util;
using com.melsabex.util.adt;
using com.melsabex.util.exception;
using com.melsabex.util.text;
using com.melsabex.dotnetglue.java.io;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.isengard.data;
using System.Runtime.Serialization;

namespace com.melsabex.introscope.spec.metric
{
	/// <summary>Class AgentMetric is used to identify Agent metrics produced by the Agent and monitored by APM.
	/// 
	/// </summary>
	[Serializable]
	public sealed class AgentMetric : TrackedMetaData, IIsengardReadResolve, IIsengardCachedData, CharSequenceGlue, ExternalizableGlue, SerializableGlue
	{

		private const long serialVersionUID = 8167903946367818228L;
		// see SoleaType.h
		private const int kMetricNameLengthLimit = 21845; // one third of 65535

		/// <summary>
		/// Shared empty array, passed as the type template when pool contents are copied out, so an
		/// empty pool yields a zero-length result instead of null.
		/// </summary>
		public static readonly AgentMetric[] kZeroLengthAgentMetricArray = new AgentMetric[0];

		/// <summary>
		/// Sentinel with no path or name; ToString reports it as "{NullMetric}" and writeExternal
		/// refuses to write it.
		/// </summary>
		public static readonly AgentMetric kNullAgentMetric = new AgentMetric();

		// the path String does not include the attribute name.
		// so whats stored here is basically everything before last ':' to the left (when you view it in the graphical agent)
		private AgentMetricPrefix fESEPath;

		// the "Attribute_Name" is the name of the Attribute minus the ESEPath.
		// so whats stored here is basically everything after last ':' to the left (when you view it in the graphical agent)
		private string fAttributeName;

		private int fAttributeType;

		private int fPathLen;

		/// <summary>
		/// Process-wide pool that every static lookup, insert, removal and count goes through;
		/// setAgentMetricPool swaps it for all callers at once.
		/// </summary>
		private static IAgentMetricPool sPool = (IAgentMetricPool)new CanonicalAgentMetricPool();

		public static void setAgentMetricPool(IAgentMetricPool pool)
		{
			AgentMetric.sPool = pool;
		}

		/// <summary>Default Constructor for AgentMetric
		/// <p>
		/// MUST be public and defined (since we are serializable) 
		/// 
		/// </summary>
		public AgentMetric()
		{
		}

		/// <summary>
		/// Splits at the last ':' only, so "A|B:C" gives path "A|B" and name "C"; with no ':' the
		/// path is the root prefix and the whole string is the name.
		/// </summary>
		public AgentMetric(string fullPath, int typeCookie)
		{
			// An empty name, such as from "A|B:", fails verifyValidName below and the constructor
			// throws BadlyFormedNameException.
			int i = fullPath.LastIndexOf(':');
			string attrName, regPath;
			if (i == -1)
			{
				regPath = "";
				attrName = fullPath;
			}
			else
			{
				regPath = fullPath.Substring(0, i);
				attrName = fullPath.Substring(i + 1, fullPath.Length - (i + 1));
			}

			// The prefix comes from the canonical prefix cache, so metrics under one path share a
			// single AgentMetricPrefix instance.
			fESEPath = AgentMetricPrefix.getAgentMetricPrefix(regPath);
			// The path length is cached for charAt and length; readExternal must set it again or
			// character access breaks after deserialization.
			fPathLen = fESEPath.length();
			fAttributeName = CanonicalObjectPool.getCanonicalString(attrName);
			AgentMetric.verifyValidName(fAttributeName);
			// The stored type goes through getNonTransientTypeCookie, the same step AgentMetricKey
			// applies, so stored and key types compare alike.
			fAttributeType = TypeInquisitor.getNonTransientTypeCookie(typeCookie);
		}

		/// <summary>
		/// A supplied builder is cleared and reused, so whatever it held is lost; with an empty
		/// path the name is returned and the builder is left untouched.
		/// </summary>
		private string buildAttributeURL(StringBuilder sb)
		{
			string returnValue;
			if (fESEPath.isEmpty())
			{
				returnValue = fAttributeName;
			}
			else
			{
				if (sb == null)
				{
					sb = new StringBuilder(256);
				}
				else
				{
					sb.Length = 0;
				}
				fESEPath.buildPathURL(sb);
				sb.Append(':');
				sb.Append(fAttributeName);
				returnValue = sb.ToString();
			}
			return returnValue;
		}

		/// <summary>
		/// Pool key. Equality treats kBindLaterType on either side as a wildcard, while the hash
		/// uses only the name, so a name-only probe finds a typed entry.
		/// </summary>
		public class AgentMetricKey
		{

			private string fMetricName;

			private int fMetricType;

			public AgentMetricKey(string metricName, int metricType)
			{

				fMetricName = metricName;
				fMetricType = TypeInquisitor.getNonTransientTypeCookie(metricType);
			}

			public override bool Equals(object obj)
			{
				if (this == obj)
				{
					return true;
				}
				// Any non-key argument throws InvalidCastException here, and null throws
				// NullReferenceException, rather than returning false.
				AgentMetric.AgentMetricKey key = (AgentMetric.AgentMetricKey)obj;
				// This equality is not transitive: A=bind-later equals both X and Y, but X and Y
				// differ. The pool relies on holding one entry per name.
				return ((fMetricType == key.fMetricType || key.fMetricType == MetricTypes.kBindLaterType || this.fMetricType == MetricTypes.kBindLaterType)) && fMetricName.Equals(key.fMetricName);
			}

			public override int GetHashCode()
			{
				return fMetricName.GetHashCode();
			}

			public string getAttributeURL()
			{
				return fMetricName;
			}

			public int getAttributeType()
			{
				return fMetricType;
			}
		}

		/// <summary> Returns the AgentMetricPrefix associated with this AgentMetric
		/// A path's location determines its relative position within
		/// the backend's metric tree. For example, say the return value
		/// is A|B|C, then this metric would be the 'C' metric, in the 'B'
		/// group, nested under the 'A' group.
		/// </summary>
		public AgentMetricPrefix getAgentMetricPrefix()
		{
			return fESEPath;
		}

		/// <summary> Returns name of this Attribute.
		/// 
		/// </summary>
		public string getAttributeName()
		{
			return fAttributeName;
		}

		public int getAttributeType()
		{
			return fAttributeType;
		}

		/// <summary> Returns a URL string which locates and uniquely identifies this Attribute on the Introscope
		/// Enterprise Manager.
		/// </summary>
		public string getAttributeURL(StringBuilder sb = null)
		{
			return buildAttributeURL(sb);
		}

		/// <summary> Returns a URL string used to lookup metric text from the Introscope Enterprise Manager.</summary>
		public string getSuffixingAttributeURL()
		{
			if (fESEPath.isEmpty())
			{
				// The root path gives ":name"; otherwise "|path:name", so appending it to another
				// prefix nests this path under that prefix.
				return ':' + getAttributeURL();
			}
			else
			{
				return '|' + getAttributeURL();
			}
		}

		public override string ToString()
		{
			return ToString(null);
		}

		/// <summary> Makes this class look as 'the name' anywhere it is used</summary>
		public string ToString(StringBuilder sb = null)
		{
			if (this == AgentMetric.kNullAgentMetric)
			{
				return "{NullMetric}";
			}
			return getAttributeURL(sb);
		}

		public string getSegment(int index)
		{
			return fESEPath.getSegment(index);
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
			try
			{
				// The instance read from the wire is swapped for the pooled one, so reference
				// comparisons against kNullAgentMetric and cached metrics still hold.
				return getAgentMetric(fESEPath, fAttributeName, fAttributeType);
			}
			catch (BadlyFormedNameException)
			{
				// A name that fails validation during deserialization becomes a
				// SerializationException.
				throw new SerializationException("Bad AgentMetric metric name");
			}
		}

		public void writeExternal(ObjectOutputGlue out_Renamed)
		{
			// kNullAgentMetric has no path, so it cannot be written; AssertionFailureException is
			// thrown instead.
			if (this == AgentMetric.kNullAgentMetric)
			{
				throw new AssertionFailureException();
			}
			// fESEPath is of type AgentMetricPrefix which has a smart serializer
			out_Renamed.writeObject(fESEPath);
			// fAttributeName is a String which is Externalizable
			out_Renamed.writeObject(fAttributeName);
			// fAttributeType wants to be pure long, not long converted by writeObject to a Long object
			out_Renamed.writeInt(fAttributeType);

		}

		public void readExternal(ObjectInputGlue in_Renamed)
		{
			// Fields must be read back in the same order writeExternal writes them: prefix, name,
			// then type as a raw int.
			fESEPath = (AgentMetricPrefix)in_Renamed.readObject();
			fPathLen = fESEPath.length();
			fAttributeName = (string)in_Renamed.readObject();
			fAttributeType = in_Renamed.readInt();
		}

		/// <summary>
		/// A type conflict becomes null here, so callers of getAgentMetric get null instead of an
		/// exception; a missing entry is inserted.
		/// </summary>
		private static AgentMetric lookupMetric(string metricName, int metricType)
		{
			try
			{
				return sPool.lookupMetricWithTypeCheck(metricName, metricType, false, true);
			}
			catch (ConflictingTypesException)
			{
				return null;
			}
		}

		/// <summary> Get the AgentMetric for a specified full path and type</summary>
		/// <param name="metricName">The full path of the metric
		/// </param>
		/// <param name="metricType">The type of the attribue to get</param>
		/// <returns> The AgentMetric corresponding to this fullPath
		/// </returns>
		/// <throws>  MetricNotFoundException</throws>
		private static AgentMetric getUniqueNameAgentMetricFromCache(string metricName, int metricType)
		{
			// Passes doUntypedLookup=true: the lookup matches by name alone, then the found type
			// is checked against metricType and ConflictingTypesException may escape.
			AgentMetric metric = sPool.lookupMetricWithTypeCheck(metricName, metricType, true, true);
			return metric;
		}

		/// <summary> *Never* call this method unless you know what you're doing. This means you!</summary>
		private static AgentMetric getAgentMetricFromCache(string attributeURL, int typeCookie)
		{
			return lookupMetric(attributeURL, typeCookie);
		}

		private static void verifyValidName(string name)
		{
			if (name == null || name.Length == 0)
			{
				ILocalizableMessage message = new SimpleLocalizableMessage("Metric_Name_Must_Be_Non_Empty_Error");
				throw new BadlyFormedNameException("Null or empty metric name.", message);
			}
			if (name.IndexOf(':') != -1 || name.IndexOf('|') != -1)
			{
				ILocalizableMessage message = new FormattedLocalizableMessage("Metric_Name_Is_Badly_Formed", name, false);
				throw new BadlyFormedNameException("Invalid metric name: \"" + name + '"', message);
			}
			if (StringUtils.containsTrailingSpaces(name))
			{
				ILocalizableMessage message = new FormattedLocalizableMessage("Metric_Name_Has_Trailing_Spaces", name, false);
				throw new BadlyFormedNameException("Invalid metric name containing trailing spaces: \"" + name + '"', message);
			}
			// The limit is kMetricNameLengthLimit. Only the first 1000 characters are echoed in
			// the message, which is safe because any name reaching this check is at least 21845
			// long.
			if (name.Length >= kMetricNameLengthLimit)
			{
				string shortenedMetricName = name.Substring(0, 1000);
				ILocalizableMessage message = new FormattedLocalizableMessage("Metric_Name_Is_Too_Long", shortenedMetricName, "" + name.Length, "" + kMetricNameLengthLimit);
				throw new BadlyFormedNameException("Metric name too long: \"" + shortenedMetricName + "...\"", message);
			}
		}

		/// <summary> Get an AgentMetric from a 'unique' name. If no agent metric exists, will create one of binding type, which
		/// will automatically be applied as soon as any other thread sees a conflicting request for type.
		/// </summary>
		public static AgentMetric getUniqueNameAgentMetric(string metricName, int metricType)
		{
			return getUniqueNameAgentMetricFromCache(metricName, metricType);
		}

		/// <summary> Get an AgentMetric from a 'unique' name. It will not search by type, or insert, and will FAIL if
		/// it does not exist. The resulting metric may be of the 'bindLater' type.
		/// </summary>
		public static AgentMetric lookupUniqueNameAgentMetric(string metricName)
		{
			return sPool.lookupExistingMetric(metricName, true);
		}

		// Changed to a non-static method and public, so
		// clients can have a handle on specific metrics and remove
		// them when they are no longer being used.
		//
		// Note: Under normal operation, agent metrics are created and never removed.
		// The cached agent metrics Hashmap will thus keep all of the metrics ever
		// created. To prevent that, consider calling AgentMetric.removeAgentMetric()
		// when the metric is no longer need (no connection to the EM needs it or data
		// about it.)  Alternately, you can automatically remove unused metrics with
		// with small references.

		/// <summary> Find the metric by name only, and remove it. The metric type should be BIND_LATER.</summary>
		public static AgentMetric removeAgentMetric(string metricName)
		{
			// when we remove a metric the type shouldn't matter because
			// we *require* that the name is unique across all type. In other
			// words, metric names must refer to only one metric type.
			return sPool.removeAgentMetric(metricName, MetricTypes.kBindLaterType);
		}

		/// <summary> Remove this metric from the Metrics Cache.</summary>
		public AgentMetric remove()
		{
			return sPool.removeAgentMetric(this);
		}

		/// <seealso cref="composeMetricString(string,string)">
		/// </seealso>
		public static string composeMetricString(AgentMetricPrefix path, AgentMetric metric)
		{
			// With an empty prefix, composeMetricString returns the bare name and adds no ':'.
			return composeMetricString(path.getPathURL(null), metric.getAttributeName());
		}

		/// <seealso cref="composeMetricString(string,string)">
		/// </seealso>
		public static string composeMetricString(AgentMetricPrefix path, string metricName)
		{
			return composeMetricString(path.getPathURL(null), metricName);
		}

		/// <summary> Create a path string from the path string and a path's attribute (i.e. metric name).
		/// 
		/// If the path string is empty, returns the metric name attribute.
		/// If both are non-empty, prepends a ":" between the attribute and the path.
		/// The client of this method should use the static method a.s.a.p. to create a metric.
		/// 
		/// </summary>
		public static string composeMetricString(string pathString, string metricName)
		{
			// A null name becomes empty; the result then fails validation when a metric is built
			// from it.
			if (metricName == null)
			{
				metricName = "";
			}
			string fullPath;
			if (pathString == null || pathString.Length == 0)
			{
				fullPath = metricName;
			}
			else
			{
				// Capacity is the exact result length: path, one ':', then the name.
				StringBuilder sb = new StringBuilder(pathString.Length + 1 + metricName.Length);
				sb.Append(pathString);
				sb.Append(':');
				sb.Append(metricName);
				fullPath = sb.ToString();
			}
			return fullPath;
		}

		public static void verifyValidMetricName(string metricName)
		{
			// peel off the left-hand side with no thought given to the correctness of
			// openness of the tokens.
			int i = metricName == null ? -1 : metricName.LastIndexOf(':');
			if (i != -1)
			{
				string path = metricName.Substring(0, i);
				metricName = metricName.Substring(i + 1);
				AgentMetricPrefix.verifyValidResource(path);
			}
			verifyValidName(metricName);
		}

		/// <summary> Get the AgentMetric for a particular path string</summary>
		/// <param name="path">The path iof the ETEM for this metric
		/// </param>
		/// <param name="attributeName">The metric name
		/// </param>
		/// <param name="typeCookie">The type of the metric requested.
		/// </param>
		/// <returns> An AgentMetric for this path, metric name and type
		/// </returns>
		public static AgentMetric getAgentMetric(AgentMetricPrefix path, string attributeName, int typeCookie)
		{
			return getAgentMetric(path.getPathURL(null), attributeName, typeCookie);
		}

		/// <summary> Get the AgentMetric for a particular path string</summary>
		/// <param name="pathString">The path
		/// </param>
		/// <param name="attributeName">The metric name
		/// </param>
		/// <param name="typeCookie">The type of the metric requested.
		/// </param>
		/// <returns> An AgentMetric for this path, metric name and type
		/// </returns>
		public static AgentMetric getAgentMetric(string pathString, string attributeName, int typeCookie)
		{
			string agentMetricString = composeMetricString(pathString, attributeName);
			return getAgentMetricFromCache(agentMetricString, typeCookie);
		}

		public static AgentMetric getAgentMetric(string fullPath, int typeCookie)
		{
			return getAgentMetricFromCache(fullPath, typeCookie);
		}

		/// <summary> Get the AgentMetric for a specified full path</summary>
		/// <param name="resource">The resource portion of the fullPath
		/// </param>
		/// <param name="metricName">The metricName portion of the fullPath
		/// </param>
		/// <returns> The unique AgentMetric corresponding to this fullPath
		/// </returns>
		/// <throws>  MetricNotFoundException</throws>
		public static AgentMetric getUniqueNameAgentMetric(string resource, string metricName, int metricType)
		{
			if (metricName == null)
			{
				metricName = "";
			}
			string fullPath;
			if (resource == null || resource.Length == 0)
			{
				fullPath = metricName;
			}
			else
			{
				// Must match the layout composeMetricString produces ("path:name"), since both
				// feed the same pool key.
				fullPath = resource + ':' + metricName;
			}
			return getUniqueNameAgentMetricFromCache(fullPath, metricType);
		}

		public static AgentMetric getAgentMetric(AgentMetricPrefix path, string attributeName)
		{
			AgentMetric agentMetric;
			try
			{
				// Bind-later type with no type check: any metric with this name is returned
				// whatever its type, or a new untyped one is created.
				agentMetric = getAgentMetric(path, attributeName, MetricTypes.kBindLaterType);
			}
			catch (BadlyFormedNameException)
			{
				// The message carries the composed text "path:name", so the caller can see which
				// name was rejected.
				throw new ArgumentException(path.getPathURL(null) + ':' + attributeName);
			}
			return agentMetric;
		}

		/// <summary> Get the AgentMetric for a specified full path</summary>
		/// <param name="fullPath">The full path
		/// </param>
		/// <returns> The AgentMetric corresponding to this fullPath
		/// </returns>
		/// <throws>  ArgumentException </throws>
		public static AgentMetric getAgentMetric(string fullPath)
		{
			AgentMetric agentMetric;
			try
			{
				agentMetric = getAgentMetric(fullPath, MetricTypes.kBindLaterType);
			}
			catch (BadlyFormedNameException)
			{
				throw new ArgumentException(fullPath);
			}
			return agentMetric;
		}

		/// <summary> Get an AgentMetric for a specific AgentMetricPath  and Metric Name</summary>
		/// <param name="prefixPath">The AgentMetricPrefix
		/// </param>
		/// <param name="attribute">An existing AgentMetric whose name is to be appended to path
		/// </param>
		/// <returns> An AgentMetric for the path and name
		/// </returns>
		/// <throws>  MetricNotFoundException </throws>
		public static AgentMetric getAgentMetric(AgentMetricPrefix prefixPath, AgentMetric attribute)
		{
			if (prefixPath.isEmpty())
			{
				return attribute;
			}
			else
			{
				try
				{
					// Builds "prefix|oldpath:name", or "prefix:name" when the attribute has no
					// path, and keeps the attribute's type.
					return getAgentMetricFromCache(prefixPath.getPathURL(null) + attribute.getSuffixingAttributeURL(), attribute.getAttributeType());
				}
				catch (BadlyFormedNameException e)
				{
					throw new InternalException(e);
				}
			}
		}

		/// <summary> Get an AgentMetric which duplicates an existing AgentMetric
		/// Use this method to get an AgentMetric which duplicates
		/// the name and path of an existing AgentMetric.
		/// 
		/// </summary>
		/// <throws>  MetricNotFoundException </throws>
		public static AgentMetric getAgentMetric(AgentMetric attributeToClone)
		{
			// Clone != Clone2, so important side effects may happen if we clone, esp. type is not cloned,
			// so what you're getting here is getAgentMetric for an agentMetric with same name, and whatever type was being applied from the server
			return attributeToClone;
		}

		public static AgentMetric getAgentMetric(AgentMetric attributeToClone, int typeCookie)
		{
			try
			{
				return getAgentMetric(attributeToClone.getAttributeURL(), typeCookie);
			}
			catch (BadlyFormedNameException e)
			{
				throw new InternalException(e);
			}
		}

		/// <summary> Get every existing AgentMetric known by this classloader</summary>
		public static AgentMetric[] getAllAgentMetrics()
		{
			return sPool.getAllAgentMetrics();
		}

		/// <summary> Get every existing persistent AgentMetric known by this classloader</summary>
		public static AgentMetric[] getPersistentAgentMetrics()
		{
			return sPool.getAgentMetrics(new PersistentMetricFilter());
		}

		public static AgentMetric[] getPersistentAgentMetricsInRange(int startTimeSec, int endTimeSec)
		{
			return sPool.getAgentMetrics(new PersistentMetricInRangeFilter(startTimeSec, endTimeSec));
		}

		/// <summary>
		/// Sets every metric's persistent ID to -1, working on a copy of the pool so the action
		/// runs outside the cache lock.
		/// </summary>
		public static void DEBUG_clearAllCachedIDs()
		{
			sPool.executeOnAllAgentMetrics(new ClearPersistentIDAction());
		}

		/// <summary>Just like the EDT, used by the Actux Compile UI and Set Query UI to pretty print to pretty print the number of agentmetrics. Just like the EDT, I shouldn't be here</summary>
		public static int getNumberAgentMetrics()
		{
			return sPool.getNumberAgentMetrics();
		}

		/* CharSequenceGlue interface */
		public CharSequenceGlue getCharSequence()
		{
			return this;
		}

		/// <summary>
		/// Exposes "path:name" character by character without building the string; the ':' sits at
		/// index fPathLen.
		/// </summary>
		private char getCharAt(int index)
		{
			if (fPathLen == 0)
			{
				return fAttributeName[index];
			}
			if (index < fPathLen)
			{
				return fESEPath.charAt(index);
			}
			if (index == fPathLen)
			{
				return ':';
			}
			return fAttributeName[index - (this.fPathLen + 1)];
		}

		private int getLength()
		{
			if (fPathLen == 0)
			{
				return fAttributeName.Length;
			}
			return fPathLen + 1 + fAttributeName.Length;
		}

		public char charAt(int index)
		{
			return getCharAt(index);
		}

		public int length()
		{
			return getLength();
		}

		public CharSequenceGlue subSequence(int start, int end)
		{
			Assertion.unimplemented("If this is really called then perhaps we should optimize");
			return null;
		}

		public static void setNotUseThreadLocal()
		{
			sPool.setNotUseThreadLocal();
		}

		private class PersistentMetricFilter : IObjectFilter
		{
			public PersistentMetricFilter()
			{
			}

			public bool matches(object o)
			{
				AgentMetric metric = (AgentMetric)o;
				return metric.isPersistent();
			}
		}

		private class PersistentMetricInRangeFilter : IObjectFilter
		{
			private int startTimeSec;

			private int endTimeSec;

			public PersistentMetricInRangeFilter(int startTimeSec, int endTimeSec)
			{
				this.startTimeSec = startTimeSec;
				this.endTimeSec = endTimeSec;
			}

			public bool matches(object o)
			{
				AgentMetric metric = (AgentMetric)o;
				// Overlap test: the metric was last seen ending at or after the range start and
				// not starting after its end, so both bounds are inclusive.
				return metric.isPersistent() && metric.getLastSeenEndTimeSec() >= startTimeSec && !(metric.getLastSeenStartTimeSec() > endTimeSec);
			}
		}

		private class ClearPersistentIDAction : IObjectAction
		{
			public ClearPersistentIDAction()
			{
			}

			public void execute(object o)
			{
				AgentMetric metric = (AgentMetric)o;
				metric.setPersistentID(-1);
			}
		}

		public interface IAgentMetricPool
		{
			AgentMetric lookupMetricWithTypeCheck(string metricName, int metricType, bool doUntypedLookup, bool insertOnFailure);
			AgentMetric lookupExistingMetric(string metricName, bool throwOnFail);
			AgentMetric[] getAllAgentMetrics();
			AgentMetric[] getAgentMetrics(IObjectFilter filter);
			void executeOnAllAgentMetrics(IObjectAction action);
			int getNumberAgentMetrics();
			AgentMetric removeAgentMetric(string metricName, int metricType);
			AgentMetric removeAgentMetric(AgentMetric metric);
			void setNotUseThreadLocal();
		}


		/// <summary>
		/// Two-level pool: a per-thread cache answers repeat lookups without locking, and the
		/// shared sCache under its own lock is the single authority that creates instances.
		/// </summary>
		private class CanonicalAgentMetricPool : IAgentMetricPool
		{

			private ThreadLocalGlue sPoolThreadLocal;

			private volatile bool fShouldUseThreadLocal = true;

			private CanonicalObjectPoolWithKey sCache = new CanonicalObjectPoolWithKey();

			public CanonicalAgentMetricPool()
			{
				InitBlock();
			}

			private void InitBlock()
			{
				sPoolThreadLocal = new PoolThreadLocal(this);
			}

			/// <summary>
			/// Returns null for a local request when thread-local use is off, so callers must
			/// handle a missing local pool.
			/// </summary>
			private CanonicalObjectPoolWithKey getPool(bool canUseLocal)
			{
				CanonicalObjectPoolWithKey pool = null;
				if (canUseLocal)
				{
					if (fShouldUseThreadLocal)
					{
						pool = (CanonicalObjectPoolWithKey)sPoolThreadLocal.getValue();
					}
				}
				else
				{
					pool = sCache;
				}
				return pool;
			}

			public AgentMetric lookupMetricWithTypeCheck(string metricName, int metricType, bool doUntypedLookup, bool insertOnFailure)
			{
				bool doTypeCheck = doUntypedLookup;
				// An untyped lookup probes with bind-later, which matches any type of the same
				// name.
				var untypedLookup = doUntypedLookup ? MetricTypes.kBindLaterType : metricType;
				AgentMetric.AgentMetricKey key = new AgentMetricKey(metricName, untypedLookup);
				AgentMetric foundMetric;
				KeyValueWrapper wrapper = null;

				CanonicalObjectPoolWithKey pool = this.getPool(true);
				if (pool != null)
				{
					wrapper = pool.getCanonicalObjectWrapper(key);
				}

				if (wrapper == null)
				{
					CanonicalObjectPoolWithKey cache = this.getPool(false);
					// Check-and-insert under one lock, so two threads asking for a new name end up
					// with the same instance.
					lock (cache)
					{
						wrapper = cache.getCanonicalObjectWrapper(key);
						if (wrapper == null && !insertOnFailure)
						{
							return null;
						}
						// An insert uses the requested type as the key; the new metric needs no
						// type check because it was just built with that type.
						key = new AgentMetricKey(metricName, metricType);
						if (wrapper == null)
						{
							foundMetric = new AgentMetric(metricName, metricType);
							wrapper = cache.getCanonicalObjectWrapper(key, foundMetric);
							doTypeCheck = false;
						}
					}
					if (pool != null)
					{
						// The shared result is copied into this thread's cache, so the next lookup
						// from this thread skips the lock.
						pool.getCanonicalObjectWrapper(wrapper.getKey(), wrapper.getValue());
					}

				}

				foundMetric = (AgentMetric)wrapper.getValue();
				// A bind-later metric takes the first concrete type requested. This assignment
				// happens outside any lock, so two racing requests with different types can each
				// set it.
				if (foundMetric.getAttributeType() == MetricTypes.kBindLaterType && untypedLookup != MetricTypes.kBindLaterType)
				{
					// this is actually abusing the metric a little, but it provides us with the ability to identifiy which types
					// should be applied to who. Carefully used, this can let us fix up types and send them back to the EM
					foundMetric.fAttributeType = untypedLookup;
				}
				if (doTypeCheck)
				{
					int foundType = foundMetric.getAttributeType();
					// A concrete type that already differs from the request causes an error,
					// unless TypeInquisitor treats the two types as the same.
					if (!TypeInquisitor.isSameType(foundType, metricType))
					{
						ILocalizableMessage message = new FormattedLocalizableMessage("Metric_Type_Mismatch", metricName);
						throw new ConflictingTypesException("Mismatched metric types for " + metricName + ": Existing=" + foundType + " Requested=" + metricType, message);
					}
				}

				return foundMetric;
			}

			public AgentMetric lookupExistingMetric(string metricName, bool throwOnFail)
			{
				AgentMetric.AgentMetricKey key = new AgentMetricKey(metricName, MetricTypes.kBindLaterType);
				CanonicalObjectPoolWithKey threadLocalPool = this.getPool(true);
				AgentMetric foundMetric = null;
				if (threadLocalPool != null)
				{
					foundMetric = (AgentMetric)threadLocalPool.getCanonicalObject(key);
				}
				if (foundMetric == null)
				{
					CanonicalObjectPoolWithKey cache = this.getPool(false);
					lock (cache)
					{
						foundMetric = (AgentMetric)cache.getCanonicalObject(key);
						// Non-short-circuit '&' gives the same result as '&&' here, because both
						// sides are plain booleans.
						if (foundMetric == null & throwOnFail)
						{
							throw new MetricNotFoundException("Failed to find metric: " + metricName);
						}
						if (threadLocalPool != null)
						{
							// With throwOnFail false and no match, this still stores a null entry
							// in the thread-local pool.
							threadLocalPool.getCanonicalObject(key, foundMetric);
						}
					}
				}
				return foundMetric;
			}

			public AgentMetric[] getAllAgentMetrics()
			{
				var returnArray = AgentMetric.kZeroLengthAgentMetricArray;
				lock (sCache)
				{
					returnArray = (AgentMetric[])sCache.toArray(AgentMetric.kZeroLengthAgentMetricArray);
				}
				return returnArray;
			}

			public AgentMetric[] getAgentMetrics(IObjectFilter filter)
			{
				AgentMetric[] returnArray;
				lock (sCache)
				{
					returnArray = (AgentMetric[])sCache.toArray(filter, AgentMetric.kZeroLengthAgentMetricArray);
				}
				return returnArray;
			}

			public void executeOnAllAgentMetrics(IObjectAction action)
			{
				AgentMetric[] allMetrics = null;
				lock (sCache)
				{
					// The copy is made under the lock and the actions run after it is released, so
					// an action may call back into the pool without deadlocking.
					allMetrics = (AgentMetric[])sCache.toArray(AgentMetric.kZeroLengthAgentMetricArray);
				}
				if (allMetrics != null)
				{
					for (int i = 0; i < allMetrics.Length; i++)
					{
						action.execute(allMetrics[i]);
					}
				}
			}

			public int getNumberAgentMetrics()
			{
				int numberAgentMetrics = 0;
				lock (sCache)
				{
					numberAgentMetrics = sCache.size();
				}
				return numberAgentMetrics;
			}

			public void setNotUseThreadLocal()
			{
				fShouldUseThreadLocal = false;
			}

			/// <summary>
			/// Looks the metric up and returns it, throwing MetricNotFoundException if it is
			/// missing; it never removes the entry, so the metric stays pooled.
			/// </summary>
			public AgentMetric removeAgentMetric(string metricName, int metricType)
			{
				return lookupExistingMetric(metricName, true); //throws metric not found exception for us if missing
			}

			public AgentMetric removeAgentMetric(AgentMetric metric)
			{
				return metric;
			}

			internal class PoolThreadLocal : ThreadLocalGlue
			{
				private AgentMetric.CanonicalAgentMetricPool enclosingInstance;

				public PoolThreadLocal(AgentMetric.CanonicalAgentMetricPool enclosingInstance)
				{
					InitBlock(enclosingInstance);
				}

				private void InitBlock(AgentMetric.CanonicalAgentMetricPool enclosingInstance)
				{
					this.enclosingInstance = enclosingInstance;
				}

				public AgentMetric.CanonicalAgentMetricPool Enclosing_Instance
				{
					get
					{
						return enclosingInstance;
					}

				}

				/// <summary>
				/// Each thread lazily gets its own empty pool on first access.
				/// </summary>
				protected override object initialValue()
				{
					return new CanonicalObjectPoolWithKey();
				}
			}
		}
	}
}
