/*
 * Decides which sampled stack frames should be traced by running configured matcher trees over a
 * frame collection and appending MatchResult entries to a caller-supplied list. Each matcher tree
 * is built from IFrameMatcher nodes that test method, module, namespace, argument, field, parent
 * or child, combined with AND and OR. Each tree is wrapped in a TraceMatcher that carries a
 * priority, properties and optional Ancestor or Decendant names that point into matcherMap.
 * Callers register named matchers with SetNamedMatcher and entries with AddFrontendMatcher,
 * AddBackendMatcher or AddMatcher, then call match. match walks the frames in collection order and
 * relies on a frame's ancestors being visited before the frame, or their ancestor hits are not yet
 * recorded. Matchers write the numbered lines that fired into a shared StringBuilder, and that
 * text becomes each result's MatchTrace.
 */
using com.melsabex.dotnetglue;
using com.melsabex.introscope.agent.profiling;
using com.melsabex.introscope.autoprobe.dotnet;
using com.melsabex.util;
using com.melsabex.util.feedback;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.XPath;

namespace com.melsabex.introscope.agent.discovery
{
    /// <summary>
    /// Instance state is kept across calls in matcherMap, fMatchers and propertyGroups. match keeps
    /// its per-frame bookkeeping in locals, so nothing from one call affects the next except the
    /// registered matchers.
    /// </summary>
    public class SampledFrameMatcher
    {
        /// <summary>
        /// A MatchResult holds the frame to trace, the trace text of the matcher lines that fired,
        /// whether it is a backend match, and the producing TraceMatcher's properties. The
        /// two-argument constructor leaves Properties null, and match uses it only for provisional
        /// ancestor hits that never reach the caller's list.
        /// </summary>
        public class MatchResult
        {
            public SampledFrame Frame { get; set; }
            public string MatchTrace { get; set; }
            public bool IsBackend { get; set; }
            public MatcherProperties Properties { get; private set; }

            public MatchResult(SampledFrame frame, string trace, bool isBackend = false)
            {
                Frame = frame;
                MatchTrace = trace;
                IsBackend = isBackend;
            }

            public MatchResult(SampledFrame frame, string trace, bool isBackend, MatcherProperties properties)
            {
                Frame = frame;
                MatchTrace = trace;
                IsBackend = isBackend;
                Properties = properties;
            }
        }

        /// <summary>
        /// An insertion-ordered multimap of string properties. A key holds a plain string until
        /// Append adds a second value, after which it holds a List&lt;string&gt;. Keys records each
        /// key once, in the order it first appeared.
        /// </summary>
        public class MatcherProperties
        {
            /// <summary>
            /// Each value is either a string or a List&lt;string&gt;; every reader below branches
            /// on which of the two it finds.
            /// </summary>
            Dictionary<string, Object> fDict = new Dictionary<string, Object>();

            public MatcherProperties() {
                Keys = new List<string>();
            }

            public int Count { get { return fDict.Count; } }

            /// <summary>
            /// The getter returns a string value directly, or the last element of a list. Example:
            /// after Append("k","a") and Append("k","b"), this["k"] is "b". A missing key gives
            /// null. The setter replaces whatever was stored, so a list collapses back to one
            /// string, and it adds the key to Keys only when the key is new.
            /// </summary>
            public string this[string key] {
                get {
                    Object obj = null;
                    if (fDict.TryGetValue(key, out obj))
                    {
                        if (obj is string)
                        {
                            return obj as string;
                        }
                        else
                        {
                            List<string> lst = obj as List<string>;
                            if (obj == null || lst.Count == 0)
                            {
                                return null;
                            }
                            return lst[lst.Count - 1];
                        }
                    }
                    return null;
                }
                set {
                    if (!fDict.ContainsKey(key))
                    {
                        Keys.Add(key);
                    }
                    fDict[key] = value;
                }
            }

            /// <summary>
            /// The first value is stored as a plain string; the second turns the entry into a
            /// two-element list; later values are added to that list. Example: Append("k","a") then
            /// Append("k","b") leaves ["a","b"].
            /// </summary>
            public void Append(string key, string value) {
                Object obj = null;
                if (fDict.TryGetValue(key, out obj))
                {
                    if (obj is string)
                    {
                        List<string> range = new List<string>();
                        range.Add(obj as string);
                        range.Add(value);
                        fDict[key] = range;
                        return;
                    }
                    List<string> lst = obj as List<string>;
                    lst.Add(value);
                    return;
                }
                fDict[key] = value;
                Keys.Add(key);
            }

            /// <summary>
            /// Writes only when the key is absent, so a Flag already on the matcher survives
            /// AddFrontendMatcher and AddBackendMatcher.
            /// </summary>
            public void SetIfEmpty(string key, string value)
            {
                if (!fDict.ContainsKey(key))
                {
                    fDict[key] = value;
                    Keys.Add(key);
                }
            }

