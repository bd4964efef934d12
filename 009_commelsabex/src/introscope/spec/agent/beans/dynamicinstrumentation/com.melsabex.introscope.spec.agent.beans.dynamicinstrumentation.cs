/*
 * Defines the serializable results that dynamic instrumentation requests hand back, a listener
 * that forwards those results over a callback connector, and the shared constants for statuses,
 * directive kinds, attribute names and flag bits. DynamicInstrumentationResult holds the common
 * status, agent name, exception and collections. DynamicDirectivesResult and
 * GroupInstrumentationInfoResult extend it, and each calls the base importAll, readExternal and
 * writeExternal first before handling its own fields. The listener hands a result to the
 * notification connector's interface. A connection failure, or any of its connectors closing,
 * makes it tear down every connector it holds. Each readExternal must read values in the same
 * order its writeExternal wrote them.
 */
using com.melsabex.dotnetglue.java.io;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.spec.server.beans.dynamicinstrumentationtrace;
using com.melsabex.isengard.messageprimitives;
using com.melsabex.isengard.messageprimitives.callback;
using com.melsabex.isengard.postoffice;
using com.melsabex.util;
using com.melsabex.util.feedback;
using System;

namespace com.melsabex.introscope.spec.agent.beans.dynamicinstrumentation
{
    /// <summary>
    /// Adds directive collections, a list of text lines and a label to the base result, and writes
    /// all of them to the stream after the base fields.
    /// </summary>
    public class DynamicDirectivesResult : DynamicInstrumentationResult
    {
        /// <summary>
        /// Both collections are held by reference: the setters and importAll assign the caller's
        /// object, so later changes to that object show through here.
        /// </summary>
        private CollectionGlue dynamicDirectiveCollection;
        private CollectionGlue checkedDynamicDirectiveCollection;
        private string label;
        /// <summary>
        /// Starts as an empty list, so the add methods work on a freshly built result; readExternal
        /// replaces it with whatever list was written.
        /// </summary>
        private ListGlue pbd = new com.melsabex.dotnetglue.java.util.ArrayListGlue();
        public DynamicDirectivesResult()
        {
        }

        /// <summary>
        /// The base default constructor runs first and sets status -1, then importAll overwrites
        /// the status and copies the other fields from input.
        /// </summary>
        public DynamicDirectivesResult(DynamicDirectivesResult input)
        {
            importAll(input);
        }

        public DynamicDirectivesResult(int status) : base(status)
        {
        }

        public DynamicDirectivesResult(IntegerGlue status) : base(status)
        {
        }

        /// <summary>
        /// This is an overload rather than an override, since its parameter type differs from the
        /// base method's. A call made with an argument typed as the base class reaches only the
        /// base copy.
        /// </summary>
        public virtual void importAll(DynamicDirectivesResult input)
        {
            base.importAll(input);
            setDynamicDirectiveCollection(input.getDynamicDirectiveCollection());
            // After the two collections are taken by reference, the next line appends input's pbd
            // lines to this object's list rather than replacing it. For example, a result holding
            // one line that imports two ends up with three.
            setCheckdDynamicDirectiveCollection(input.getCheckedDynamicDirectiveCollection());
            ((CollectionGlue)pbd).addAll(input.getPbdLines());
        }

        /// <summary>
        /// Reads in exactly the order writeExternal writes: base fields, directive collection,
        /// checked collection, pbd list, then label.
        /// </summary>
        public override void readExternal(ObjectInputGlue in_Renamed)
        {
            base.readExternal(in_Renamed);
            dynamicDirectiveCollection = (CollectionGlue)in_Renamed.readObject();
            checkedDynamicDirectiveCollection = (CollectionGlue)in_Renamed.readObject();
            // The list read here replaces the one built at construction, so lines added before
            // reading are dropped.
            pbd = (ListGlue)in_Renamed.readObject();
            label = (string)in_Renamed.readObject();
        }

        /// <summary>
        /// Writes the base fields first, so a reader can run the base readExternal before its own
        /// reads.
        /// </summary>
        public override void writeExternal(ObjectOutputGlue out_Renamed)
        {
            base.writeExternal(out_Renamed);
            out_Renamed.writeObject(dynamicDirectiveCollection);
            out_Renamed.writeObject(checkedDynamicDirectiveCollection);
            out_Renamed.writeObject(pbd);
            out_Renamed.writeObject(label);
        }

        /// <summary>
        /// Returns this typed as the base result, so a chained call after it reaches only
        /// base-class setters.
        /// </summary>
        public virtual DynamicInstrumentationResult setDynamicDirectiveCollection(CollectionGlue collection)
        {
            dynamicDirectiveCollection = collection;
            return this;
        }

        public virtual CollectionGlue getDynamicDirectiveCollection()
        {
            return dynamicDirectiveCollection;
        }

        public virtual void setCheckdDynamicDirectiveCollection(CollectionGlue checkedDynamicDirectiveCollection2)
        {
            checkedDynamicDirectiveCollection = checkedDynamicDirectiveCollection2;
        }

        public virtual CollectionGlue getCheckedDynamicDirectiveCollection()
        {
            return checkedDynamicDirectiveCollection;
        }

        public virtual void addPbdLine(string pbdText)
        {
            ((CollectionGlue)pbd).@add(pbdText);
        }

