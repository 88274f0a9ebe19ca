using System;
using System.Text;

namespace Dalsanor.Common.IO
{
    /// <summary>
    /// Supports building relative paths.
    /// </summary>
    public static class RelativePathBuilder
    {
        /// <summary>
        /// Returns a path to the target relative to the initial path, with just file names (dots or any other characters are
        /// allowed).
        /// </summary>
        /// <param name="absolutePath">"\a\b\c\d.txt"</param>
        /// <param name="relativeTo">"\a\b\d"</param>
        /// <returns>"..\..\d"</returns>
        public static string RelativePath(string absolutePath, string relativeTo)
        {
            // Splits on backslash only; a forward slash stays inside a segment.
            var absoluteDirectories = absolutePath.Split('\\');
            var relativeDirectories = relativeTo.Split('\\');

            var commonDirectoryCount = absoluteDirectories.Length < relativeDirectories.Length
                ? absoluteDirectories.Length
                : relativeDirectories.Length;

            // Stays -1 when even the first segments differ, which is rejected below.
            int lastCommonDirectory = -1;
            for (var index = 0; index < commonDirectoryCount; index++)
            {
                if (absoluteDirectories[index] != relativeDirectories[index])
                    break;

                lastCommonDirectory = index;
            }

            if (lastCommonDirectory == -1)
                throw new ArgumentException("Paths do not have a common base");
            var relativePath = new StringBuilder();

            // Each non-empty segment of the absolute path after the common prefix becomes one
            // "..\"; empty segments from doubled or trailing backslashes add nothing.
            for (var index = lastCommonDirectory + 1; index < absoluteDirectories.Length; index++)
            {
                if (absoluteDirectories[index].Length > 0)
                    relativePath.Append(@"..\");
            }

            // Appends the rest of the target path, all but its last segment with a trailing
            // backslash.
            for (var index = lastCommonDirectory + 1; index < relativeDirectories.Length - 1; index++)
            {
                relativePath.Append(relativeDirectories[index] + "\\");
            }
            // The last segment is appended unless it is already a common segment reached by the
            // parent steps, so equal paths return their shared last segment instead of an empty string.
            if (lastCommonDirectory < relativeDirectories.Length - 1 || relativePath.Length == 0)
                relativePath.Append(relativeDirectories[relativeDirectories.Length - 1]);

            return relativePath.ToString();
        }
    }
}
