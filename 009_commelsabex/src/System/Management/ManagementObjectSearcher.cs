/*
 * The query argument is discarded, and every call to Get returns a new empty array of result
 * dictionaries.
 */
using System.Collections.Generic;

namespace System.Management {
    public class ManagementObjectSearcher {
        public ManagementObjectSearcher(string query) { 
            
        }

        public Dictionary<string, object>[] Get() {
            return new Dictionary<string, object>[] { };
        }
    }
}