        /// <summary>
        /// Copies every element of pbdLines onto the end of this object's own list, in their order.
        /// </summary>
        public virtual void addPbdLines(ListGlue pbdLines)
        {
            ((CollectionGlue)pbd).addAll(pbdLines);
        }

        /// <summary>
        /// Returns the live list, so a caller that changes it changes this result.
        /// </summary>
        public virtual ListGlue getPbdLines()
        {
            return pbd;
        }

        /// <summary>
        /// Clears and then adds, so the list ends with exactly this one line; three lines become
        /// one.
        /// </summary>
        public virtual void setPbdLine(string pbdLine)
        {
            pbd.clear();
            ((CollectionGlue)pbd).@add(pbdLine);
        }

        /// <summary>
        /// Clears only the pbd lines; the directive collections, the label and the base fields stay
        /// as they are.
        /// </summary>
        public virtual void setEmpty()
        {
            pbd.clear();
        }

        public virtual void setLabel(string label)
        {
            this.label = label;
        }

        public virtual string getLabel()
        {
            return label;
        }
    }

    /// <summary>
    /// Forwards results to a notification interface through one connector and tracks every remote
    /// callback connector it creates, so that teardown can close them all together.
    /// </summary>
    public class DynamicInstrumentationListener : IDynamicInstrumentationListener
    {
        /// <summary>
        /// Null when the internal constructor got no notification; deliverResult then finds no
        /// interface and drops the result without error.
        /// </summary>
        protected internal DynamicInstrumentationNotificationConnector fNotificationConnector; // callback connector
        /// <summary>
        /// Both constructors always allocate this list, so teardown and addRemoteCallback never
        /// meet a null list.
        /// </summary>
        protected internal ListGlue fRemoteNotifications;
        private PostOffice fPostOffice;
        /// <summary>
        /// Only the public constructor sets these two. The internal one leaves them null, which
        /// turns off the debug message in deliverResult.
        /// </summary>
        private IModuleFeedbackChannel kLog = null;
        private Module kModule = null;

        /// <summary>
        /// The close handler given to the connector calls teardown, so when that connector closes,
        /// the listener's remote callbacks are released as well.
        /// </summary>
        internal DynamicInstrumentationListener(PostOffice po, TemporaryInstrumentationNotification notification)
        {
            fPostOffice = po;
            if (notification != null)
            {
                fRemoteNotifications = new com.melsabex.dotnetglue.java.util.ArrayListGlue();
                ICallbackConnectorCloseNotification a = new AnonymousClassICallbackConnectorCloseNotification(this);
                fNotificationConnector = new DynamicInstrumentationNotificationConnector(fPostOffice, notification, a);
            }
            else
            {
                fRemoteNotifications = new com.melsabex.dotnetglue.java.util.ArrayListGlue();
                fNotificationConnector = null;
            }
        }

        /// <summary>
        /// Unlike the internal constructor, this one builds the connector without checking
        /// notification, and it records log and module for debug output.
        /// </summary>
        public DynamicInstrumentationListener(IModuleFeedbackChannel log, Module module, PostOffice po, BaseDINotification notification)
        {
            kLog = log;
            kModule = module;
            fPostOffice = po;
            fRemoteNotifications = new com.melsabex.dotnetglue.java.util.ArrayListGlue();
            ICallbackConnectorCloseNotification a = new AnonymousClassICallbackConnectorCloseNotification1(this);
            fNotificationConnector = new DynamicInstrumentationNotificationConnector(fPostOffice, notification, a);
        }

        /// <summary>
        /// Runs first inside teardown, while the lock is held; a subclass override runs before any
        /// connector is closed.
        /// </summary>
        protected internal virtual void onTeardown()
        {
        }

        /// <summary>
        /// Reached from every connector's close handler and from a connection failure in
        /// deliverResult. It therefore has to cope with being called again, including from inside
        /// its own loop.
        /// </summary>
        protected internal virtual void teardown()
        {
            lock (this)
            {
                onTeardown();
                // Copying the connectors out and clearing the shared list before closing any of
                // them keeps the loop's iterator independent of that list.
                ListGlue remotes = new com.melsabex.dotnetglue.java.util.ArrayListGlue();
                remotes.addAll(fRemoteNotifications);
                fRemoteNotifications.clear();
                IteratorGlue c = remotes.iterator();
                while (c.hasNext())
                {
                    CallbackConnector d = (CallbackConnector)c.next();
                    // Closing a connector calls back into its close notification, which calls
                    // teardown again on this same thread; the lock is re-entrant, so that nested
                    // call proceeds but finds the shared list already emptied.
                    d.close();
                }
                // Skips the close when the main connector already reports closed, so repeated
                // teardown calls do not close it again.
                if (fNotificationConnector != null && !fNotificationConnector.isClosed())
                {
                    fNotificationConnector.close();
                }
                // Clears once more so the list is empty when the lock is released, whatever the
                // close calls did to it.
                fRemoteNotifications.clear();
            }
        }

