/*
 * Builds frame matchers from a YAML discovery description by acting as the event handler that
 * YamlUtil calls back while it reads the stream. A top-level key opens a new rule: a frontend,
 * backend or plain trace matcher, a property group, or otherwise a named matcher. Later nested
 * keys and scalars add clauses to whichever rule is current, held in the current* fields. Array
 * elements inside a named rule become placeholders naming other rules, and only after the whole
 * stream is read does parse swap these for the real matchers and then collapse single-child AND/OR
 * nodes. Every new trace matcher, property group and named matcher is handed to the root matcher
 * as it is made, and errors are collected with line numbers for ErrorText.
 */
using com.melsabex.util;
using System;
using System.Collections.Generic;
using System.IO;

namespace com.melsabex.introscope.agent.discovery
{
    partial class DiscoveryYamlParser : YamlUtil.YamlEventHandler
    {
        /// <summary>
        /// Stands for a reference, by name, to another named rule listed inside an array; it lives
        /// only from the scalar that creates it until replacePlaceholders removes it, and its
        /// matches throws if one is ever evaluated.
        /// </summary>
        class NamedMatcherPlaceholder : SampledFrameMatcher.FrameMatcherBase
        {
            public string MatcherName { get; private set; }

            public NamedMatcherPlaceholder(string name)
            {
                MatcherName = name;
            }

            public override bool matches(SampledFrame frame)
            {
                throw new InvalidOperationException("A named matcher placeholder cannot match frames.");
            }
        }

        /// <summary>
        /// Created in the constructor with this parser as its handler; it also supplies the Depth,
        /// Line and LineNumber values read by the callbacks.
        /// </summary>
        private YamlUtil yamlParser;
        /// <summary>
        /// Receives each trace matcher, property group and named matcher as soon as it is made;
        /// named matchers that are later wrapped or flattened are passed to it again through
        /// SetNamedMatcher.
        /// </summary>
        private SampledFrameMatcher rootMatcher;
        /// <summary>
        /// Kept here so parse can flatten the frame matchers of TraceFrontend and TraceBackend
        /// rules; plain Trace rules are not added to either list.
        /// </summary>
        private List<SampledFrameMatcher.TraceMatcher> frontendMatchers;
        private List<SampledFrameMatcher.TraceMatcher> backendMatchers;
        // Dictionary of named matchers, used for replacing placeholders with the real matchers at the end of parsing.
        private Dictionary<string, SampledFrameMatcher.IFrameMatcher> namedMatchers;
        // Count of errors encountered.
        private int fErrorCount;
        /// <summary>
        /// Replaced at the start of each parse, so ErrorText reports only the most recent run.
        /// </summary>
        private StringWriter fErrorStream;

        // The name of the top-level yaml dictionary key corresponding to the matcher currently being built.
        private string currentName;
        // Property group being created, or null if not currently building a property group.
        private SampledFrameMatcher.PropertyGroup currentPropertyGroup;
        // Matcher being created, or null if not currently building a matcher.
        private SampledFrameMatcher.IFrameMatcher currentMatcher;
        // The current metadata property that we will record when the next scalar is encountered.
        private string currentPropertyKey;

        /// <summary>
        /// The given matcher is filled in place as the YAML is read; nothing is read until parse is
        /// called.
        /// </summary>
        public DiscoveryYamlParser(SampledFrameMatcher matcher)
        {
            frontendMatchers = new List<SampledFrameMatcher.TraceMatcher>();
            backendMatchers = new List<SampledFrameMatcher.TraceMatcher>();
            namedMatchers = new Dictionary<string, SampledFrameMatcher.IFrameMatcher>();

            fErrorStream = new StringWriter();

            rootMatcher = matcher;
            yamlParser = new YamlUtil(this);
        }