            /// <summary>
            /// Returns the stored list itself, so changes to it change the property. A single
            /// string is returned as a new one-element list, and a missing key gives null.
            /// </summary>
            public List<string> GetAll(string key) {
                Object obj = null;
                if (fDict.TryGetValue(key, out obj))
                {
                    if (obj is List<string>)
                    {
                        return obj as List<string>;
                    }
                    else if (obj is string)
                    {
                        List<string> lst = new List<string>();
                        lst.Add(obj as string);
                        return lst;
                    }
                }
                return null;
            }

            /// <summary>
            /// Returns the stored string or List&lt;string&gt; untouched, or alt when the key is
            /// absent.
            /// </summary>
            public Object GetRaw(string key, Object alt=null)
            {
                Object obj = null;
                fDict.TryGetValue(key, out obj);
                if (obj != null)
                {
                    return obj;
                }
                return alt;
            }

            public string Get(string key, string alt=null) {
                string val = this[key];
                if (val != null)
                {
                    return val;
                }
                return alt;
            }

            /// <summary>
            /// Parses the last value of the key. Any exception from Int32.Parse is caught, so both
            /// a missing value and one like "x" give alt, while "12" gives 12.
            /// </summary>
            public int GetInt(string key, int alt=0)
            {
                string val = this[key];
                try
                {
                    return val != null ? Int32.Parse(val) : alt;
                }
                catch
                {
                    return alt;
                }
            }

            /// <summary>
            /// Keys lists each key once, in first-set order; debugDumpTraceMatchers uses it to
            /// print properties in that order.
            /// </summary>
            public List<string> Keys { get; private set; }
        }

        #region Matchers

        // Match tracer
        internal class TraceMatcher : FrameMatcherBase
        {
            /// <summary>
            /// The root of this entry's matcher tree. match calls it through the traced overload,
            /// so it must be set before match runs.
            /// </summary>
            public IFrameMatcher frameMatcher;

            public MatcherProperties Properties { get; private set; }
            /// <summary>
            /// fMatchers is kept sorted ascending by Priority, so lower values are evaluated first
            /// and their results are appended first.
            /// </summary>
            public int Priority { get; set; }
            /// <summary>
            /// The value is a key into matcherMap. When it is set, this entry is reported only for
            /// a frame that has an ancestor frame already matched by the named matcher.
            /// </summary>
            public string Ancestor { get; set; } // Names of supporting matchers that may be above this one
            /// <summary>
            /// When it is set, the entry is tried on the ancestors of a frame matched by the named
            /// matcher, and the result is reported on the ancestor frame with IsBackend true.
            /// </summary>
            public string Decendant{ get; set; } // Names of supporting matchers below this one

            public TraceMatcher()
            {
                Properties = new MatcherProperties();
            }

            public override bool matches(SampledFrame frame)
            {
                return frameMatcher.matches(frame);
            }
        }

        // Matching helpers and components...

        internal interface IFrameMatcher
        {
            string Name { get; set; }
            string Line { get; set; }
            int LineNumber { get; set; }
            /// <summary>
            /// The traced overload adds this matcher's line to sb on success and leaves sb as it
            /// was on failure.
            /// </summary>
            bool matches(SampledFrame frame, StringBuilder sb);
            bool matches(SampledFrame frame);
        }

        /// <summary>
        /// Subclasses implement only matches(frame). The traced overload is implemented explicitly
        /// here, and composite matchers reach the caller's buffer through CurrentTraceBuffer.
        /// </summary>
        internal abstract class FrameMatcherBase : IFrameMatcher
        {
            public abstract bool matches(SampledFrame frame);
            public string Name { get; set; }
            public int LineNumber { get; set; }
            public string Line { get; set; }

            /// <summary>
            /// CurrentTraceBuffer is non-null only while the traced overload runs. AndMatcher and
            /// OrMatcher pass it to their children, so all lines of one tree land in one buffer.
            /// </summary>
            protected StringBuilder CurrentTraceBuffer { get; set; }

            /// <summary>
            /// On success, the "LineNumber: (Name) Line" text is inserted at the start of sb, so an
            /// outer matcher's line sits above the lines its children added. Example: with
            /// LineNumber 7, Name "A", Line "Foo()" and sb holding "3: Bar()", sb becomes "7: (A)
            /// Foo()\n3: Bar()".
            /// </summary>
            bool IFrameMatcher.matches(SampledFrame frame, StringBuilder sb)
            {
                CurrentTraceBuffer = sb;
                int lengthOnEntry = sb.Length;
                bool result = matches(frame);
                if (result)
                {
                    if (Line != null)
                    {
                        // The name is shown in parentheses only when Line does not already begin
                        // with it.
                        string name = Name != null && !Line.StartsWith(Name) ? "(" + Name + ") " : "";
                        string line = LineNumber.ToString() + ": " + name + Line.Trim();
                        // A separating newline is needed only when earlier lines follow the
                        // inserted one.
                        if (sb.Length > 0)
                        {
                            line = line + "\n";
                        }
                        sb.Insert(0, line);
                    }
                } else {
                    // Children insert their lines at position 0, so removing the first (Length -
                    // lengthOnEntry) characters strips exactly what this call added and keeps what
                    // the caller had.
                    if (sb.Length != lengthOnEntry)
                    {
                        sb.Remove(0, sb.Length-lengthOnEntry);
                    }
                }
                CurrentTraceBuffer = null;
                return result;
            }