        /// <summary>
        /// Each connector made here is tracked for teardown, and its close handler calls teardown.
        /// Closing any one remote callback therefore also closes the main connector and every other
        /// remote callback.
        /// </summary>
        public virtual CallbackConnector addRemoteCallback(PostOffice adderPostOffice, Callback agentCallback)
        {
            CallbackConnector a;
            ICallbackConnectorCloseNotification b = new AnonymousClassICallbackConnectorCloseNotification2(this);
            // Wraps agentCallback for the adder's post office under the ICallback interface type.
            a = new CallbackConnector(adderPostOffice, agentCallback, typeof (ICallback), b);
            ((CollectionGlue)fRemoteNotifications).@add(a);
            return a;
        }

        /// <summary>
        /// A null result is still passed on; only the debug message checks for null. Exceptions
        /// other than ConnectionException reach the caller.
        /// </summary>
        public virtual void deliverResult(DynamicInstrumentationResult result)
        {
            IBaseDINotification baseDINotification;
            try
            {
                baseDINotification = getNotificationConnectorInterface();
                if (baseDINotification != null)
                {
                    // Builds the message only when debug is enabled for the module, so
                    // getErrorStatus is not formatted otherwise.
                    if (result != null && kLog != null && kModule != null && kLog.isDebugEnabled(kModule))
                    {
                        kLog.debug(kModule, "Delivering result with error status " + result.getErrorStatus());
                    }
                    baseDINotification.executeOnResult(result);
                }
            }
            catch (ConnectionException)
            {
                // A broken connection closes everything this listener holds; the result is not
                // retried or delivered another way.
                teardown();
            }
        }

        /// <summary>
        /// Returns the connector's interface object cast to IBaseDINotification, or null when there
        /// is no connector.
        /// </summary>
        private IBaseDINotification getNotificationConnectorInterface()
        {
            if (fNotificationConnector != null)
            {
                // An object that does not implement IBaseDINotification makes this cast throw
                // InvalidCastException, which the catch in deliverResult does not handle.
                return (IBaseDINotification)(object)fNotificationConnector.getInterface();
            }
            return null;
        }

        /// <summary>
        /// Close handler for the internal constructor's connector; it keeps the listener and calls
        /// its teardown on close.
        /// </summary>
        private class AnonymousClassICallbackConnectorCloseNotification : ICallbackConnectorCloseNotification
        {
            public AnonymousClassICallbackConnectorCloseNotification(DynamicInstrumentationListener enclosingInstance)
            {
                InitBlock(enclosingInstance);
            }
            private void  InitBlock(DynamicInstrumentationListener enclosingInstance)
            {
                this.enclosingInstance = enclosingInstance;
            }
            private DynamicInstrumentationListener enclosingInstance;
            public DynamicInstrumentationListener Enclosing_Instance
            {
                get
                {
                    return enclosingInstance;
                }

            }
            /// <summary>
            /// The connector argument is ignored: whichever connector closes, the whole listener is
            /// torn down.
            /// </summary>
            public virtual void  closing(CallbackConnector connector)
            {
                Enclosing_Instance.teardown();
            }
        }

        /// <summary>
        /// Same behavior as the first handler, attached to the public constructor's connector.
        /// </summary>
        private class AnonymousClassICallbackConnectorCloseNotification1 : ICallbackConnectorCloseNotification
        {
            public AnonymousClassICallbackConnectorCloseNotification1(DynamicInstrumentationListener enclosingInstance)
            {
                InitBlock(enclosingInstance);
            }
            private void  InitBlock(DynamicInstrumentationListener enclosingInstance)
            {
                this.enclosingInstance = enclosingInstance;
            }
            private DynamicInstrumentationListener enclosingInstance;
            public DynamicInstrumentationListener Enclosing_Instance
            {
                get
                {
                    return enclosingInstance;
                }
            }
            public virtual void  closing(CallbackConnector connector)
            {
                Enclosing_Instance.teardown();
            }
        }

        /// <summary>
        /// Same behavior again, attached to each remote callback connector made by
        /// addRemoteCallback.
        /// </summary>
        private class AnonymousClassICallbackConnectorCloseNotification2 : ICallbackConnectorCloseNotification
        {
            public AnonymousClassICallbackConnectorCloseNotification2(DynamicInstrumentationListener enclosingInstance)
            {
                InitBlock(enclosingInstance);
            }
            private void  InitBlock(DynamicInstrumentationListener enclosingInstance)
            {
                this.enclosingInstance = enclosingInstance;
            }
            private DynamicInstrumentationListener enclosingInstance;
            public DynamicInstrumentationListener Enclosing_Instance
            {
                get
                {
                    return enclosingInstance;
                }
            }
            public virtual void  closing(CallbackConnector connector)
            {
                Enclosing_Instance.teardown();
            }
        }
    }

