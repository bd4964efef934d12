/*
 * Exposes the agent's dynamic instrumentation operations in callback form and holds the helper
 * objects that carry them out. Each public entry point first builds a performance description,
 * which is null unless fIsPerformanceDebugEnabled is set. It then passes its arguments, the bean
 * and that description to a generated ExecuteWithCallback subclass, whose execute(callback)
 * returns the Callback. The nested ExecuteTemporary classes add instrumentation with the temporary
 * flag and keep the result so rollback can remove what was added. The
 * ExecuteInstrumentationWithClassNames classes add instrumentation for resolved class and method
 * names through the instrumentation service. setAgent must run before the heartbeat exists,
 * because it builds it from the agent's thread factory, feedback and localizer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Reflection;
using System.Text;
using com.melsabex.introscope.agent.beans;
using com.melsabex.introscope.agent.transformer.dynamic;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.spec.agent.beans.dynamicinstrumentation;
using com.melsabex.introscope.spec.server.beans.dynamicinstrumentationtrace;
using com.melsabex.isengard.messageprimitives.callback;
using com.melsabex.isengard.messageprimitives.service;
using com.melsabex.isengard.postoffice;
using com.melsabex.util.feedback;
using com.melsabex.util.heartbeat;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.dotnetglue.java.lang.reflect;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.transformer;


namespace com.melsabex.introscope.autoprobe.@dynamic
{
 public partial class AgentDynamicInstrumentationBean : AAgentRemoteBean, IAgentDynamicInstrumentationServiceWithCallbacks, IMessageService
 {
  /// <summary>
  /// Promotes the instrumentation under labelName through AnonymousClassExecuteWithCallback27. The
  /// bean is passed twice, once as the enclosing instance and once as the base-class argument,
  /// following the constructor shape shown for AnonymousClassExecuteWithCallback, where the second
  /// bean and the performance string go to the base constructor.
  /// </summary>
  public virtual Callback makePermanent(InstrumentationInfoNotification callback, System.String labelName)
  {
   System.String performance = getPerformanceDescription("makePermanent", labelName);
   return new AnonymousClassExecuteWithCallback27(labelName, this, this, performance).execute(callback);
  }

  /// <summary>
  /// Removes instrumentation matched by the five pattern and name arguments. The same five values
  /// feed both the debug description and the executing object, so the logged text mirrors the
  /// request.
  /// </summary>
  public virtual Callback removeInstrumentation(InstrumentationInfoNotification callback, System.String methodPattern, System.String classPattern, System.String resourceName, System.String tracerType, System.String groupName)
  {
   System.String performance = getPerformanceDescription("removeInstrumentation", methodPattern, classPattern, resourceName, tracerType, groupName);
   return new AnonymousClassExecuteWithCallback28(methodPattern, classPattern, resourceName, tracerType, groupName, this, this, performance).execute(callback);
  }

  /// <summary>
  /// Removes instrumentation by its label. This is one of three removeInstrumentation overloads;
  /// the others take explicit patterns or a list of labels.
  /// </summary>
  public virtual Callback removeInstrumentation(InstrumentationInfoNotification callback, System.String labelName)
  {
   System.String performance = getPerformanceDescription("removeInstrumentation", labelName);
   return new AnonymousClassExecuteWithCallback29(labelName, this, this, performance).execute(callback);
  }

  /// <summary>
  /// Saves group state. It has no arguments beyond the callback, so the debug description comes out
  /// as "saveGroups()".
  /// </summary>
  public virtual Callback saveGroups(GroupInstrumentationInfoNotification callback)
  {
   System.String performance = getPerformanceDescription("saveGroups");
   return new AnonymousClassExecuteWithCallback30(this, this, performance).execute(callback);
  }

  /// <summary>
  /// isEnabled.ToString() is evaluated as an argument before getPerformanceDescription checks the
  /// debug flag, so isEnabled must be non-null even when performance debugging is off.
  /// </summary>
  public virtual Callback setGroupEnabledStatus(GroupInstrumentationInfoNotification callback, System.String groupName, BooleanGlue isEnabled)
  {
   System.String performance = getPerformanceDescription("setGroupEnabledStatus", groupName, isEnabled.ToString());
   return new AnonymousClassExecuteWithCallback31(groupName, isEnabled, this, this, performance).execute(callback);
  }

  /// <summary>
  /// Bulk form of setGroupEnabledStatus. The map's entry set becomes the argument list of the debug
  /// description, so each entry is rendered through its own string form.
  /// </summary>
  public virtual Callback setGroupEnabledStatus(GroupInstrumentationInfoNotification callback, MapGlue groupNamesWithStatus)
  {
   System.String performance = getPerformanceDescription("setGroupEnabledStatus", groupNamesWithStatus);
   return new AnonymousClassExecuteWithCallback32(groupNamesWithStatus, this, this, performance).execute(callback);
  }

  /// <summary>
  /// Gives nested helper classes internal access to the bean's post office by forwarding to
  /// getPostOffice.
  /// </summary>
  internal virtual PostOffice getMyPostOffice()
  {
   return getPostOffice();
  }

  /// <summary>
  /// Maps two flags to one of four tracer directive types. For example, isConditional true and
  /// isInheriting false gives kTracerConditionalDirectiveType, and both false gives
  /// kTracerDirectiveType. The initial -1 is overwritten on every branch.
  /// </summary>
  private int getDirectiveType(bool isConditional, bool isInheriting)
  {
   int directiveType = - 1;
   if (isConditional)
   {
    if (isInheriting)
    {
     directiveType = IDynamicInstrumentationImplementationConstants_Fields.kTracerConditionalInheritDirectiveType;
    }
    else
    {
     directiveType = IDynamicInstrumentationImplementationConstants_Fields.kTracerConditionalDirectiveType;
    }
   }
   else if (isInheriting)
   {
    directiveType = IDynamicInstrumentationImplementationConstants_Fields.kTracerInheritDirectiveType;
   }
   else
   {
    directiveType = IDynamicInstrumentationImplementationConstants_Fields.kTracerDirectiveType;
   }
   return directiveType;
  }

  /// <summary>
  /// The callback is handed both to the executing object's constructor and to execute, so the
  /// export logic can reach the DynamicDirectivesNotification directly.
  /// </summary>
  public virtual Callback exportInstrumentation(com.melsabex.introscope.spec.server.beans.dynamicinstrumentationtrace.DynamicDirectivesNotification callback, ListGlue labels)
  {
   System.String performance = getPerformanceDescription("exportInstrumentation", labels);
   return new AnonymousClassExecuteWithCallback33(labels, callback, this, this, performance).execute(callback);
  }

  /// <summary>
  /// List form of removeInstrumentation. Each element of labels becomes one argument of the debug
  /// description.
  /// </summary>
  public virtual Callback removeInstrumentation(InstrumentationInfoNotification callback, ListGlue labels)
  {
   System.String performance = getPerformanceDescription("removeInstrumentation", labels);
   return new AnonymousClassExecuteWithCallback34(labels, this, this, performance).execute(callback);
  }

  /// <summary>
  /// Sets the group directive through the instrumentation service, then enriches the returned
  /// result with updateWithStaticInformation (passing false) before handing it back, so callers
  /// only ever see the updated result.
  /// </summary>
  private GroupInstrumentationInfoResult executeSetGroupDirective(System.String groupName, bool isEnabled, int status)
  {
   GroupInstrumentationInfoResult returnResult = getDynamicInstrumentationService().setGroupDirective(groupName, isEnabled, status);
   updateWithStaticInformation(returnResult, false);
   return returnResult;
  }

  /// <summary>
  /// Like every fixed-arity overload below, this one returns null when performance debugging is
  /// off, so no array or string is built. Otherwise it packs its arguments into an object array for
  /// the formatting overload.
  /// </summary>
  private static System.String getPerformanceDescription(System.String string_Renamed)
  {
   if (fIsPerformanceDebugEnabled)
   {
    return getPerformanceDescription(string_Renamed, new object[]{});
   }
   return null;
  }

  private static System.String getPerformanceDescription(System.String string_Renamed, System.String arg1)
  {
   if (fIsPerformanceDebugEnabled)
   {
    return getPerformanceDescription(string_Renamed, new object[]{arg1});
   }
   return null;
  }

  /// <summary>
  /// Converts the map's entry set to an array so each key/value entry becomes one listed argument.
  /// </summary>
  private static System.String getPerformanceDescription(System.String string_Renamed, MapGlue arg1)
  {
   if (fIsPerformanceDebugEnabled)
   {
    return getPerformanceDescription(string_Renamed, (Object[]) ((CollectionGlue) arg1.entrySet()).toArray());
   }
   return null;
  }

  /// <summary>
  /// The list is treated as a collection and converted to an array, keeping its element order in
  /// the description.
  /// </summary>
  private static System.String getPerformanceDescription(System.String string_Renamed, ListGlue arg1)
  {
   if (fIsPerformanceDebugEnabled)
   {
    return getPerformanceDescription(string_Renamed, (Object[]) ((CollectionGlue) arg1).toArray());
   }
   return null;
  }

  private static System.String getPerformanceDescription(System.String string_Renamed, System.String arg1, System.String arg2)
  {
   if (fIsPerformanceDebugEnabled)
   {
    return getPerformanceDescription(string_Renamed, new object[]{arg1, arg2});
   }
   return null;
  }

  private static System.String getPerformanceDescription(System.String string_Renamed, System.String arg1, System.String arg2, System.String arg3)
  {
   if (fIsPerformanceDebugEnabled)
   {
    return getPerformanceDescription(string_Renamed, new object[]{arg1, arg2, arg3});
   }
   return null;
  }

  private System.String getPerformanceDescription(System.String string_Renamed, System.String arg1, System.String arg2, System.String arg3, System.String arg4, System.String arg5)
  {
   if (fIsPerformanceDebugEnabled)
   {
    return getPerformanceDescription(string_Renamed, new object[]{arg1, arg2, arg3, arg4, arg5});
   }
   return null;
  }

  private System.String getPerformanceDescription(System.String string_Renamed, System.String arg1, System.String arg2, System.String arg3, System.String arg4, System.String arg5, System.String arg6)
  {
   if (fIsPerformanceDebugEnabled)
   {
    return getPerformanceDescription(string_Renamed, new object[]{arg1, arg2, arg3, arg4, arg5, arg6});
   }
   return null;
  }

  private System.String getPerformanceDescription(System.String string_Renamed, System.String arg1, System.String arg2, System.String arg3, System.String arg4, System.String arg5, System.String arg6, System.String arg7)
  {
   if (fIsPerformanceDebugEnabled)
   {
    return getPerformanceDescription(string_Renamed, new object[]{arg1, arg2, arg3, arg4, arg5, arg6, arg7});
   }
   return null;
  }

  private System.String getPerformanceDescription(System.String string_Renamed, System.String arg1, System.String arg2, System.String arg3, System.String arg4, System.String arg5, System.String arg6, System.String arg7, System.String arg8)
  {
   if (fIsPerformanceDebugEnabled)
   {
    return getPerformanceDescription(string_Renamed, new object[]{arg1, arg2, arg3, arg4, arg5, arg6, arg7, arg8});
   }
   return null;
  }

  /// <summary>
  /// Formats name and arguments as "name(a, b, c)". All elements except the last are followed by ",
  /// " and the last one closes the parenthesis. For example, ("removeInstrumentation", {"m", "c"})
  /// yields "removeInstrumentation(m, c)", and an empty array yields "name()". A null element
  /// appends nothing, following StringBuilder.Append(object) behaviour.
  /// </summary>
  private static System.String getPerformanceDescription(System.String string_Renamed, Object[] strings)
  {
   System.Text.StringBuilder buffer = new System.Text.StringBuilder(2048);
   buffer.Append(string_Renamed).Append("(");
   // Stops one short of the end so that the last element can be written with ")" instead of a
   // separator.
   for (int loop = 0; loop < strings.Length - 1; loop++)
   {
    buffer.Append(strings[loop]).Append(", ");
   }
   if (strings.Length >= 1)
   {
    buffer.Append(strings[strings.Length - 1]).Append(")");
   }
   else
   {
    buffer.Append(")");
   }
   return buffer.ToString();
  }

  /// <summary>
  /// The base call runs first so that getAgent() below returns the agent just set, whose thread
  /// factory, feedback and localizer the heartbeat needs.
  /// </summary>
  public override void setAgent(IAgent agent)
  {
   base.setAgent(agent);
   // The cast to System.Object makes this a plain reference comparison with null. The heartbeat is
   // created and started only while the field is still null, so later setAgent calls reuse it.
   if ((System.Object) kTempInstrumentationHeartbeat == null)
   {
    kTempInstrumentationHeartbeat = new IntervalHeartbeat("Temp Instrumentation Queue", getAgent().IAgent_getAgentThreadFactory(), getAgent().IAgent_getModuleFeedback(), getAgent().IAgent_getStringLocalizer());
    kTempInstrumentationHeartbeat.start();
   }
  }

  /// <summary>
  /// Thread-local value that starts as IntegerGlue(0) on each thread the first time that thread
  /// reads it.
  /// </summary>
  internal class AnonymousClassThreadLocal:ThreadLocalGlue
  {
   override protected System.Object initialValue()
   {
    return new IntegerGlue(0);
   }
  }

  /// <summary>
  /// Invocation handler that ignores the target method and arguments. Every call returns a
  /// kServiceNotAvailable result whose verbose cause is
  /// AGENT_INSTRUMENTATION_TRANSFORMER_OR_ITS_SERVICER_ARE_NOT_SET.
  /// </summary>
  private class AnonymousClassInvocationHandler:InvocationHandlerGlue
  {
   public AnonymousClassInvocationHandler(AgentDynamicInstrumentationBean enclosingInstance)
   {
    InitBlock(enclosingInstance);
   }
   private void  InitBlock(AgentDynamicInstrumentationBean enclosingInstance)
   {
    this.enclosingInstance = enclosingInstance;
   }
   public AgentDynamicInstrumentationBean Enclosing_Instance
   {
    get
    {
     return enclosingInstance;
    }

   }
   private AgentDynamicInstrumentationBean enclosingInstance;

   public virtual System.Object invoke(System.Object arg0, MethodInfo arg1, System.Object[] arg2)
   {
    return new DynamicInstrumentationResult(DynamicInstrumentationResult.kServiceNotAvailable).setVerboseCause(AGENT_INSTRUMENTATION_TRANSFORMER_OR_ITS_SERVICER_ARE_NOT_SET);
   }
  }

  /// <summary>
  /// Invocation handler that answers every call with the same HashMapGlue instance. All callers of
  /// one handler share that map and see each other's changes.
  /// </summary>
  private class AnonymousClassInvocationHandler1:InvocationHandlerGlue
  {
   public AnonymousClassInvocationHandler1(AgentDynamicInstrumentationBean enclosingInstance)
   {
    InitBlock(enclosingInstance);
   }
   private void  InitBlock(AgentDynamicInstrumentationBean enclosingInstance)
   {
    this.enclosingInstance = enclosingInstance;
   }
   public AgentDynamicInstrumentationBean Enclosing_Instance
   {
    get
    {
     return enclosingInstance;
    }

   }
   private AgentDynamicInstrumentationBean enclosingInstance;

   public virtual System.Object invoke(System.Object arg0, MethodInfo arg1, System.Object[] arg2)
   {
    return map;
   }
   private HashMapGlue map = new HashMapGlue();
  }

  /// <summary>
  /// Temporary add with a method pattern, class pattern and resource name only. execute stores its
  /// result so rollback can undo exactly what was added.
  /// </summary>
  private class AnonymousClassExecuteTemporary : ExecuteTemporary
  {
   private void  InitBlock(System.String methodPattern, System.String classPattern, System.String resourceName, AgentDynamicInstrumentationBean enclosingInstance)
   {
    this.methodPattern = methodPattern;
    this.classPattern = classPattern;
    this.resourceName = resourceName;
    this.enclosingInstance = enclosingInstance;
   }
   public AgentDynamicInstrumentationBean Enclosing_Instance
   {
    get
    {
     return enclosingInstance;
    }

   }
   /// <summary>
   /// Null until execute runs; rollback reads it afterwards.
   /// </summary>
   internal InstrumentationInfoResult resultOfInstrumentation;
   private System.String methodPattern;
   private System.String classPattern;
   private System.String resourceName;
   private AgentDynamicInstrumentationBean enclosingInstance;
   public AnonymousClassExecuteTemporary(System.String methodPattern, System.String classPattern, System.String resourceName, AgentDynamicInstrumentationBean enclosingInstance)
   {
    InitBlock(methodPattern, classPattern, resourceName, enclosingInstance);
   }

   /// <summary>
   /// Adds the instrumentation with kTemporaryInstrumentationFlag through the four-argument
   /// addInstrumentation overload of the bean.
   /// </summary>
   internal override DynamicInstrumentationResult execute()
   {
    resultOfInstrumentation = Enclosing_Instance.addInstrumentation(methodPattern, classPattern, resourceName, IDynamicInstrumentationImplementationConstants_Fields.kTemporaryInstrumentationFlag);
    return resultOfInstrumentation;
   }

   internal override void  rollback()
   {
    // The null check makes rollback a no-op if execute never ran, and an error result means
    // nothing was added, so there is nothing to remove.
    if (resultOfInstrumentation != null && !resultOfInstrumentation.isError())
    {
     // Removes every info the add produced, one by one, by line number.
     IteratorGlue it = ((CollectionGlue) resultOfInstrumentation.getInstrumentationInfos()).iterator();
     while (it.hasNext())
     {
      InstrumentationInfo info = (InstrumentationInfo) it.next();
      removeInstrumentationByLineNumber(info);
     }
    }
   }
  }

  /// <summary>
  /// Adds instrumentation to every method call found for methodPattern within classPatterns. It
  /// reuses the group, label and resource name of an existing instrumentation entry identified by
  /// methodPattern, actualClassPattern and resourceName.
  /// </summary>
  private class AnonymousClassExecuteInstrumentationWithClassNames : ExecuteInstrumentationWithClassNames, CommonExecute
  {
   private void  InitBlock(System.String methodPattern, System.String actualClassPattern, System.String resourceName, int status, System.String classPatterns, AgentDynamicInstrumentationBean enclosingInstance)
   {
    this.methodPattern = methodPattern;
    this.actualClassPattern = actualClassPattern;
    this.resourceName = resourceName;
    this.status = status;
    this.classPatterns = classPatterns;
    this.enclosingInstance = enclosingInstance;
   }
   public AgentDynamicInstrumentationBean Enclosing_Instance
   {
    get
    {
     return enclosingInstance;
    }

   }
   private System.String methodPattern;
   private System.String actualClassPattern;
   private System.String resourceName;
   private int status;
   private System.String classPatterns;
   private AgentDynamicInstrumentationBean enclosingInstance;
   public AnonymousClassExecuteInstrumentationWithClassNames(System.String methodPattern, System.String actualClassPattern, System.String resourceName, int status, System.String classPatterns, AgentDynamicInstrumentationBean enclosingInstance)
   {
    InitBlock(methodPattern, actualClassPattern, resourceName, status, classPatterns, enclosingInstance);
   }

   public virtual DynamicInstrumentationResult execute(ClassMethodName names, ClassMethodName callingNames)
   {
    // Accumulator for the successful adds, starting with result code 0.
    InstrumentationInfoResult resultOfInstrumentation = new InstrumentationInfoResult(0);

    InstrumentationInfoResult infoResult = Enclosing_Instance.getInstrumentationInfo(methodPattern, actualClassPattern);
    ListGlue infos = infoResult.getInstrumentationInfoByResourceName(resourceName);
    // Exactly one existing entry must match the resource name. Zero matches or several matches
    // both return result code 105 without adding anything.
    if(infos.size() != 1)
    {
     return new InstrumentationInfoResult(105);
    }

    InstrumentationInfo info = (InstrumentationInfo) infos.getValue(0);
    System.String groupName = info.getGroupName();
    // A null or empty group name falls back to kDefaultGroup.
    if (groupName == null || groupName.Equals(""))
    {
     groupName = IDynamicInstrumentationImplementationConstants_Fields.kDefaultGroup;
    }
    System.String labelName = info.getLabelName();
    // A null label stays null. An empty label or "Undefined" is replaced by the bean's temporary
    // label.
    if (labelName != null)
    {
     if (labelName.Equals("") || labelName.Equals("Undefined"))
     {
     labelName = Enclosing_Instance.getTemporaryLabel();
     }
    }

    System.String tracerType = getDynamicChildType(info.getTracerType());

    // put together the resource name that has the appropriate prefixes
    System.String tempResourceName = getResourceName(resourceName);
    if (status == IDynamicInstrumentationImplementationConstants_Fields.kTemporaryInstrumentationFlag)
    {
     tempResourceName = kTemporaryInstrumentationPrefix + tempResourceName;
    }

    // Resolves the concrete class and method pairs to instrument. Each pair becomes one
    // addInstrumentation call that also carries the original patterns.
    MethodCallsResult methodsResult = Enclosing_Instance.getMethodCalls(methodPattern, classPatterns);
    IteratorGlue classMethodNames = methodsResult.getMethodCalls().iterator();
    while (classMethodNames.hasNext())
    {
     DynamicInstrumentationResult.ClassMethodPair nextName = (DynamicInstrumentationResult.ClassMethodPair) classMethodNames.next();
     System.String nextMethodName = nextName.getMethodSignature();
     System.String nextClassName = nextName.getClassName();

     InstrumentationInfoResult tempResult = Enclosing_Instance.addInstrumentation(nextMethodName, nextClassName, methodPattern, actualClassPattern, tempResourceName, tracerType, groupName, labelName, status);
     // Failed adds are skipped without being reported, so the returned result can hold no infos
     // and still carry code 0.
     if (!tempResult.isError())
     {
      resultOfInstrumentation.addIntrumentationInfo(tempResult.getInstrumentationInfos());
     }
    }
    return resultOfInstrumentation;
   }

   /// <summary>
   /// Chooses a suffix from the placeholders already in the name. For example, a name containing
   /// "{method}" but not "{classname}" gets CALLED_IN_CLASSNAME_ADDED_BY_DI appended.
   /// </summary>
   private System.String getResourceName(System.String resourceName)
   {
    bool containsClassNameVariable = resourceName.IndexOf("{classname}") >= 0;
    bool containsMethodVariable = resourceName.IndexOf("{method}") >= 0;
    System.String formatter = getFormatter(containsClassNameVariable, containsMethodVariable);
    return resourceName + formatter;
   }

   private System.String getFormatter(bool hasClass, bool hasMethod)
   {
    // The combined case has to be tested first, because each single-flag test below would also
    // match it. The non-short-circuit & gives the same result as && for two booleans.
    if (hasMethod & hasClass)
    return CALLED_ADDED_BY_DI;
    if (hasMethod)
    return CALLED_IN_CLASSNAME_ADDED_BY_DI;
    if (hasClass)
    return METHOD_CALLED_ADDED_BY_DI;
    return ADDED_BY_DI;
   }

   /// <summary>
   /// Returns DYNAMIC_BLAME_POINT_TRACER whatever tracer type is passed in.
   /// </summary>
   private System.String getDynamicChildType(System.String tracerType)
   {
    return DYNAMIC_BLAME_POINT_TRACER;
   }
  }

  /// <summary>
  /// Temporary add with an explicit tracer type and group and no caller restriction; both calling
  /// patterns are passed as null.
  /// </summary>
  private class AnonymousClassExecuteTemporary1 : ExecuteTemporary
  {
   private void  InitBlock(System.String methodPattern, System.String classPattern, System.String resourceName, System.String tracerType, System.String groupName, AgentDynamicInstrumentationBean enclosingInstance)
   {
    this.methodPattern = methodPattern;
    this.classPattern = classPattern;
    this.resourceName = resourceName;
    this.tracerType = tracerType;
    this.groupName = groupName;
    this.enclosingInstance = enclosingInstance;
   }
   public AgentDynamicInstrumentationBean Enclosing_Instance
   {
    get
    {
     return enclosingInstance;
    }

   }
   internal InstrumentationInfoResult resultOfInstrumentation;
   private System.String methodPattern;
   private System.String classPattern;
   private System.String resourceName;
   private System.String tracerType;
   private System.String groupName;
   private AgentDynamicInstrumentationBean enclosingInstance;
   public AnonymousClassExecuteTemporary1(System.String methodPattern, System.String classPattern, System.String resourceName, System.String tracerType, System.String groupName, AgentDynamicInstrumentationBean enclosingInstance)
   {
    InitBlock(methodPattern, classPattern, resourceName, tracerType, groupName, enclosingInstance);
   }

   internal override DynamicInstrumentationResult execute()
   {
    resultOfInstrumentation = Enclosing_Instance.addInstrumentation(methodPattern, classPattern, null, null, resourceName, tracerType, groupName, IDynamicInstrumentationImplementationConstants_Fields.kTemporaryInstrumentationFlag);
    return resultOfInstrumentation;
   }

   internal override void  rollback()
   {
    // Dereferences resultOfInstrumentation without a null check, so rollback may only be called
    // after execute. Only the first returned info is removed.
    if (!resultOfInstrumentation.isError())
    {
     InstrumentationInfo info = (InstrumentationInfo) resultOfInstrumentation.getInstrumentationInfos().getValue(0);
     removeInstrumentationByLineNumber(info);
    }
   }
  }

  /// <summary>
  /// Adds one directive for an already-resolved class and method, optionally limited to a calling
  /// class and method.
  /// </summary>
  private class AnonymousClassExecuteInstrumentationWithClassNames1 : ExecuteInstrumentationWithClassNames, CommonExecute
  {
   private void  InitBlock(System.String resourceName, System.String tracerType, System.String groupName, int status, AgentDynamicInstrumentationBean enclosingInstance)
   {
    this.resourceName = resourceName;
    this.tracerType = tracerType;
    this.groupName = groupName;
    this.status = status;
    this.enclosingInstance = enclosingInstance;
   }
   public AgentDynamicInstrumentationBean Enclosing_Instance
   {
    get
    {
     return enclosingInstance;
    }

   }
   private System.String resourceName;
   private System.String tracerType;
   private System.String groupName;
   private int status;
   private AgentDynamicInstrumentationBean enclosingInstance;
   public AnonymousClassExecuteInstrumentationWithClassNames1(System.String resourceName, System.String tracerType, System.String groupName, int status, AgentDynamicInstrumentationBean enclosingInstance)
   {
    InitBlock(resourceName, tracerType, groupName, status, enclosingInstance);
   }

   public virtual DynamicInstrumentationResult execute(ClassMethodName names, ClassMethodName callingNames)
   {
    // A directive counts as conditional when a calling class name is present. It inherits when the
    // target is an interface or an abstract method. For example, a caller "X" with an abstract
    // target gives kTracerConditionalInheritDirectiveType.
    bool callerGiven = callingNames.getClassName() != null;
    bool fIsInterfaceOrAbstract = names.isInterface() || names.isAbstractMethod();
    int directiveType = Enclosing_Instance.getDirectiveType(callerGiven, fIsInterfaceOrAbstract);

    // Passes every value straight to the instrumentation service together with the computed
    // directive type. Null calling names are forwarded when no caller was given.
    return Enclosing_Instance.getDynamicInstrumentationService().addInstrumentation(names.getClassName(), names.getMethodName(), resourceName, tracerType, groupName, status, directiveType, callingNames.getClassName(), callingNames.getMethodName());
   }
  }

  /// <summary>
  /// Temporary add restricted to callers matching callingMethodPattern and callingClassPattern,
  /// using the temporary flag.
  /// </summary>
  private class AnonymousClassExecuteTemporary2 : ExecuteTemporary
  {
   private void  InitBlock(System.String methodPattern, System.String classPattern, System.String callingMethodPattern, System.String callingClassPattern, System.String resourceName, System.String tracerType, System.String groupName, AgentDynamicInstrumentationBean enclosingInstance)
   {
    this.methodPattern = methodPattern;
    this.classPattern = classPattern;
    this.callingMethodPattern = callingMethodPattern;
    this.callingClassPattern = callingClassPattern;
    this.resourceName = resourceName;
    this.tracerType = tracerType;
    this.groupName = groupName;
    this.enclosingInstance = enclosingInstance;
   }
   public AgentDynamicInstrumentationBean Enclosing_Instance
   {
    get
    {
     return enclosingInstance;
    }

   }
   internal InstrumentationInfoResult resultOfInstrumentation;
   private System.String methodPattern;
   private System.String classPattern;
   private System.String callingMethodPattern;
   private System.String callingClassPattern;
   private System.String resourceName;
   private System.String tracerType;
   private System.String groupName;
   private AgentDynamicInstrumentationBean enclosingInstance;
   public AnonymousClassExecuteTemporary2(System.String methodPattern, System.String classPattern, System.String callingMethodPattern, System.String callingClassPattern, System.String resourceName, System.String tracerType, System.String groupName, AgentDynamicInstrumentationBean enclosingInstance)
   {
    InitBlock(methodPattern, classPattern, callingMethodPattern, callingClassPattern, resourceName, tracerType, groupName, enclosingInstance);
   }

   internal override DynamicInstrumentationResult execute()
   {
    resultOfInstrumentation = Enclosing_Instance.addInstrumentation(methodPattern, classPattern, callingMethodPattern, callingClassPattern, resourceName, tracerType, groupName, IDynamicInstrumentationImplementationConstants_Fields.kTemporaryInstrumentationFlag);
    return resultOfInstrumentation;
   }

   internal override void  rollback()
   {
    // As in the other caller-aware temporary class, execute must run before rollback, and only the
    // first info is removed.
    if (!resultOfInstrumentation.isError())
    {
     InstrumentationInfo info = (InstrumentationInfo) resultOfInstrumentation.getInstrumentationInfos().getValue(0);
     removeInstrumentationByLineNumber(info);
    }
   }
  }
  /// <summary>
  /// Adapter that streams PBD content to a listener instead of returning it.
  /// </summary>
  private class AnonymousClassExecuteInstrumentationWithCallback : ExecuteInstrumentationWithCallback, ExecuteInstrumentation, CommonExecute
  {
   private void  InitBlock(com.melsabex.introscope.spec.agent.beans.dynamicinstrumentation.IDynamicInstrumentationListener listener, AgentDynamicInstrumentationBean enclosingInstance)
   {
    this.listener = listener;
    this.enclosingInstance = enclosingInstance;
   }
   public AgentDynamicInstrumentationBean Enclosing_Instance
   {
    get
    {
     return enclosingInstance;
    }

   }
   private com.melsabex.introscope.spec.agent.beans.dynamicinstrumentation.IDynamicInstrumentationListener listener;
   private AgentDynamicInstrumentationBean enclosingInstance;
   public AnonymousClassExecuteInstrumentationWithCallback(com.melsabex.introscope.spec.agent.beans.dynamicinstrumentation.IDynamicInstrumentationListener listener, AgentDynamicInstrumentationBean enclosingInstance)
   {
    InitBlock(listener, enclosingInstance);
   }

   public virtual void executeWithCallbacks()
   {
    // Passing true asks the service to include the system points as well.
    bool fGetSystemPoints = true; // get all the system points too.
    // The null second argument is passed unchanged to getDynamicInstrumentationPBD.
    Enclosing_Instance.getDynamicInstrumentationService().getDynamicInstrumentationPBD(listener, null, fGetSystemPoints);
   }
   /// <summary>
   /// Returns null because the output reaches the listener through callbacks, not through the
   /// return value.
   /// </summary>
   public virtual DynamicInstrumentationResult execute()
   {
    executeWithCallbacks();
    return null;
   }
  }

  private partial class AnonymousClassExecuteWithCallback : ExecuteWithCallback
  {
   /// <summary>
   /// Outer bean used to run checkAndExecute. This is separate from the bean handed to the base
   /// constructor.
   /// </summary>
   private AgentDynamicInstrumentationBean enclosingInstance;
   private void  InitBlock(AgentDynamicInstrumentationBean enclosingInstance)
   {
    this.enclosingInstance = enclosingInstance;
   }
   public AgentDynamicInstrumentationBean Enclosing_Instance
   {
    get
    {
     return enclosingInstance;
    }

   }
   /// <summary>
   /// Param1 and Param2 go to the ExecuteWithCallback base constructor. The callers at the top of
   /// this class pass the bean and the performance description in that position.
   /// </summary>
   internal AnonymousClassExecuteWithCallback(AgentDynamicInstrumentationBean enclosingInstance, AgentDynamicInstrumentationBean Param1, System.String Param2):base(Param1, Param2)
   {
    InitBlock(enclosingInstance);
   }
   /// <summary>
   /// Runs the nested instrumentation step through the bean's checkAndExecute, then delivers
   /// whatever result comes back to the listener. The result is delivered after the work finishes,
   /// never before.
   /// </summary>
   protected internal override void  execute(com.melsabex.introscope.spec.agent.beans.dynamicinstrumentation.IDynamicInstrumentationListener listener)
   {
    com.melsabex.introscope.spec.agent.beans.dynamicinstrumentation.DynamicInstrumentationResult resultOfInstrumentation = Enclosing_Instance.checkAndExecute(new AnonymousClassExecuteInstrumentation(this));

    listener.deliverResult(resultOfInstrumentation);
   }

   private partial class AnonymousClassExecuteInstrumentation:ExecuteInstrumentation, CommonExecute
   {
    /// <summary>
    /// The nested step keeps a reference to this callback object, not to the bean, so it reaches
    /// the bean through two enclosing-instance hops.
    /// </summary>
    public AnonymousClassExecuteInstrumentation(AgentDynamicInstrumentationBean.AnonymousClassExecuteWithCallback enclosingInstance)
    {
     InitBlock(enclosingInstance);
    }
    private void  InitBlock(AgentDynamicInstrumentationBean.AnonymousClassExecuteWithCallback enclosingInstance)
    {
     this.enclosingInstance = enclosingInstance;
    }
    public AgentDynamicInstrumentationBean.AnonymousClassExecuteWithCallback Enclosing_Instance
    {
     get
     {
      return enclosingInstance;
     }

    }
    private AgentDynamicInstrumentationBean.AnonymousClassExecuteWithCallback enclosingInstance;
   }
  }
 }
}
