using System;
using com.melsabex.util.feedback;
using com.melsabex.util;
using System.Reflection;
using com.melsabex.util;
using com.melsabex.util.feedback;
using com.melsabex.introscope.agent.urlgroup;
using System.Runtime.CompilerServices;
using Module = com.melsabex.util.feedback.Module;

namespace com.melsabex.introscope.agent.trace.couchbase
{
    /// <summary>
    /// Handles dynamic naming for Couchbase metrics based on bucket, scope, collection, and document information
    /// </summary>
    public sealed class CouchbaseNameFormatter : INameFormatter
    {
        /// <summary>
        /// Placeholder for Couchbase cluster host
        /// </summary>
        public const string kHostPlaceHolder = "{host}";

        /// <summary>
        /// Placeholder for Couchbase bucket name
        /// </summary>
        public const string kBucketPlaceHolder = "{bucket}";

        /// <summary>
        /// Placeholder for Couchbase scope name
        /// </summary>
        public const string kScopePlaceHolder = "{scope}";

        /// <summary>
        /// Placeholder for Couchbase collection name
        /// </summary>
        public const string kCollectionPlaceHolder = "{collection}";

        /// <summary>
        /// Placeholder for Couchbase document key
        /// </summary>
        public const string kDocPlaceHolder = "{doc}";

        /// <summary>
        /// Placeholder for N1QL/analytics statement
        /// </summary>
        public const string kStatementPlaceHolder = "{statement}";

        /// <summary>
        /// Agent instance
        /// </summary>
        private readonly IAgent fAgent;

        /// <summary>
        /// Maps a cluster object to the connection string it was opened with. Entries are held
        /// weakly, so a cluster that is no longer referenced elsewhere drops out without explicit
        /// removal.
        /// </summary>
        private static readonly ConditionalWeakTable<object, string> sConnectionCache = new ConditionalWeakTable<object, string>();

        /// <summary>
        /// Logger for Couchbase operations
        /// </summary>
        private IModuleFeedbackChannel fLogger;

        /// <summary>
        /// Backend path grouping for URL normalization
        /// </summary>
        private BackendPathGrouping fBackendGrouping;

        /// <summary>
        /// Creates a new instance of CouchbaseNameFormatter
        /// </summary>
        /// <param name="agent">The agent instance</param>
        public CouchbaseNameFormatter(IAgent agent)
        {
            // The agent must not be null here, since it is dereferenced right away for the
            // feedback channel and the path grouping.
            fAgent = agent;
            fLogger = new ModuleFeedbackChannelWrapper(fAgent.IAgent_getModuleFeedback(), new Module("Couchbase"));
            fBackendGrouping = BackendPathGrouping.GetInstance(agent);
        }

