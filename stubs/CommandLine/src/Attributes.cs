// Stand-in for the 1.9-style CommandLine parser API: the option attributes an options class is marked with.
using System;

namespace CommandLine
{
    /// <summary>
    /// Common part of the option attributes: the names an option answers to and its help details.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public abstract class BaseOptionAttribute : Attribute
    {
        protected BaseOptionAttribute(char? shortName, string longName)
        {
            ShortName = shortName;
            LongName = longName;
        }

        public char? ShortName { get; private set; }

        public string LongName { get; private set; }

        /// <summary>Parsing fails when a required option is not given.</summary>
        public bool Required { get; set; }

        public string HelpText { get; set; }

        /// <summary>Value set on the property before the arguments are read.</summary>
        public object DefaultValue { get; set; }

        internal string UsageName
        {
            get
            {
                if (ShortName == null) return "--" + LongName;
                return LongName == null ? "-" + ShortName : "-" + ShortName + ", --" + LongName;
            }
        }
    }

    /// <summary>
    /// A single-value option (string, number) or, on a bool property, a switch.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public sealed class OptionAttribute : BaseOptionAttribute
    {
        public OptionAttribute(char shortName, string longName) : base(shortName, longName)
        {
        }

        public OptionAttribute(string longName) : base(null, longName)
        {
        }
    }

    /// <summary>
    /// An option taking every following argument that does not start with '-' (bound to an array property).
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public sealed class OptionArrayAttribute : BaseOptionAttribute
    {
        public OptionArrayAttribute(char shortName, string longName) : base(shortName, longName)
        {
        }
    }

    /// <summary>
    /// Marks the method returning the usage text; it answers to --help and is shown on parse errors.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public sealed class HelpOptionAttribute : Attribute
    {
        public HelpOptionAttribute()
        {
            LongName = "help";
            HelpText = "Display this help screen.";
        }

        public string LongName { get; private set; }

        public string HelpText { get; private set; }
    }
}
