using System;
using IClassName = com.melsabex.util.classfile.IClassName;
using IMethodName = com.melsabex.util.classfile.IMethodName;
using DynamicDirectivesResult = com.melsabex.introscope.spec.agent.beans.dynamicinstrumentation.DynamicDirectivesResult;
using DynamicInstrumentationResult = com.melsabex.introscope.spec.agent.beans.dynamicinstrumentation.DynamicInstrumentationResult;
using GroupInstrumentationInfoResult = com.melsabex.introscope.spec.agent.beans.dynamicinstrumentation.GroupInstrumentationInfoResult;
using IDynamicInstrumentationListener = com.melsabex.introscope.spec.agent.beans.dynamicinstrumentation.IDynamicInstrumentationListener;
using InstrumentationInfoResult = com.melsabex.introscope.spec.agent.beans.dynamicinstrumentation.InstrumentationInfoResult;
using IModuleFeedbackChannel = com.melsabex.util.feedback.IModuleFeedbackChannel;
using IClassSchemaPolicy = com.melsabex.util.classfile.IClassSchemaPolicy;


namespace com.melsabex.introscope.agent.transformer.dynamic
{
    /// <summary> Directives service contract as well as IOC container for directive collection.
    /// </summary>

    public interface IDynamicDirectivesService
    {

        /// <summary> Add directive collection from custom source</summary>
        /// <param name="collectionCallback">The callback (context/strategy pattern) to provide specific directive collection from different service repositories
        /// </param>
        /// <param name="feedback">To log messages
        /// </param>
        /// <returns> Result containing status code and set of all Dynamic Directives.
        /// </returns>
        DynamicDirectivesResult addDynamicDirectiveCollection(IDynamicInstrumentationService dynamicInstrumentationService, IClassSchemaPolicy policy, IDynamicDirectivesServiceCallback collectionCallback, IModuleFeedbackChannel feedback);


        /// <summary> Adds a new dynamic directive to memory
        /// </summary>
        /// <param name="id">Directive Id.
        /// </param>
        /// <param name="feedback">To log messages
        /// </param>
        /// <returns> Result containing status code and set of all Dynamic Directives.
        /// </returns>
        DynamicDirectivesResult addDynamicInstrumentationDirective(int id, IDynamicInstrumentationService dynamicInstrumentationService, IClassSchemaPolicy policy, IDynamicDirectivesServiceCallback collectionCallback, IModuleFeedbackChannel feedback);

        /// <summary> Gets the binary file based on given label/name or from all temporary dynamic directives as per permanentOnly flag.
        /// </summary>
        /// <param name="listener">IDynamicInstrumentationListener implementation to have the control on binary being constructed.
        /// </param>
        /// <param name="label">Name of the permanent directive or same for all temporary.
        /// </param>
        /// <param name="permanentOnly">Flag to indicate the type of PBD file returned.
        /// </param>
        /// <param name="feedback">To log messages.
        /// </param>
        void getDynamicInstrumentationPBD(IDynamicInstrumentationListener listener, System.String label, bool permanentOnly, IDynamicInstrumentationService dynamicInstrumentationService, IClassSchemaPolicy policy, IModuleFeedbackChannel feedback);
    }
}