        /// <summary>
        /// Formats the metric name by replacing placeholders with actual values
        /// </summary>
        /// <param name="name">The metric name with placeholders</param>
        /// <param name="data">The invocation data</param>
        /// <returns>The formatted metric name</returns>
        public string INameFormatter_format(string name, InvocationData data)
        {
            // A null name is passed through unchanged, and nothing else is looked at.
            if (name != null)
            {
                // Initialize default values
                string uri = "couchbase://Unknown";
                // These defaults are what the placeholders get when neither the probe parameters
                // nor the invocation object supply a value.
                string bucket = "Unknown";
                // The scope falls back to "default" instead of "Unknown".
                string scope = "default";
                string collection = "Unknown";
                string document = "Unknown";
                string statement = "Unknown";
                
                // Get invocation object
                object invocationObject = data.getInvocationObject();
                
                // Get the probe method name
                ProbeIdentification probeInfo = data.getProbeInformation().getProbeIdentification();
                // The probe method name decides which parameter value is read first. The type of
                // the invocation object can later overwrite these values.
                string probeMethodName = probeInfo.getProbeMethodName();
                
                // For Cluster.ConnectAsync - extract connection string
                if (probeMethodName == "ConnectAsync")
                {
                    // If the parameter has no ConnectionString string property, uri keeps the
                    // default.
                    var paramObj = data.getInvocationParameterAsObject(0);
                    
                    // Try to get connection string property
                    uri = (ReflectionUtil.GetProperty(paramObj, new[] { "ConnectionString" }) as string) ?? "couchbase://Unknown";
                }
                // For Bucket probes - extract bucket name
                else if (probeMethodName == "BucketAsync")
                {
                    // Param list is (string name)
                    bucket = data.getInvocationParameterAsObject(0) as string;
                }
                // For Scope probes - extract bucket and scope names
                else if (probeMethodName == "ScopeAsync")
                {
                    // The "as" casts in these branches leave the field null when parameter 0 is
                    // not a string, which replaces the "Unknown" default.
                    scope = data.getInvocationParameterAsObject(0) as string;
                }
                // For Collection probes - extract bucket, scope, and collection names
                else if (probeMethodName == "CollectionAsync")
                {
                    collection = data.getInvocationParameterAsObject(0) as string;
                }
                // For BucketManager create/update - extract bucket name
                else if (probeMethodName == "CreateBucketAsync" || probeMethodName == "UpdateBucketAsync")
                {
                    bucket = ReflectionUtil.GetProperty(data.getInvocationParameterAsObject(0), new[] { "Name" }) as string;
                }
                // For BucketManager drop/flush/get - extract bucket name from string parameter
                else if (probeMethodName == "DropBucketAsync" || probeMethodName == "FlushBucketAsync" || probeMethodName == "GetBucketAsync")
                {
                    bucket = data.getInvocationParameterAsObject(0) as string;
                }
                // For Analytics:
                else if (probeMethodName == "AnalyticsQueryAsync")
                {
                    statement = data.getInvocationParameterAsObject(0) as string;
                }
                
                // Determine which object we're dealing with based on the type
                string objectType = "Unknown";
                if (invocationObject != null)
                {
                    // Only the simple type name is used, and the branches below match it by
                    // substring.
                    objectType = invocationObject.GetType().Name;
                }
                
                // Extract context information from the invocation object based on its type
                if (objectType.Contains("Cluster"))
                {
                    // For Cluster, use connection string
                    if (uri == "couchbase://Unknown" && invocationObject != null)
                    {
                        // The connection string captured from the ConnectAsync parameter wins over
                        // the cached one. The cache is read only while uri still holds the
                        // default.
                        var cs = GetConnectionString(invocationObject);
                        uri = cs ?? "couchbase://Unknown";
                    }
                }
                else if (objectType.Contains("BucketManager"))
                {
                    // The branch order matters: "BucketManager" also contains "Bucket", so it has
                    // to be tested before the plain Bucket branch.
                    var cs = GetConnectionString(invocationObject);
                    uri = cs ?? "couchbase://Unknown";
                }
                else if (objectType.Contains("Bucket"))
                {
                    // Each level walks its parent chain up to the cluster, because the connection
                    // string is cached only per cluster object.
                    object cluster = ReflectionUtil.GetProperty(invocationObject, new[] { "Cluster" });
                    var cs = GetConnectionString(cluster);
                    uri = cs ?? "couchbase://Unknown";
                    // This overwrites any bucket name read from the probe parameters.
                    bucket = ReflectionUtil.GetProperty(invocationObject, new[] { "Name" }) as string;
                }
                else if (objectType.Contains("Scope"))
                {
                    object cluster = ReflectionUtil.GetProperty(invocationObject, new[] { "Bucket", "Cluster" });
                    var cs = GetConnectionString(cluster);
                    uri = cs ?? "couchbase://Unknown";
                    bucket = ReflectionUtil.GetProperty(invocationObject, new[] { "Bucket", "Name" }) as string;
                    scope = ReflectionUtil.GetProperty(invocationObject, new[] { "Name" }) as string;
                }
                else if (objectType.Contains("Collection"))
                {
                    // For a collection the chain is Scope, then Bucket, then Cluster. Every name
                    // along that chain comes from the object, not from the parameters.
                    object cluster = ReflectionUtil.GetProperty(invocationObject, new[] { "Scope", "Bucket", "Cluster" });
                    var cs = GetConnectionString(cluster);
                    uri = cs ?? "couchbase://Unknown";
                    bucket = ReflectionUtil.GetProperty(invocationObject, new[] { "Scope", "Bucket", "Name" }) as string;
                    scope = ReflectionUtil.GetProperty(invocationObject, new[] { "Scope", "Name" }) as string;
                    collection = ReflectionUtil.GetProperty(invocationObject, new[] { "Name" }) as string;
                    
                    // Try to extract document ID from parameters
                    try
                    {
                        // Parameter 0 is taken as the document key. When it is not a string,
                        // document becomes null.
                        document = data.getInvocationParameterAsObject(0) as string;
                    }
                    catch (Exception e)
                    {
                        fLogger.debug("Failed to get document name: " + e.Message);
                    }
                }
                
                // Replace placeholders with extracted values
                if (name.IndexOf(kHostPlaceHolder, 0) >= 0)
                {
                    try
                    {
                        var uriObj = new Uri(uri);
                        string host = uriObj.Host;
                        name = StringUtils.replace(name, kHostPlaceHolder, host);
                    }
                    catch (UriFormatException)
                    {
                        // On a malformed URI the {host} placeholder stays in the name unchanged.
                        fLogger.debug("Failed to normalize URI " + uri);
                    }
                }
                
                // Each placeholder is replaced only if it occurs in the name, so names without
                // placeholders are returned unchanged.
                if (name.IndexOf(kBucketPlaceHolder, 0) >= 0)
                {
                    name = StringUtils.replace(name, kBucketPlaceHolder, bucket);
                }
                
                if (name.IndexOf(kScopePlaceHolder, 0) >= 0)
                {
                    name = StringUtils.replace(name, kScopePlaceHolder, scope);
                }
                
                if (name.IndexOf(kCollectionPlaceHolder, 0) >= 0)
                {
                    name = StringUtils.replace(name, kCollectionPlaceHolder, collection);
                }
                
                if (name.IndexOf(kDocPlaceHolder, 0) >= 0)
                {
                    name = StringUtils.replace(name, kDocPlaceHolder, document);
                }

                if (name.IndexOf(kStatementPlaceHolder, 0) >= 0)
                {
                    name = StringUtils.replace(name, kStatementPlaceHolder, statement);
                }
            }
            return name;
        }