            /// <summary>
            /// This default text is overridden by the pattern, collection, argument, field and
            /// hierarchy matchers.
            /// </summary>
            public override string ToString()
            {
                string name = GetType().Name.Replace("Matcher", "");
                return name + "(NotImplemented)";
            }
        }

        /// <summary>
        /// A leading "!" in the pattern sets invert and is stripped. Example: "!System" gives
        /// invert true and pattern "System".
        /// </summary>
        internal abstract class FramePatternMatcherBase : FrameMatcherBase
        {
            protected bool invert = false;
            protected string pattern;
            protected FramePatternMatcherBase(string pattern)
            {
                if (pattern.StartsWith("!"))
                {
                    invert = true;
                    pattern = pattern.Substring(1);
                }
                this.pattern = pattern;
            }
            public override string ToString()
            {
                string name = GetType().Name.Replace("Matcher", "");

                // Eg
                //     ModuleName(Foo)
                //     ModuleName(!Foo)
                return (invert ? "!" : "") + name + "(" + pattern + ")";
            }
        }


        // Match methods...

        internal class MethodMatcher : FramePatternMatcherBase
        {
            private string className;
            private string methodName;

            /// <summary>
            /// The pattern text is built only for ToString; matches uses the className and
            /// methodName fields. Example: ("Foo.Bar","Run",true) gives "!Foo.Bar::Run", which the
            /// base turns into invert true and pattern "Foo.Bar::Run".
            /// </summary>
            public MethodMatcher(string className, string methodName, bool invert) : base((invert?"!":"") + (className != null ? className + "::" :"") + methodName)
            {
                this.className = className;
                this.methodName = methodName;
            }

            public override bool matches(SampledFrame frame)
            {
                bool match = false;
                if (frame.Method.Name == "MoveNext" && methodName != "MoveNext")
                {
                    // This is a bit tricky...
                    // For async methods the actual stack items are MoveNext from a closure generated to support the async method
                    // The closures name contains the name of the async method - the closure itself is some gibberish full name containing
                    // the name of the class within which the async method was declared.
                    // We need to infer that the closure with the MoveNext method is actually the "async" method we are looking for
                    string typeFullname = ReflectionUtil.SafeFullName(frame.Method.DeclaringType);
                    // Example: with className "Foo.Bar" and methodName "Run", a MoveNext whose
                    // declaring type full name is "Foo.Bar+<Run>d__3" matches.
                    match = typeFullname.StartsWith(className + "+") && typeFullname.Contains("<" + methodName + ">");
                }
                else
                {
                    match = frame.Method.Name == methodName;
                    // With a null className, any declaring type that has a method of that name
                    // matches.
                    if (match && className != null)
                    {
                        match = ReflectionUtil.SafeFullName(frame.Method.DeclaringType) == className;
                    }
                }
                // invert is applied after either branch, so it also negates the async MoveNext
                // inference.
                return invert ? !match : match;
            }
        }

        /// <summary>
        /// Matches frames whose declaring type's full name ends with "+&lt;&gt;c", that is, methods
        /// of a nested type named "&lt;&gt;c".
        /// </summary>
        internal class ClosureMethodMatcher : FrameMatcherBase
        {
            public ClosureMethodMatcher() { }

            public override bool matches(SampledFrame frame)
            {
                return ReflectionUtil.SafeFullName(frame.Method.DeclaringType).EndsWith("+<>c");
            }

            public override string ToString()
            {
                return "IsClosure()";
            }
        }

        /// <summary>
        /// GetBaseDefinition returns the method itself when it does not override an inherited
        /// method, so such methods match and overriding ones do not. ConstructorInfo frames are not
        /// MethodInfo and never match.
        /// </summary>
        internal class OverridenMethodMatcher : FrameMatcherBase
        {
            public OverridenMethodMatcher() { }

            public override bool matches(SampledFrame frame)
            {
                return frame.Method is MethodInfo && frame.Method.Equals(((MethodInfo)frame.Method).GetBaseDefinition());
            }

            public override string ToString()
            {
                return "OverridenMethod()";
            }
        }


        // Matching by modules
        // Matches a frame in a module whose fullname starts with the value of pattern
        internal class ModuleMatcher : FramePatternMatcherBase
        {
            public ModuleMatcher(string pattern) : base(pattern) { }

            public override bool matches(SampledFrame frame)
            {
                bool match = false;
                string moduleName = GetModuleName(frame.Method.DeclaringType.Assembly.GetName());
                // "SDK" and "App" are reserved patterns; any other pattern is a plain prefix of
                // the module's simple name, so "Foo" matches "Foo.Bar" and also "Football".
                if (pattern == "SDK")
                {
                    match = moduleName.StartsWith("System.") || moduleName.StartsWith("Microsoft.") || moduleName.Equals("System") || moduleName.Equals("mscorlib");
                }
                else if (pattern == "App")
                {
                    // The entry assembly's simple name is looked up again on every call and must
                    // equal the frame's module name exactly.
                    string entryName = GetModuleName(CoreCompat.EntryAssemblyName());
                    match = (moduleName == entryName);
                }
                else
                {
                    match = moduleName.StartsWith(pattern);
                }

                return invert ? !match : match;
            }
        }

