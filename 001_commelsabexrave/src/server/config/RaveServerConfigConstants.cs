/*
 * Holds ChangeDetector configuration key names together with their default values. The class is
 * abstract with a protected constructor, so it cannot be instantiated directly and its members are
 * read statically. Each key is paired with a DEFAULT_ value under a matching name.
 */
using System.IO;
using com.melsabex.dotnetglue.java.lang;
namespace com.melsabex.rave.server.config {
    /// <summary>
    /// Contains all properties that can be set that will affect the ChangeDetector
    /// </summary>
    public abstract class RaveServerConfigConstants {
        /// <summary>
        /// Parsed from a string when the type initializes, so it is a LongGlue object holding 5000
        /// rather than a compile-time constant.
        /// </summary>
        public static readonly LongGlue DEFAULT_PERST_GC_THRESHOLD = LongGlue.valueOf("5000");
        public static readonly string PARAM_PURGE_ENABLED = "introscope.changeDetector.storage.purge.enabled";
        public static readonly string PARAM_PURGE_OFFSETHOUR = "introscope.changeDetector.storage.purge.offsetHour";
        public static readonly string PARAM_PURGE_MAX_DAYS = "introscope.changeDetector.storage.purge.maxDataAgeInDays";
        public static readonly string PARAM_STORAGE_IN_MEMORY = "introscope.changeDetector.storage.persistency.inMemory";
        public static readonly string PARAM_PERST_DB_FILE = "introscope.changeDetector.storage.perst.dbfile";
        public static readonly string PARAM_PERST_RESULTSET_BUFSZ = "introscope.changeDetector.storage.perst.resultsetBufferSz";
        public static readonly string PARAM_PERST_GC_THRESHOLD = "introscope.changeDetector.storage.perst.gcThreshold";
        public static readonly string PARAM_DISABLE_CD = "introscope.changeDetector.disable";
        public const bool DEFAULT_DISABLE_CD = true;
		
        public const int DEFAULT_MAX_DAYS = 90;
        /// <summary>
        /// Written as 04, which in C# is the plain decimal 4; a leading zero does not make a
        /// literal octal.
        /// </summary>
        public const int DEFAULT_PURGE_HOUR = 04;
		
        /// <summary>
        /// Relative path built with the platform separator, e.g. data\changes.db on Windows or
        /// data/changes.db elsewhere.
        /// </summary>
        public static readonly string PERST_DB_FILE_DEF = "data" + Path.DirectorySeparatorChar + "changes.db";
        public const int DEFAULT_NUM_THREADS = 3;
        public const bool DEFAULT_SET_STORAGE_LOADER = false;
        public static readonly string PARAM_PERST_SET_CLASSLOADER = "introscope.changeDetector.storage.perst.setClassLoader";
        public static readonly string PARAM_NUM_THREADS = "introscope.changeDetector.numServerThreads";
        public const bool DEFAULT_PURGE_ENABLED = true;
        public static readonly string PARAM_REPORTS_MAX_CHANGES = "introscope.changeDetector.reports.maxChanges";
        public const int DEFAULT_REPORTS_MAX_CHANGES = 50000;
        public const int DEFAULT_PERST_RESULTSET_BUFSZ = 1000;
        public static readonly string PARAM_COLLECTOR_READY_WAIT_TM = "introscope.changeDetector.collectorReadyWaitTmInSec";
        public const int DEFAULT_COLLECTOR_READY_WAIT_TM = 10;
        public static readonly string PARAM_CHANGE_JDBC_MAX_NUM_ROWS = "introscope.changeDetector.jdbc.maxNumRows";
        public const int DEFAULT_JDBC_MAX_NUM_ROWS = 10000;
        public const bool DEFAULT_STORAGE_IN_MEMORY = false;
        /// <summary>
        /// Prefix shared by every PARAM_ key above; e.g. PARAM_DISABLE_CD is this prefix followed
        /// by disable.
        /// </summary>
        public const string PARAM_PREFIX = "introscope.changeDetector.";
        protected RaveServerConfigConstants() {
        }
    }
}
