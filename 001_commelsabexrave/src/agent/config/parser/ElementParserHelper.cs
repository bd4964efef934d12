using System;
using System.Xml;

using com.melsabex.dotnetglue.java.lang;
using com.melsabex.util;
using com.melsabex.util.properties;

namespace com.melsabex.rave.agent.config.parser
{
    /// <summary>
    /// Class providing a set of utilities to parse individual elements of an XML docuemnt.
    /// </summary>
    public class ElementParserHelper
    {
        /// <summary>
        /// One lock guards both agentProps and attribute reading, so substitution never sees the
        /// props switched halfway through.
        /// </summary>
        private static readonly System.Object kLockingObject = new System.Object();
        
        /// <summary>
        /// This is static and shared by every parser; while it is null, substitution gets null
        /// props.
        /// </summary>
        private static IndexedProperties agentProps;

        public static void  setAgentProps(IndexedProperties props)
        {
            lock (kLockingObject)
            {
                agentProps = props;
            }
        }
        
        public static IndexedProperties getAgentProps()
        {
            IndexedProperties returnThis;
            lock (kLockingObject)
            {
                returnThis = agentProps;
            }
            return returnThis;
        }
        
        /// <summary> 
        /// Retrieve the value of a given attribute and optionnaly perform property substitution on it.
        /// </summary>
        /// <param name="element">element parse
        /// </param>
        /// <param name="attributeName">attribute name
        /// </param>
        /// <returns> attribute value 
        /// </returns>
        /// <exception cref="ConfigException">Invalid usage of property substitution mechanism.
        /// </exception>
        public static System.String getRequiredAttribute(XmlElement element, System.String attributeName)
        {
            return getRequiredAttribute(element, attributeName, true);
        }

        /// <summary> 
        /// Retrieve the value of a given attribute and optionnaly perform property substitution on it.
        /// </summary>
        /// <param name="element">XML element handed from schema file
        /// </param>
        /// <param name="attributeName">attribute name
        /// </param>
        /// <param name="substituteProperties">true if substitution in attribute value should be performed
        /// </param>
        /// <returns> attribute value 
        /// </returns>
        /// <exception cref="ConfigException">Invalid usage of property substitution mechanism.
        /// </exception>
        public static System.String getRequiredAttribute(XmlElement element, System.String attributeName, bool substituteProperties)
        {
            System.String attributeVal = getOptionalAttribute(element, attributeName, substituteProperties);
            if (attributeVal == null)
            {
                throw new ConfigException("Missing Required Attribute: " + attributeName);
            }
            return attributeVal;
        }
        
        /// <summary> 
        /// Retrieve the value of a given attribute or specifies a default if it's absent, and
        /// optionnally perform property substitution on it.
        /// </summary>
        /// <param name="element">XML element handed from schema file
        /// </param>
        /// <param name="attributeName">attribute name
        /// </param>
        /// <param name="defaultValue">default value
        /// </param>
        /// <returns> attribute value 
        /// </returns>
        /// <exception cref="ConfigException">Invalid usage of property substitution mechanism.
        /// </exception>
        public static System.String getAttribute(XmlElement element, System.String attributeName, System.String defaultValue)
        {
            return getAttribute(element, attributeName, defaultValue, true);
        }
        
        /// <summary> 
        /// Retrieve the value of a given attribute or specifies a default if it's absent, and
        /// possibly perform propery substituion on it.
        /// </summary>
        /// <param name="element">XML element handed from schema file
        /// </param>
        /// <param name="attributeName">attribute name
        /// </param>
        /// <param name="defaultValue">default value
        /// </param>
        /// <param name="substituteProperties">true if property substitution on attribute value should be performed
        /// </param>
        /// <returns> attribute value 
        /// </returns>
        /// <exception cref="ConfigException">Invalid usage of property substitution mechanism.
        /// </exception>
        public static System.String getAttribute(XmlElement element, System.String attributeName, System.String defaultValue, bool substituteProperties)
        {
            System.String attributeVal = getOptionalAttribute(element, attributeName, substituteProperties);
            if (attributeVal == null)
            {
                attributeVal = defaultValue;
            }
            return attributeVal;
        }
        
        /// <summary> 
        /// Retrieve the value of a given attribute with property substitution (if it exists)
        /// </summary>
        /// <param name="element">XML element handed from schema file
        /// </param>
        /// <param name="attributeName">attribute name
        /// </param>
        /// <returns> attribute value
        /// </returns>
        public static System.String getOptionalAttribute(XmlElement element, System.String attributeName)
        {
            return getOptionalAttribute(element, attributeName, true);
        }
        
        /// <summary> 
        /// Retrieve the value of a given attribute (if it exists), and perform property substitution on
        /// it if requested.
        /// </summary>
        /// <param name="element">XML element handed from schema file
        /// </param>
        /// <param name="attributeName">attribute name
        /// </param>
        /// <param name="substituteProperties">true if substitutition should be performed
        /// </param>
        /// <returns> attribute value
        /// </returns>
        /// <exception cref="ConfigException">A substituted property could not be found.
        /// </exception>
        public static System.String getOptionalAttribute(XmlElement element, System.String attributeName, bool substituteProperties)
        {
            System.String attributeVal;
            lock (kLockingObject)
            {
                XmlAttribute att = element.GetAttributeNode(attributeName);
                if (att != null)
                {
                    if (substituteProperties)
                    {
                        PropertySubstitutionStringParser ser;
                        try
                        {
                            // A missing property turns into a ConfigException, so callers see only
                            // one kind of failure.
                            ser = new PropertySubstitutionStringParser(att.Value, agentProps);
                        }
                        catch (PropertyNotFoundException e)
                        {
                            throw new ConfigException("Property not found: " + e.getPropertyName());
                        }
                        attributeVal = ser.getPropertySubstitutedString();
                    }
                    else
                    {
                        attributeVal = att.Value;
                    }
                }
                else
                {
                    // An absent attribute gives null, while an attribute that is present but empty
                    // gives its empty value, which callers treat as present.
                    attributeVal = null;
                }
            }
            return attributeVal;
        }
        
