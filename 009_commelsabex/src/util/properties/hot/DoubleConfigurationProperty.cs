/*
 * Double-valued property that turns text into a DoubleGlue and applies a new value either through
 * a caller-supplied callback or through the base class. When Set is assigned, the callback
 * receives the unwrapped double and the base set_Renamed is skipped entirely.
 */
using com.melsabex.util.feedback;
using com.melsabex.util.text;
using com.melsabex.dotnetglue.java.lang;

namespace com.melsabex.util.properties.hot
{
    public class DoubleConfigurationProperty : ConfigurationProperty
    {
        /// <summary>
        /// Callback that receives the plain double value in place of the base class's set
        /// behaviour.
        /// </summary>
        public delegate void Setter( double value ); 
        public Setter Set { get; set; }
        public DoubleConfigurationProperty(string name, DoubleGlue defaultValue, IModuleFeedbackChannel feedback,
            Module module, IStringLocalizer localizer) : base(name, defaultValue, feedback, module,
            localizer)
        {
        }

        public DoubleConfigurationProperty(string name, DoubleGlue defaultValue, string descriptionKey,
            IModuleFeedbackChannel feedback, Module module, IStringLocalizer localizer) : base(name,
            defaultValue, descriptionKey, feedback, module, localizer)
        {
        }

        public DoubleConfigurationProperty(string name, DoubleGlue defaultValue, string descriptionKey,
            string unitsKey, bool isHot, bool isNullValid, IModuleFeedbackChannel feedback, Module module,
            IStringLocalizer localizer) : base(name, defaultValue, descriptionKey, unitsKey, isHot,
            isNullValid, feedback, module, localizer)
        {
        }

        public override object convert(string s)
        {
            // Surrounding whitespace is removed before parsing, so " 2.5 " gives 2.5; a null
            // string throws NullReferenceException, and double.Parse without a culture reads the
            // text using the current culture.
            return new DoubleGlue(double.Parse(s.Trim()));
        }

        public override void set_Renamed( object value )
        {
            // An assigned callback takes precedence over the base implementation.
            if (Set != null)
            {
                // The as cast yields null for a value that is not a DoubleGlue, so such a value
                // ends in a NullReferenceException here.
                double setValue = (value as DoubleGlue).doubleValue();
                Set( setValue );
            }
            else
            {
                base.set_Renamed( value );
            }
        }
    }
    }
