using System.Collections.Generic;
using System.IO;
using System;

namespace com.melsabex.util
{

    //
    //    A very simple YAML parser intended to support loading of FSM 
    //    configurations only and perform anemic event handling as 
    //    encountered.
    //    This YAML parser is intended to handle a subset of the language
    //    for performance and scope purposes.
    //    Supported features:
    //       comments
    //       arbitrary indentation
    //       indentation with tabs
    //       key value pairs
    //       nested maps
    //       blocked lists
    //       quoted strings with double or single quotes
    //    Unsupported features:
    //       nested lists
    //       flow style maps
    //       flow style lists
    //       escapes
    //
    public class YamlUtil
    {
        public YamlUtil(YamlEventHandler handler)
        {
            this.handler = handler;
        }

        /// <summary>
        /// Events arrive in document order; every beginArray or beginDict is matched by exactly one
        /// end call, including at end of input.
        /// </summary>
        public interface YamlEventHandler
        {
            void key(string key);
            void scalar(string value);
            void beginArray();
            void endArray();
            void beginDict();
            void endDict();
        }

        public int Depth
        {
            get
            {
                // Each stack entry is one open nesting level; true marks a list, false a map.
                return modeStack.Count;
            }
        }
        public int LineNumber
        {
            get
            {
                return lineNumber;
            }
        }
        public string Line
        {
            get
            {
                return line;
            }
        }

        public void parse(Stream stream)
        {
            using (StreamReader reader = new StreamReader(stream))
            {
				lineNumber = 0;
                while ((line = reader.ReadLine()) != null)
                {
                    lineNumber++;

                    // Skip comment lines and blank lines
                    if (line.TrimStart().StartsWith("#") || line.Trim().Length == 0)
                    {
                        continue;
                    }

                    // Assign the indentation count during each line iteration
                    int indentCount = GetIndentation(line);

                    // Determine if the current line is a list item or a dictionary item
                    bool isListItem = line.TrimStart().StartsWith("- ");

                    // A workaround for the case where a list starts with list items
                    // at the same indent level as the current begin/end state
                    // without switching to beginning a new document
                    // begin state is pushed and the indentation adjusted
                    if (isListItem && indentCount == modeStack.Count && modeStack.Count > 0 && !modeStack.Peek())
                    {
                        indentCount++;
                    }

                    if (indentCount > modeStack.Count)
                    {
                        // One push per line even if indentation grows by several levels, so a jump
                        // from 0 to 3 opens only one container.
                        modeStack.Push(isListItem);

                        if (isListItem)
                            handler.beginArray();
                        else
                            handler.beginDict();
                    }
                    else if (indentCount < modeStack.Count)
                    {
                        // Pops until depth equals the line's level, emitting an end event for each
                        // closed container.
                        while (indentCount != modeStack.Count)
                        {
                            bool b = modeStack.Pop();
                            if (b)
                                handler.endArray();
                            else
                                handler.endDict();
                        }
                    }

                    // Blank lines are skipped before the depth handling above, so they
                    // never close open levels.
                    if (line.Trim().Length != 0)
                    {
                        // Remove list notation, if any, before processing the line
                        string lineData = isListItem ? line.Substring(line.IndexOf('-') + 1) : line;

                        // Looking for value indicator
                        int valueIndicatorIndex = lineData.IndexOf(":");

                        // It's a key
                        if (valueIndicatorIndex > 0)
                        {
                            string left = lineData.Substring(0, valueIndicatorIndex);
                            string right = lineData.Substring(valueIndicatorIndex + 1);

                            // It's a key without a value
                            if (right.Trim().Length == 0 || right.Trim().StartsWith("#"))
                            {
                                left = TrimQuotes(left.Trim());
                                handler.key(left);
                            }
                            // It's a key with a value
                            else if (right.StartsWith(" "))
                            {
                                left = TrimQuotes(left.Trim());
                                handler.key(left);
                                handler.scalar(TrimQuotes(right.Trim()));
                            }
                            // This line has a colon but it's part of the value
                            else
                            {
                                handler.scalar(TrimQuotes(lineData.Trim()));
                            }
                        }
                        else // No value indicator, just a value
                        {
                            // It's a record
                            string value = TrimQuotes(lineData.Trim());
                            handler.scalar(value);
                        }

                    }
                }

                // Clean up any remaining states
                while (modeStack.Count != 0)
                {
                    bool b = modeStack.Pop();
                    if (b)
                        handler.endArray();
                    else
                        handler.endDict();
                }
            }
        }

        private string TrimQuotes(string value)
        {
            if (value.StartsWith("\"") && value.EndsWith("\"") ||
                    value.StartsWith("'") && value.EndsWith("'"))
            {
                // Trims all quote characters of both kinds at each end, so "'a'" becomes a.
                return value.TrimStart(new char[] { '\"', '\'' }).TrimEnd(new char[] { '\"', '\'' });
            }
            return value;
        }

        private int GetIndentation(string line)
        {
            int indent = 0;
            bool foundTabs = false;
            bool skipLine = true;

            // Simple check to see if the rest of the line is empty
            foreach (char c in line)
            {
                // Some calculations rely on all tabs or all spaces,
                // no mixed indent characters allowed
                if (c == ' ')
                {
                    // Despite its name this flag marks spaces; only space indentation is divided
                    // by indentSize, tabs count one level each.
                    foundTabs = true;
                }
                else if (c == '\t')
                {
                    // continue
                }
                else
                {
                    skipLine = false;
                    break;
                }
                indent++;
            }

            // Lines containing only whitespace report level 0.
            if (skipLine)
            {
                return 0;
            }

            // Setting indentSize and normalizing the return default values for the
            // first indent assumes the first indentation is not meant to indicate
            // a deeper structure order
            if (foundTabs)
            {
                // The first space-indented line fixes the unit, e.g. 4 spaces there makes a later
                // 8-space line level 2.
                if (indentSize == 0)
                {
                    indentSize = indent;
                    indent = 1;
                }
                else
                {
                    indent = indent / indentSize;
                }
            }

            return indent;
        }

        private YamlEventHandler handler;
        private int indentSize;
        private int lineNumber;
        private string line;

        private Stack<bool> modeStack = new Stack<bool>();
    }
}
