/*
 * Records, for each tracer name, the tracer class, validator class, ordering and named parameters
 * that directives declare, and notes conflicting redefinitions instead of failing at once. Each
 * add method overwrites the current value, but first saves the previous value in a matching
 * duplicates map when the new value differs. Setting the same value again is not a conflict.
 * IValidatable_validate later turns any recorded conflict, and any ordering or parameter given for
 * a name without a class mapping, into a ValidationException. Only after those checks does it load
 * and instantiate the validator classes, so getValidator finds no instances until validation has
 * passed.
 */
using com.melsabex.diagnos.cmp.tracer;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.util.classfile;
using com.melsabex.util.text;
using com.melsabex.util.validate;

namespace com.melsabex.diagnos.cmp.directives.builder
{


    public class TracerClassMapping : IValidatable
	{
		

		/// <summary>
		/// Maps the tracer name to its tracer class; the last value added wins.
		/// </summary>
		private MapGlue fMapping;
		/// <summary>
		/// Maps the tracer name to the class that was replaced by a different one; any entry makes
		/// validation fail.
		/// </summary>
		private MapGlue fDuplicates;
		private MapGlue fValidationClassNames;
		private MapGlue fValidationDuplicates;
		/// <summary>
		/// Filled only by loadValidators, with one validator instance per name in
		/// fValidationClassNames.
		/// </summary>
		private MapGlue fValidationClasses;
		private MapGlue fTracerOrderings;
		private MapGlue fTracerOrderingDuplicates;
		/// <summary>
		/// Maps the tracer name to its own map of parameter key to value.
		/// </summary>
		private MapGlue fTracerParameters;
		private MapGlue fTracerParameterDuplicates;

		

		internal TracerClassMapping()
		{
			fMapping = new HashMapGlue();
			fDuplicates = new HashMapGlue();
			fValidationClassNames = new HashMapGlue();
			fValidationDuplicates = new HashMapGlue();
			fValidationClasses = new HashMapGlue();
			fTracerOrderings = new HashMapGlue();
			fTracerOrderingDuplicates = new HashMapGlue();
			fTracerParameters = new HashMapGlue();
			fTracerParameterDuplicates = new HashMapGlue();
		}

		/// <summary>
		/// For example, addMapping(X, A, V) followed by addMapping(X, B, V) leaves X→B and records
		/// X→A as a duplicate, so validate throws. The validator class is checked separately: a
		/// null validationClass after a non-null one also counts as a conflict.
		/// </summary>
		public virtual void addMapping(TracerName shorthand, IClassName tracerClass, IClassName validationClass)
		{
			IClassName lastMapping = getMapping(shorthand);
			if (lastMapping != null && !lastMapping.Equals(tracerClass))
			{
				setMappingDuplicate(shorthand, lastMapping);
			}

			setMapping(shorthand, tracerClass);

			IClassName lastValidationName = getValidatorName(shorthand);
			if (lastValidationName != null && !lastValidationName.Equals(validationClass))
			{
				setValidatorNameDuplicate(shorthand, lastValidationName);
			}

			setValidatorName(shorthand, validationClass);
		}

		/// <summary>
		/// Orderings are compared by value, so adding 5 twice is not a conflict, but adding 5 and
		/// then 7 records 5.
		/// </summary>
		public virtual void addOrdering(TracerName shorthand, int ordering)
		{
			IntegerGlue value = new IntegerGlue(ordering);
			IntegerGlue lastOrdering = (IntegerGlue) fTracerOrderings.getValue(shorthand);
			if (lastOrdering != null && !lastOrdering.Equals(value))
			{
				fTracerOrderingDuplicates.put(shorthand, lastOrdering);
			}

			fTracerOrderings.put(shorthand, value);
		}

		/// <summary>
		/// The per-name parameter map is created on first use, and conflicts are tracked per key.
		/// For example, ("k","1") then ("k","2") stores "2" and records "1" under that name.
		/// </summary>
		public virtual void addParameter(TracerName shorthand, string key, string value)
		{
			MapGlue parameters = (MapGlue) fTracerParameters.getValue(shorthand);
			if (parameters == null)
			{
				parameters = new HashMapGlue();
				fTracerParameters.put(shorthand, parameters);
			}

			string lastValue = (string) parameters.getValue(key);
			if (lastValue != null && !lastValue.Equals(value))
			{
				MapGlue parameterDuplicates = (MapGlue) fTracerParameterDuplicates.getValue(shorthand);
				if (parameterDuplicates == null)
				{
					parameterDuplicates = new HashMapGlue();
					fTracerParameterDuplicates.put(shorthand, parameterDuplicates);
				}

				parameterDuplicates.put(key, lastValue);
			}

			parameters.put(key, value);
		}

		/// <summary>
		/// Returns the stored ordering even when the name has no mapping; only validate checks
		/// that.
		/// </summary>
		public virtual int getTracerOrdering(TracerName source, int defaultOrdering)
		{
			IntegerGlue o = (IntegerGlue) fTracerOrderings.getValue(source);
			if (o == null)
			{
				return defaultOrdering;
			}
			else
			{
				return ((NumberGlue)o).intValue();
			}
		}

		public virtual MapGlue getTracerParameters(TracerName source)
		{
			return (MapGlue) fTracerParameters.getValue(source);
		}

		public virtual IClassName getMapping(TracerName source)
		{
			return (IClassName) fMapping.getValue(source);
		}

		private void setMapping(TracerName source, IClassName value)
		{
			fMapping.put(source, value);
		}

		public virtual bool hasMapping(TracerName source)
		{
			return getMapping(source) != null;
		}

		private void setMappingDuplicate(TracerName source, IClassName value)
		{
			fDuplicates.put(source, value);
		}

