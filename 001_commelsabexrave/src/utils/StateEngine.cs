using System;
using System.Reflection;

using ClassGlue = com.melsabex.dotnetglue.java.lang.ClassGlue;
using InvocationHandlerGlue = com.melsabex.dotnetglue.java.lang.reflect.InvocationHandlerGlue;
using MethodGlue = com.melsabex.dotnetglue.java.lang.reflect.MethodGlue;
using ProxyGlue = com.melsabex.dotnetglue.java.lang.reflect.ProxyGlue;

namespace com.melsabex.rave.utils
{
    /// <summary> A general state machine engine. Instances of this class can be bound to objects which help perform the
    /// tasks associated with the various states.
    /// </summary>
    public class StateEngine : InvocationHandlerGlue
    {
        /// <summary>
        /// Resolves the admin setter methods once. A lookup failure is rethrown as
        /// MethodAccessException and makes the type unusable.
        /// </summary>
        static StateEngine()
        {
            try
            {
                StateEngine.setStateMethod = ClassGlue.getMethod(typeof(IStateEngineAdminInterface), "IStateEngineAdmin_setState", new Type[] { typeof(System.Object) });
                StateEngine.setEngineStateMethod = ClassGlue.getMethod(typeof(IStateEngineAdminInterface), "IStateEngineAdmin_setEngineState", new Type[] { typeof(System.Object) });
            }
            catch (System.MissingMethodException e)
            {
                // Should never happen, unless the IStateEngineAdmin interface code is changed.
                throw new System.MethodAccessException(e.Message);
            }
        }
        public static MethodInfo setStateMethod;
        public static MethodInfo setEngineStateMethod;

        private System.Object fState = null;
        private System.Object[] fMethodArguments = null;
        private MethodInfo fTransitionMethod = null;
        private MethodInfo fCrashMethod = null;
        private System.Type[] fCrashExceptions = null;
        private System.Object[] fCrashArgs = null;

        private StateEngineAdmin fAdminObj;

        /// <summary>
        /// methodArguments and methodArgumentClasses must match in length and order. The transition
        /// method is found by that signature, and the crash method by the same signature with a
        /// trailing Exception.
        /// </summary>
        private StateEngine(Type stateObjectsInterface, System.Object initialState,
                            System.String stateTransitionMethodName,
                            System.String crashMethodName, System.Object[] methodArguments,
                            System.Type[] methodArgumentClasses,
                            System.Type[] crashExceptions)
        {
            this.fState = initialState;
            this.fMethodArguments = methodArguments;

            /*
             * these do not change
             */
            System.Type[] crashArgs = new System.Type[methodArguments.Length + 1];
            // Crash arguments are the transition arguments plus one last slot for the exception,
            // filled at each crash. Two arguments give three slots.
            this.fCrashArgs = new System.Object[methodArguments.Length + 1];
            for (int i = 0; i < methodArguments.Length; i++)
            {
                crashArgs[i] = methodArgumentClasses[i];
                this.fCrashArgs[i] = methodArguments[i];
            }
            crashArgs[methodArguments.Length] = typeof(System.Exception);
            /*
             * These are the methods invoked for the transition and the crash methods. 
             */
            this.fTransitionMethod = ClassGlue.getMethod(stateObjectsInterface,
                                                stateTransitionMethodName,
                                                methodArgumentClasses);
            // Crash method signature is the transition argument types followed by
            // System.Exception.
            this.fCrashMethod = ClassGlue.getMethod(stateObjectsInterface,
                                           crashMethodName, crashArgs);

            /*
             * Array of exceptions which may be caught by the crash functions.
             */
            this.fCrashExceptions = crashExceptions;

            /*
             * Create an object for answering admin calls. 
             */
            this.fAdminObj = new StateEngineAdmin(this);

        }

        /// <summary> Class to encapsulate a state Engine and the corresponding admin object.</summary>
        public sealed class StateEngineTuple
        {
            public System.Object getStateEngine()
            {
                return this.stateEngine;
            }
            public IStateEngineAdminInterface getStateEngineAdmin()
            {
                return this.stateEngineAdmin;
            }