        /// <summary>
        /// Returns the number of errors logged, zero when none were. Placeholders must be swapped
        /// before flattening, because flattening first could collapse a one-element OR into its
        /// bare placeholder, which replacePlaceholders only finds inside collections. Matcher lists
        /// and the named-matcher dictionary are not cleared here, so a second call on the same
        /// instance also revisits the rules built by earlier calls.
        /// </summary>
        public int parse(Stream yamlStream)
        {
            fErrorCount = 0;
            fErrorStream = new StringWriter();
            // Drives the beginArray, key and scalar callbacks below, which share state through the
            // current* fields.
            yamlParser.parse(yamlStream);

            // Replace any placeholders.
            foreach (KeyValuePair<string, SampledFrameMatcher.IFrameMatcher> pair in namedMatchers)
            {
                // Each named rule is walked from its own entry, so a real matcher inserted into
                // another rule's tree is resolved when its own entry comes up.
                replacePlaceholders(pair.Value);
            }

            // Now that we've recursed through all the matchers, simplify them.
            foreach (SampledFrameMatcher.TraceMatcher matcher in frontendMatchers)
            {
                // The result may be a single clause rather than an AND: a frontend rule with one
                // Method clause ends up with that MethodMatcher as its frameMatcher.
                matcher.frameMatcher = flattenMatcher(matcher.frameMatcher);
            }
            foreach (SampledFrameMatcher.TraceMatcher matcher in backendMatchers)
            {
                matcher.frameMatcher = flattenMatcher(matcher.frameMatcher);
            }
            // Flatten named matchers, too.
            foreach (string name in new List<string>(namedMatchers.Keys))
            {
                SampledFrameMatcher.IFrameMatcher namedMatcher = namedMatchers[name];
                SampledFrameMatcher.IFrameMatcher flatMatcher = flattenMatcher(namedMatcher);
                // Only a collapsed matcher, which is a different object, needs registering again
                // with this dictionary and the root matcher.
                if (flatMatcher != namedMatcher)
                {
                    SetNamedMatcher(name, flatMatcher);
                }
            }

            return fErrorCount;
        }

        /// <summary>
        /// One line per error, each starting with "Line" and the YAML line number; empty when the
        /// last parse logged none.
        /// </summary>
        public string ErrorText
        {
            get
            {
                return fErrorStream.ToString();
            }
        }

        /// <summary>
        /// Takes the line number from the YAML reader at the moment of the call, not from the
        /// matcher the error concerns.
        /// </summary>
        private void LogError(string message)
        {
            fErrorStream.WriteLine("Line " + yamlParser.LineNumber + ": " + message);
            ++fErrorCount;
        }

