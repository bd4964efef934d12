/*
 * Builds, once per probed method, the tracer settings that every concrete tracer factory shares.
 * The constructor reads the tracer parameter listing, picks a custom name formatter and a result
 * filter, and pre-formats the metric name and its resource (the name up to its last metric
 * separator) against a sample traced object. At trace time, subclasses call
 * formatParameterizedName or formatParameterizedResource. These apply the non-cached formatter and
 * invocation parameter substitution only when the constructor found them needed. Subclasses call
 * invocationPassesResultFilter to decide whether an invocation is reported. Metric name format
 * listeners are kept in a lazily created list and notified by subclasses.
 */
using System;

using com.melsabex.dotnetglue.java;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;

using com.melsabex.util.feedback;
using com.melsabex.util.properties;
using com.melsabex.util.text;
using com.melsabex.wilyassert;

using com.melsabex.introscope.agent.blame;
using com.melsabex.introscope.agent.stat;
using com.melsabex.introscope.spec.server;

namespace com.melsabex.introscope.agent.trace {


/// <summary>
/// Abstract base that holds the parsed tracer parameters; subclasses supply allocation, release,
/// version, shutoff and reentrancy, and read the derived settings through the protected getters.
/// </summary>
public abstract class ATracerFactory : ITracerFactory {

	/// <summary>
	/// Applied in initialFormat after any cached custom formatter, so each pre-formatted name
	/// passes through the custom formatter first and this one second.
	/// </summary>
	protected internal static readonly ICachedNameFormatter kDefaultFormatter =
			new DefaultNameFormatter();

	private IAgent fAgent;

	private AttributeListing fTracerParameters;

	private ProbeIdentification fProbeIdentification;

	private INameFormatter fCustomNameFormatter;

	private string fName;

	private string fResource;

	/// <summary>
	/// True when the name holds a '{' followed directly by a digit; this forces parameter
	/// substitution on every invocation.
	/// </summary>
	private bool fHasParametersInName;

	/// <summary>
	/// True only for a custom formatter that is not an ICachedNameFormatter, since only such a
	/// formatter has to run per invocation.
	/// </summary>
	private bool fUseFormatter;

	/// <summary>
	/// True when neither per-invocation step applies, so the name formatted at construction is
	/// final.
	/// </summary>
	private bool fCanUseCaching;

	/// <summary>
	/// Name after construction-time formatting; runtime formatting starts from this value, not from
	/// the raw name parameter.
	/// </summary>
	private string fFormattedName;

	private string fFormattedResource;

	private ComponentTracer fComponentTracer;
	private IResultFilter fResultFilter;
	/// <summary>
	/// Keeps the missing-result usage error to one log entry per factory, even though the filter
	/// objects are shared statics.
	/// </summary>
	private bool fLoggedUsageRequiresParameters;
	/// <summary>
	/// Set to 1 for an agentcomponent value starting with "SQL" and 2 for one starting with "Soc";
	/// the parameterless constructor sets -1.
	/// </summary>
	private int fAgentComponent;
	// Held for tracer allocations
	private static readonly AllResultFilter kAllResultFilter  = new AllResultFilter();
	// Held for tracer allocations
	private static readonly NormalCompletionResultFilter kNormalCompletionResultFilter  =
		new NormalCompletionResultFilter();
	// Held for tracer allocations
	private static readonly ThrownExceptionResultFilter kThrownExceptionResultFilter  =
		new ThrownExceptionResultFilter();


    /// <summary>
    /// Created on the first registration; until a listener is added it stays null and notifications
    /// do nothing.
    /// </summary>
    private ListGlue fMetricNameFormatListeners;


    // ITracerFactory interface methods - declare ATracerFactory abstract as well

    public abstract int ITracerFactory_getVersion();

    public abstract bool ITracerFactory_isShutoff();

    public abstract void ITracerFactory_releaseTracer(int tracerIndex, ITracer tracer);

    public abstract ITracer ITracerFactory_allocateTracer(int tracerIndex, InvocationData data);

    public abstract ReentrancyLevel ITracerFactory_getReentrancyLevel();