        // Matches a frame in a module whose fullname precisely matches the value of pattern
        internal class ModuleRootMatcher : FramePatternMatcherBase
        {
 
            public ModuleRootMatcher(string pattern) : base(pattern) { }

            public override bool matches(SampledFrame frame)
            {
                bool match = false;
                // The root is the module's simple name up to the first dot. Example:
                // "System.Net.Http" gives "System".
                string root = GetRoot(frame);
                if (pattern == "SDK")
                {
                    match = RootIsSDK(root);
                }
                else if (pattern == "3rdParty")
                {
                    // "3rdParty" means neither an SDK root nor the app root. Example: with the app
                    // "Shop.Web", a module "Shop.Data" has root "Shop" and counts as App, not
                    // 3rdParty.
                    match = !RootIsSDK(root) && !RootIsApp(root);
                }
                else if (pattern == "App")
                {
                    match = RootIsApp(root);
                }
                else
                {
                    match = root == pattern;
                }
                return invert ? !match : match;
            }

            private static bool RootIsSDK(string root)
            {
                // Because only roots are compared, these values also cover every "Microsoft.*" and
                // "System.*" module.
                return root == "Microsoft" || root == "System" || root == "mscorlib";
            }

            private static bool RootIsApp(string root)
            {
                string appRoot = GetRoot(CoreCompat.EntryAssemblyName());
                return root == appRoot;
            }

            private static string GetRoot(SampledFrame frame)
            {
                return GetRoot(frame.Method.DeclaringType.Assembly.GetName());
            }

            private static string GetRoot(AssemblyName assemblyName)
            {
                string root = GetModuleName(assemblyName);
                int pos = root.IndexOf(".");
                if (pos >= 0)
                {
                    root = root.Substring(0, pos);
                }
                return root;
            }
        }

        // Matching by namespace
        // Matches a frame in a namespace whose name starts with the value of pattern
        internal class NamespaceMatcher : FramePatternMatcherBase
        {
            public NamespaceMatcher(string pattern) : base(pattern) {}

            public override bool matches(SampledFrame frame)
            {
                bool match = false;
                // A type in the global namespace has a null Namespace, which is treated as ""
                // here.
                string nameSpace = frame.Method.DeclaringType.Namespace ?? "";
                if (pattern == "SDK")
                {
                    // Unlike ModuleMatcher, this check has no "mscorlib" case.
                    match = nameSpace.StartsWith("System.") || nameSpace.StartsWith("Microsoft.") || nameSpace.Equals("System");
                }
                else if (pattern == "App")
                {
                    // The namespace must equal the entry assembly's module name exactly. Example:
                    // for module "MyApp", namespace "MyApp" matches but "MyApp.Controllers" does
                    // not.
                    string entryName = GetModuleName(CoreCompat.EntryAssemblyName());
                    match = (nameSpace == entryName);
                }
                else
                {
                    // Prefixes match only at whole segments. Example: "Foo" matches "Foo" and
                    // "Foo.Bar" but not "Football".
                    match = nameSpace.StartsWith(pattern + ".") || nameSpace == pattern;
                }
                return invert ? !match : match;
            }
        }

        // Matches a frame in a namespace whose root name precisely matches the value of pattern
        internal class NamespaceRootMatcher : FramePatternMatcherBase
        {

            public NamespaceRootMatcher(string pattern) : base(pattern) { }

            public override bool matches(SampledFrame frame)
            {
                bool match = false;
                string root = GetRoot(frame);
                if (pattern == "SDK")
                {
                    match = RootIsSDK(root);
                }
                else if (pattern == "3rdParty")
                {
                    match = !RootIsSDK(root) && !RootIsApp(root);
                }
                else if (pattern == "App")
                {
                    match = RootIsApp(root);
                }
                else
                {
                    match = root == pattern;
                }
                return invert ? !match : match;
            }

            private static bool RootIsSDK(string root)
            {
                // Only the namespace roots "Microsoft" and "System" count as SDK here.
                return root == "Microsoft" || root == "System";
            }

            private static bool RootIsApp(string root)
            {
                // The app root is the first dot segment of the entry assembly's module name,
                // compared against the first segment of the frame's namespace.
                string appRoot = GetRoot(GetModuleName(CoreCompat.EntryAssemblyName()));
                return root == appRoot;
            }

            private static string GetRoot(SampledFrame frame)
            {
                return GetRoot(frame.Method.DeclaringType.Namespace);
            }

            private static string GetRoot(string nameSpace)
            {
                string value = nameSpace ?? "";
                // A null namespace, for a type declared in the global namespace, gives an empty
                // root.
                int pos = value.IndexOf(".");
                if (pos >= 0)
                {
                    value = value.Substring(0, pos);
                }
                return value;
            }
        }


        // Match argument type
        internal class ArgMatcher : FrameMatcherBase
        {
            private string argClassName;