    /// <summary>
    /// Result of a dynamic instrumentation request: a status plus optional agent name, exception,
    /// cause text, active flag, code and tracer collections, callback and last-result marker, all
    /// written field by field through the externalizable methods.
    /// </summary>
    public class DynamicInstrumentationResult : ICloneable, ExternalizableGlue, SerializableGlue
    {
        private const long serialVersionUID = 9L;
        /// <summary>
        /// Each prebuilt result is one shared instance, and its setters change it in place, so a
        /// change to one shows through every reference to it.
        /// </summary>
        public static readonly DynamicInstrumentationResult kNullObject = new DynamicInstrumentationResult(1);
        public static readonly DynamicInstrumentationResult kNotImplemented = new DynamicInstrumentationResult(105);
        public static readonly DynamicInstrumentationResult kNotAvailable = new DynamicInstrumentationResult(106);
        public static readonly DynamicInstrumentationResult kAvailable = new DynamicInstrumentationResult(111);
        /// <summary>
        /// isError treats codes 100 and above as failures and codes 0 to 2 as outcomes; -1 marks a
        /// result whose status was never set.
        /// </summary>
        public const int kUndefinedStatus = - 1;
        public const int kNormalStatus = 0;
        public const int kNullStatus = 1;
        public const int kNormalNoopStatus = 2;
        public const int kGenericErrorStatus = 100;
        public const int kConnectionExceptionErrorStatus = 101;
        public const int kDatabaseNotAvailableErrorStatus = 102;
        public const int kDatabaseSQLExceptionStatus = 103;
        public const int kUnableToRedefineClassStatus = 104;
        public const int kOperationNotAvailable = 105;
        public const int kServiceNotAvailable = 106;
        public const int kClassNotFound = 107;
        public const int kInvalidName = 108;
        public const int kAgentNotConnected = 109;
        public const int kDynamicInstrNotActive = 110;
        public const int kServiceAvailable = 111;
        public const int kServiceDisabled = 112;
        public const int kInvalideDynamicInstrumentation = 113;
        public const int kInvalidArgument = 114;
        public const int kAgentBusy = 115;
        public const int kNotAuthorized = 116;
        public const int kUnsupportedClassRedefinition = 117;
        /// <summary>
        /// The statuses the agent's dynamic instrumentation delegates answer with, by what
        /// happened: done, an error reported from outside the request, an invalid directive, a
        /// directive the compiler settings cannot take at reload, no running application.
        /// </summary>
        public const int sOK = kNormalStatus;
        public const int sExternalError = kGenericErrorStatus;
        public const int sInvalidDirective = kInvalideDynamicInstrumentation;
        public const int sDirectiveDifferenceError = kUnsupportedClassRedefinition;
        public const int sApplicationNotRunning = kOperationNotAvailable;
        public const string kEmptyString = "";
        public static readonly string[] kEmptyStringArray = new string[0];
        /// <summary>
        /// One shared empty list, created with capacity zero.
        /// </summary>
        public static readonly CollectionGlue kEmptyCollection = new ArrayListGlue(0);
        private int status = (int)DynamicInstrumentationResult.kUndefinedStatus;
        private string agentName;
        private System.Exception exception;
        private SortedSetGlue codeCollection;
        private CollectionGlue availableTracers;
        private string causeVerbose;
        private BooleanGlue isActive;
        /// <summary>
        /// The public constructors default this to true, so a result counts as final unless
        /// setLastResult is given false.
        /// </summary>
        private BooleanGlue isLastResult_Renamed_Field;
        /// <summary>
        /// Both carry status 106, like kNotAvailable, but they are separate objects and the class
        /// has no Equals override, so comparing them with kNotAvailable compares references, not
        /// statuses.
        /// </summary>
        public static readonly DynamicInstrumentationResult connectionNotAvailable = new DynamicInstrumentationResult(106);
        public static readonly DynamicInstrumentationResult serviceNotAvailable = new DynamicInstrumentationResult(106);
        private Callback fCallback;

        /// <summary>
        /// Leaves status at -1, so isError reports true until a status is set.
        /// </summary>
        public DynamicInstrumentationResult()
        {
            setStatus(DynamicInstrumentationResult.kUndefinedStatus);
            isLastResult_Renamed_Field = BooleanGlue.kTrue;
        }

        public DynamicInstrumentationResult(int status)
        {
            setStatus(status);
            isLastResult_Renamed_Field = BooleanGlue.kTrue;
        }

        public DynamicInstrumentationResult(IntegerGlue status)
        {
            setStatus(status.intValue());
            isLastResult_Renamed_Field = BooleanGlue.kTrue;
        }

        /// <summary>
        /// Combines status 100 with the exception, although either one alone already makes isError
        /// true.
        /// </summary>
        public DynamicInstrumentationResult(System.Exception t) : this(kGenericErrorStatus)
        {
            setException(t);
        }

        /// <summary>
        /// Every field comes from importAll, including the last-result flag, which this constructor
        /// does not default.
        /// </summary>
        protected internal DynamicInstrumentationResult(DynamicInstrumentationResult result)
        {
            importAll(result);
        }

        /// <summary>
        /// Always builds the base type, even when input is a subclass, so subclass fields are not
        /// carried over.
        /// </summary>
        public static DynamicInstrumentationResult getInstanceFromResult(DynamicInstrumentationResult input)
        {
            return new DynamicInstrumentationResult(input);
        }

        /// <summary>
        /// Copies references, not contents: the collections, exception and callback end up shared
        /// with result, and result must not be null.
        /// </summary>
        public virtual void importAll(DynamicInstrumentationResult result)
        {
            setStatus(result.getStatus());
            setAgentName(result.getAgentName());
            setException(result.getException());
            setVerboseCause(result.causeVerbose);
            setCodeCollection(result.codeCollection);
            setActive(result.isActive);
            setAvailableTracers(result.availableTracers);
            setCallback(result.fCallback);
            // Assigned directly rather than through setLastResult, so a subclass override of
            // setLastResult is not called here.
            isLastResult_Renamed_Field = result.isLastResult_Renamed_Field;
        }

