using System;
using System.Linq;
using System.Text;

namespace MonitorService.Model.Utils
{
    /// <summary>
    /// Text helpers for INI values: a multi-line text (a PEM block, a template) is kept on one INI
    /// line with its line breaks written as the two characters \n.
    /// </summary>
    public static class TextExtensions
    {
        /// <summary>
        /// One INI line back to its lines: "\n" becomes CR LF.
        /// </summary>
        public static string SplitMergedMultiline(this string value)
        {
            return string.IsNullOrEmpty(value) ? value ?? string.Empty : value.Replace("\\r", "").Replace("\\n", "\r\n");
        }

        /// <summary>
        /// Lines to one INI line: each line break becomes "\n".
        /// </summary>
        public static string MergeMultiline(this string value)
        {
            return string.IsNullOrEmpty(value) ? value ?? string.Empty : value.Replace("\r\n", "\n").Replace("\r", "\n").Replace("\n", "\\n");
        }

        /// <summary>
        /// Drops the comment lines (starting with ';') and the blank lines of a template file.
        /// </summary>
        public static string RemoveComments(this string value)
        {
            if (string.IsNullOrEmpty(value))
                return value ?? string.Empty;
            var lines = value.Replace("\r\n", "\n").Split('\n')
                .Where(l => l.Trim().Length > 0 && !l.TrimStart().StartsWith(";"));
            return string.Join("\r\n", lines);
        }

        /// <summary>
        /// Turns the two characters \t into a tab.
        /// </summary>
        public static string DecodeTabulations(this string value)
        {
            return string.IsNullOrEmpty(value) ? value ?? string.Empty : value.Replace("\\t", "\t");
        }

        public static string Replace(this string value, string oldValue, string newValue, StringComparison comparison)
        {
            if (string.IsNullOrEmpty(value) || string.IsNullOrEmpty(oldValue))
                return value;
            var result = new StringBuilder();
            int start = 0, index;
            while ((index = value.IndexOf(oldValue, start, comparison)) >= 0)
            {
                result.Append(value, start, index - start).Append(newValue);
                start = index + oldValue.Length;
            }
            return result.Append(value, start, value.Length - start).ToString();
        }

        /// <summary>
        /// The [Description] text of an enum value (see EnumValue).
        /// </summary>
        public static string FindDescriptionFor(this Enum value)
        {
            return EnumValue.FindDescriptionFor((object)value);
        }
    }
}
