using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using com.melsabex.powerpack.SharePoint.agent.extensions.nameformatter.trace;
using com.melsabex.powerpack.SharePoint.agent.extensions.nameformatter.logger;

namespace com.melsabex.powerpack.SharePoint.agent.extensions.nameformatter.utils {

    /// <summary>
    /// Caches reflected fields and properties per concrete type and member name, so each lookup
    /// through reflection is done at most once per type.
    /// </summary>
    public sealed class SPPUtils {
        
        /// <summary>
        /// Keys are "&lt;type full name&gt;_&lt;member name&gt;". Reads and writes both hold the
        /// matching lock, so a read cannot overlap an Add on another thread.
        /// </summary>
        private static Dictionary<string, PropertyInfo> properties = new Dictionary<string, PropertyInfo>();
        private static Dictionary<string, FieldInfo> fields = new Dictionary<string, FieldInfo>();
        private static object FIELDSLOCK = new Object();
        private static object PROPERTIESLOCK = new Object();

        /// <summary>
        /// Returns null when obj is null or fieldName is empty. When the field is not found, a
        /// warning is logged and null is returned.
        /// </summary>
        public static Object getFieldValue(Object obj, String fieldName , bool isPublic) {
            if (obj != null && !String.IsNullOrEmpty(fieldName)) {
                FieldInfo fieldInfo = null;
                Type type = obj.GetType();
                String typeName = type.FullName;
                // Keying on the concrete runtime type keeps a member found on one subclass from
                // being reused for another type with the same member name.
                String key = new StringBuilder(typeName).Append("_").Append(fieldName).ToString();
                lock (FIELDSLOCK) {
                    fields.TryGetValue(key, out fieldInfo);
                }
                if (fieldInfo == null) {
                    // The isPublic flag is not part of the key, so the first lookup for a type and
                    // name decides which visibility is cached.
                    if (isPublic) {
                        fieldInfo = type.GetField(fieldName, BindingFlags.Public | BindingFlags.Instance);
                    } else {
                        fieldInfo = type.GetField(fieldName, BindingFlags.NonPublic | BindingFlags.Instance);
                    }
                    if(fieldInfo != null) {
                    try {
                       lock (FIELDSLOCK) {
                           // Checked again under the lock because another thread may have added
                           // the key after the earlier check, and Add throws on a duplicate key.
                           if (!fields.ContainsKey(key)) {
                               fields.Add(key, fieldInfo);
                               if (SPLogger.Logger.isDebugEnabled()) {
                                   SPLogger.Logger.debug(SPLogger.Module, "SPPUtils: added field key: " + key + ". Size of fields in Dictionary is " + fields.Count);
                               }
                           }
                       }
                    } catch (Exception e) {
                        SPLogger.Logger.error(SPLogger.Module, "SPPUtils: On adding field key: " + key  + " error occured.  " + e.StackTrace);
                    }
                    } else {
                       SPLogger.Logger.warn(SPLogger.Module, "SPPUtils: Not found field: " + fieldName + " in class " + typeName);
                    }
                }	
                return fieldInfo != null ? fieldInfo.GetValue(obj) : null;
            }	
            return null;	
        }	

        /// <summary>
        /// Works like getFieldValue for properties, and reads them with no index arguments. A
        /// property that is not found also returns null.
        /// </summary>
        public static Object getPropertyValue(Object obj, String propName, bool isPublic) {	
            if(obj != null && ! String.IsNullOrEmpty(propName)) {
                PropertyInfo propertyInfo;
                Type type = obj.GetType();
                String typeName = type.FullName;
                String key = new StringBuilder(typeName).Append("_").Append(propName).ToString();
                
                lock (PROPERTIESLOCK) {
                    properties.TryGetValue(key, out propertyInfo);
                }
                if (propertyInfo == null) {
                    if (isPublic) {
                        propertyInfo = type.GetProperty(propName, BindingFlags.Public | BindingFlags.Instance);
                    } else {
                        propertyInfo = type.GetProperty(propName, BindingFlags.NonPublic | BindingFlags.Instance);
                    }	
                    if(propertyInfo != null) {
                        try {
                            lock (PROPERTIESLOCK) {
                                if (!properties.ContainsKey(key)) {
                                    properties.Add(key, propertyInfo);
                                    if (SPLogger.Logger.isDebugEnabled()) {
                                        SPLogger.Logger.debug(SPLogger.Module, "SPPUtils: added property key: " + key + ". Size of properties in Dictionary is " + properties.Count);
                                    }
                                }
                            }
                        } catch (Exception e) {
                            SPLogger.Logger.error(SPLogger.Module, "SPPUtils: On adding property key: " + key  + " error occured.  " + e.StackTrace);
                        }
                    } else {
                        SPLogger.Logger.warn(SPLogger.Module, "SPPUtils: Not found property: " + propName + " in class " + typeName);
                    }
                }
                return propertyInfo != null ? propertyInfo.GetValue(obj, null) : null;
            }
            return null;
        }

        // Function to replace the elements of target in Source StringBuilder unconditionally.    
        public static void replaceStringBuilder(StringBuilder source, string replaceTarget, string replacement) {    
            source.Replace(replaceTarget, replacement);     
        }

        // This functions converts : to _ as Colons are undesirable    
        public static string checkInvalidChars(string replaceString) {    
            if (!String.IsNullOrEmpty(replaceString)) {
                replaceString = replaceString.Replace(Kconstants_Feilds.kColon, Kconstants_Feilds.kUnderScore);      
            }     
            return replaceString;    
        }

        // This functionns trims unnecessary parameter values from a url / string    
        public static string trimQueryString(string replaceString) {
            // Cuts from the first question mark onward, so "page.aspx?x=1" becomes "page.aspx".
            if (!String.IsNullOrEmpty(replaceString) && replaceString.Contains(Kconstants_Feilds.kQuestion)) {
                replaceString = replaceString.Remove(replaceString.IndexOf(Kconstants_Feilds.kQuestion));
            }
            return replaceString;
        }
    }	
}
