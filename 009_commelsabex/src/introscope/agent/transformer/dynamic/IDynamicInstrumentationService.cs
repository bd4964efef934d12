using System;
using IClassName = com.melsabex.util.classfile.IClassName;
using IMethodName = com.melsabex.util.classfile.IMethodName;
using DynamicInstrumentationResult = com.melsabex.introscope.spec.agent.beans.dynamicinstrumentation.DynamicInstrumentationResult;
using InstrumentationInfoResult = com.melsabex.introscope.spec.agent.beans.dynamicinstrumentation.InstrumentationInfoResult;
using DynamicDirectivesResult = com.melsabex.introscope.spec.agent.beans.dynamicinstrumentation.DynamicDirectivesResult;
using IDynamicInstrumentationListener = com.melsabex.introscope.spec.agent.beans.dynamicinstrumentation.IDynamicInstrumentationListener;
using GroupInstrumentationInfoResult = com.melsabex.introscope.spec.agent.beans.dynamicinstrumentation.GroupInstrumentationInfoResult;
using MethodCallsResult = com.melsabex.introscope.spec.agent.beans.dynamicinstrumentation.MethodCallsResult;


namespace com.melsabex.introscope.agent.transformer.dynamic
{

    /// <summary>
	/// The Dynamic Instrumentation Service Interface that is complete and encapsulates all necessary responsibilities.
	/// For delegation, and additional, much smaller, interface inherits from this one.
	/// </summary>
	/// <seealso cref="IDynamicInstrumentationDelegate">
	/// </seealso>
		
	public interface IDynamicInstrumentationService
	{
        /// <summary> Checks if Introscope Tracing can be performed.
        /// </summary>
        DynamicInstrumentationResult isActive();

        /// <summary> Adds a service (context/strategy pattern implementation) that performs specific behaviors related to DI.
        /// </summary>
        /// <param name="service">the implementation
        /// </param>
        void addServiceDelegate(IDynamicInstrumentationDelegate service);

        /// <summary> Gets the instrumentation info for class and method name passed in or existing (maybe faster).
        /// </summary>
        /// <param name="className">the class name with fully qualified package.
        /// </param>
        /// <param name="methodName">the method name
        /// </param>
        /// <param name="alsoInactive">whether to also return matches on inactive instrumentation
        /// </param>
        /// <returns> Result containing status code and set of all Dynamic Directives.
        /// </returns>
        InstrumentationInfoResult getInstrumentationInfo(IClassName className, IMethodName methodName, bool alsoInactive);

        /// <summary> Gets the instrumentation info for given label passed in.
        /// </summary>
        /// <returns> 
        /// </returns>
        InstrumentationInfoResult getInstrumentationInfoByLabel(System.String label, bool alsoInactive);

        /// <summary> Gets the instrumentation info by group.
        /// </summary>
        /// <returns> 
        /// </returns>
        InstrumentationInfoResult getInstrumentationInfoByGroup(System.String group, bool alsoInactive);

        /// <summary> Gets the instrumentation info based on the alsoInactive flag.
        /// </summary>
        /// <param name="alsoInactive">whether to include inactive groups on the response.
        /// </param>
        /// <returns> Dynamic instrumentation result.
        /// </returns>
        InstrumentationInfoResult getInstrumentationInfo(bool alsoInactive);

        /// <summary> Gets the dynamic directives collection from the memory. Does not look up file system.
        /// At the very beginning, the local repositories will be empty and therefore return empty.
        /// </summary>
        /// <returns> Result containing status code and set of all Dynamic Directives.
        /// </returns>
        DynamicDirectivesResult getDynamicDirectiveCollection();


        /// <summary>
        /// Writes the directive file through the listener; permanentOnly selects permanent or
        /// temporary directives.
        /// </summary>
        void getDynamicInstrumentationPBD(IDynamicInstrumentationListener listener, System.String label, bool permanentOnly);

        /// <summary>
        /// Get tracers available for instrumentation for the given class and method.
        /// </summary>
        /// <param name="className"></param>
        /// <param name="methodName"></param>
        /// <returns></returns>
        /// <exception cref="DynamicInstrumentationException"></exception>
        DynamicInstrumentationResult getAvailableTracers(IClassName className, IMethodName methodName);


        /// <summary> Gets the group names and status.
        /// </summary>
        /// <returns> GroupInstrumentationInfoResult
        /// </returns>
        GroupInstrumentationInfoResult getGroupsDirectives();

