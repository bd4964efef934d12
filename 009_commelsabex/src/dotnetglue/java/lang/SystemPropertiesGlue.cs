/*
 * Builds one property table by draining each ISystemPropertyResolver in turn: first a fixed set of
 * platform values, then the process environment. Every key is stored lower-cased. Later resolvers
 * overwrite earlier ones, so an environment variable with the same lower-cased name replaces a
 * platform value. Reads and writes lower-case the key before touching the table and pass through
 * audit helpers that log only when sDoAudit is set.
 */
namespace com.melsabex.dotnetglue.java.lang
{
    using System;
    using System.Collections;
    using com.melsabex.dotnetglue.java.io;
    using com.melsabex.dotnetglue.java.util;

    public class SystemPropertiesGlue
    {
        private interface ISystemPropertyResolver
        {
            string getName();
            IDictionaryEnumerator getAllProperties();
        }

        private class NameValueCollectionResolver : ISystemPropertyResolver
        {
            private readonly string fName;
            private readonly System.Collections.Specialized.NameValueCollection fCollection;

            /// <summary>
            /// Filled once in the constructor from a new Hashtable, so later changes to the
            /// collection are not seen by getAllProperties.
            /// </summary>
            private readonly IDictionary fProperties;

            public NameValueCollectionResolver(string name, System.Collections.Specialized.NameValueCollection nvc)
            {
                fName = name;
                fCollection = nvc;
                fProperties = nvcToDictionary(fCollection);
            }

            public string getName()
            {
                return fName;
            }

            public IDictionaryEnumerator getAllProperties()
            {
                return fProperties.GetEnumerator();
            }

            private static IDictionary nvcToDictionary(System.Collections.Specialized.NameValueCollection nvc)
            {
                IDictionary result = new Hashtable();
                if (nvc != null)
                {
                    foreach (string key in nvc.Keys)
                    {
                        // The indexer joins multiple values for one key with commas, so each key
                        // maps to a single string.
                        result[key] = nvc[key];
                    }
                }

                return result;
            }
        }

        private class EnvironmentResolver : ISystemPropertyResolver
        {
            public EnvironmentResolver()
            {
            }

            public string getName()
            {
                return "Environment";
            }

            public IDictionaryEnumerator getAllProperties()
            {
                // Read on every call, so it includes the dotted variables that the static
                // constructor added.
                return System.Environment.GetEnvironmentVariables().GetEnumerator();
            }

            private static void ResolveEnvironmentVariables()
            {
                IDictionary _mEnvVariables = System.Environment.GetEnvironmentVariables();
                foreach (object key in _mEnvVariables.Keys)
                {
                    string envVarName = key.ToString();
                    if (envVarName.ToLower().StartsWith("apmenv_"))
                    {
                        // Strips the prefix and turns underscores into dots, so a variable named
                        // with the prefix followed by FOO_BAR is copied to FOO.BAR with the same
                        // value.
                        string dotName = envVarName.Substring("apmenv_".Length).Replace("_", ".");
                        System.Environment.SetEnvironmentVariable(dotName, _mEnvVariables[envVarName].ToString());
                    }
                }
            }
            static EnvironmentResolver()
            {
                // Runs before the first EnvironmentResolver is created, so the copies exist before
                // getAllProperties reads the environment.
                ResolveEnvironmentVariables();
            }
        }

        private static bool sDoAudit = false;
        private readonly object fLock;

        private PropertiesGlue fProperties;

        public SystemPropertiesGlue()
        {
            fLock = new Object();
            IList resolvers = new ArrayList();

            // The mapper is added first and the environment second; when both supply a key, the
            // environment value wins.
            resolvers.Add(new NameValueCollectionResolver("JavaMapper",
                                                          newJavaToDotNetPropertyMapper()));
            resolvers.Add(new EnvironmentResolver());

            fProperties = new PropertiesGlue();
            foreach (ISystemPropertyResolver resolver in resolvers)
            {
                IDictionaryEnumerator ide = resolver.getAllProperties();
                while (ide.MoveNext())
                {
                    string key = ide.Key as string;
                    // Keys are lower-cased here and in getProperty and setProperty, which is what
                    // lets lookups ignore case. A value that is not a string is stored as null.
                    fProperties.setProperty(key.ToLower(), ide.Value as string);
                }
            }
        }

        public PropertiesGlue getProperties()
        {
            // Returns a new PropertiesGlue built from the table rather than the table itself.
            return new PropertiesGlue(fProperties);
        }

        public void setProperties(PropertiesGlue p)
        {
            fProperties = new PropertiesGlue(p);
        }

        public string getProperty(string key)
        {
            // A null key throws NullReferenceException at ToLower.
            string result = fProperties.getProperty(key.ToLower());
            auditGet(key, result);
            return result;
        }


        public string getProperty(string key, string defaultValue)
        {
            string result = getProperty(key);
            // Only a null result counts as a miss; an empty string is returned as is.
            if (result == null)
            {
                auditSubstitutedDefault(key, defaultValue);
                result = defaultValue;
            }

            return result;
        }

        public string setProperty(string key, string newValue)
        {
            // Reading first supplies the return value, and this read is audited as an ordinary
            // get.
            string old = getProperty(key);
            // Stores the key lower-cased, matching the lookups in getProperty.
            fProperties.setProperty(key.ToLower(), newValue);
            auditSet(key, old, newValue);
            return old;
        }

        private static System.Collections.Specialized.NameValueCollection newJavaToDotNetPropertyMapper()
        {
            System.Collections.Specialized.NameValueCollection result;
            result = new System.Collections.Specialized.NameValueCollection();
            // Each entry is read from the platform when the instance is built, so user.dir records
            // the working directory at that moment.
            result.Add("line.separator", Environment.NewLine);
            {
                var c = System.IO.Path.DirectorySeparatorChar;
                result.Add("file.separator", c.ToString());
            }
            {
                var c = System.IO.Path.PathSeparator;
                result.Add("path.separator", c.ToString());
            }
            result.Add("user.dir", System.IO.Directory.GetCurrentDirectory());
            return result;
        }

        private static void auditGet(string key, string result)
        {
            if (sDoAudit)
            {
                audit("SystemProperty GET found key = " + safe(key) + " result = " + safe(result));
            }
        }

        private static void auditSubstitutedDefault(string key, string result)
        {
            if (sDoAudit)
            {
                audit("SystemProperty GET used default after miss! key = " + safe(key) + " result = " + safe(result));
            }
        }

        private static void auditSet(string key, string old, string newValue)
        {
            if (sDoAudit)
            {
                audit("SystemProperty SET key = " + safe(key) + " old = " + safe(old) + " new = " + safe(newValue));
            }
        }

        private static string safe(string input)
        {
            if (input == null)
            {
                // Shows a null value as a visible marker in audit messages.
                return "<null>";
            }

            return input;
        }

        private static void audit(string message)
        {
            // Checked again here so audit stays silent even when called directly.
            if (sDoAudit)
            {
                EmergencyLog.logDefault(message);
            }
        }
    }
}
