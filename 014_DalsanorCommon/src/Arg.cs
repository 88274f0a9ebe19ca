/*
 * Precondition checks called at method entry: each returns nothing when the value passes. A null
 * string gives ArgumentNullException, while an empty string or a false condition gives
 * ArgumentException, both carrying the given message.
 */
using System;

namespace Dalsanor.Common
{
    /// <summary>
    /// Argument guards: each throws when its condition does not hold, naming the argument.
    /// </summary>
    public static class Arg
    {
        public static void IsNotNull(object value, string name)
        {
            if (value == null)
                throw new ArgumentNullException(name);
        }

        public static void IsNotNullOrEmpty(string value, string name)
        {
            // Supplies the default message so both overloads throw the same exception types.
            IsNotNullOrEmpty(value, name, "The value must not be empty.");
        }

        public static void IsNotNullOrEmpty(string value, string name, string message)
        {
            if (value == null)
                throw new ArgumentNullException(name, message);
            // Checked only after the null test; a whitespace string such as " " passes.
            if (value.Length == 0)
                throw new ArgumentException(message, name);
        }

        public static void Satisfies(bool condition, string name, string message)
        {
            if (!condition)
                throw new ArgumentException(message, name);
        }
    }
}
