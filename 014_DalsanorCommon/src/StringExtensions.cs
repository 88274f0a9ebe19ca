using System;
using System.Text;
using System.Globalization;
using System.Linq;

namespace Dalsanor.Common
{
    public static class StringExtensions
    {
        /// <summary>
        /// Returns a string with single quote characters" "'" replaces with two quote characters ("''").  This method should be used when creating a string literal defined in a SQL query.
        /// </summary>
        /// <returns>Returns the input string with quotes swapped for two quotes.  This method is safe against a null value.</returns>
        public static string SafeSqlLiteral(this string input)
        {
            if (input != null)
            {
                // Only single quotes are doubled, so "O'Brien" becomes "O''Brien".
                return input.Replace(@"'", @"''");
            }
            return null;
        }

        /// <summary>
        /// Encodes a string against the URI reserved character set defined in RFC 3986, Section 2.2. 
        /// </summary>
        /// <param name="input">The string that may contain characters defined in the reserved list.</param>
        /// <returns>Returns a URI-safe string</returns>
        public static string EncodeUriReserved(this string input)
        {
            if (input == null)
            {
                throw new ArgumentNullException("input");
            }

            // '%' is listed so that a literal percent in the input cannot be read as the start of
            // an escape after encoding.
            var encodedChars = new[] { '%', ':', '/', '?', '#', '[', ']', '@', '!', '$', '&', '\'', '(', ')', '*', '+', ',', ';', '=' };
            var sb = new StringBuilder();
            foreach (var c in input)
            {
                // FirstOrDefault yields '\0' when c is not in the list, and '\0' is not a listed
                // character, so a value above zero means "found".
                var encode = encodedChars.FirstOrDefault(ch => ch == c);
                if (encode > 0)
                {
                    // Every listed character is between 0x21 and 0x7E, so X always gives two
                    // uppercase hex digits: ':' becomes "%3A" and '%' becomes "%25".
                    sb.AppendFormat("%{0:X}", Convert.ToInt32(encode));
                }
                else
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Formats a string argument and values using string.Format()
        /// </summary>
        /// <param name="fmt">The format argument.</param>
        /// <param name="args">The list of string formatters.</param>
        /// <returns>The string output, following the locale CurrentCulture setting to format any dates or numbers.</returns>
        public static string FormatWith(this string fmt, params Object[] args)
        {
            return String.Format(CultureInfo.CurrentCulture, fmt, args);
        }

        /// <summary>
        /// Compares two strings with String.Equals() using InvariantCultureIgnoreCase.
        /// </summary>
        /// <param name="strA">The string this Extension method operates on.</param>
        /// <param name="strB">The string argument to be compared.</param>
        /// <returns>True if the strings have are identical, false if not.</returns>
        public static bool EqualsNoCase(this string strA, string strB)
        {
            // Two nulls compare equal. A null and a non-null string compare unequal.
            return String.Equals(strA, strB, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Returns true if the string is null or an empty string.
        /// </summary>
        /// <param name="str">The string this extension method operates on.</param>
        /// <returns>Returns true if the string is null or an empty string.</returns>
        public static bool IsNullOrEmpty(this string str)
        {
            return String.IsNullOrEmpty(str);
        }

        /// <summary>
        /// Tests if a string contains another string instance using a case-insensitive comparison.
        /// </summary>
        /// <param name="str">The string this Extension method operates on.</param>
        /// <param name="value">The string instance to compare to.</param>
        /// <returns>True if the string instance is contained within this string, using InvariantCultureIgnoreCase, false if not.</returns>
        public static bool ContainsNoCase(this string str, string value)
        {
            // Calling this on a null str throws. An empty value is found at index 0, so it returns
            // true.
            return str.IndexOf(value, StringComparison.InvariantCultureIgnoreCase) >= 0;
        }

        /// <summary>
        /// Returns a new string with the characters in reverse order.
        /// </summary>
        /// <param name="str">The string this Extension method operates on.</param>
        /// <returns>Returns a shallow copy of the input string with the characters is reversed order</returns>
        public static string Reverse(this string str)
        {
            // Reverses UTF-16 code units, so a surrogate pair ends up with its halves swapped. A
            // null str throws.
            char[] arr = str.ToCharArray();
            Array.Reverse(arr);
            return new string(arr);
        }
    }
}
