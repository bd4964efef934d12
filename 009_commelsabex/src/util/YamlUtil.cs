/*
 * Parses a simple indentation-based YAML subset line by line and reports its structure through
 * YamlEventHandler callbacks instead of building a tree. A stack holds one entry per open
 * container, true for an array and false for a dictionary. Its depth is compared with each line's
 * indentation level to open or close containers before the line's key or scalar is reported.
 * Containers still open at the end of input are closed, so begin and end events balance.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace com.melsabex.util {
public class YamlUtil {
    /// <summary>
    /// Events arrive in document order; a key is followed either by its inline scalar or by
    /// whatever the following lines report.
    /// </summary>
    public interface YamlEventHandler {
        void key(string key);
        void scalar(string value);
        void beginArray();
        void endArray();
        void beginDict();
        void endDict();
    }
    private YamlEventHandler handler;
    /// <summary>
    /// Width of one indentation level, taken from the first indented line; parse does not reset it,
    /// so it carries over between calls on the same instance.
    /// </summary>
    private int indentSize;
    private int lineNumber;
    private string line;
    public YamlUtil(YamlEventHandler handler) {
        this.handler = handler;
    }

    private Stack<bool> modeStack = new Stack<bool>();
    public int Depth {
        get {
            return modeStack.Count;
        }
    }

    public int LineNumber {
        get {
            return lineNumber;
        }
    }

    public string Line {
        get {
            return line;
        }
    }

    public void parse(Stream stream) {
        StreamReader reader = new StreamReader(stream);
        try {
            lineNumber = 0;
            while((line = reader.ReadLine()) != null) {
                lineNumber++;
                // Blank lines and lines whose first non-space text is # are skipped without
                // changing depth.
                if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#")) { continue; }
                int indentation = GetIndentation(line);
                var isArray = line.TrimStart().StartsWith("- ");
                // A list item at the same depth as an open dictionary is treated as one level
                // deeper, so it opens the array of the key above it; a key line stays a sibling.
                if (isArray && indentation == modeStack.Count && modeStack.Count > 0 && !modeStack.Peek()) {
                    indentation = indentation + 1;
                }
                if (indentation > modeStack.Count) {
                    // Only one container is opened even if the indentation jumps several levels at
                    // once.
                    modeStack.Push(isArray);
                    if (isArray) {
                        handler.beginArray();
                    } else {
                        handler.beginDict();
                    }
                } else if (indentation < modeStack.Count) {
                    // Pops until the depth matches, closing containers in reverse order of
                    // opening; e.g. depth 3 and a line at level 1 closes two containers.
                    while(indentation != modeStack.Count) {
                        bool arrayMode = modeStack.Pop();
                        if (arrayMode) {
                            handler.endArray();
                        } else {
                            handler.endDict();
                        }
                    }
                }
                if (line.Trim().Length != 0) {
                    // For a list item, the text after the first dash is parsed like any other
                    // line, so '- name: x' reports a key and a scalar inside the array.
                    string assignment = isArray ? line.Substring(line.IndexOf('-') + 1) : line;
                    int index = assignment.IndexOf(":");
                    // Requiring index > 0 means a line starting with a colon is reported whole as
                    // a scalar.
                    if (index > 0) {
                        string key = assignment.Substring(0, index);
                        string value = assignment.Substring(index + 1);
                        // With nothing or only a comment after the colon, only the key is reported
                        // and its value comes from the following lines.
                        if (value.Trim().Length == 0 || value.Trim().StartsWith("#")) {
                            key = TrimQuotes(key.Trim());
                            handler.key(key);
                        } else if (value.StartsWith(" ")) {
                            key = TrimQuotes(key.Trim());
                            handler.key(key);
                            handler.scalar(TrimQuotes(value.Trim()));
                        } else {
                            // Without a space after the colon, as in 'a:b', the whole text is one
                            // scalar.
                            handler.scalar(TrimQuotes(assignment.Trim()));
                        }
                    } else {
                        string value = TrimQuotes(assignment.Trim());
                        handler.scalar(value);
                    }
                }
            }
            while (modeStack.Count != 0) {
                bool arrayMode = modeStack.Pop();
                if (arrayMode) {
                    handler.endArray();
                } else {
                    handler.endDict();
                }
            }
        } finally {
            if (reader != null)
                reader.Dispose();
        }
    }

    private string TrimQuotes(string value) {
        // Quotes are stripped only when the value starts and ends with one, but every leading and
        // trailing quote of either kind is then removed, not just one pair.
        if ((value.StartsWith("\"") && value.EndsWith("\"")) || (value.StartsWith("'") && value.EndsWith("'"))) {
            return value.TrimStart('"', '\'').TrimEnd('"', '\'');
        }
        return value;
    }

    private int GetIndentation(string line) {
        int indentation = 0;
        bool foundIndentation = false;
        // Stays true only when the line has no character other than spaces and tabs, and then
        // level 0 is returned.
        bool foundContent = true;
        bool isArray = false;
        foreach(char c in line) {
            if (c == ' ') {
                foundIndentation = true;
            } else if (c == '\t') {
            } else {
                if (c == '-') isArray = true;
                foundContent = false;
                break;
            }
            indentation++;
        }
        if (foundContent) return 0;
        if (foundIndentation) {
            // The first indented line fixes indentSize; e.g. a first indent of 2 spaces makes a
            // later 4-space line level 2 and a 3-space line level 1 by integer division.
            if (indentSize == 0) {
                indentSize = indentation;
                indentation = 1;
            } else {
                indentation /= indentSize;
            }
        }
        return indentation;
    }
}
}