        private string getAgentName()
        {
            return agentName;
        }

        public virtual int getStatus()
        {
            return status;
        }

        /// <summary>
        /// Returns this so calls can chain, as in new
        /// DynamicInstrumentationResult().setStatus(kNormalStatus).setAgentName(name).
        /// </summary>
        public virtual DynamicInstrumentationResult setStatus(int status)
        {
            this.status = status;
            return this;
        }

        public virtual DynamicInstrumentationResult setAgentName(string name)
        {
            agentName = name;
            return this;
        }

        /// <summary>
        /// Reads status first as a raw int, then eight objects in the order writeExternal writes
        /// them; a cast throws InvalidCastException when the stream holds another type.
        /// </summary>
        public virtual void readExternal(ObjectInputGlue in_Renamed)
        {
            status=in_Renamed.readInt();
            agentName = (string)in_Renamed.readObject();
            exception = (System.Exception)in_Renamed.readObject();
            causeVerbose = (string)in_Renamed.readObject();
            isActive = (BooleanGlue)in_Renamed.readObject();
            codeCollection = (SortedSetGlue)in_Renamed.readObject();
            availableTracers = (CollectionGlue)in_Renamed.readObject();
            fCallback = (Callback)in_Renamed.readObject();
            isLastResult_Renamed_Field = (BooleanGlue)in_Renamed.readObject();
        }

        /// <summary>
        /// Subclasses call this first and then append their own fields, so any field added here
        /// must be read back at the same position in readExternal.
        /// </summary>
        public virtual void writeExternal(ObjectOutputGlue out_Renamed)
        {
            out_Renamed.writeInt(status);
            out_Renamed.writeObject(agentName);
            out_Renamed.writeObject(exception);
            out_Renamed.writeObject(causeVerbose);
            out_Renamed.writeObject(isActive);
            out_Renamed.writeObject(codeCollection);
            out_Renamed.writeObject(availableTracers);
            out_Renamed.writeObject(fCallback);
            out_Renamed.writeObject(isLastResult_Renamed_Field);
        }

        /// <summary>
        /// For agent A with status 105 and no cause, this gives "Agent Name: A; Status: 105, is
        /// Error True; ", because C# concatenation prints the bool as True and a null cause as
        /// nothing.
        /// </summary>
        public virtual string getErrorStatus()
        {
            return "Agent Name: " + agentName + "; Status: " + status + ", is Error " + isError() + "; " + causeVerbose;
        }

        public virtual DynamicInstrumentationResult setException(System.Exception e)
        {
            exception = e;
            return this;
        }

        public virtual System.Exception getException()
        {
            return exception;
        }

        /// <summary>
        /// Worked cases: status 0 or 2 with no exception gives false, -1 gives true, and 105 gives
        /// true. Status 111 (kServiceAvailable) also gives true, since only the threshold is
        /// tested. Any status gives true once an exception is set.
        /// </summary>
        public virtual bool isError()
        {
            return status<0|| status >= DynamicInstrumentationResult.kGenericErrorStatus || (object)exception != null;
        }

        /// <summary>
        /// Builds a plain DynamicInstrumentationResult through the copy constructor, sharing the
        /// same collection and exception references.
        /// </summary>
        public virtual object Clone()
        {
            return new DynamicInstrumentationResult(this);
        }

        public virtual DynamicInstrumentationResult setVerboseCause(string string_Renamed)
        {
            causeVerbose = string_Renamed;
            return this;
        }

        public virtual DynamicInstrumentationResult setActive(BooleanGlue b)
        {
            isActive = b;
            return this;
        }

        public virtual DynamicInstrumentationResult setCodeCollection(SortedSetGlue set_Renamed)
        {
            codeCollection = set_Renamed;
            return this;
        }

        public virtual SortedSetGlue getCodeCollection()
        {
            return codeCollection;
        }

        public virtual DynamicInstrumentationResult setAvailableTracers(CollectionGlue list)
        {
            availableTracers = list;
            return this;
        }

        public virtual CollectionGlue getAvailableTracers()
        {
            return availableTracers;
        }

        public virtual DynamicInstrumentationResult setCallback(Callback notification)
        {
            fCallback = notification;
            return this;
        }

        public virtual Callback getCallback()
        {
            return fCallback;
        }

        /// <summary>
        /// Returns the boxed flag, which may be null after reading a stream that held null.
        /// </summary>
        public virtual BooleanGlue isLastResult()
        {
            return isLastResult_Renamed_Field;
        }

        public virtual void setLastResult(BooleanGlue value_Renamed)
        {
            isLastResult_Renamed_Field = value_Renamed;
        }

        /// <summary>
        /// Pair of a class name and a method signature that orders, compares and hashes by those
        /// two strings.
        /// </summary>
        public class SimpleClassMethodPair : ExternalizableGlue, SerializableGlue, IComparable
        {
            private string className;
            private string methodSignature;
            public SimpleClassMethodPair(string cName, string method)
            {
                setClassName(cName);
                setMethodSignature(method);
            }

            /// <summary>
            /// Uses empty strings rather than nulls, so a default pair still compares by value.
            /// </summary>
            public SimpleClassMethodPair() : this("", "")
            {
            }

