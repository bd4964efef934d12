/*
 * Parses a captured stack trace into frames, on first use, and caches the results. The trace text
 * comes from SupportClass.WriteStackTrace, which is given this exception and the string set
 * through setStackTrace. The parsed frames are then reduced in two ways. Frames whose class is
 * java.lang.Throwable or starts with the agent package prefix are dropped, and the remaining raw
 * lines are joined into a string that drives Equals and GetHashCode. The first remaining frame
 * that has a class name supplies the allocation method. setStackTrace must be called before any
 * getter, because the results are computed only once.
 */
using System;
using DictionaryEntry = System.Collections.DictionaryEntry;
using IEnumerator = System.Collections.IEnumerator;


namespace com.melsabex.introscope.agent.leakhunter
{
    /// <summary> Represents an optional stack trace captured at the time a tracked object was allocated.
    ///
    /// </summary>
    public class AllocationStackTrace : System.Exception
    {
        /// <summary>
        /// Matched with StartsWith, so any class name beginning with this text is hidden, while
        /// kThrowableClassName must match exactly.
        /// </summary>
        private const string kAgentPackagePrefix = "com.melsabex.introscope.agent";
        private const string kThrowableClassName = "java.lang.Throwable";
        /// <summary>
        /// Returned when no frame has a class name outside the hidden set, including when there are
        /// no frames at all.
        /// </summary>
        private const string kUnknownMethodName = "<unknown>";

        /// <summary>
        /// Must be filled before fStackTraceAsString and fAllocationMethod are built, because both
        /// builders read it.
        /// </summary>
        private StackFrame[] fFrames;
        private string fStackTraceAsString;
        private string fAllocationMethod;
        /// <summary>
        /// Read only on the first parse, so setting it after a getter has run changes nothing.
        /// </summary>
        private string fLocalStackTrace;

        public void setStackTrace(System.String stackTrace)
        {
            fLocalStackTrace = stackTrace;
        }

        public virtual string getStackTraceAsString()
        {
            // This check is made without the lock, so cacheContents repeats it under the lock
            // before doing the work.
            if (fStackTraceAsString == null)
            {
                cacheContents();
            }

            return fStackTraceAsString;
        }

        public virtual string getAllocationMethod()
        {
            if (fAllocationMethod == null)
            {
                cacheContents();
            }

            return fAllocationMethod;
        }

        public override int GetHashCode()
        {
            // Hashing the same filtered string that Equals compares keeps equal traces in the same
            // hash bucket.
            return getStackTraceAsString().GetHashCode();
        }

        public override System.Boolean Equals(System.Object obj)
        {
            // An exact type match is required, so a subclass instance never compares equal, even
            // when its trace text is identical.
            if (obj.GetType() == typeof(AllocationStackTrace))
            {
                AllocationStackTrace s = (AllocationStackTrace)obj;

                return getStackTraceAsString().Equals(s.getStackTraceAsString());
            }

            return false;
        }

        private void cacheContents()
        {
            // All three cached fields are set under the same lock, and only the first caller does
            // the parsing.
            lock (this)
            {
                if (fStackTraceAsString == null)
                {
                    fFrames = parseStackTrace();
                    fStackTraceAsString = buildStackTraceString();
                    fAllocationMethod = parseStackTraceForAllocationMethod();
                }
            }
        }

        private bool isHiddenClass(System.String className)
        {
            return className.Equals(kThrowableClassName) || className.StartsWith(kAgentPackagePrefix);
        }

        private string buildStackTraceString()
        {
            bool firstElement = true;

            System.Text.StringBuilder buf = new System.Text.StringBuilder();

            for (int i = 0; i < fFrames.Length; i++)
            {
                System.String className = fFrames[i].getClassName();

                // A frame with a null class name, meaning its text has no dot, is kept here, while
                // parseStackTraceForAllocationMethod skips it.
                if (!(className == null) && isHiddenClass(className))
                {
                    continue;
                }

                if (!firstElement)
                {
                    // The newline goes only between kept lines, so there is no leading or trailing
                    // newline, and an empty frame list gives "".
                    buf.Append("\n");
                }

                // The untrimmed original line is appended, not the parsed parts.
                buf.Append(fFrames[i].getLine());

                firstElement = false;
            }

            return buf.ToString();
        }

        private string parseStackTraceForAllocationMethod()
        {
            // For example, with frames "at com.melsabex.introscope.agent.X.track()" and "at
            // app.Cache.put(Cache.java:10)", the first is hidden and "put" is returned.
            for (int i = 0; i < fFrames.Length; i++)
            {
                System.String className = fFrames[i].getClassName();

                if (className == null || isHiddenClass(className))
                {
                    continue;
                }

                return fFrames[i].getMethodName();
            }

            return kUnknownMethodName;
        }

