// Stand-in for the 1.9-style CommandLine parser API: fills an options object from the command-line arguments.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace CommandLine
{
    /// <summary>
    /// Reads "-c value", "-cvalue", "--cluster value", "--cluster=value", switch groups ("-ev") and arrays
    /// ("-z a b c") into the properties marked with <see cref="OptionAttribute"/> / <see cref="OptionArrayAttribute"/>.
    /// Names are case-insensitive; an argument that names no option is an error; stray values are ignored.
    /// </summary>
    public sealed class Parser
    {
        private static readonly Parser DefaultParser = new Parser();

        // Errors of the last parse of each options object, listed by HelpText.DefaultParsingErrorsHandler.
        internal static readonly ConditionalWeakTable<object, List<string>> Errors = new ConditionalWeakTable<object, List<string>>();

        public static Parser Default
        {
            get { return DefaultParser; }
        }

        /// <summary>
        /// Fills <paramref name="options"/>; on --help or an error writes the [HelpOption] method's text to standard error
        /// and returns false.
        /// </summary>
        public bool ParseArguments(string[] args, object options)
        {
            if (args == null) throw new ArgumentNullException("args");
            if (options == null) throw new ArgumentNullException("options");

            var type = options.GetType();
            var props = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Select(p => new { Property = p, Option = (BaseOptionAttribute)Attribute.GetCustomAttribute(p, typeof(BaseOptionAttribute)) })
                .Where(x => x.Option != null)
                .OrderBy(x => x.Property.MetadataToken)
                .ToList();
            var helpMethod = type.GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .FirstOrDefault(m => Attribute.IsDefined(m, typeof(HelpOptionAttribute)));

            var errors = new List<string>();
            var given = new HashSet<PropertyInfo>();
            var wantHelp = false;

            foreach (var x in props)
            {
                if (x.Option.DefaultValue != null)
                {
                    x.Property.SetValue(options, Convert(x.Option.DefaultValue, x.Property.PropertyType), null);
                }
            }

            for (int i = 0; i < args.Length && !wantHelp; i++)
            {
                var arg = args[i];
                if (arg.StartsWith("--", StringComparison.Ordinal) && arg.Length > 2)
                {
                    var eq = arg.IndexOf('=');
                    var name = eq < 0 ? arg.Substring(2) : arg.Substring(2, eq - 2);
                    var inline = eq < 0 ? null : arg.Substring(eq + 1);
                    if (helpMethod != null && string.Equals(name, "help", StringComparison.OrdinalIgnoreCase))
                    {
                        wantHelp = true;
                        continue;
                    }
                    var found = props.FirstOrDefault(p => string.Equals(p.Option.LongName, name, StringComparison.OrdinalIgnoreCase));
                    if (found == null)
                    {
                        errors.Add("Unknown option '" + arg + "'.");
                        continue;
                    }
                    i = Take(options, found.Property, found.Option, inline, args, i, errors);
                    given.Add(found.Property);
                }
                else if (arg.StartsWith("-", StringComparison.Ordinal) && arg.Length > 1)
                {
                    for (int k = 1; k < arg.Length; k++)
                    {
                        var c = arg[k];
                        var found = props.FirstOrDefault(p => p.Option.ShortName.HasValue
                            && char.ToLowerInvariant(p.Option.ShortName.Value) == char.ToLowerInvariant(c));
                        if (found == null)
                        {
                            errors.Add("Unknown option '-" + c + "'.");
                            break;
                        }
                        given.Add(found.Property);
                        if (found.Property.PropertyType == typeof(bool))
                        {
                            found.Property.SetValue(options, true, null);
                            continue;
                        }
                        // A value-taking option ends the group: the rest of it, if any, is the (first) value.
                        var rest = k + 1 < arg.Length ? arg.Substring(k + 1) : null;
                        i = Take(options, found.Property, found.Option, rest, args, i, errors);
                        break;
                    }
                }
            }

            foreach (var x in props.Where(p => p.Option.Required && !given.Contains(p.Property)))
            {
                errors.Add("Required option '" + x.Option.UsageName + "' is missing.");
            }

            Errors.Remove(options);
            Errors.Add(options, errors);

            if (!wantHelp && errors.Count == 0)
            {
                return true;
            }

            if (helpMethod != null)
            {
                Console.Error.Write(helpMethod.Invoke(options, null));
            }
            return false;
        }

        /// <summary>
        /// Reads the value(s) of a value-taking option at args[index]; returns the index of the last argument used.
        /// </summary>
        private static int Take(object options, PropertyInfo property, BaseOptionAttribute option, string inline,
            string[] args, int index, List<string> errors)
        {
            var type = property.PropertyType;
            if (type == typeof(bool))
            {
                if (inline != null)
                {
                    errors.Add("Option '" + option.UsageName + "' takes no value.");
                }
                else
                {
                    property.SetValue(options, true, null);
                }
                return index;
            }

            var values = new List<string>();
            if (inline != null)
            {
                values.Add(inline);
            }
            var many = option is OptionArrayAttribute;
            while ((many || values.Count == 0) && index + 1 < args.Length && !args[index + 1].StartsWith("-", StringComparison.Ordinal))
            {
                values.Add(args[++index]);
            }

            if (values.Count == 0)
            {
                errors.Add("Option '" + option.UsageName + "' needs a value.");
                return index;
            }

            try
            {
                if (type.IsArray)
                {
                    var element = type.GetElementType();
                    var array = Array.CreateInstance(element, values.Count);
                    for (int j = 0; j < values.Count; j++)
                    {
                        array.SetValue(Convert(values[j], element), j);
                    }
                    property.SetValue(options, array, null);
                }
                else
                {
                    property.SetValue(options, Convert(values[0], type), null);
                }
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException)
            {
                errors.Add("Option '" + option.UsageName + "' has a bad value: " + string.Join(" ", values) + ".");
            }
            return index;
        }

        private static object Convert(object value, Type type)
        {
            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (target.IsEnum)
            {
                return Enum.Parse(target, value.ToString(), true);
            }
            return System.Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
        }
    }
}