        /// <summary> Change the status of a group for temporary directives base don its name. If the group is not currently being tracked as temporary, a new one is added.
        /// This behavior now only makes the group to be returned on the getGroupsDirectives() and def increment to create new groups as needed.
        /// </summary>
        /// <param name="groupName"></param>
        /// <param name="turnOn"></param>
        /// <returns></returns>
        GroupInstrumentationInfoResult setGroupDirective(System.String groupName, bool turnOn, int status);

        /// <summary> Change the status of a group for temporary directives base don its name. If the group is not currently being tracked as temporary, a new one is added.
        /// This behavior now only makes the group to be returned on the getGroupsDirectives() and def increment to create new groups as needed.
        /// </summary>
        /// <param name="groupName"></param>
        /// <param name="turnOn"></param>
        /// <returns></returns>
        GroupInstrumentationInfoResult setGroupDirectiveWithoutBusy(System.String groupName, bool turnOn, int status);

        /// <summary> Makes all current temporary group directives to become permanent.
        /// </summary>
        /// <returns> 
        /// </returns>
        GroupInstrumentationInfoResult makePermanentGroupDirectives();

        /// <summary> Get the list of method calls without needing to redefine the instrumentor.
        /// This method call does not require redefinition because the information has been collected dynamically (when the class was first loaded).
        /// </summary>
        /// <param name="className">Name of the class under consideration.
        /// </param>
        /// <param name="methodName">Name of the method under consideration.
        /// </param>
        /// <returns> List of the method names, class names that are called by the given pair
        /// </returns>
        /// <throws>  DynamicInstrumentationException Exceptions thrown by called methods </throws>
        MethodCallsResult getMethodCalls(IClassName className, IMethodName methodName);

        /// <summary>
        /// Retrieve method calls using a metric pattern.
        /// </summary>
        /// <param name="metricPattern"></param>
        /// <returns></returns>
        DynamicInstrumentationResult getMethodCalls(System.String metricPattern);

        /// <summary> Adds a dynamic Instrumentation directive (responsibility pushed from external interface).
        /// </summary>
        /// <param name="className">the cls.
        /// </param>
        /// <param name="methodName">the mtd.
        /// </param>
        /// <param name="resourceName">the rsr.
        /// </param>
        /// <param name="tracerType">the tt.
        /// </param>
        /// <param name="groupName">the grpNm.
        /// </param>
        /// <param name="status">the st.
        /// </param>
        /// <param name="type">the type.
        /// </param>
        /// <param name="callingClassName">the ccls.
        /// </param>
        /// <param name="callingMethodName">the cmn.
        /// </param>
        /// <returns> Result containing status code and set of all Dynamic Directives.
        /// </returns>
        InstrumentationInfoResult addInstrumentation(IClassName className, IMethodName methodName, System.String resourceName, System.String tracerType, System.String groupName, int status, int type, IClassName callingClassName, IMethodName callingMethodName);

        /// <summary> Adds a dynamic Instrumentation directive (responsibility pushed from external interface).
        /// </summary>
        /// <param name="className">the cls.
        /// </param>
        /// <param name="methodName">the mtd.
        /// </param>
        /// <param name="labelName">the label to assign to the instrumentation.
        /// </param>
        /// <param name="resourceName">the rsr.
        /// </param>
        /// <param name="tracerType">the tt.
        /// </param>
        /// <param name="groupName">the grpNm.
        /// </param>
        /// <param name="status">the st.
        /// </param>
        /// <param name="type">the type.
        /// </param>
        /// <param name="callingClassName">the ccls.
        /// </param>
        /// <param name="callingMethodName">the cmn.
        /// </param>
        /// <returns> Result containing status code and set of all Dynamic Directives.
        /// </returns>
        InstrumentationInfoResult addInstrumentation(IClassName className, IMethodName methodName, System.String labelName, System.String resourceName, System.String tracerType, System.String groupName, int status, int type, IClassName callingClassName, IMethodName callingMethodName);

        /// <summary> Removes the instrumentation from the specified method/class.
        /// </summary>
        /// <param name="className">the cls.
        /// </param>
        /// <param name="methodName">the mtd.
        /// </param>
        /// <param name="resourceName">the rsr.
        /// </param>
        /// <param name="tracerType">the tt.
        /// </param>
        /// <param name="groupName">the grpNm.
        /// </param>
        /// <param name="redefineTree">whether to redefine all the subclasses.
        /// </param>
        /// <returns> Result containing status code and set of all Dynamic Directives.
        /// </returns>
        InstrumentationInfoResult removeInstrumentation(IClassName className, IMethodName methodName, System.String resourceName, System.String tracerType, System.String groupName, bool redefineTree);

