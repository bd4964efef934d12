using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace com.melsabex.introscope.agent.common.util
{
    public static class StringExtensions
    {
        public static string Join<T>(string joinWith, IEnumerable<T> list)
        {
            if (list == null)
            {
                throw new ArgumentNullException(nameof(list));
            }

            if (joinWith == null)
            {
                throw new ArgumentNullException(nameof(joinWith));
            }

            var sb = new StringBuilder();
            var enumerator = list.GetEnumerator();
            // Empty list yields an empty string, not null.
            if (!enumerator.MoveNext()) return string.Empty;

            // don't put joinWith before the first element
            sb.Append(enumerator.Current);

            while (enumerator.MoveNext())
            {
                sb.Append(joinWith);
                sb.Append(enumerator.Current);
            }

            return sb.ToString();
        }

        public static string ExtractLastFolderNameFromPath(this string path)
        {
            // Empty path has no last char and throws here; a null path throws before this. A lone
            // separator gives endIndex -1, which LastIndexOf rejects.
            char lastChar = path[path.Length - 1];
            bool endsInDirSep = lastChar == Path.DirectorySeparatorChar || lastChar == Path.AltDirectorySeparatorChar;
            // Skip a trailing separator so the search finds the one before the last folder, e.g.
            // "a/b/" (length 4) searches from index 2.
            int endIndex = path.Length - (endsInDirSep ? 2 : 1);

            int lastDirSepIndex = path.LastIndexOf(Path.DirectorySeparatorChar, endIndex);
            // The primary separator is tried across the whole path first, so in a path mixing both
            // kinds, the alternate one is used only when no primary one exists.
            if(lastDirSepIndex == -1)
            {
                // If it can't find the apprioriate directory seperator, use the alternate one (for Windows)
                lastDirSepIndex = path.LastIndexOf(Path.AltDirectorySeparatorChar, endIndex);
            }

            if(lastDirSepIndex == -1)
            {
                throw new InvalidOperationException($"Unable to find seperator in path {path}");
            }

            // For "a/b/", lastDirSepIndex 1 gives 2, trimmed below to 1 ("b").
            int length = path.Length - lastDirSepIndex - 1;

            // if it ends with directory subtract one
            // to not include it in the word to be returned
            // i.e. "silly/path/" should give "path", not "path/" as a result
            if (endsInDirSep)
            {
                length = length - 1;
            }

            return path.Substring(lastDirSepIndex + 1, length);
        }
    }
}