            public ArgMatcher(string argClassName)
            {
                this.argClassName = argClassName;
            }

            /// <summary>
            /// True when any parameter's type full name equals argClassName exactly. A method with
            /// no parameters never matches, and this matcher has no "!" inversion.
            /// </summary>
            public override bool matches(SampledFrame frame)
            {
                bool match = false;
                foreach (var parm in frame.Method.GetParameters())
                {
                    if (ReflectionUtil.SafeFullName(parm.ParameterType) == argClassName)
                    {
                        match = true;
                        break;
                    }
                }
                return match;
            }
            public override string ToString()
            {
                // Eg
                //     HasArgOfType(Foo.Bar)
                return "HasArgOfType(" + argClassName + ")";
            }
        }

        // Match field type
        internal class InstanceFieldMatcher : FrameMatcherBase
        {
            private string fieldClassName;

            public InstanceFieldMatcher(string fieldClassName)
            {
                this.fieldClassName = fieldClassName;
            }

            public override bool matches(SampledFrame frame)
            {
                bool match = false;

                var type = frame.Method.DeclaringType;
                // GetFields() with no binding flags returns only public fields, static ones
                // included, so non-public fields of the declaring type are not examined.
                foreach (var field in type.GetFields())
                {
                    if (ReflectionUtil.SafeFullName(field.FieldType) == fieldClassName)
                    {
                        match = true;
                        break;
                    }
                }
                return match;
            }
            public override string ToString()
            {
                // Eg
                //     HasFieldOfType(Foo.Bar)
                return "HasFieldOfType(" + fieldClassName + ")";
            }
        }

        // Matching conjunctions
        internal interface IFrameMatcherCollection : IFrameMatcher
        {
            List<IFrameMatcher> Matchers { get; }
            string Operator { get; }
        }

        internal abstract class FrameMatcherCollectionBase : FrameMatcherBase, IFrameMatcherCollection
        {
            protected List<IFrameMatcher> matchers = new List<IFrameMatcher>();

            public List<IFrameMatcher> Matchers { get { return matchers; } }

            public void Add(IFrameMatcher matcher)
            {
                matchers.Add(matcher);
            }

            /// <summary>
            /// Only ToString uses Operator. The base "&lt;&gt;" is replaced by "OR" and "AND" in
            /// the two subclasses.
            /// </summary>
            public virtual string Operator { get { return "<>"; } }

            public override string ToString()
            {
                // Eg
                //    (Foo() OR Bar())
                StringBuilder sb = new StringBuilder();
                // An empty collection renders as an empty string rather than "()".
                if (matchers.Count > 0)
                {
                    sb.Append("(");
                    for (int ix = 0; ix < matchers.Count; ix++)
                    {
                        if (ix != 0)
                        {
                            sb.Append(" " + Operator + " ");
                        }
                        sb.Append(matchers[ix].ToString());
                    }
                    sb.Append(")");
                }
                return sb.ToString();
            }
        }

        internal class OrMatcher : FrameMatcherCollectionBase
        {
            /// <summary>
            /// The first child that matches wins. A failed child removes its own trace lines from
            /// the shared buffer, so only the winning child's lines remain. An empty OrMatcher
            /// returns false.
            /// </summary>
            public override bool matches(SampledFrame frame)
            {
                bool match = false;
                foreach (var matcher in matchers)
                {
                    match = matcher.matches(frame, CurrentTraceBuffer);
                    if (match)
                    {
                        break;
                    }
                }
                return match;
            }

            public override string Operator { get { return "OR"; } }
        }

        internal class AndMatcher : FrameMatcherCollectionBase
        {
            /// <summary>
            /// Stops at the first child that fails. Lines from earlier successful children stay
            /// until the enclosing traced call strips them on the overall failure. An empty
            /// AndMatcher returns false, because match starts false and the loop never runs.
            /// </summary>
            public override bool matches(SampledFrame frame)
            {
                bool match = false;
                foreach (var matcher in matchers)
                {
                    match = matcher.matches(frame, CurrentTraceBuffer);
                    if (!match)
                    {
                        break;
                    }
                }
                return match;
            }

            public override string Operator { get { return "AND"; } }
        }

        // Matching hierarchy
        internal class ParentMatcher : FrameMatcherBase
        {
            // Parent is defined as the previous frame at depth-1 - NOT necessarily adjacent
            IFrameMatcher matcher;

            public ParentMatcher (IFrameMatcher matcher)
            {
                this.matcher = matcher;
            }

            public override bool matches(SampledFrame frame)
            {
                // A top frame has a null Parent, so ParentIs never matches it.
                SampledFrame parent = frame.Parent;
                // The inner matcher is given a separate trace buffer, so the parent's match adds
                // no trace lines.
                return parent != null && matcher.matches(parent, new StringBuilder());
            }

            public override string ToString()
            {
                // Eg
                //     ParentIs(Foo())
                return "ParentIs(" + matcher.ToString() + ")";
            }
        }

        internal class ChildMatcher : FrameMatcherBase
        {
            // Child *immediately* follows parent w/ depth+1
            IFrameMatcher matcher;