        /// <summary> 
        /// Convert a textual boolean value into a <code>boolean</code> type.
        /// </summary>
        /// <param name="attribute">attribute name
        /// </param>
        /// <param name="value_Renamed">attribute value
        /// </param>
        /// <returns> result of the parsing
        /// </returns>
        /// <exception cref="ConfigException">Argument not a boolean string 
        /// </exception>
        private static bool parseBooleanValue(System.String attribute, System.String value_Renamed)
        {
            // Only "true" and "false" are accepted, with case ignored; "yes", "1" and empty all
            // throw.
            if (com.melsabex.dotnetglue.java.lang.StringGlue.equalsIgnoreCase(value_Renamed, "true"))
            {
                return true;
            }
            else if (com.melsabex.dotnetglue.java.lang.StringGlue.equalsIgnoreCase(value_Renamed, "false"))
            {
                return false;
            }
            else
            {
                throw new ConfigException("Non boolean value in boolean attribute '" + attribute + "'; Value: " + value_Renamed);
            }
        }
        
        /// <summary> 
        /// Retrieve the value of a given attribute and convert it to a <code>boolean</code>, and specifies a default value
        /// if the attribute is absent.
        /// </summary>
        /// <param name="element">XML element handed from schema file
        /// </param>
        /// <param name="attributeName">attribute name
        /// </param>
        /// <param name="defaultValue">default value
        /// </param>
        /// <returns> attribute value as a boolean
        /// </returns>
        /// <exception cref="ConfigException">Argument not a boolean string or property substitution failed
        /// </exception>
        public static bool getBooleanAttribute(XmlElement element, System.String attributeName, bool defaultValue)
        {
            return getBooleanAttribute(element, attributeName, defaultValue, true);
        }
        
        /// <summary> 
        /// Retrieve the value of a given attribute (with optionnal substituion), convert it to a <code>boolean</code>, and specifies a 
        /// default value if the attribute is absent.
        /// </summary>
        /// <param name="element">XML element handed from schema file
        /// </param>
        /// <param name="attributeName">attribute name
        /// </param>
        /// <param name="defaultValue">default value
        /// </param>
        /// <param name="substituteProperties">true if substituition in attribute values should be performed
        /// </param>
        /// <returns> attribute value as a boolean
        /// </returns>
        /// <exception cref="ConfigException">Argument not a boolean string or property substitution failed
        /// </exception>
        public static bool getBooleanAttribute(XmlElement element, System.String attributeName, bool defaultValue, bool substituteProperties)
        {
            System.String attributeValue = getOptionalAttribute(element, attributeName, substituteProperties);
            if (attributeValue == null)
            {
                return defaultValue;
            }
            return parseBooleanValue(attributeName, attributeValue);
        }
        
        /// <summary> 
        /// Retrieve the value of a given attribute and convert it to a <code>boolean</code>.
        /// The attribute is mandatory.
        /// </summary>
        /// <param name="element">XML element handed from schema file
        /// </param>
        /// <param name="attributeName">attribute name
        /// </param>
        /// <returns> attribute value as a boolean
        /// </returns>
        /// <exception cref="ConfigException">Argument not a boolean string or attribute not found
        /// </exception>
        public static bool getBooleanAttribute(XmlElement element, System.String attributeName)
        {
            System.String attributeValue = getRequiredAttribute(element, attributeName);
            return parseBooleanValue(attributeName, attributeValue);
        }
        
        /// <summary> 
        /// Gets the required attribute as an <code>int</code>.
        /// </summary>
        /// <param name="element">XML element handed from schema file
        /// </param>
        /// <param name="attributeName">The atttribute name that represents the int to be gotten
        /// </param>
        /// <returns> attribute value as an int
        /// </returns>
        /// <exception cref="ConfigException">Attribute missing or not numeric
        /// </exception>
        public static int getRequiredIntegerAttribute(XmlElement element, System.String attributeName)
        {
            System.String attributeValue = getRequiredAttribute(element, attributeName);
            try
            {
                // Only an attribute that is present is parsed; a non-number such as "10s" becomes
                // a ConfigException.
                return IntegerGlue.parseInt(attributeValue);
            }
            catch (System.FormatException)
            {
                throw new ConfigException("Invalid numeric attribute '" + attributeName + "'. Value: " + attributeValue);
            }
        }
        
        /// <summary> 
        /// Attempts to get the attribute as an <code>int</code>; if the element does not contain the attribute, then defaultValue will be returned
        /// instead.
        /// </summary>
        /// <param name="element">XML element handed from schema file
        /// </param>
        /// <param name="attributeName">The atttribute name that represents the int to be gotten
        /// </param>
        /// <param name="defaultValue">default value to return if no attribute found
        /// </param>
        /// <returns> attribute value as an int
        /// </returns>
        public static int getOptionalIntegerAttribute(XmlElement element, System.String attributeName, int defaultValue)
        {
            // The default is used only when the attribute is absent; an empty or non-numeric value
            // throws and does not fall back to the default.
            System.String attributeValue = getOptionalAttribute(element, attributeName);
            if (attributeValue == null)
            {
                return defaultValue;
            }
            try
            {
                return IntegerGlue.parseInt(attributeValue);
            }
            catch (System.FormatException)
            {
                throw new ConfigException("Invalid numeric attribute '" + attributeName + "'. Value: " + attributeValue);
            }
        }
    }
}
