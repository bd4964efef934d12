/*
 * Static helpers that read and write named entries in an annotation map, keyed by the string
 * constants declared here. Every getter returns null when the map itself is null, or false in the
 * case of isBackend, and casts the stored value to the type it expects. Setters call put with no
 * null check, so they need a real map. getAnnotationMapForType builds a fresh map seeded with a
 * Type entry. setCalledPath creates the called-paths set on first use and adds to it afterwards.
 */
using System;
using com.melsabex.introscope;
using com.melsabex.introscope.spec.metric;
using com.melsabex.introscope.spec.server.beans.metricannotation;
using com.melsabex.util.feedback;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;

namespace com.melsabex.introscope.spec.server.beans.metricannotation
{

	public class MetricTreeAnnotationHelper
	{
        /// <summary>
        /// Two values for the Type entry; setType itself accepts any string.
        /// </summary>
        public const System.String kApplicationType = "Application";
        public const System.String kDatabaseType = "Database";

        /// <summary>
        /// Map keys shared by every getter and setter below; changing a key's text means getters no
        /// longer find entries written under the old text.
        /// </summary>
        public const System.String kType = "Type";
        public const System.String kIsBackend = "IsBackend";
        public const System.String kDBVendor = "DBVendor";
        public const System.String kDBHost = "DBHost";
        public const System.String kDBPort = "DBPort";
        public const System.String kOracleSID = "OracleSID";
        public const System.String kApplicationName = "ApplicationName";
        public const System.String kApplicationRootPath = "AppRootPath";
        public const System.String kDeploymentDescriptor = "DeploymentDescriptor";
        public const System.String kStrutsServlet = "StrutsServlet";
        public const System.String kStrutsConfig = "StrutsConfig";
        public const System.String kCalledPaths = "CalledPaths";
		
		public static System.String getApplicationName(MapGlue annotation)
		{
			if (annotation == null)
			{
				return null;
			}
			// The cast throws InvalidCastException if some other code stored a non-string value
			// under this key; a missing key yields null.
			return (System.String) annotation.getValue(kApplicationName);
		}
		
		public static void setApplicationName(MapGlue annotation, System.String name)
		{
			// A null map here throws NullReferenceException, unlike the getters, which tolerate
			// null.
			annotation.put(kApplicationName, name);
		}
		
		public static System.String getDeploymentDescriptor(MapGlue annotation)
		{
			if (annotation == null)
			{
				return null;
			}
			return (System.String) annotation.getValue(kDeploymentDescriptor);
		}
		
		public static void setDeploymentDescriptor(MapGlue annotation, System.String descriptor)
		{
			annotation.put(kDeploymentDescriptor, descriptor);
		}
		
		public static System.String getApplicationRootPath(MapGlue annotation)
		{
			if (annotation == null)
			{
				return null;
			}
			return (System.String) annotation.getValue(kApplicationRootPath);
		}
		
		public static void setApplicationRootPath(MapGlue annotation, System.String path)
		{
			annotation.put(kApplicationRootPath, path);
		}
		
		public static System.String getType(MapGlue annotation)
		{
			if (annotation == null)
			{
				return null;
			}
			return (System.String) annotation.getValue(kType);
		}
		
		public static void setType(MapGlue annotation, System.String type)
		{
			annotation.put(kType, type);
		}
		
		public static bool isBackend(MapGlue annotation)
		{
			if (annotation == null)
			{
				return false;
			}
			// A missing entry and a stored false both give false; only a stored true gives true.
			BooleanGlue backend = (BooleanGlue) annotation.getValue(kIsBackend);
			return backend != null && backend.booleanValue();
		}
		
		public static void setIsBackend(MapGlue annotation, bool value_Renamed)
		{
			// Stores the shared BooleanGlue constants rather than a bare bool, so the BooleanGlue
			// cast in isBackend succeeds.
			annotation.put(kIsBackend, value_Renamed?BooleanGlue.kTrue:BooleanGlue.kFalse);
		}
		
		public static MapGlue getAnnotationMapForType(System.String type)
		{
			// For example, getAnnotationMapForType(kDatabaseType) returns a new map with the
			// single entry Type = "Database".
			MapGlue result = new HashMapGlue();
			setType(result, type);
			return result;
		}

        public static void setDatabaseHost(MapGlue annotation, System.String host)
		{
			annotation.put(kDBHost, host);
		}
		
		public static System.String getDatabaseHost(MapGlue annotation)
		{
			if (annotation == null)
			{
				return null;
			}
			return (System.String) annotation.getValue(kDBHost);
		}
		
		/// <summary>
		/// The port is stored and returned as a string, not parsed as a number.
		/// </summary>
		public static void setDatabasePort(MapGlue annotation, System.String port)
		{
			annotation.put(kDBPort, port);
		}
		
		public static System.String getDatabasePort(MapGlue annotation)
		{
			if (annotation == null)
			{
				return null;
			}
			return (System.String) annotation.getValue(kDBPort);
		}
		
		public static void setDatabaseVendor(MapGlue annotation, System.String vendor)
		{
			annotation.put(kDBVendor, vendor);
		}
		
		public static System.String getDatabaseVendor(MapGlue annotation)
		{
			if (annotation == null)
			{
				return null;
			}
			return (System.String) annotation.getValue(kDBVendor);
		}
		
		public static System.String getOracleSID(MapGlue annotation)
		{
			if (annotation == null)
			{
				return null;
			}
			return (System.String) annotation.getValue(kOracleSID);
		}
		
		public static void setOracleSID(MapGlue annotation, System.String sid)
		{
			annotation.put(kOracleSID, sid);
		}
		
		public static System.String getStrutsServlet(MapGlue annotation)
		{
			if (annotation == null)
			{
				return null;
			}
			return (System.String) annotation.getValue(kStrutsServlet);
		}
		
		public static void setStrutsServlet(MapGlue annotation, System.String name)
		{
			annotation.put(kStrutsServlet, name);
		}
		
		public static System.String getStrutsConfig(MapGlue annotation)
		{
			if (annotation == null)
			{
				return null;
			}
			return (System.String) annotation.getValue(kStrutsConfig);
		}
		
		public static void setStrutsConfig(MapGlue annotation, System.String config)
		{
			annotation.put(kStrutsConfig, config);
		}
		
		public static SetGlue /* <String> */ getCalledPaths(MapGlue annotation)
		{
			if (annotation == null)
			{
				return null;
			}
			// Returns the set held in the map itself, so adding to it changes the annotation
			// directly.
			return (SetGlue /* <String> */) annotation.getValue(kCalledPaths);
		}
		
		public static void setCalledPaths(MapGlue annotation, SetGlue /* <String> */ paths)
		{
			annotation.put(kCalledPaths, paths);
		}
		
		public static void setCalledPath(MapGlue annotation, System.String path)
		{
			// On the first call no set exists, so one is created and stored before the add. Later
			// calls add to that same set, and adding a path twice leaves one entry. A null map
			// reaches setCalledPaths and throws there.
			SetGlue /* <String> */ calledPaths = getCalledPaths(annotation);
			if (calledPaths == null)
			{
				calledPaths = new HashSetGlue();
				setCalledPaths(annotation, calledPaths);
			}
			calledPaths.add(path);
		}
	}
}