            public ChildMatcher(IFrameMatcher matcher)
            {
                this.matcher = matcher;
            }
            
            public override bool matches(SampledFrame frame)
            {
                bool match = false;
                // IndexOf scans the collection linearly to find where this frame sits.
                int pos = frame.Collection.IndexOf(frame);

                // The scan moves forward from the frame's own position while frames are no deeper
                // than one level below it, and ends at the first deeper frame. Example: a depth-2
                // frame at index 5 checks index 6 at depth 3, and index 7 at depth 4 ends the
                // scan.
                for (; frame.Collection[pos].Depth <= frame.Depth + 1; pos++)
                {
                    var childFrame = frame.Collection[pos];
                    // A candidate counts only when its Parent is this exact frame. The frame
                    // itself and later frames at its own depth are visited but fail this check.
                    match = childFrame.Parent == frame && matcher.matches(childFrame, new StringBuilder());
                    if (match)
                    {
                        break;
                    }
                }

                return match;
            }

            public override string ToString()
            {
                // Eg
                //     ChildIs(Foo())
                return "ChildIs(" + matcher.ToString() + ")";
            }
        }

        #endregion

        public bool match(SampledFrameCollection frames, List<MatchResult> matches)
        {
            // tracedFrames holds frames that are already traced; the ancestor walk below stops
            // when it reaches one of them.
            List<SampledFrame> tracedFrames = new List<SampledFrame>();

            // results maps an ancestor matcher name to the frames it has matched so far. It fills
            // as frames are walked, so an ancestor hit is visible only to frames visited after it.
            Dictionary<string, List<MatchResult>> results = new Dictionary<string, List<MatchResult>>();

            // Build list of unique ancestor matchers and decendant matchers for short-cutting below
            List<string> allAncestors = new List<string>();
            List<string> allDecendants = new List<string>();

            // allAncestors and allDecendants collect each name once, so every named matcher runs
            // at most once per frame below.
            foreach (var matcher in fMatchers)
            {
                if (matcher.Ancestor != null && !allAncestors.Contains(matcher.Ancestor))
                {
                    allAncestors.Add(matcher.Ancestor);
                }
                if (matcher.Decendant != null && !allDecendants.Contains(matcher.Decendant))
                {
                    allDecendants.Add(matcher.Decendant);
                }
            }

            foreach (SampledFrame frame in frames)
            {
                // Frames for which TraceProfiler.IsUnresolved returns true take part in no checks
                // at all.
                if (TraceProfiler.IsUnresolved(frame.Method))
                {
                    continue;
                }

                Type declaringType = frame.Method.DeclaringType;
                // Frames in namespaces starting with "com.melsabex", which include this class's
                // own, are never matched.
                if (declaringType != null && declaringType.Namespace != null && declaringType.Namespace.StartsWith("com.melsabex"))
                {
                    continue;
                }


                StringBuilder sb = null;

                // If method is already traced, we can skip checking it and any of its children...
                if (PreAgentShim.isTraced(frame.Method))
                {
                    // The traced frame's own matchers are not run. Its descendants are still
                    // visited, but being in tracedFrames stops later ancestor walks from passing
                    // through it.
                    tracedFrames.Add(frame);

                    // Any match found that is an ancestor of this frame should now be removed
                    if (matches.Count > 0)
                    {
                        SampledFrame ancestorFrame = frame.Parent;
                        while (ancestorFrame != null)
                        {
                            // Only the first result for the nearest ancestor that has one is
                            // removed. Example: with results on grandparent A and parent B, a
                            // traced frame C removes B's result and keeps A's.
                            var pos = matches.FindIndex(m => { return m.Frame == ancestorFrame; });
                            if (pos >= 0)
                            {
                                matches.RemoveAt(pos);
                                break;
                            }
                            ancestorFrame = ancestorFrame.Parent;
                        }
                    }

                    continue;
                }

                // Check for ancestral matches - we need to do this first...
                foreach (var name in allAncestors)
                {
                    IFrameMatcher matcher = null;
                    // A name with no entry in matcherMap is skipped silently.
                    if (matcherMap.TryGetValue(name, out matcher))
                    {
                        sb = new StringBuilder();
                        // Each named matcher gets a fresh buffer, so each provisional hit keeps
                        // only its own trace. Hits go into results, not into the caller's list.
                        if (matcher.matches(frame, sb))
                        {
                            List<MatchResult> possibles;
                            if (!results.TryGetValue(name, out possibles))
                            {
                                possibles = new List<MatchResult>();
                                results[name] = possibles;
                            }
                            possibles.Add(new MatchResult(frame, sb.ToString()));
                        }
                    }
                }

                // Check for decendant match - do this after checking ancestors...
                if (results.Count > 0)
                {
                    // Only entries with an Ancestor run here. The entry's own tree must match this
                    // frame, and then a recorded hit for that ancestor name must be found on one
                    // of this frame's ancestors.
                    foreach (var matcher in fMatchers)
                    {
                        if (matcher.Ancestor != null)
                        {
                            sb = new StringBuilder();
                            List<MatchResult> possibles;
                            if (results.TryGetValue(matcher.Ancestor, out possibles) && matcher.frameMatcher.matches(frame, sb))
                            {
                                // We need to ensure the parent is one of the instances
                                SampledFrame ancestorFrame = frame.Parent;
                                // The walk starts at the parent, so a frame never pairs with its
                                // own ancestor hit. It ends at the nearest recorded ancestor or at
                                // the first traced frame.
                                while (ancestorFrame != null)
                                {
                                    // But only allow this if we haven't got any methods between us and our ancestor that are
                                    // already marked for tracing...
                                    if (tracedFrames.Contains(ancestorFrame))
                                    {
                                        break;
                                    }

                                    var possible = possibles.Find(m => { return m.Frame == ancestorFrame; });
                                    if (possible != null)
                                    {
                                        // The Tracer property is reduced to a label. Example:
                                        // "FrontendMarker" becomes "Frontend", and a missing
                                        // Tracer defaults to "Frontend" in this branch.
                                        string matchTrace = matcher.Properties.Get("Tracer", "Frontend").Replace("Marker", "").Replace("Tracer", "");
                                        // The trace reads "Label: \n\t<own
                                        // lines>\nAncestor:\n\t<ancestor lines>", with each
                                        // embedded newline re-indented by a tab.
                                        matchTrace = matchTrace + ": \n\t" + sb.ToString().Replace("\n", "\n\t") + "\nAncestor:\n\t" + possible.MatchTrace.Replace("\n","\n\t");
                                        // Ancestor-scoped results always have IsBackend false,
                                        // whatever their Tracer says.
                                        MatchResult match = new MatchResult(frame, matchTrace, false, matcher.Properties);
                                        matches.Add(match);
                                        break;
                                    }
                                    ancestorFrame = ancestorFrame.Parent;
                                }
                            }
                        }
                    }
                }


                // Check for match to decendant
                foreach (var name in allDecendants)
                {
                    IFrameMatcher matcher = null;
                    if (matcherMap.TryGetValue(name, out matcher))
                    {
                        sb = new StringBuilder();
                        // When a frame matches a named descendant matcher, every entry that names
                        // it as its Decendant is tried on this frame's ancestors, nearest first.
                        if (matcher.matches(frame, sb))
                        {
                            // Determine whether any matches refer to it as their "decendant"
                            foreach (var decendantMatcher in fMatchers)
                            {
                                // The break after a result ends this loop, so at most one entry
                                // produces a result per descendant name per frame.
                                if (decendantMatcher.Decendant != name)
                                {
                                    continue;
                                }
                                // decendantSb is reused across the scanned ancestors; a failed
                                // attempt takes its lines back out, so the buffer holds only the
                                // winning ancestor's trace.
                                StringBuilder decendantSb = new StringBuilder();
                                SampledFrame ancestorFrame = null;
                                for (SampledFrame scanFrame = frame.Parent; scanFrame != null; scanFrame = scanFrame.Parent)
                                {
                                    if (decendantMatcher.frameMatcher.matches(scanFrame, decendantSb))
                                    {
                                        ancestorFrame = scanFrame;
                                        break;
                                    }
                                }

                                if (ancestorFrame != null)
                                {
                                    // Here a missing Tracer defaults to "Backend".
                                    string matchTrace = decendantMatcher.Properties.Get("Tracer", "Backend").Replace("Marker", "").Replace("Tracer", "");
                                    // StringBuilder.Replace changes sb in place before it is
                                    // appended, and sb is not used again before it is reassigned.
                                    matchTrace = matchTrace + ": \n\t" + decendantSb.ToString().Replace("\n","\n\t") + "\nDecendant:\n\t" + sb.Replace("\n","\n\t");
                                    // The result is recorded on the ancestor frame, not on the
                                    // frame that matched the descendant matcher.
                                    MatchResult match = new MatchResult(ancestorFrame, matchTrace, true, decendantMatcher.Properties);
                                    matches.Add(match);
                                    break;
                                }
                            }
                        }
                    }
                }

                // Now run matchers to determine if this frame matches...
                sb = new StringBuilder();
                // Every unscoped entry is tried in Priority order, and each one that matches adds
                // a result, so one frame can receive several results.
                foreach (var matcher in fMatchers)
                {
                    if (matcher.Ancestor == null && matcher.Decendant == null && matcher.frameMatcher.matches(frame, sb))
                    {
                        // A missing Tracer defaults to "Backend". AddFrontendMatcher and
                        // AddBackendMatcher always set one.
                        string matchTrace = matcher.Properties.Get("Tracer", "Backend").Replace("Marker", "").Replace("Tracer", "");
                        matchTrace = matchTrace + ": \n\t" + sb.ToString().Replace("\n", "\n\t");
                        // IsBackend is read back from the label. Example: "FrontendMarker" gives
                        // "Frontend: ..." and false, while an entry added through AddMatcher with
                        // no Tracer gives "Backend: ..." and true.
                        MatchResult match = new MatchResult(frame, matchTrace, matchTrace.StartsWith("Backend: "), matcher.Properties);
                        matches.Add(match);
                        // Clearing sb after a hit keeps the next result's trace free of this
                        // match's lines. Failed matchers have already removed their own lines.
                        sb.Length = 0;
                    }
                }
            }

            // The list is never cleared, so results present before the call also make this true.
            return matches.Count > 0;
        }

