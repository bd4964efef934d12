using System;
using System.Collections.Generic;

using com.melsabex.dotnetglue.java.io;
using com.melsabex.isengard.data;

namespace com.melsabex.introscope.spec.metric
{
	/// <summary>
	/// The full name of an agent, "Domain|Host|Process|AgentName" (its process URL), under which
	/// the server files the agent's metrics. Instances are interned by process URL.
	/// </summary>
	[Serializable]
	public sealed class AgentName : ExternalizableGlue, SerializableGlue, IIsengardReadResolve
	{
		private const long serialVersionUID = -1880423452718286379L;

		private static readonly Dictionary<string, AgentName> sAgentNames = new Dictionary<string, AgentName>();

		private AgentNameParser fParser;

		private string fProcessURL;

		/// <summary>Serialization constructor.</summary>
		public AgentName()
		{
		}

		private AgentName(AgentNameParser parser)
		{
			fParser = parser;
			fProcessURL = parser.getEntireString(null);
		}

		/// <summary>The agent of a process URL; throws BadlyFormedNameException unless it has the four segments.</summary>
		public static AgentName getAgentName(string processURL)
		{
			lock (sAgentNames)
			{
				AgentName name;
				if (processURL != null && sAgentNames.TryGetValue(processURL, out name))
				{
					return name;
				}
			}
			return intern(new AgentName(new AgentNameParser(processURL)));
		}

		/// <summary>The agent named by count segments of the array, from startIndex on.</summary>
		public static AgentName getAgentName(string[] segments, int startIndex, int count)
		{
			return intern(new AgentName(new AgentNameParser(segments, startIndex, count)));
		}

		private static AgentName intern(AgentName name)
		{
			lock (sAgentNames)
			{
				AgentName existing;
				if (sAgentNames.TryGetValue(name.fProcessURL, out existing))
				{
					return existing;
				}
				sAgentNames[name.fProcessURL] = name;
				return name;
			}
		}

		/// <summary>
		/// The index of the separator that ends the agent's part of a full metric path (the
		/// separator after the fourth segment), or -1 when the path holds no more than the agent.
		/// </summary>
		public static int findIndexOfPivotSeparatorInFullPath(string fullPath, string separator)
		{
			int index = -1;
			for (int i = 0; i < AgentNameParser.kSegmentCount; i++)
			{
				index = fullPath.IndexOf(separator, index + 1, StringComparison.Ordinal);
				if (index == -1)
				{
					return -1;
				}
			}
			return index;
		}

		public string getDomain()
		{
			return fParser.getSegment(AgentNameParser.kDomainSegment);
		}

		/// <summary>The agent's own name, the last segment.</summary>
		public string getAgentName()
		{
			return fParser.getSegment(AgentNameParser.kAgentNameSegment);
		}

		public string getProcessURL()
		{
			return fProcessURL;
		}

		public int getProcessURLHashCode()
		{
			return fProcessURL.GetHashCode();
		}

		/// <summary>"Host|Process|AgentName".</summary>
		public string getProcessURLWithoutDomain()
		{
			return fParser.getSubSegment(AgentNameParser.kHostSegment);
		}

		public override bool Equals(object o)
		{
			AgentName other = o as AgentName;
			return other != null && fProcessURL.Equals(other.fProcessURL);
		}

		public override int GetHashCode()
		{
			return getProcessURLHashCode();
		}

		public override string ToString()
		{
			return fProcessURL;
		}

		public void writeExternal(ObjectOutputGlue out_Renamed)
		{
			out_Renamed.writeObject(fProcessURL);
		}

		public void readExternal(ObjectInputGlue in_Renamed)
		{
			fParser = new AgentNameParser((string) in_Renamed.readObject());
			fProcessURL = fParser.getEntireString(null);
		}

		public object readResolve()
		{
			return intern(this);
		}
	}
}