    // We assume that sub-types will define a no-op constructor;
    // this helps avoid implementation errors where a factory tries to use object
    // state without ever allocating some
    public ATracerFactory () {
        // Leaves every field empty, so getters that go through the agent have no agent to call
        // until a subclass sets one up some other way.
        this.fAgent = null;
        this.fTracerParameters = null;
        this.fProbeIdentification = null;
        this.fCustomNameFormatter = null;
		this.fName = null;
		this.fResource = null;
		this.fHasParametersInName = false;
		this.fUseFormatter = false;
		this.fCanUseCaching = false;
		this.fFormattedName = null;
		this.fFormattedResource = null;
		this.fComponentTracer = null;
		this.fResultFilter = null;
		this.fAgentComponent = -1;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="com.melsabex.introscope.agent.trace.ATracerFactory"/> class.
    /// </summary>
    public ATracerFactory (IAgent agent, AttributeListing parameters, ProbeIdentification probe, object sampleTracedObject) {
        // Agent, parameters and probe are required; this constructor does not check the sample
        // traced object, which is only handed to the formatters.
        Assertion.melsabexAssert(agent != null);

        Assertion.melsabexAssert(parameters != null);

        Assertion.melsabexAssert(probe != null);


        this.fAgent = agent;
        this.fTracerParameters = parameters;
        this.fProbeIdentification = probe;
        // Order matters here: the formatter must exist before the use-formatter flag and initial
        // formatting; the name comes before the resource and the parameter check; both flags come
        // before caching is decided.
        this.fCustomNameFormatter = calculateNameFormatter(agent);
		this.fName = getParameter(com.melsabex.introscope.agent.trace.ITracerFactory_Fields.kNameKey);
		this.fResource = calculateResource();
		this.fUseFormatter = calculateUseFormatter();
		this.fHasParametersInName = calculateHasParametersInName();
		this.fCanUseCaching = calculateCanUseCaching();
		this.fFormattedName = calculateFormattedName(sampleTracedObject);
		this.fFormattedResource = calculateFormattedResource(sampleTracedObject);
		this.fComponentTracer = getAgent().IAgent_getComponentTracer();
		this.fResultFilter = calculateResultFilter();
		this.fLoggedUsageRequiresParameters = false;

		// When there is no agentcomponent parameter or no prefix matches, fAgentComponent stays 0
		// here, because this constructor never assigns the -1.
		setAgentComponent();
    }

	private void setAgentComponent() {
        // Determine whether this resource should be sent to SQL Database TV, or to Socketed Method Invocations
        string tempString = getParameter("agentcomponent");
        // The prefix match is case-sensitive, so a value such as "sql" matches neither branch.
        if (tempString != null) {
            if (tempString.StartsWith("SQL"))
                fAgentComponent = 1;
            else if (tempString.StartsWith("Soc"))
                fAgentComponent = 2;
        }
	}

    public ProbeIdentification getProbeIdentification () {
        return fProbeIdentification;
    }

	// Calculation of instance variables in the constructor

	private INameFormatter calculateNameFormatter ( IAgent agent) {
		// With no formatter parameter there is no custom formatter; otherwise the tracer
		// administrator loads the named one.
		string name = getParameter(ITracerFactory_Fields.kNameFormatterKey);
		if (name == null) {
		    return null;
		}
		else {
			return agent.IAgent_getTracerAdministrator().loadNameFormatter(name);
		}
	}

	/// <summary>
	/// Matching is case-insensitive; a missing or unrecognised value falls through to the filter
	/// that reports every invocation.
	/// </summary>
	private IResultFilter calculateResultFilter () {
		string value = getParameter(ITracerFactory_Fields.kResultFilterKey);
		if (value != null) {
			if (StringGlue.equalsIgnoreCase(value, ITracerFactory_Fields.kResultFilterNormalCompletionValue)) {
				return kNormalCompletionResultFilter;
			}
			else if (StringGlue.equalsIgnoreCase(value, ITracerFactory_Fields.kResultFilterThrownExceptionValue)) {
				return kThrownExceptionResultFilter;
			}
		}
		return kAllResultFilter;
	}
	
	
	private string calculateResource () {
		string metricName = getNameParameter();
		if (metricName == null) {
			return null;
		}
		// Example: a name "A<sep>B<sep>C", where <sep> is the metric separator, gives the resource
		// "A<sep>B"; a name without the separator, or one starting with it, has no resource.
		int index = metricName.LastIndexOf(KESESpecifierConstants.kMetricSeparatorString);
		if (index > 0) {
			return metricName.Substring(0, index);
		}
		return null;
	}
	
	private bool calculateUseFormatter () {
		INameFormatter customNameFormatter = getCustomNameFormatter();
		// A cached formatter is applied once at construction, so only a non-cached one needs to
		// run on each invocation.
		if (customNameFormatter != null && !(customNameFormatter is ICachedNameFormatter)) {
			return true;
		}
		return false;
	}
	
	private bool calculateHasParametersInName () {
		string name = getNameParameter();
		if (name != null) {
			// Every '{' is checked, not just the first, so "{x} {2}" counts as parameterized
			// because of the second brace.
			int index = name.IndexOf("{");
			while (index != -1) {
				// There better be more characters and
				// the next one better be a digit
				// For example:
				// This:
				// {java.lang.Object}
				// or
				// {java.lang.Object.hashCode }
				// should not be recognized as parameterized, but 
				// This:
				// {1}
				// should,
				// as should
				// {java.lang.Object.toString(power: 1)}
				// because the 1 is a parameter
				if (index < name.Length - 1 && char.IsDigit((name[index + 1])) ) {
					return true;
				}
				index = name.IndexOf("{", index + 1);
			}
		}
		return false;
	}
	
	/// <summary>
	/// Example: the name "Calls {1}" with no formatter gives false, because each invocation can
	/// substitute a different value.
	/// </summary>
	private bool calculateCanUseCaching () {
		return ! hasParametersInName() &&
				! shouldUseFormatter();
	}

	
	private string calculateFormattedName (object sampleTracedObject) {
		string ret = initialFormat(getNameParameter(), sampleTracedObject);
		return ret;
	}
	
	private string calculateFormattedResource (object sampleTracedObject) {
		string ret = getResource();
		if (ret != null) {
			return initialFormat(ret, sampleTracedObject);
		}
		return null;
	}

	
	/// <summary>
	/// Applies the cached custom formatter first and then the default formatter, passing both the
	/// probe and the sample object. On any other error it logs the probe and returns the value as
	/// far as formatting got. That value can be the custom formatter's output if only the default
	/// formatter failed.
	/// </summary>
	private string initialFormat ( string value, object sampleTracedObject) {
		try {
			INameFormatter customer = getCustomNameFormatter();
			if (customer != null && customer is ICachedNameFormatter)
			{
				value = ((ICachedNameFormatter)customer).ICachedNameFormatter_format(value, getProbeIdentification(), sampleTracedObject);
			}
			value = kDefaultFormatter.ICachedNameFormatter_format(value, getProbeIdentification(), sampleTracedObject);
		}
		catch (System.Threading.ThreadInterruptedException e) {
			throw e;
		}
		catch (System.Threading.ThreadAbortException e) {
			throw e;
		}
		catch (Exception e) {
			getModuleFeedback().error( getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("Agent_Tracer_Factory_Formatting_Name_Error_Message", value, getProbeIdentification().getProbeClassName(), getProbeIdentification().getProbeMethodName(), getProbeIdentification().getProbeMethodDescriptor()))
            ;
			getModuleFeedback().verbose( e)
            ;
		}
		return value;
		
	}
	
	/// <summary>
	/// Runs the custom formatter with the live invocation data; value is replaced only on success,
	/// so a failure logs the error and returns the input unchanged.
	/// </summary>
	private string customFormat ( string value, InvocationData data) {
		try {
			INameFormatter customer = getCustomNameFormatter();
			if (customer != null)
			{
				value = customer.INameFormatter_format(value, data);
			}
		}
		catch (System.Threading.ThreadInterruptedException e) {
			throw e;
		}
		catch (System.Threading.ThreadAbortException e) {
			throw e;
		}
		catch (Exception e) {
			getModuleFeedback().error( getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("Agent_Tracer_Factory_Formatting_Name_Error_Message", value, getProbeIdentification().getProbeClassName(), getProbeIdentification().getProbeMethodName(), getProbeIdentification().getProbeMethodDescriptor()))
            ;
			getModuleFeedback().verbose( e)
            ;
		}
		return value;
	}
	
	/// <summary>
	/// Unlike the result filter key, these values are compared case-sensitively; any other value
	/// returns the caller's default.
	/// </summary>
	protected internal ReentrancyLevel calculateReentrancyLevel ( ReentrancyLevel defaultReentrancyLevel) {
		string value = getParameter(ITracerFactory_Fields.kReentrancyKey);
		if (value != null) {
			if (value.Equals(ITracerFactory_Fields.kReentrancyInstanceValue)) {
				return ReentrancyLevel.kInstance;
			}
			else if (value.Equals(ITracerFactory_Fields.kReentrancyMethodNameValue)) {
				return ReentrancyLevel.kMethodName;
			}
		}
		return defaultReentrancyLevel;
	}

	protected internal bool calculateUseBlame ( bool defaultUseBlame) {
		return calculateBooleanParameter(ITracerFactory_Fields.kUseBlameKey, defaultUseBlame);
	}

	/// <summary>
	/// Parsing of the text is left to BooleanGlue; a missing key returns the default.
	/// </summary>
	protected internal bool calculateBooleanParameter ( string key,  bool defaultValue) {
		string value = getParameter(key);
		if (value != null) {
			return BooleanGlue.valueOf(value).booleanValue();
		}
		return defaultValue;
	}

	/// <summary>
	/// Unlike getIntegerParameter, this method catches no parse failure and passes an empty value
	/// on to the parser.
	/// </summary>
	protected internal int calculateIntegerParameter ( string key,  int defaultValue) {
		string value = getParameter(key);
		if (value != null) {
			return IntegerGlue.parseInt(value);
		}
		return defaultValue;
	}

	protected internal IAgent getAgent () {
        return fAgent;
    }

	protected internal IModuleFeedbackChannel getModuleFeedback () {
        return getAgent().IAgent_getModuleFeedback();
    }

	protected internal IStringLocalizer getStringLocalizer () {
        return getAgent().IAgent_getStringLocalizer();
    }
	
 
	
	protected internal IndexedProperties getIndexedProperties () {
        return getAgent().IAgent_getIndexedProperties();
    }

	protected internal DataAccumulatorFactory getDataAccumulatorFactory () {
        return getAgent().IAgent_getDataAccumulatorFactory();
    }

	protected internal ComponentTracer getComponentTracer () {
        return fComponentTracer;
    }

	protected internal INameFormatter getCustomNameFormatter () {
        return fCustomNameFormatter;
    }
	

	protected internal string getResource () {
        return fResource;
    }
	
	/// <summary>
	/// Every parameter lookup goes through the listing given to the parameterized constructor.
	/// </summary>
	public string getParameter ( string key) {
		return fTracerParameters.get_Renamed(key);
    }
	
	public int getAgentComponent() {
		return fAgentComponent;
	}
	
	protected internal string getNameParameter () {
		return fName;
	}
	
	
	private bool hasParametersInName () {
		return fHasParametersInName;
	}
	
	private bool shouldUseFormatter () {
		return fUseFormatter;
	}
	
	protected internal bool canUseCaching () {
		return fCanUseCaching;
	}
	
	public string getFormattedName () {
		return fFormattedName;
	}
	
	public string getFormattedResource () {
		return fFormattedResource;
	}

	/// <summary>
	/// Custom formatting runs before parameter substitution, so the formatter sees placeholders
	/// such as "{1}" rather than their values.
	/// </summary>
	private string runtimeFormat ( string value, InvocationData data) {
		if (shouldUseFormatter()) {
			value = customFormat(value, data);
		}
		
		if (hasParametersInName()) {
			value = data.formatWithParameters(value);
		}
		
		return value;
	}
	
	protected internal string formatParameterizedName ( InvocationData data) {
		return runtimeFormat(getFormattedName(), data);
	}
	
	protected internal string formatParameterizedResource ( InvocationData data) {
		return runtimeFormat(getFormattedResource(), data);
	}
	
	/// <summary>
	/// A missing or empty value returns the default. A value that fails to parse is logged at debug
	/// level with the key, value, factory type and probe, and the default is returned.
	/// </summary>
	protected internal int getIntegerParameter ( string key,  int defaultValue) {
		string str = getParameter(key);
		if (str != null && !str.Equals("")) {
			try {
                return IntegerGlue.parseInt(str);
            }
            catch (System.FormatException) {
                getModuleFeedback().debug(
                        getStringLocalizer().IStringLocalizer_getFormattedLocalizedString(
                                "Agent_Tracer_Factory_Tracer_Expected_Integer_Parameter_Error_Message",
                                new string[] {
                                        key, str, GetType().FullName,
                                        getProbeIdentification().getProbeClassName(),
                                        getProbeIdentification().getProbeMethodName(),
                                        getProbeIdentification().getProbeMethodDescriptor() }));
            }
		}
		return defaultValue;	
	}
	
	/// <summary>
	/// The filter is chosen in the constructor; with the default filter every invocation passes.
	/// </summary>
	protected internal bool invocationPassesResultFilter ( InvocationData data) {
		return fResultFilter.IResultFilter_shouldReportResult(this, data);
	}
	
	/// <summary>
	/// Called by the shared filters, which receive the factory as an argument; the flag is set
	/// before logging, so later calls skip the message.
	/// </summary>
	private void logUsageRequiresParameters ()
	{
		if (!fLoggedUsageRequiresParameters) {
			fLoggedUsageRequiresParameters = true;
			getModuleFeedback().error ( getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("Agent_Tracer_Factory_Tracer_Requires_Parameters_Error_Message", GetType().FullName, getProbeIdentification().getProbeClassName(), getProbeIdentification().getProbeMethodName(), getProbeIdentification().getProbeMethodDescriptor()))
            ;
		}
	}

    /// <summary>
    /// Listeners are appended in registration order; a listener added twice is notified twice.
    /// </summary>
    public virtual void ITracerFactory_addMetricNameFormatListener (IMetricNameFormatListener metricNameFormatListener)
    {
       if (fMetricNameFormatListeners == null) {
           fMetricNameFormatListeners = new ArrayListGlue(1);
       }
       fMetricNameFormatListeners.add(metricNameFormatListener);
    }

    /// <summary>
    /// Both notify methods pass the name parameter and the formatted result to each listener in
    /// list order.
    /// </summary>
    protected internal virtual void notifyMetricListenerInitialFormat (string nameParameter, string result)
    {
        if (fMetricNameFormatListeners != null) {
            for (int i = 0; i < fMetricNameFormatListeners.size(); i++) {
                ((IMetricNameFormatListener) fMetricNameFormatListeners.getValue(i)).notifyFormatting(nameParameter, result);
            }
        }
    }

    protected internal virtual void notifyMetricListenerRuntimeFormat (string nameParameter, string value)
    {
        if (fMetricNameFormatListeners != null) {
            for (int i = 0; i < fMetricNameFormatListeners.size(); i++) {
                ((IMetricNameFormatListener) fMetricNameFormatListeners.getValue(i)).notifyFormatting(nameParameter, value);
            }
        }
    }

    /// <summary>
    /// Reports the unformatted name parameter together with the component name that the invocation
    /// data holds at this tracer index.
    /// </summary>
    public virtual void exportParameterNameAndRuntimeFormat (IMetricNameFormatListener listener, int tracerIndex, InvocationData data)
    {
       listener.notifyFormatting(getNameParameter(), data.getComponentNameAt(tracerIndex));
    }

    #region IResultFilter
	// Concrete implementations of a report strategy for results
	
	private interface IResultFilter {
		/// <summary>
		/// The filters keep no state of their own; the factory argument gives them the place to log
		/// and to hold the logged-once flag.
		/// </summary>
		bool IResultFilter_shouldReportResult(ATracerFactory tracer, InvocationData data);
	};

    #endregion IResultFilter

    #region AllResultFilter

	private sealed class AllResultFilter : ATracerFactory.IResultFilter {
	
	public AllResultFilter () {
	}
	
	public bool IResultFilter_shouldReportResult (ATracerFactory tracer, InvocationData data) {
		return true;
	}
	
	}

    #endregion AllResultFilter

    #region NormalCompletionResultFilter

	private sealed class NormalCompletionResultFilter : ATracerFactory.IResultFilter {
	
	public NormalCompletionResultFilter () {
	}
	
	public bool IResultFilter_shouldReportResult (ATracerFactory tracer, InvocationData data) {
		// Reports only invocations whose result is available and that did not throw; without an
		// available result it logs a usage error and reports nothing.
		if (data.hasMethodResultAvailable()) {
			return !data.hasInvocationThrownException();
		} else {
			// Usage error
			tracer.logUsageRequiresParameters();
			return false;
		}
	}
	
	}

    #endregion NormalCompletionResultFilter

    #region ThrownExceptionResultFilter

	private sealed class ThrownExceptionResultFilter : ATracerFactory.IResultFilter {
	
	public ThrownExceptionResultFilter () {
	}
	
	public bool IResultFilter_shouldReportResult (ATracerFactory tracer, InvocationData data) {
		// Mirror of the normal completion filter: it reports only invocations that threw, and it
		// treats a missing result the same way.
		if (data.hasMethodResultAvailable()) {
			return data.hasInvocationThrownException();
		} else {
			// Usage error
			tracer.logUsageRequiresParameters();
			return false;
		}
	}
	
	}

    #endregion ThrownExceptionResultFilter
}

}