            public virtual void readExternal(ObjectInputGlue in_Renamed)
            {
                className = (string)in_Renamed.readObject();
                methodSignature = (string)in_Renamed.readObject();
            }

            public virtual void writeExternal(ObjectOutputGlue out_Renamed)
            {
                out_Renamed.writeObject(className);
                out_Renamed.writeObject(methodSignature);
            }

            /// <summary>
            /// Compares the other pair's fields against this one's, the reverse of the usual order.
            /// For this "A" and other "B", CompareOrdinal("B","A") is positive, so "A" sorts after
            /// "B" and pairs sort descending. Class names decide first, and signatures only when
            /// the class names match. Anything that is not a pair compares as 0, which is why
            /// Equals checks the type first.
            /// </summary>
            public virtual int CompareTo(object o)
            {
                int result = 0;
                if (o != null && o is DynamicInstrumentationResult.SimpleClassMethodPair)
                {
                    DynamicInstrumentationResult.SimpleClassMethodPair cmp = (DynamicInstrumentationResult.SimpleClassMethodPair)o;
                    try
                    {
                        result = string.CompareOrdinal(cmp.getClassName(), getClassName());
                        if (result == 0)
                        {
                            result = string.CompareOrdinal(cmp.getMethodSignature(), getMethodSignature());
                        }
                    }
                    catch (NullReferenceException)
                    {
                        result = 1;
                    }
                }
                return result;
            }

            public virtual void setMethodSignature(string methodSignature)
            {
                this.methodSignature = methodSignature;
            }

            public virtual string getMethodSignature()
            {
                return methodSignature;
            }

            public virtual void setClassName(string className)
            {
                this.className = className;
            }

            public virtual string getClassName()
            {
                return className;
            }

            /// <summary>
            /// True exactly when both names match ordinally, which agrees with GetHashCode, since
            /// it mixes the same two fields.
            /// </summary>
            public override bool Equals(object o)
            {
                if (o == null || !(o is DynamicInstrumentationResult.SimpleClassMethodPair))
                {
                    return false;
                }
                return CompareTo(o) == 0;
            }

            public override int GetHashCode()
            {
                int result = 0;
                result = HashCodeUtils.accumulateHashCode(result, (object)className);
                result = HashCodeUtils.accumulateHashCode(result, (object)methodSignature);
                return result;
            }
        }

        /// <summary>
        /// Adds four flags about the method, written to the stream after the base's two strings.
        /// </summary>
        public class ClassMethodPair : DynamicInstrumentationResult.SimpleClassMethodPair
        {
            private bool isInstrumentable_Renamed_Field;
            private bool isInstrumented_Renamed_Field;
            private bool isInterface_Renamed_Field;
            private bool isAbstractMethod_Renamed_Field;
            public ClassMethodPair(string cName, string method) : base(cName, method)
            {
            }

            public ClassMethodPair() : this("", "")
            {
            }

            /// <summary>
            /// Reads the four flags after the base strings, in the same order writeExternal writes
            /// them.
            /// </summary>
            public override void readExternal(ObjectInputGlue in_Renamed)
            {
                base.readExternal(in_Renamed);
                isInstrumentable_Renamed_Field = in_Renamed.readBoolean();
                isInstrumented_Renamed_Field = in_Renamed.readBoolean();
                isInterface_Renamed_Field = in_Renamed.readBoolean();
                isAbstractMethod_Renamed_Field = in_Renamed.readBoolean();
            }

            public override void writeExternal(ObjectOutputGlue out_Renamed)
            {
                base.writeExternal(out_Renamed);
                out_Renamed.writeBoolean(isInstrumentable_Renamed_Field);
                out_Renamed.writeBoolean(isInstrumented_Renamed_Field);
                out_Renamed.writeBoolean(isInterface_Renamed_Field);
                out_Renamed.writeBoolean(isAbstractMethod_Renamed_Field);
            }

            public virtual bool isInstrumentable()
            {
                return isInstrumentable_Renamed_Field;
            }

            public virtual void setInstrumentable(bool b)
            {
                isInstrumentable_Renamed_Field = b;
            }

            public virtual bool isInstrumented()
            {
                return isInstrumented_Renamed_Field;
            }

            public virtual void setInstrumented(bool b)
            {
                isInstrumented_Renamed_Field = b;
            }

            public virtual bool isInterface()
            {
                return isInterface_Renamed_Field;
            }

            public virtual void setInterface(bool b)
            {
                isInterface_Renamed_Field = b;
            }

            public virtual bool isAbstractMethod()
            {
                return isAbstractMethod_Renamed_Field;
            }

            public virtual void setAbstractMethod(bool b)
            {
                isAbstractMethod_Renamed_Field = b;
            }

            /// <summary>
            /// Requires the names to match and the instrumentable, interface and instrumented flags
            /// to agree. GetHashCode mixes those same three flags, so equal pairs hash alike.
            /// </summary>
            public override bool Equals(object o)
            {
                if (o == null || !(o is DynamicInstrumentationResult.ClassMethodPair))
                {
                    return false;
                }
                return (CompareTo(o) == 0 && isInstrumentable_Renamed_Field == ((DynamicInstrumentationResult.ClassMethodPair)o).isInstrumentable_Renamed_Field && isInterface_Renamed_Field == ((DynamicInstrumentationResult.ClassMethodPair)o).isInterface_Renamed_Field && isInstrumented_Renamed_Field == ((DynamicInstrumentationResult.ClassMethodPair)o).isInstrumented_Renamed_Field);
            }