        /// <summary>
        /// Puts the service back into its uninitialized state.
        /// </summary>
        void setNotInitialized();

        /// <summary>
        /// Names the repository that holds the directives.
        /// </summary>
        void setRepositoryName(System.String name);

        System.String getRepositoryName();

        /// <summary>
        /// Return the dynamic directive collection for a given id.
        /// The filter the <tt>id</tt> gets is a match on top-level class and method patterns.
        /// This means that all directives will be assigned the <tt>id</tt> and will be returned.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        DynamicDirectivesResult getDynamicDirectiveById(int id);

        /// <summary>
        /// Sets the status of the directive with the given id.
        /// </summary>
        DynamicDirectivesResult setDynamicDirectiveStatus(int id, int status);

        /// <summary>
        /// Returns the directives assigned to the label.
        /// </summary>
        DynamicDirectivesResult getDynamicDirectiveCollectionByLabel(System.String label);

        /// <summary> Makes the instrumentation assigned to a label to be permanent.
        /// </summary>
        /// <param name="labelName">the lal.
        /// </param>
        /// <returns> Result containing status code and set of all Dynamic Directives.
        /// </returns>
        InstrumentationInfoResult makePermanent(System.String labelName);

        /// <summary> Removes the temp instrumentation.
        /// </summary>
        /// <param name="lineNumber">the lineNumber.
        /// </param>
        /// <param name="className">the cls.
        /// </param>
        /// <param name="methodName">the mtd.
        /// </param>
        /// <returns> Result containing status code and set of all Dynamic Directives.
        /// </returns>
        InstrumentationInfoResult removeTemporaryInstrumentation(int lineNumber, IClassName className, IMethodName methodName);

        /// <summary> Assigns the lal.
        /// </summary>
        /// <param name="className">the cls.
        /// </param>
        /// <param name="methodName">the mtd.
        /// </param>
        /// <param name="labelName">the label to assign to the instrumentation.
        /// </param>
        /// <param name="resourceName">the rsr.
        /// </param>
        /// <param name="tracerType">the tt.
        /// </param>
        /// <param name="groupName">the grpNm.
        /// </param>
        /// <returns> Result containing status code and set of all Dynamic Directives.
        /// </returns>
        InstrumentationInfoResult assignLabel(IClassName className, IMethodName methodName, System.String labelName, System.String resourceName, System.String tracerType, System.String groupName);

        /// <summary> Create permanent directive from one that is not saved and lives only in memory.
        /// </summary>
        /// <returns> Result containing status code and set of all Dynamic Directives.
        /// </returns>
        DynamicInstrumentationResult createPermanentDirective(IClassName className, IMethodName methodName, System.String labelName, System.String resourceName, System.String tracerType, System.String groupName, IClassName callingClassName, IMethodName callingMethodName);
        
        /// <summary>
        /// Checks the health of the DI service independent of the IDynamicInstrumentation parameters.
        /// </summary>
        /// <returns>
        /// </returns>
        int getDynamicInstrumentationStatusCode(bool refresh);

        /// <summary>
        /// Checks whether Dynamic Instrumentation should process any request.
        /// </summary>
        /// <returns></returns>
        bool isEnabled();

        /// <summary> Create permanent group directve
        /// </summary>
        /// <returns> Result containing status code and set of all Dynamic Directives.
        /// </returns>
        GroupInstrumentationInfoResult createPermanentGroupDirective(System.String groupName, bool isActive);

        /// <summary>
        /// Returns if this DI repository is instructed to broadcast repository information to the coded classes and methods regardless of whether a new class is loaded.
        /// 
        /// </summary>
        /// <returns>
        /// </returns>
        bool isForcedBroadcast();

        /// <summary>
        /// Forces a broadcast the next time a class is loaded to instrument.
        /// </summary>
        void forceBroadcast();

        /// <summary> 
        /// Gets the deep inheritance helper for instrumenting failed inheritance requests.
        /// </summary>
        /// <returns>the helper.
        /// </returns>
        IDeepInheritanceHelper getDeepInheritanceHelper();

        /// <summary> 
        /// Sets the deep inheritance helper instance.
        /// </summary>
        /// <param name="helper">sets the helper instance.
        /// </param>
        void setDeepInheritanceHelper(IDeepInheritanceHelper helper);

    }
}