        /// <summary>
        /// Logs nothing at all when no entries are registered.
        /// </summary>
        public void debugDumpHierarchy(IModuleFeedbackChannel logger)
        {
            if (fMatchers.Count > 0)
            {
                logger.debug("Matchers:");
                debugDumpTraceMatchers(logger, fMatchers);
            }
        }

        /// <summary>
        /// For each entry this logs "Name@LineNumber: tree", then its Ancestor matcher (or its
        /// Decendant one when no Ancestor is set), then its properties in Keys order, showing the
        /// last value of any list.
        /// </summary>
        private void debugDumpTraceMatchers(IModuleFeedbackChannel logger, List<TraceMatcher> matchers)
        {
            foreach (var matcher in matchers)
            {
                // The null-conditional prints an empty tree text when frameMatcher is null.
                logger.debug("\t"+ matcher.Name + "@" + matcher.LineNumber.ToString() + ": " + matcher.frameMatcher?.ToString());
                string name = matcher.Ancestor != null ? matcher.Ancestor : matcher.Decendant;
                if (name != null)
                {
                    IFrameMatcher named = null;
                    if (matcherMap.TryGetValue(name, out named))
                    {
                        logger.debug("\t\t" + name + ": " + named?.ToString());
                    }
                    else
                    {
                        logger.debug("\t\tFailed to find " + name +"!");
                    }
                }
                if (matcher.Properties.Count > 0)
                {
                    foreach (var key in matcher.Properties.Keys)
                    {
                        logger.debug("\t\t" + key + "=" + matcher.Properties[key]);
                    }
                }
            }
        }

