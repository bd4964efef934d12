/*
 * Integer-valued property that parses trimmed text into an IntegerGlue. When the Set callback is
 * assigned, it receives the plain int and the base set_Renamed is not called.
 */
using com.melsabex.util.feedback;
using com.melsabex.util.text;
using com.melsabex.dotnetglue.java.lang;
namespace com.melsabex.util.properties.hot
{

    public class IntegerConfigurationProperty : ConfigurationProperty
    {
        /// <summary>
        /// Callback that receives the unwrapped int in place of the base class's set behaviour.
        /// </summary>
        public delegate void Setter( int value );

        public Setter Set { get; set; }

        public IntegerConfigurationProperty(string name, IntegerGlue defaultValue, IModuleFeedbackChannel feedback,
            Module module, IStringLocalizer localizer) : base(name, defaultValue, feedback, module,
            localizer)
        {
        }

        public IntegerConfigurationProperty(string name, IntegerGlue defaultValue, string descriptionKey,
            IModuleFeedbackChannel feedback, Module module, IStringLocalizer localizer) : base(name,
            defaultValue, descriptionKey, feedback, module, localizer)
        {
        }

        public IntegerConfigurationProperty(string name, IntegerGlue defaultValue, string descriptionKey,
            string unitsKey, bool isHot, bool isNullValid, IModuleFeedbackChannel feedback, Module module,
            IStringLocalizer localizer) : base(name, defaultValue, descriptionKey, unitsKey, isHot,
            isNullValid, feedback, module, localizer)
        {
        }

        public override object convert(string s)
        {
            // Whitespace is trimmed before parsing, and a null string throws
            // NullReferenceException.
            return new IntegerGlue(s.Trim());
        }

        public override void set_Renamed(object value)
        {
            // An assigned callback takes precedence over the base implementation.
            if (Set != null)
            {
                // A value that is not an IntegerGlue becomes null through the as cast and throws
                // NullReferenceException here.
                int setValue = (value as IntegerGlue).intValue();
                Set( setValue );
            }
            else
            {
                base.set_Renamed( value );
            }

            
        }
    }
    }