		private IClassName getValidatorName(TracerName source)
		{
			return (IClassName) fValidationClassNames.getValue(source);
		}

		private void setValidatorName(TracerName source, IClassName validator)
		{
			fValidationClassNames.put(source, validator);
		}

		private void setValidatorNameDuplicate(TracerName source, IClassName validator)
		{
			fValidationDuplicates.put(source, validator);
		}

		public virtual IMethodTracerValidator getValidator(TracerName source)
		{
			return (IMethodTracerValidator) fValidationClasses.getValue(source);
		}

		/// <summary>
		/// For each name, resolves the class with Type.GetType, checks that it implements
		/// IMethodTracerValidator, and creates it with the parameterless constructor.
		/// Type.GetType(string) returns null for an unknown name, and IsAssignableFrom(null) is
		/// false, so an unknown name gets the invalid-class error rather than the cannot-load one.
		/// </summary>
		private void loadValidators()
		{
			IteratorGlue it = fValidationClassNames.keySet().iterator();
			while (it.hasNext())
			{
				TracerName source = (TracerName) it.next();
				IClassName validator = getValidatorName(source);
				System.Type validatorClass = null;
				try
				{
					validatorClass = System.Type.GetType(validator.getReflectionFriendlyQualifiedNameString());
				}
				catch (System.Exception e)
				{
                    throw new ValidationException(new FormattedLocalizableMessage("Diagnos_Exception_Invalid_Settings_Cannot_Load_Validation_Class", validator.getReflectionFriendlyQualifiedNameString(), e.ToString()));
				}

				if (!typeof(IMethodTracerValidator).IsAssignableFrom(validatorClass))
				{
                    throw new ValidationException(new FormattedLocalizableMessage("Diagnos_Exception_Invalid_Settings_Invalid_Validation_Class", validator.getReflectionFriendlyQualifiedNameString()));
				}

                IMethodTracerValidator instance = null;
                try
                {
                    instance = (IMethodTracerValidator)System.Activator.CreateInstance(validatorClass);
                }
                catch (System.Exception e)
				{
                    throw new ValidationException(new FormattedLocalizableMessage("Diagnos_Exception_Invalid_Settings_Cannot_Instantiate_Validation_Class", validator.getReflectionFriendlyQualifiedNameString(), e.ToString()));
				}

				fValidationClasses.put(source, instance);
			}
		}

		/// <summary>
		/// The constraint flags are ignored.
		/// </summary>
		public virtual void IValidatable_validate(int validationConstraintFlags)
		{
			IValidatable_validate();
		}

		/// <summary>
		/// The checks run in a fixed order, and the first failure throws: mapping conflicts,
		/// validator conflicts, ordering conflicts, orderings without a mapping, parameter
		/// conflicts, parameters without a mapping. Only then are the validators loaded. The
		/// conflict messages list the names, not the values.
		/// </summary>
		public virtual void IValidatable_validate()
		{
			if (!fDuplicates.isEmpty())
			{
				throw new ValidationException(new FormattedLocalizableMessage("Diagnos_Exception_Invalid_Settings_Conflicting_Tracer_Mappings", buildMappingList(fDuplicates.keySet().iterator()), false));
			}

			if (!fValidationDuplicates.isEmpty())
			{
				throw new ValidationException(new FormattedLocalizableMessage("Diagnos_Exception_Invalid_Settings_Conflicting_Tracer_Validation_Classes", buildMappingList(fValidationDuplicates.keySet().iterator()), false));
			}

			if (!fTracerOrderingDuplicates.isEmpty())
			{
				throw new ValidationException(new FormattedLocalizableMessage("Diagnos_Exception_Invalid_Settings_Conflicting_Tracer_Orderings", buildMappingList(fTracerOrderingDuplicates.keySet().iterator()), false));
			}

			IteratorGlue it = fTracerOrderings.keySet().iterator();
			while (it.hasNext())
			{
				TracerName source = (TracerName) it.next();
				if (!hasMapping(source))
				{
					throw new ValidationException(new FormattedLocalizableMessage("Diagnos_Exception_Invalid_Settings_Tracer_Ordering_Without_Mapping", source.ToString(), false));
				}
			}

			if (!fTracerParameterDuplicates.isEmpty())
			{
                throw new ValidationException(new FormattedLocalizableMessage("Diagnos_Exception_Invalid_Settings_Conflicting_Tracer_Parameters", buildMappingList(fTracerParameterDuplicates.keySet().iterator()), false));
			}

			it = fTracerParameters.keySet().iterator();
			while (it.hasNext())
			{
				TracerName source = (TracerName) it.next();
				if (!hasMapping(source))
				{
					throw new ValidationException(new FormattedLocalizableMessage("Diagnos_Exception_Invalid_Settings_Tracer_Parameter_Without_Mapping", source.ToString(), false));
				}
			}

			loadValidators();
		}
		
		/// <summary>
		/// Joins the elements with ", ", so two names a and b give "a, b" and an empty iterator
		/// gives an empty string.
		/// </summary>
		private string buildMappingList(IteratorGlue listElements)
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			bool firstTime = true;
			while (listElements.hasNext())
			{
				if (!firstTime)
				{
					sb.Append(", ");
				}
                string duplicateName = listElements.next().ToString();
				sb.Append(duplicateName);
				firstTime = false;
			}
			return sb.ToString();
		}

		/// <summary>
		/// The count covers names with a tracer class only.
		/// </summary>
		internal virtual int debug_getMappingCount()
		{
			return fMapping.size();
		}

		internal virtual IClassName debug_getValidatorName(TracerName source)
		{
			return getValidatorName(source);
		}
	}
}