            /// <summary>
            /// Pairs the proxy that drives transitions with the admin object that reads and sets
            /// the state.
            /// </summary>
            internal StateEngineTuple(System.Object engine, StateEngineAdmin admin)
            {
                this.stateEngine = engine;
                this.stateEngineAdmin = admin;
            }

            private System.Object stateEngine;
            private IStateEngineAdminInterface stateEngineAdmin;
        }

        /// <summary>Return a StateEngine bound to the specified initial state and providing the specified state transition machinery.
        /// 
        /// </summary>
        /// <param name="initialStateObject">  the initial state
        /// </param>
        /// <param name="stateTransitionMethodName">the method to invoke for state transitions. The method must accept
        /// the specified method arguments and return an arbitrary state object. If the state object returned is
        /// non-null the transition method will be invoked again on that object. The transition method may throw an instance
        /// of one of the exceptions specified in the crashExceptions array.
        /// 
        /// </param>
        /// <param name="crashMethodName">the method to invoke when the state transition method throws one of the specified crash
        /// exceptions. The crash method receives the method arguments followed by the exception. The
        /// method is invoked as a regular state transition method. 
        /// 
        /// </param>
        /// <param name="methodArguments">  extra arguments of to the method
        /// 
        /// </param>
        /// <param name="methodArgumentClasses"> the types of the method arguments
        /// 
        /// </param>
        /// <param name="stateObjectsInterface">the interface implemented by the specified state objects. The state transition and
        /// crash methods must be members of the state object interface.
        /// 
        /// </param>
        /// <param name="crashExceptions">the exceptions which will cause state transitions to call the crashMethod.
        /// 
        /// </param>
        /// <returns> a StateEngine bound to the specified initial state
        /// 
        /// </returns>
        public static StateEngineTuple getStateEngine(System.Object initialStateObject,
                                             System.String stateTransitionMethodName,
                                             System.String crashMethodName,
                                             System.Object[] methodArguments,
                                             System.Type[] methodArgumentClasses,
                                             System.Type stateObjectsInterface,
                                             System.Type[] crashExceptions)
        {

            /* 
             * Create an engine object. Construct proxy for the stateObjectsInterace. Bind the invocation handler to the engine
             * object. 
             */
            StateEngine engine = new StateEngine(stateObjectsInterface, initialStateObject,
                                          stateTransitionMethodName, crashMethodName,
                                          methodArguments, methodArgumentClasses,
                                          crashExceptions);
            // Return the proxy.
            return new StateEngineTuple(
                ProxyGlue.newProxyInstance(ClassGlue.getClassLoader(stateObjectsInterface),
                                      new System.Type[] { stateObjectsInterface }, engine), engine.getAdmin());
        }
        private StateEngineAdmin getAdmin()
        {
            return this.fAdminObj;
        }

        /// <summary>
        /// Argument types are taken from the arguments' runtime types, not declared ones. A null
        /// argument fails at GetType.
        /// </summary>
        public static StateEngineTuple getStateEngine(System.Object initialStateObject,
                                             System.String stateTransitionMethodName,
                                             System.String crashMethodName,
                                             System.Object[] methodArguments,
                                             System.Type stateObjectsInterface,
                                             System.Type[] crashExceptions)
        {
            /*
             * Define the method arguments. 
             */

            System.Type[] methodArgumentClasses = new System.Type[methodArguments.Length];
            for (int i = 0; i < methodArguments.Length; i++)
                methodArgumentClasses[i] = methodArguments[i].GetType();

            return getStateEngine(initialStateObject, stateTransitionMethodName, crashMethodName,
                           methodArguments, methodArgumentClasses, stateObjectsInterface, crashExceptions);
        }

