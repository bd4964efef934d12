using System;
using System.Xml;

using com.melsabex.dotnetglue.java.lang;

namespace com.melsabex.rave.agent.config.parser
{
    /// <summary>
    /// Class allowing to parse an individual property.
    /// </summary>
    public sealed class PropertyParser
    {
        private const String HOUR = "hour";
        private const String MINUTE = "minute";
        private const String SECOND = "second";
        private const String BYTES = "bytes";
        private const String KBYTES = "kbytes";
        private const String MBYTES = "mbytes";
        
        private XmlElement element;
        
        /// <summary> 
        /// Constructs a new <code>PropertyParser</code> for the specified element.
        /// </summary>
        /// <param name="element">XML elemen encapsulating a property;
        /// </param>
        public PropertyParser(XmlElement element)
        {
            this.element = element;
        }
        
        /// <summary> 
        /// </summary>
        /// <returns> property name
        /// </returns>
        public System.String getName()
        {
            return getAttributeValue("name");
        }
        
        /// <summary> 
        /// </summary>
        /// <returns> property value
        /// </returns>
        public System.String getValue()
        {
            return getAttributeValue("value");
        }
        
        /// <summary> 
        /// Retrieve an attribute from the property element specifying a default value if the attribute is not found.
        /// </summary>
        /// <param name="attributeName">attribute name
        /// </param>
        /// <param name="defaultAttributeVal">default value
        /// </param>
        /// <returns> attribute value
        /// </returns>
        /// <exception cref="ConfigException">Attribute does not exist
        /// </exception>
        public System.String getAttributeValue(System.String attributeName, System.String defaultAttributeVal)
        {
            return ElementParserHelper.getAttribute(element, attributeName, defaultAttributeVal);
        }
        
        /// <summary> 
        /// Retrieve an attribute from the property element.
        /// </summary>
        /// <param name="attributeName">attribute name
        /// </param>
        /// <returns> attribute value
        /// </returns>
        /// <exception cref="ConfigException">Attribute does not exist
        /// </exception>
        public System.String getAttributeValue(System.String attributeName)
        {
            return ElementParserHelper.getRequiredAttribute(element, attributeName);
        }
        
        /// <summary> 
        /// Retrieve the value of an attribute if it is specified, return null if it is not.
        /// </summary>
        /// <param name="attributeName">attribute name
        /// 
        /// </param>
        /// <returns> attribute value
        /// </returns>
        /// <exception cref="ConfigException">Attribute does not exist
        /// </exception>
        public System.String getOptionalAttributeValue(System.String attributeName)
        {
            return ElementParserHelper.getOptionalAttribute(element, attributeName);
        }
        
        /// <summary> 
        /// </summary>
        /// <returns> the boolean value of the
        /// </returns>
        /// <exception cref="ConfigException">Attribute does not exist
        /// </exception>
        public bool getBooleanValue()
        {
            return ElementParserHelper.getBooleanAttribute(element, "value");
        }
        
        /// <summary> 
        /// </summary>
        /// <returns> the int value
        /// </returns>
        /// <exception cref="ConfigException">Attribute does not exist
        /// </exception>
        public int getIntValue()
        {
            return ElementParserHelper.getRequiredIntegerAttribute(element, "value");
        }
        
        /// <summary> 
        /// Parses an attribute of the property element and convert the value to a multiplier in seconds, sending
        /// back the specified default if the attribute value is unspecified..
        /// 
        /// </summary>
        /// <param name="attributeName">The name of the attribute to find.
        /// </param>
        /// <param name="defaultMultiplier">value to be returned if attribute does not exist
        /// </param>
        /// <returns> 
        /// </returns>
        /// <exception cref="ConfigException">invalid time value for property
        /// </exception>
        public int getTimeUnitMultiplier(System.String attributeName, int defaultMultiplier)
        {
            System.String valString = getOptionalAttributeValue(attributeName);
            if (valString == null)
            {
                return defaultMultiplier;
            }
            
            // Matching is by prefix, so "s", "sec" and "second" all mean 1, "m" means 60 and "h"
            // means 3600. An empty string matches SECOND first, and its multiplier is 1.
            if (SECOND.StartsWith(valString.ToLower()))
            {
                return 1;
            }
            else if (MINUTE.StartsWith(valString.ToLower()))
            {
                return 60;
            }
            else if (HOUR.StartsWith(valString.ToLower()))
            {
                return 60 * 60;
            }
            else
            {
                throw new ConfigException("Invalid unit for time for property  '" + getName() + "'; Value: " + valString);
            }
        }
        
        /// <summary> 
        /// Parses an attribute of the property element and convert the value to an integer type..
        /// sending back the multiplier for a size if the attribute is not set.
        /// 
        /// </summary>
        /// <param name="attributeName">The name of the attribute to find.
        /// </param>
        /// <param name="defaultMultiplier">value assumed if attribute does not exist
        /// </param>
        /// <returns> 
        /// </returns>
        /// <exception cref="ConfigException">invalid time value for property
        /// </exception>
        public int getDataSizeUnitMultilplier(System.String attributeName, int defaultMultiplier)
        {
            System.String valString = getOptionalAttributeValue(attributeName);
            if (valString == null)
            {
                return defaultMultiplier;
            }
            
            // Prefix matching as for time units: "k" gives 1024 and "m" gives 1048576. An empty
            // value is matched by BYTES first, and its multiplier is 1.
            if (BYTES.StartsWith(valString.ToLower()))
            {
                return 1;
            }
            else if (KBYTES.StartsWith(valString.ToLower()))
            {
                return 1024;
            }
            else if (MBYTES.StartsWith(valString.ToLower()))
            {
                return 1024 * 1024;
            }
            else
            {
                throw new ConfigException("Invalid unit for data size for property  '" + getName() + "'; Value: " + valString);
            }
        }

        /// <summary>
        /// A name or value that cannot be read does not throw from ToString; the exception message
        /// is returned in its place.
        /// </summary>
        override public System.String ToString()
        {
            System.String temp;
            try
            {
                temp = "'" + getName() + "' / '" + getValue() + "'";
            }
            catch (ConfigException e)
            {
                temp = e.Message;
            }
            return temp;
        }
    }
}