        /// <summary>
        /// Go through the frame matcher replacing NamedMatcherPlaceholder elements recursively with the already-created named matcher.
        /// </summary>
        /// <param name="frameMatcher"></param>
        private void replacePlaceholders(SampledFrameMatcher.IFrameMatcher frameMatcher)
        {
            // Only collections are walked; a leaf matcher or an empty collection is left alone.
            SampledFrameMatcher.IFrameMatcherCollection matcherCollection = frameMatcher as SampledFrameMatcher.IFrameMatcherCollection;
            if (matcherCollection != null)
            {
                for (int i = 0; i < matcherCollection.Matchers.Count; ++i)
                {
                    NamedMatcherPlaceholder placeholder = matcherCollection.Matchers[i] as NamedMatcherPlaceholder;
                    if (placeholder != null)
                    {
                        // The placeholder is removed and the real matcher inserted at the same
                        // index, so the order of alternatives is kept.
                        matcherCollection.Matchers.RemoveAt(i);

                        // A name that was never defined is logged as an error and its placeholder
                        // is dropped.
                        SampledFrameMatcher.IFrameMatcher realMatcher;
                        if (namedMatchers.TryGetValue(placeholder.MatcherName, out realMatcher))
                        {
                            // The inserted matcher is the same object as its named entry, and the
                            // loop moves past it without walking it; its own placeholders are
                            // handled when parse reaches that entry.
                            matcherCollection.Matchers.Insert(i, realMatcher);
                        }
                        else
                        {
                            LogError("Unknown matcher name " + placeholder.MatcherName);
                            // Stepping back makes the next ++i land on index i again, which now
                            // holds the element after the removed one; for [A, Missing, B], B is
                            // checked next.
                            --i;
                        }
                    }
                    else
                    {
                        // Nested collections, such as an OR opened by an array inside an AND, are
                        // searched recursively.
                        replacePlaceholders(matcherCollection.Matchers[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Returns a matcher equivalent to inMatcher with every one-child collection replaced by
        /// that child, working down the tree. For a named rule Foo with a single Method clause, the
        /// AND named Foo collapses to the MethodMatcher, which takes the name Foo because its own
        /// Name is null and keeps its own line. Multi-child collections are changed in place and
        /// returned as the same object; leaves and empty collections come back unchanged.
        /// </summary>
        private SampledFrameMatcher.IFrameMatcher flattenMatcher(SampledFrameMatcher.IFrameMatcher inMatcher)
        {
            SampledFrameMatcher.IFrameMatcherCollection matcher = inMatcher as SampledFrameMatcher.IFrameMatcherCollection;
            if (matcher != null)
            {
                if (matcher.Matchers.Count == 1)
                {
                    SampledFrameMatcher.IFrameMatcher child = matcher.Matchers[0];
                    // Name and source line move down only when the child lacks them, so a child's
                    // own name or line is never overwritten.
                    if (matcher.Name != null && child.Name == null)
                    {
                        child.Name = matcher.Name;
                    }
                    if (matcher.Line != null && child.Line == null)
                    {
                        child.Line = matcher.Line;
                        child.LineNumber = matcher.LineNumber;
                    }
                    // Recursing on the child collapses chains such as OR[AND[Method]] down to the
                    // Method matcher in one call.
                    return flattenMatcher(child);
                }

                for (int i = 0; i < matcher.Matchers.Count; ++i)
                {
                    SampledFrameMatcher.IFrameMatcher child = matcher.Matchers[i];
                    SampledFrameMatcher.IFrameMatcher flatChild = flattenMatcher(child);
                    // A child is swapped only when flattening returned a different object;
                    // RemoveAt and Insert at i keep the children in order.
                    if (flatChild != child)
                    {
                        matcher.Matchers.RemoveAt(i);
                        matcher.Matchers.Insert(i, flatChild);
                    }
                }
            }
            return inMatcher;
        }

        /// <summary>
        /// Begin an array value.
        /// </summary>
        public void beginArray()
        {
            // Only an AND matcher, the body of a named rule, turns an array into an OR clause of
            // alternatives, and that OR becomes the current matcher so the array's scalars are
            // added to it as placeholders. It stays current until the next top-level key, since
            // endArray does not restore the AND. Arrays under a trace matcher, a property group or
            // an OR create nothing here.
            SampledFrameMatcher.AndMatcher andMatcher = currentMatcher as SampledFrameMatcher.AndMatcher;
            if (andMatcher != null)
            {
                currentMatcher = new SampledFrameMatcher.OrMatcher();
                andMatcher.Add(currentMatcher);
            }
        }

        /// <summary>
        /// Begin a dictionary value.
        /// </summary>
        public void beginDict()
        {
            return;
        }

        /// <summary>
        /// End of an array value.
        /// </summary>
        public void endArray()
        {
            // Nothing to do here.
        }

        /// <summary>
        /// End of a dictionary value.
        /// </summary>
        public void endDict()
        {
            // Nothing to do.
        }

        /// <summary>
        /// A key in the dictionary value being parsed.
        /// </summary>
        /// <param name="key"></param>
        public void key(string key)
        {
            // Depth 0 means a top-level key, which starts a new rule and drops the previous rule's
            // matcher and property group.
            if (yamlParser.Depth == 0)
            {
                // Top-level key corresponding to a frame matcher.

                currentName = key;
                currentMatcher = null;
                currentPropertyGroup = null;

                // TraceFrontend and TraceBackend matchers go both to the local list, for
                // flattening in parse, and to the root matcher.
                if (key == "TraceFrontend")
                {
                    currentMatcher = new SampledFrameMatcher.TraceMatcher();
                    frontendMatchers.Add(currentMatcher as SampledFrameMatcher.TraceMatcher);
                    rootMatcher.AddFrontendMatcher(currentMatcher as SampledFrameMatcher.TraceMatcher);
                }
                else if (key == "TraceBackend")
                {
                    currentMatcher = new SampledFrameMatcher.TraceMatcher();
                    backendMatchers.Add(currentMatcher as SampledFrameMatcher.TraceMatcher);
                    rootMatcher.AddBackendMatcher(currentMatcher as SampledFrameMatcher.TraceMatcher);
                }
                else if (key == "Trace")
                {
                    currentMatcher = new SampledFrameMatcher.TraceMatcher();
                    rootMatcher.AddMatcher(currentMatcher as SampledFrameMatcher.TraceMatcher);

                    SampledFrameMatcher.MatcherProperties properties = (currentMatcher as SampledFrameMatcher.TraceMatcher).Properties;
                    // Plain Trace rules get Tracer and Flag defaults; Tracer or Flag clauses
                    // inside the rule reach Properties.Append through scalar's final branch.
                    properties.SetIfEmpty("Tracer", "BlamePointTracer");
                    properties.SetIfEmpty("Flag", "BlamePoint");
                }
                else if (Array.IndexOf(kPropertyGroupNames, key) >= 0)
                {
                    // Property groups collect plain key/value pairs in scalar and get no
                    // InitMatcher call, as they are not frame matchers.
                    currentPropertyGroup = new SampledFrameMatcher.PropertyGroup();
                    currentPropertyGroup.Name = key;
                    rootMatcher.AddPropertyGroup(currentPropertyGroup);
                }
                else
                {
                    // Any other key names a rule that array elements can refer to; repeating the
                    // name adds another alternative, as newNamedMatcher describes.
                    currentMatcher = newNamedMatcher(currentName);
                }

                if (currentMatcher != null)
                {
                    // Each new top-level matcher records the key as its name along with the
                    // current YAML line.
                    InitMatcher(currentMatcher, key);
                }
            }
            else
            {
                // Otherwise it's part of the current rule, so it's probably a clause to a rule.
                currentPropertyKey = key;
            }
        }

        /// <summary>
        /// A scalar value.
        /// </summary>
        /// <param name="value"></param>
        public void scalar(string value)
        {
            // Check for key/value of the current rule.
            if (currentPropertyKey != null)
            {
                // Inside a property group every key/value pair is stored as given, with no clause
                // handling.
                if (currentPropertyGroup != null)
                {
                    currentPropertyGroup.Props[currentPropertyKey] = value;
                }
                else if (currentPropertyKey == "Priority")
                {
                    SampledFrameMatcher.TraceMatcher tracer = currentMatcher as SampledFrameMatcher.TraceMatcher;
                    if (tracer != null)
                    {
                        // A value that is not a valid Int32, such as "high" or "3000000000", is
                        // ignored and the priority keeps its previous value, with no error logged.
                        try
                        {
                            tracer.Priority = Int32.Parse(value);
                        }
                        catch
                        {
                        }
                    }
                }
                else if (currentPropertyKey == "HasAncestor")
                {
                    // HasAncestor and HasDecendant apply only to trace matchers and store the text
                    // as given; inside a named rule they are ignored without an error.
                    SampledFrameMatcher.TraceMatcher tracer = currentMatcher as SampledFrameMatcher.TraceMatcher;
                    if (tracer != null)
                    {
                        tracer.Ancestor = value;
                    }
                }
                else if (currentPropertyKey == "HasDecendant")
                {
                    SampledFrameMatcher.TraceMatcher tracer = currentMatcher as SampledFrameMatcher.TraceMatcher;
                    if (tracer != null)
                    {
                        tracer.Decendant = value;
                    }
                }
                else if (currentPropertyKey == "Method")
                {
                    SampledFrameMatcher.AndMatcher matcher = getCurrentAndMatcher();
                    // A leading ! negates the clause and Class::method sets both parts:
                    // "!Foo.Bar::Run" gives negate true, class Foo.Bar and method Run, while a
                    // value without :: gives a method name with a null class.
                    bool negate = value.StartsWith("!");
                    if (negate)
                    {
                        value = value.Substring(1);
                    }

                    string className = null;
                    string methodName = null;
                    if (value.Contains("::"))
                    {
                        string[] parts = value.Split(new string[] { "::" }, StringSplitOptions.RemoveEmptyEntries);
                        // With RemoveEmptyEntries, "::Run" splits into one part and "A::B::C" into
                        // three, so both leave methodName null and add nothing, without an error.
                        if (parts.Length == 2)
                        {
                            className = parts[0];
                            methodName = parts[1];
                        }
                    }
                    else
                    {
                        methodName = value;
                    }
                    // matcher is null when the current rule has no AND to add to, for example
                    // after an array has made an OR current; the clause is then dropped without an
                    // error.
                    if (methodName != null && matcher != null)
                    {
                        SampledFrameMatcher.MethodMatcher methodMatcher = new SampledFrameMatcher.MethodMatcher(className, methodName, negate);
                        matcher.Add(methodMatcher);
                        InitMatcher(methodMatcher);
                    }
                }
                else if (currentPropertyKey == "Module")
                {
                    SampledFrameMatcher.AndMatcher matcher = getCurrentAndMatcher();
                    if (matcher != null)
                    {
                        SampledFrameMatcher.ModuleMatcher moduleMatcher = new SampledFrameMatcher.ModuleMatcher(value);
                        matcher.Add(moduleMatcher);
                        InitMatcher(moduleMatcher);
                    }
                }
                else if (currentPropertyKey == "ModuleRoot")
                {
                    SampledFrameMatcher.AndMatcher matcher = getCurrentAndMatcher();
                    if (matcher != null)
                    {
                        SampledFrameMatcher.ModuleRootMatcher moduleMatcher = new SampledFrameMatcher.ModuleRootMatcher(value);
                        matcher.Add(moduleMatcher);
                        InitMatcher(moduleMatcher);
                    }
                }
                else if (currentPropertyKey == "CalledByModule")
                {
                    SampledFrameMatcher.AndMatcher matcher = getCurrentAndMatcher();
                    if (matcher != null)
                    {
                        // CalledByModule wraps a ModuleMatcher in a ParentMatcher, and CallsModule
                        // below uses a ChildMatcher; both wrapper and inner matcher get line
                        // details, but only the wrapper joins the AND.
                        SampledFrameMatcher.ModuleMatcher child = new SampledFrameMatcher.ModuleMatcher(value);
                        SampledFrameMatcher.ParentMatcher parentMatcher = new SampledFrameMatcher.ParentMatcher(child);
                        matcher.Add(parentMatcher);
                        InitMatcher(child);
                        InitMatcher(parentMatcher);
                    }
                }
                else if (currentPropertyKey == "CallsModule")
                {
                    SampledFrameMatcher.AndMatcher matcher = getCurrentAndMatcher();
                    if (matcher != null)
                    {
                        SampledFrameMatcher.ModuleMatcher child = new SampledFrameMatcher.ModuleMatcher(value);
                        SampledFrameMatcher.ChildMatcher childMatcher = new SampledFrameMatcher.ChildMatcher(child);
                        matcher.Add(childMatcher);
                        InitMatcher(child);
                        InitMatcher(childMatcher);
                    }
                }
                else if (currentPropertyKey == "Namspace" || currentPropertyKey == "Namespace")
                {
                    SampledFrameMatcher.AndMatcher matcher = getCurrentAndMatcher();
                    if (matcher != null)
                    {
                        SampledFrameMatcher.NamespaceMatcher namespaceMatcher = new SampledFrameMatcher.NamespaceMatcher(value);
                        matcher.Add(namespaceMatcher);
                        InitMatcher(namespaceMatcher);
                    }
                }
                else if (currentPropertyKey == "NamespaceRoot")
                {
                    SampledFrameMatcher.AndMatcher matcher = getCurrentAndMatcher();
                    if (matcher != null)
                    {
                        SampledFrameMatcher.NamespaceRootMatcher namespaceMatcher = new SampledFrameMatcher.NamespaceRootMatcher(value);
                        matcher.Add(namespaceMatcher);
                        InitMatcher(namespaceMatcher);
                    }
                }
                else if (currentPropertyKey == "CalledByNamespace")
                {
                    SampledFrameMatcher.AndMatcher matcher = getCurrentAndMatcher();
                    if (matcher != null)
                    {
                        SampledFrameMatcher.NamespaceMatcher child = new SampledFrameMatcher.NamespaceMatcher(value);
                        SampledFrameMatcher.ParentMatcher parentMatcher = new SampledFrameMatcher.ParentMatcher(child);
                        matcher.Add(parentMatcher);
                        InitMatcher(child);
                        InitMatcher(parentMatcher);
                    }
                }
                else if (currentPropertyKey == "CallsNamespace")
                {
                    SampledFrameMatcher.AndMatcher matcher = getCurrentAndMatcher();
                    if (matcher != null)
                    {
                        SampledFrameMatcher.NamespaceMatcher child = new SampledFrameMatcher.NamespaceMatcher(value);
                        SampledFrameMatcher.ChildMatcher childMatcher = new SampledFrameMatcher.ChildMatcher(child);
                        matcher.Add(childMatcher);
                        InitMatcher(child);
                        InitMatcher(childMatcher);
                    }
                }
                else if (currentPropertyKey == "TakesArgument")
                {
                    SampledFrameMatcher.AndMatcher matcher = getCurrentAndMatcher();
                    if (matcher != null)
                    {
                        SampledFrameMatcher.ArgMatcher argMatcher = new SampledFrameMatcher.ArgMatcher(value);
                        matcher.Add(argMatcher);
                        InitMatcher(argMatcher);
                    }
                }
                else if (currentPropertyKey == "InstanceHasFieldOfType")
                {
                    SampledFrameMatcher.AndMatcher matcher = getCurrentAndMatcher();
                    if (matcher != null)
                    {
                        SampledFrameMatcher.InstanceFieldMatcher instanceMatcher = new SampledFrameMatcher.InstanceFieldMatcher(value);
                        matcher.Add(instanceMatcher);
                        InitMatcher(instanceMatcher);
                    }
                }
                else if (currentPropertyKey == "MethodIsClosure")
                {
                    SampledFrameMatcher.AndMatcher matcher = getCurrentAndMatcher();
                    if (matcher != null)
                    {
                        // MethodIsClosure and MethodIsOverriden ignore the scalar, so the clause
                        // is added whatever the value, "false" included.
                        SampledFrameMatcher.ClosureMethodMatcher closureMatcher = new SampledFrameMatcher.ClosureMethodMatcher();
                        matcher.Add(closureMatcher);
                        InitMatcher(closureMatcher);
                    }
                }
                else if (currentPropertyKey == "MethodIsOverriden")
                {
                    SampledFrameMatcher.AndMatcher matcher = getCurrentAndMatcher();
                    if (matcher != null)
                    {
                        SampledFrameMatcher.OverridenMethodMatcher overridenMatcher = new SampledFrameMatcher.OverridenMethodMatcher();
                        matcher.Add(overridenMatcher);
                        InitMatcher(overridenMatcher);
                    }
                }
                else
                {
                    // Unrecognised keys on a trace matcher become custom properties; anywhere else
                    // they are written to the error text and counted.
                    SampledFrameMatcher.TraceMatcher traceMatcher = currentMatcher as SampledFrameMatcher.TraceMatcher;
                    if (traceMatcher != null)
                    {
                        traceMatcher.Properties.Append(currentPropertyKey, value);
                    }
                    else
                    {
                        fErrorStream.WriteLine("Line " + yamlParser.LineNumber + " Unknown clause " + currentPropertyKey);
                        fErrorCount++;
                    }
                }

                // Clear the property after use
                currentPropertyKey = null;
            }
            else
            {
                // Otherwise, we're inside an array that lists the rules matched by this rule.

                SampledFrameMatcher.OrMatcher orMatcher = currentMatcher as SampledFrameMatcher.OrMatcher;
                // A scalar with no pending key comes from an array; inside an OR opened by
                // beginArray it names another rule, resolved later in replacePlaceholders.
                if (orMatcher != null)
                {
                    orMatcher.Add(new NamedMatcherPlaceholder(value));
                }
                else
                {
                    LogError("Unexpected array element.");
                }
            }
        }

        /// <summary>
        /// Set the line, line number, and name properties of the given matcher.
        /// </summary>
        /// <param name="matcher"></param>
        /// <param name="name"></param>
        private void InitMatcher(SampledFrameMatcher.IFrameMatcher matcher, string name = null)
        {
            // Leaf clauses pass no name, which leaves Name null so flattenMatcher can later hand
            // them the rule's name.
            matcher.Name = name;
            matcher.Line = yamlParser.Line;
            matcher.LineNumber = yamlParser.LineNumber;
            SampledFrameMatcher.TraceMatcher tracer = matcher as SampledFrameMatcher.TraceMatcher;
            if (tracer != null)
            {
                // Trace matchers also record the name under their Name property.
                tracer.Properties["Name"] = name;
            }
        }

        /// <summary>
        /// Find the current AND matcher.
        /// </summary>
        /// <returns></returns>
        private SampledFrameMatcher.AndMatcher getCurrentAndMatcher()
        {
            // Inside a named rule the current AND is the rule itself; inside a trace rule the AND
            // is created on first use as the trace matcher's frameMatcher, so a trace rule with no
            // clauses keeps a null frameMatcher. Returns null when the current matcher is an OR,
            // when none is current, or when a trace matcher's frameMatcher is not an AND.
            SampledFrameMatcher.AndMatcher matcher = currentMatcher as SampledFrameMatcher.AndMatcher;
            if (matcher == null)
            {
                SampledFrameMatcher.TraceMatcher tracer = currentMatcher as SampledFrameMatcher.TraceMatcher;
                if (tracer != null)
                {
                    if (tracer.frameMatcher == null)
                    {
                        tracer.frameMatcher = new SampledFrameMatcher.AndMatcher();
                    }
                    matcher = tracer.frameMatcher as SampledFrameMatcher.AndMatcher;
                }
            }
            return matcher;
        }

        /// <summary>
        /// Create a new named matcher in our dictionary.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        private SampledFrameMatcher.IFrameMatcher newNamedMatcher(string name)
        {
            // The first definition of a name is a bare AND; a second wraps the first in an OR and
            // adds a new AND beside it, and later ones add further ANDs to that OR. With Foo
            // defined three times the entry ends as OR[AND1, AND2, AND3], and each call returns
            // the newest AND for clauses to fill.
            SampledFrameMatcher.IFrameMatcher existingMatcher = null;
            if (namedMatchers.TryGetValue(name, out existingMatcher))
            {
                // A named matcher already exists...

                // If it isn't an OrMatcher already, create one that contains it.
                SampledFrameMatcher.OrMatcher orMatcher = existingMatcher as SampledFrameMatcher.OrMatcher;
                if (orMatcher == null)
                {
                    // Create new or matcher to wrap the existing matcher.
                    orMatcher = new SampledFrameMatcher.OrMatcher();
                    orMatcher.Add(existingMatcher);
                    // The wrapping OR replaces the old entry in both this dictionary and the root
                    // matcher; it gets no name or line of its own.
                    SetNamedMatcher(name, orMatcher);
                }

                // Create an AND matcher inside the OR matcher.
                SampledFrameMatcher.AndMatcher andMatcher = new SampledFrameMatcher.AndMatcher();
                orMatcher.Add(andMatcher);

                return andMatcher;
            }
            else
            {
                SampledFrameMatcher.AndMatcher matcher = new SampledFrameMatcher.AndMatcher();
                SetNamedMatcher(name, matcher);
                return matcher;
            }
        }

        private void SetNamedMatcher(string name, SampledFrameMatcher.IFrameMatcher matcher)
        {
            // Every registration in this class goes through here, so the local dictionary used for
            // placeholder lookups and the root matcher receive the same object for a name.
            namedMatchers[name] = matcher;
            rootMatcher.SetNamedMatcher(name, matcher);
        }

        /// <summary>
        /// Top-level keys listed here open a property group instead of a matcher; key checks this
        /// list after the three trace keys.
        /// </summary>
        private static readonly string[] kPropertyGroupNames = { "DefineTracer" };
    }
}