        /// <summary> Invoke the the state transition and crash method machinery bound into the state on which the invoke message
        /// was sent.
        /// </summary>
        /// <param name="proxy">  the proxy on which the method was invoked
        /// </param>
        /// <param name="method"> The method corresponding to the invoked method. Any method which is
        /// declared by the IStateEngineAdmin interface results in the corresponding admin method being invoked.
        /// As long as the invoked method returns a non-null value, the arguments bound to the transition are reused,
        /// and the transition method is invoked on the new state object.
        /// 
        /// </param>
        /// <param name="args">   the arguments from C# invoke method.
        /// </param>
        /// <returns>  the current state object.
        /// </returns>
        public virtual System.Object invoke(System.Object proxy, System.Reflection.MethodInfo method, System.Object[] args)
        {
            /*
             * Handle admin interface methods if this method is one. This is separated from the state transition code so that
             * internal classes to the state objects can avoid bothering the exception handling machinery with the mechanics
             * of answering admin queries.
             */
            if (method.DeclaringType.Equals(typeof(IStateEngineAdminInterface)))
            {
                // Admin interface calls go to the admin object, not to the states. Only setState
                // continues into the transition loop, so setting a state runs its transition at
                // once.
                System.Object returnValue = MethodGlue.invoke(method, this.fAdminObj, args);
                if (!method.Name.Equals("IStateEngineAdmin_setState"))
                    return returnValue;
                /*
                 * In the case of set state, reuse the logic bound to the state object.
                 */
                method = this.fTransitionMethod;
                // After setState, the new state's transition method runs with the stored
                // arguments.
                args = this.fMethodArguments;
            }

            /*
             * Answer the method call. Implement the state transition semantics:
             * 
             * Depending upon the exception catching logic bound into the state transition object, the transition to another state
             * may be abnormal. 
             */
            System.Object retStateObject = fState;
            // Each non-null result becomes the current state and its transition runs again. A null
            // result ends the loop and leaves fState at the last non-null state. After a crash
            // exception, the crash method runs on the current state in the next pass.
            do
            {
                try
                {
                    // Invoked on the current state object, not on the proxy.
                    retStateObject = MethodGlue.invoke(method, fState, args);
                    if (retStateObject != null)
                    {
                        fState = retStateObject;
                        method = this.fTransitionMethod;
                        args = this.fMethodArguments;
                    } //End of if retval != null
                } //End of try
                catch (TargetInvocationException ie)
                {
                    //StateEngine has all of its transition method signatures fully determined at compile time and
                    //proxy wrappings are now handled appropriately so we can now use the more standard getTargetException
                    System.Exception cause = ie.InnerException;
                    // Exceptions not listed as crash exceptions propagate to the caller, with
                    // fState left at the last state reached.
                    if (isCrash(cause))
                    {
                        method = this.fCrashMethod;
                        // The same array is reused for every crash, and its last slot is
                        // overwritten each time.
                        this.fCrashArgs[fCrashArgs.Length - 1] = cause;
                        args = this.fCrashArgs;
                    }
                    else
                        throw cause;
                } //End of catch (InvocationTargetException ie)
            }
            while (retStateObject != null); //End of do
            // Returns the final state, not the value of the last call.
            return this.fState;
        } //End of function invoke

        /// <summary> Determine whether a state transition caused the transition to abort rather then transition to a new state.
        /// 
        /// </summary>
        /// <param name="th">The potentially crashing exception.
        /// 
        /// </param>
        /// <returns> true if th is an exception which is specified in the crash methods vector.
        /// 
        /// </returns>
        private bool isCrash(System.Exception th)
        {
            // A null list means no exception is treated as a crash.
            if (this.fCrashExceptions == null)
                return false;
            for (int i = 0; i < this.fCrashExceptions.Length; i++)
                if (this.fCrashExceptions[i].IsInstanceOfType(th))
                    return true;
            return false; //End of function isCrash
        }

        /// <summary>
        /// Both setters only assign the state. A transition runs only when setState is called
        /// through the proxy; calls made directly on this object do not trigger one.
        /// </summary>
        public class StateEngineAdmin : IStateEngineAdminInterface
        {
            private StateEngine enclosingInstance;
            public StateEngine Enclosing_Instance
            {
                get
                {
                    return enclosingInstance;
                }
            }
            public StateEngineAdmin(StateEngine enclosingInstance)
            {
                InitBlock(enclosingInstance);
            }
            private void InitBlock(StateEngine enclosingInstance)
            {
                this.enclosingInstance = enclosingInstance;
            }
            public virtual System.Object IStateEngineAdmin_getState()
            {
                return Enclosing_Instance.fState;
            }
            public virtual void IStateEngineAdmin_setState(System.Object state)
            {
                Enclosing_Instance.fState = state;
            }
            public virtual void IStateEngineAdmin_setEngineState(System.Object state)
            {
                Enclosing_Instance.fState = state;
            }
        }
    }
}
