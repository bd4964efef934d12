// Stand-in for Microsoft.SharePoint.Administration.SPFarm and the farm objects SPMonitor (part 021)
// reads: SPServer, SPService, SPServiceInstance, their collections and SPObjectStatus.
// The farm is described by a plain text file: the path in the environment variable SPFARM_FILE,
// else SPFarm.txt beside the program. One entry a line, fields separated by '|' (service type
// names hold spaces), a line starting with '#' is a comment:
//   farm|<display name>
//   version|<build version, e.g. 14.0.0.0>
//   server|<name>|<address>
//   service|<type name>|<server name>|<Online or Disabled>[|<description>]
// The file is read on every SPFarm.Local, so a changed file shows at the next poll.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.SharePoint.Administration
{
	/// <summary>
	/// The farm of this machine, as the farm file describes it.
	/// </summary>
	public sealed class SPFarm
	{
		public const string kFarmFileVariable = "SPFARM_FILE";
		public const string kFarmFileName = "SPFarm.txt";

		private string fDisplayName = string.Empty;
		private Version fBuildVersion;
		private SPServerCollection fServers = new SPServerCollection();
		private SPServiceCollection fServices = new SPServiceCollection();

		/// <summary>The farm read from the farm file; null when there is no such file.</summary>
		public static SPFarm Local
		{
			get
			{
				string path = Environment.GetEnvironmentVariable(kFarmFileVariable);
				if (string.IsNullOrEmpty(path))
				{
					path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, kFarmFileName);
				}
				return File.Exists(path) ? read(File.ReadAllLines(path)) : null;
			}
		}

		public string DisplayName
		{
			get { return fDisplayName; }
		}

		/// <summary>Null when the farm file names no version.</summary>
		public Version BuildVersion
		{
			get { return fBuildVersion; }
		}

		public SPServerCollection Servers
		{
			get { return fServers; }
		}

		public SPServiceCollection Services
		{
			get { return fServices; }
		}

		private static SPFarm read(string[] lines)
		{
			SPFarm farm = new SPFarm();
			Dictionary<string, SPServer> servers = new Dictionary<string, SPServer>();
			Dictionary<string, SPService> services = new Dictionary<string, SPService>();
			foreach (string raw in lines)
			{
				string line = raw.Trim();
				if (line.Length == 0 || line.StartsWith("#"))
				{
					continue;
				}
				string[] f = line.Split('|');
				for (int i = 0; i < f.Length; i++)
				{
					f[i] = f[i].Trim();
				}
				if (f[0] == "farm")
				{
					farm.fDisplayName = f[1];
				}
				else if (f[0] == "version")
				{
					farm.fBuildVersion = new Version(f[1]);
				}
				else if (f[0] == "server")
				{
					SPServer server = new SPServer(f[1], f.Length > 2 ? f[2] : f[1]);
					servers[f[1]] = server;
					farm.fServers.add(server);
				}
				else if (f[0] == "service")
				{
					SPService service;
					if (!services.TryGetValue(f[1], out service))
					{
						service = new SPService(f[1]);
						services.Add(f[1], service);
						farm.fServices.add(service);
					}
					SPServer server = servers[f[2]];
					SPObjectStatus status = (SPObjectStatus) Enum.Parse(typeof(SPObjectStatus), f[3]);
					SPServiceInstance instance = new SPServiceInstance(server, service, status, f.Length > 4 ? f[4] : null);
					service.Instances.add(instance);
					server.ServiceInstances.add(instance);
				}
				else
				{
					throw new FormatException("farm file: unknown entry '" + f[0] + "'");
				}
			}
			return farm;
		}
	}

	/// <summary>The states of a service instance that SPMonitor tells apart.</summary>
	public enum SPObjectStatus
	{
		Online,
		Disabled
	}

	/// <summary>A server of the farm.</summary>
	public sealed class SPServer
	{
		private string fName;
		private string fAddress;
		private SPServiceInstanceCollection fServiceInstances = new SPServiceInstanceCollection();

		internal SPServer(string name, string address)
		{
			fName = name;
			fAddress = address;
		}

		public string Name
		{
			get { return fName; }
		}

		public string Address
		{
			get { return fAddress; }
		}

		/// <summary>The instances of farm services that run on this server.</summary>
		public SPServiceInstanceCollection ServiceInstances
		{
			get { return fServiceInstances; }
		}
	}

	/// <summary>A farm service, named by its type name, with its instances on the servers.</summary>
	public sealed class SPService
	{
		private string fTypeName;
		private SPServiceInstanceDependencyCollection fInstances = new SPServiceInstanceDependencyCollection();

		internal SPService(string typeName)
		{
			fTypeName = typeName;
		}

		public string TypeName
		{
			get { return fTypeName; }
		}

		public SPServiceInstanceDependencyCollection Instances
		{
			get { return fInstances; }
		}
	}

	/// <summary>One service on one server, and its state.</summary>
	public sealed class SPServiceInstance
	{
		private SPServer fServer;
		private SPService fService;
		private SPObjectStatus fStatus;
		private string fDescription;

		internal SPServiceInstance(SPServer server, SPService service, SPObjectStatus status, string description)
		{
			fServer = server;
			fService = service;
			fStatus = status;
			fDescription = description;
		}

		public SPServer Server
		{
			get { return fServer; }
		}

		public SPService Service
		{
			get { return fService; }
		}

		public SPObjectStatus Status
		{
			get { return fStatus; }
		}

		public string Description
		{
			get { return fDescription; }
		}
	}

	/// <summary>Base of the farm's read-only collections, in file order.</summary>
	public abstract class SPStandInCollection<T> : IEnumerable<T>
	{
		private List<T> fItems = new List<T>();

		public int Count
		{
			get { return fItems.Count; }
		}

		internal void add(T item)
		{
			fItems.Add(item);
		}

		public IEnumerator<T> GetEnumerator()
		{
			return fItems.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return fItems.GetEnumerator();
		}
	}

	public sealed class SPServerCollection : SPStandInCollection<SPServer>
	{
	}

	public sealed class SPServiceCollection : SPStandInCollection<SPService>
	{
	}

	public sealed class SPServiceInstanceCollection : SPStandInCollection<SPServiceInstance>
	{
	}

	public sealed class SPServiceInstanceDependencyCollection : SPStandInCollection<SPServiceInstance>
	{
	}
}
