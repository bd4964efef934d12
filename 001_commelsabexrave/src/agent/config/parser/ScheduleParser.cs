using System;
using System.Xml;

using com.melsabex.rave.agent.task;

namespace com.melsabex.rave.agent.config.parser
{
    /// <summary>
    /// Class encapsulating static methods to parse schedule elements (encapsulating the schedule of collection tasks.
    /// </summary>
    public sealed class ScheduleParser
    {
        /// <summary> 
        /// Construct a <code>Schedule</code> from the element passes as argument.
        /// </summary>
        /// <param name="element">XML element encapsulating the schedule
        /// </param>
        /// <returns> the corresponding <code>Schedule</code> object
        /// </returns>
        public static Schedule getSchedule(XmlElement element)
        {
            Schedule result;
            
            System.String typeVal = ElementParserHelper.getRequiredAttribute(element, "type");
            
            // Unlike PropertyParser, only the exact, case-sensitive words "min", "hour" and "sec"
            // are accepted here. Example: interval 5 with unit min gives 300 seconds.
            if (typeVal.Equals("repetitive"))
            {
                int value_; // int seconds
                
                value_ = ElementParserHelper.getRequiredIntegerAttribute(element, "interval");
                
                System.String unit = ElementParserHelper.getRequiredAttribute(element, "unit");
                if (unit.Equals("min"))
                {
                    value_ = value_ * 60;
                }
                else if (unit.Equals("hour"))
                {
                    // The result is in seconds and is not checked for overflow, so a very large
                    // hour interval wraps silently.
                    value_ = value_ * 60 * 60;
                }
                else if (!unit.Equals("sec"))
                {
                    throw new ConfigException("Invalid unit: " + unit);
                }
                
                result = Schedule.getRepetetiveSchedule(value_);
            }
            else if (typeVal.Equals("post-startup"))
            {
                // post-startup schedules a single run and does not read interval or unit.
                result = Schedule.getOneRunSchedule();
            }
            else
            {
                throw new ConfigException("Invalid schedule type: " + typeVal);
            }
            
            return result;
        }
    }
}