        /// <summary>
        /// matcherMap holds the named supporting matchers that Ancestor and Decendant refer to;
        /// match skips any name missing from it.
        /// </summary>
        Dictionary<string, IFrameMatcher> matcherMap = new Dictionary<string, IFrameMatcher>();
        /// <summary>
        /// PropertyGroup pairs a name with a property set. This class only stores the groups and
        /// returns them through PropertyGroups.
        /// </summary>
        internal class PropertyGroup
        {
            public string Name { get; set; }
            public MatcherProperties Props { get; private set; }

            public PropertyGroup()
            {
                Props = new MatcherProperties();
            }
        }

        /// <summary>
        /// fMatchers holds the registered entries; it is re-sorted by Priority on every add.
        /// </summary>
        List<TraceMatcher> fMatchers = new List<TraceMatcher>();
        List<PropertyGroup> propertyGroups = new List<PropertyGroup>();


        /// <summary>
        /// Registering the same name again replaces the earlier matcher.
        /// </summary>
        internal void SetNamedMatcher(string name, IFrameMatcher matcher)
        {
            matcherMap[name] = matcher;
        }

        /// <summary>
        /// Tracer is always overwritten with "FrontendMarker", while an existing Flag is kept.
        /// Calling AddMatcher first does no harm, because sorting does not read properties.
        /// </summary>
        internal void AddFrontendMatcher(TraceMatcher matcher)
        {
            AddMatcher(matcher);
            matcher.Properties["Tracer"] = "FrontendMarker";
            matcher.Properties.SetIfEmpty("Flag", "Frontend");
        }

        internal void AddBackendMatcher(TraceMatcher matcher)
        {
            AddMatcher(matcher);
            matcher.Properties["Tracer"] = "BackendMarker";
            matcher.Properties.SetIfEmpty("Flag", "Backend");
        }

        /// <summary>
        /// List.Sort is not stable, so entries with equal Priority can change their relative order
        /// each time another entry is added.
        /// </summary>
        internal void AddMatcher(TraceMatcher matcher)
        {
            fMatchers.Add(matcher);
            fMatchers.Sort(CompareMatchers);
        }

        internal void AddPropertyGroup(PropertyGroup propGroup)
        {
            propertyGroups.Add(propGroup);
        }

        internal List<PropertyGroup> PropertyGroups { get { return propertyGroups; } }


        /// <summary>
        /// Sorts ascending. Example: Priority 1 against 5 gives -4, so the Priority 1 entry sorts
        /// first.
        /// </summary>
        private int CompareMatchers(TraceMatcher a, TraceMatcher b)
        {
            return a.Priority - b.Priority;
        }

        /// <summary>
        /// Returns the text before the first comma of the assembly's full name. Example: "Shop.Web,
        /// Culture=neutral" gives "Shop.Web". With no comma, or a comma at position 0, the whole
        /// string is returned.
        /// </summary>
        private static string GetModuleName(AssemblyName assemblyName)
        {
            string fullName = assemblyName.FullName; // <root>, Version=<Version>, Culture=neutral, PublicKeyToken=<hex>
            int pos = fullName.IndexOf(',');
            if (pos >= 1)
            {
                return fullName.Substring(0, pos);
            }
            else
            {
                return fullName;
            }
        }
    }
}