        /// <summary>
        /// Add throws if the same cluster is registered twice, because ConditionalWeakTable refuses
        /// duplicate keys.
        /// </summary>
        public static void RegisterConnectionString(object cluster, string uri)
        {
            // The table itself is thread-safe. The lock keeps registrations and lookups serialized
            // against one another.
            lock (sConnectionCache)
            {
                sConnectionCache.Add(cluster, uri);
            }
        }

        private static string GetConnectionString(object cluster)
        {
            string uri = null;
            lock (sConnectionCache)
            {
                // When there is no entry, uri stays null, and callers substitute the default.
                sConnectionCache.TryGetValue(cluster, out uri);
            }
            return uri;
        }

        /// <summary>
        /// Normalizes a URI using the backend path grouping
        /// </summary>
        /// <param name="uri">The URI to normalize</param>
        /// <returns>The normalized URI</returns>
        private string NormalizeUri(Uri uri)
        {
            if (uri == null)
            {
                return null;
            }

            // Create a HashMap to store URL query parameters
            com.melsabex.dotnetglue.java.util.HashMapGlue props = new com.melsabex.dotnetglue.java.util.HashMapGlue();

            // Add query parameters to the props
            string query = uri.Query;
            // Uri.Query is either empty or begins with '?'. A lone "?" is left as it is, so it
            // still counts as a non-empty query.
            if (query.Length > 1)
            {
                // Remove the leading '?' character
                query = query.Substring(1);
            }
            
            if (!string.IsNullOrEmpty(query))
            {
                props.put("URL Query", query);
            }

            // Get normalized URL from the backend grouping
            return fBackendGrouping.GetNormalizedURL(
                uri.Scheme,
                uri.Host,
                uri.Port,
                uri.LocalPath,
                props,
                true);
        }
    }
}