            public override int GetHashCode()
            {
                int result = base.GetHashCode();
                result = HashCodeUtils.accumulateHashCode(result, isInstrumentable_Renamed_Field);
                result = HashCodeUtils.accumulateHashCode(result, isInstrumented_Renamed_Field);
                result = HashCodeUtils.accumulateHashCode(result, isInterface_Renamed_Field);
                return result;
            }
        }
    }

    /// <summary>
    /// Group-level instrumentation entry that adds static-active, toggle and two
    /// permanent-instrumentation flags to the base entry.
    /// </summary>
    public class GroupInstrumentationInfo : AbstractInstrumentationInfo, ExternalizableGlue, SerializableGlue
    {
        private const long serialVersionUID = 9L;
        private bool isStaticActive_Renamed_Field;
        private bool hasPermanentInstrumentation_Renamed_Field;
        private bool hasPermanentGroupInstrumentation_Renamed_Field;
        private bool canBeToggled_Renamed_Field;
        public GroupInstrumentationInfo()
        {
        }

        /// <summary>
        /// The canBeInstrumented argument is stored as the toggle flag; the two permanent flags
        /// start false and change only through their setters.
        /// </summary>
        public GroupInstrumentationInfo(int lineNumber, string groupName, bool isActive, bool isStaticActive, bool isPermanent, string labelName, bool canBeInstrumented) : base(lineNumber, isActive, isPermanent, groupName, labelName)
        {
            isStaticActive_Renamed_Field = isStaticActive;
            canBeToggled_Renamed_Field = canBeInstrumented;
        }

        /// <summary>
        /// Reads the two flags after the base fields, in the order writeExternal writes them.
        /// </summary>
        public override void readExternal(ObjectInputGlue in_Renamed)
        {
            base.readExternal(in_Renamed);
            isStaticActive_Renamed_Field = in_Renamed.readBoolean();
            canBeToggled_Renamed_Field = in_Renamed.readBoolean();
        }

        public override void writeExternal(ObjectOutputGlue out_Renamed)
        {
            base.writeExternal(out_Renamed);
            out_Renamed.writeBoolean(isStaticActive_Renamed_Field);
            out_Renamed.writeBoolean(canBeToggled_Renamed_Field);
        }

        public virtual void setStaticActive(bool isStaticActive)
        {
            isStaticActive_Renamed_Field = isStaticActive;
        }

        public virtual bool isStaticActive()
        {
            return isStaticActive_Renamed_Field;
        }

        public virtual void setHasPermanentInstrumentation(bool value_Renamed)
        {
            hasPermanentInstrumentation_Renamed_Field = value_Renamed;
        }

        public virtual bool hasPermanentInstrumentation()
        {
            return hasPermanentInstrumentation_Renamed_Field;
        }

        public virtual void setHasPermanentGroupInstrumentation(bool value_Renamed)
        {
            hasPermanentGroupInstrumentation_Renamed_Field = value_Renamed;
        }

        public virtual bool hasPermanentGroupInstrumentation()
        {
            return hasPermanentGroupInstrumentation_Renamed_Field;
        }

        public virtual void setCanBeToggled(bool canBeToggled)
        {
            canBeToggled_Renamed_Field = canBeToggled;
        }

        public virtual bool canBeToggled()
        {
            return canBeToggled_Renamed_Field;
        }
    }

    /// <summary>
    /// Result that keeps group entries in a map keyed by group name and hands them out as a list.
    /// </summary>
    public class GroupInstrumentationInfoResult : AbstractInstrumentationInfoResult
    {
        public GroupInstrumentationInfoResult()
        {
        }

        public GroupInstrumentationInfoResult(GroupInstrumentationInfoResult input)
        {
            importAll(input);
        }

        public GroupInstrumentationInfoResult(int status) : base(status)
        {
        }

        public GroupInstrumentationInfoResult(IntegerGlue status) : base(status.intValue())
        {
        }

        /// <summary>
        /// Passes the directives result to the base constructor typed as a plain result; no
        /// directive-specific field is used here.
        /// </summary>
        public GroupInstrumentationInfoResult(DynamicDirectivesResult directivesByLabel) : base((DynamicInstrumentationResult)directivesByLabel)
        {
        }

        /// <summary>
        /// Overload taking the subclass type: copies the base fields, then passes input's info map
        /// to setInstrumentationInfo by reference.
        /// </summary>
        public virtual void importAll(GroupInstrumentationInfoResult input)
        {
            base.importAll(input);
            setInstrumentationInfo(input.instrumentationInfo);
        }

        public override void readExternal(ObjectInputGlue in_Renamed)
        {
            base.readExternal(in_Renamed);
            instrumentationInfo = (MapGlue)in_Renamed.readObject();
        }

        public override void writeExternal(ObjectOutputGlue out_Renamed)
        {
            base.writeExternal(out_Renamed);
            out_Renamed.writeObject(instrumentationInfo);
        }