        internal virtual string convertStackTraceToString()
        {
            System.IO.StringWriter stringOut = new System.IO.StringWriter();
            SupportClass.WriteStackTrace(this, stringOut, this.fLocalStackTrace);
            return stringOut.ToString();
        }

        private StackFrame[] parseStackTrace()
        {
            System.String stackTrace = convertStackTraceToString();
            System.IO.StringReader reader = new System.IO.StringReader(stackTrace);
            System.Collections.ArrayList frames = new System.Collections.ArrayList(20);
            string currentLine;

            try
            {
                // The first three lines are read and thrown away, and frames start at the fourth
                // line, so a trace of three lines or fewer yields no frames.
                currentLine = reader.ReadLine();

                if (currentLine != null)
                {
                    currentLine = reader.ReadLine();

                    if (currentLine != null)
                    {
                        currentLine = reader.ReadLine();

                        if (currentLine != null)
                        {
                            while ((currentLine = reader.ReadLine()) != null)
                            {
                                frames.Add(new StackFrame(currentLine));
                            }
                        }
                    }
                }
            }
            catch (System.IO.IOException ioe)
            {
                // The error is reported, and any frames read before it are still returned.
                AgentShim.handleError("Error occurred while parsing allocation stack trace", ioe);
            }

            StackFrame[] stackFrames = new StackFrame[frames.Count];
            SupportClass.ICollectionSupport.ToArray(frames, stackFrames);

            return stackFrames;
        }

        /// <summary> Represents a single stack frame entry.
        ///
        /// </summary>
        private sealed class StackFrame
        {
            private string fLine;
            /// <summary>
            /// Set at the start of parse, so each frame is parsed at most once.
            /// </summary>
            private bool fIsParsed;
            private string fClassName;
            private string fMethodName;
            private string fSourceFile;
            private int fLineNumber;

            public StackFrame(String line)
            {
                fLine = line;
                fIsParsed = false;
            }

            private void parseIfNecessary()
            {
                if (!fIsParsed)
                {
                    lock (this)
                    {
                        if (!fIsParsed)
                        {
                            parse();
                        }
                    }
                }
            }

            /// <summary>
            /// The original supplied string.
            /// </summary>
            public string getLine()
            {
                return fLine;
            }

            /// <summary>
            /// The name of the class containing the instruction that this StackFrame
            /// represents. Can be null.
            /// </summary>
            public string getClassName()
            {
                parseIfNecessary();

                return fClassName;
            }

            /// <summary>
            /// The name of the method containing the instruction that this StackFrame
            /// represents. Can be null.
            /// </summary>
            public string getMethodName()
            {
                parseIfNecessary();

                return fMethodName;
            }

            /// <summary>
            /// Get the the name of the source containing this instruction.
            /// </summary>
            /// <returns>Could be null.</returns>
            public string getSourceFile()
            {
                parseIfNecessary();

                return fSourceFile;
            }

            /// <summary>
            /// Returns the line number within the source file of
            /// the instruction that this StackFrame represents.
            /// </summary>
            public int getLineNumber()
            {
                parseIfNecessary();

                return fLineNumber;
            }

            private void parse()
            {
                fIsParsed = true;

                String line = fLine;

                line = line.Trim();

                // Any trimmed line that begins with the letters "at" loses them, whether or not a
                // space follows.
                if (line.StartsWith("at"))
                {
                    line = line.Substring(2);
                }

                line = line.Trim();

                String position = "";
                int startParen = line.IndexOf('(');
                int endParen = line.IndexOf(')');

                // Only the first '(' and the first ')' are used, and only when the ')' comes after
                // the '('. Otherwise position stays "" and the whole line is split for the names.
                if (startParen != -1 && endParen != -1 && endParen > startParen)
                {
                    position = line.Substring(startParen + 1, (endParen) - (startParen + 1));
                    line = line.Substring(0, startParen);
                }

                int indexOfLastDot = line.LastIndexOf('.');

                // With no dot, the class and method names stay null, which the outer class treats
                // as a frame without a class.
                if (indexOfLastDot != -1)
                {
                    fClassName = line.Substring(0, indexOfLastDot); // cannot be null
                    fMethodName = line.Substring(indexOfLastDot + 1); // cannot be null
                }

                // With no colon, the line number stays 0 and the whole text in parentheses becomes
                // the source file.
                int indexOfColon = position.IndexOf(":");

                if (indexOfColon != -1)
                {
                    String lineNumber = position.Substring(indexOfColon + 1);
                    position = position.Substring(0, indexOfColon);

                    try
                    {
                        // If parseInt throws FormatException, fLineNumber keeps its default of 0.
                        fLineNumber = com.melsabex.dotnetglue.java.lang.IntegerGlue.parseInt(lineNumber);
                    }
                    catch (System.FormatException ingored)
                    {
                        //ignored
                    }
                }

                // When the line has no parentheses, this is "".
                fSourceFile = position; // could be null
            }
        }
    }
}