        /// <summary>
        /// Stored under the group name, so a second call with the same group replaces the earlier
        /// entry. Returns this typed as the base result.
        /// </summary>
        public virtual DynamicInstrumentationResult addGroupIntrumentationInfo(int lineNumber, string group, bool isActive, bool isStaticActive, bool isPermanent, string label, bool canBeToggled, bool hasPermanentGroupInstrumentation)
        {
            GroupInstrumentationInfo info = new GroupInstrumentationInfo(lineNumber, group, isActive, isStaticActive, isPermanent, label, canBeToggled);
            info.setHasPermanentGroupInstrumentation(hasPermanentGroupInstrumentation);
            getIntrumentationInfo().put(group, info);
            return this;
        }

        /// <summary>
        /// Copies the map values into a new list, so callers can change the list without touching
        /// the map; the order follows the map's iteration.
        /// </summary>
        public override ListGlue getInstrumentationInfos()
        {
            ListGlue instrumentationInfo = new ArrayListGlue();
            IteratorGlue iterator = getIntrumentationInfo().values().iterator();
            while (iterator.hasNext())
            {
                ((CollectionGlue)instrumentationInfo).@add(iterator.next());
            }
            return instrumentationInfo;
        }
    }

    /// <summary>
    /// Names and numeric codes for default groups and labels, activity and permanence states, and
    /// directive kinds.
    /// </summary>
    public struct IDynamicInstrumentationImplementationConstants_Fields
    {
        public static readonly string kDefaultGroup = "Dynamic";
        public static readonly string kDefaultLabel = "Dynamic";
        public static readonly string kDefaultGroupLabel = "DynamicGroups";
        /// <summary>
        /// Active is 0 and not active is 1, so these values cannot be read as booleans.
        /// </summary>
        public static readonly int kActiveFlag = 0;
        public static readonly int kNotActiveFlag = 1;
        public static readonly int kPermanentInstrumentationFlag = 0;
        public static readonly int kTemporaryInstrumentationFlag = 1;
        public static readonly int kPreservedInstrumentationFlag = 2;
        /// <summary>
        /// Directive kinds are not numbered by name order: group is 1, the tracer kinds are 0, 2
        /// and 3, and the conditional tracer kinds are 4 to 6.
        /// </summary>
        public static readonly int kTracerDirectiveType = 0;
        public static readonly int kTracerImplicitDirectiveType = 2;
        public static readonly int kTracerInheritDirectiveType = 3;
        public static readonly int kGroupDirectiveType = 1;
        public static readonly int kTracerConditionalDirectiveType = 4;
        public static readonly int kTracerConditionalInheritDirectiveType = 5;
        public static readonly int kTracerConditionalImplicitDirectiveType = 6;
    }

    public struct IDynamicInstrumentationTracerConstants_Fields
    {
        public static readonly string kDeclaringClassAttribute = "declaringClass";
        public static readonly string kGroupNameAttribute = "groupName";
        public static readonly string kTracerNameAttribute = "tracerName";
        public static readonly string kLabelAttribute = "label";
        public static readonly string kIsTemporaryAttribute = "temporary";
        public static readonly string kIsDynamicAttribute = "dynamic";
        public static readonly string kCallingClassAttribute = "callingClass";
        public static readonly string kCallingMethodAttribute = "callingMethod";
    }

    /// <summary>
    /// Display keys and bit flags describing dynamic instrumentation state.
    /// </summary>
    public struct IDynamicInstrumentConstants_Fields
    {
        public static readonly string kClassKey = "Class";
        public static readonly string kMethodKey = "Method";
        public static readonly string kMethodDescriptorKey = "Method Descriptor";
        public static readonly string kResourceNameKey = "Resource Name";
        public static readonly string kIsDynamicKey = "Is dynamic";
        public static readonly string kIsTemporaryKey = "Is temporary";
        public static readonly string kTracerNameKey = "Tracer Name";
        public static readonly string kGroupNameKey = "Group Name";
        public static readonly string kLabelKey = "Label";
        public static readonly string kDeclaringClassKey = "Declaring Class";
        public static readonly string kCallingClassKey = "Calling Class";
        public static readonly string kCallingMethodKey = "Calling Method";
        /// <summary>
        /// Each flag is a separate bit, so flags combine by OR: active plus remove is 1 | 4 = 5,
        /// and a value is tested with (value &amp; flag) != 0.
        /// </summary>
        public static readonly int kFlagDIActive = 1;
        public static readonly int kFlagExportActive = 2;
        public static readonly int kFlagRemoveActive = 4;
        public static readonly int kFlagMakePermanentActive = 8;
        public static readonly int kFlagMakePermanentGroupInstrumentationLevelActive = 16;
        /// <summary>
        /// Busy (256) and limited (128) sit above the five operation bits 1 to 16, so they can be
        /// set alongside them.
        /// </summary>
        public static readonly int kFlagDIBusy = 256;
        public static readonly int kLimitedDIOperations = 128;
        /// <summary>
        /// Zero means no bit is set, while -1 sets every bit in two's complement, so -1 has to be
        /// checked before any bit test.
        /// </summary>
        public static readonly int kValueDINotActive = 0;
        public static readonly int kValueDIUndefined = - 1;
        public static readonly string kDefaultTemporaryGroup = "TemporaryGroup";
    }
}
