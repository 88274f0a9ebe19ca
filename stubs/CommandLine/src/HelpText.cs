// Stand-in for the 1.9-style CommandLine parser API: the usage text built from an options class.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

namespace CommandLine.Text
{
    /// <summary>
    /// Usage screen: heading (assembly title and version), copyright, then one entry per option in declaration order.
    /// </summary>
    public class HelpText
    {
        private const int Width = 80;

        private readonly StringBuilder _errors = new StringBuilder();
        private readonly object _options;

        private HelpText(object options)
        {
            _options = options;
        }

        /// <summary>
        /// Builds the usage of <paramref name="options"/>; <paramref name="onError"/> is called when the last parse
        /// of that object found errors. <paramref name="verbsIndex"/> is for verb commands, which this parser has not.
        /// </summary>
        public static HelpText AutoBuild(object options, Action<HelpText> onError, bool verbsIndex)
        {
            var help = new HelpText(options);
            List<string> errors;
            if (onError != null && Parser.Errors.TryGetValue(options, out errors) && errors.Count > 0)
            {
                onError(help);
            }
            return help;
        }

        /// <summary>Adds the errors of the last parse of <paramref name="options"/> to the usage.</summary>
        public static void DefaultParsingErrorsHandler(object options, HelpText current)
        {
            List<string> errors;
            if (!Parser.Errors.TryGetValue(options, out errors) || errors.Count == 0)
            {
                return;
            }
            current._errors.AppendLine("ERROR(S):");
            foreach (var error in errors)
            {
                current._errors.AppendLine("  " + error);
            }
        }

        public static implicit operator string(HelpText help)
        {
            return help.ToString();
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            var assembly = Assembly.GetEntryAssembly() ?? _options.GetType().Assembly;
            var title = Attribute.GetCustomAttribute(assembly, typeof(AssemblyTitleAttribute)) as AssemblyTitleAttribute;
            var version = Attribute.GetCustomAttribute(assembly, typeof(AssemblyInformationalVersionAttribute)) as AssemblyInformationalVersionAttribute;
            var copyright = Attribute.GetCustomAttribute(assembly, typeof(AssemblyCopyrightAttribute)) as AssemblyCopyrightAttribute;
            var company = Attribute.GetCustomAttribute(assembly, typeof(AssemblyCompanyAttribute)) as AssemblyCompanyAttribute;
            sb.AppendLine((title != null && title.Title.Length > 0 ? title.Title : assembly.GetName().Name) + " "
                + (version != null ? version.InformationalVersion : assembly.GetName().Version.ToString()));
            if (copyright != null && copyright.Copyright.Length > 0)
            {
                sb.AppendLine(copyright.Copyright);
            }
            else if (company != null && company.Company.Length > 0)
            {
                sb.AppendLine("Copyright (C) " + DateTime.Now.Year + " " + company.Company);
            }
            sb.AppendLine();
            if (_errors.Length > 0)
            {
                sb.Append(_errors).AppendLine();
            }

            var type = _options.GetType();
            var entries = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .OrderBy(p => p.MetadataToken)
                .Select(p => (CommandLine.BaseOptionAttribute)Attribute.GetCustomAttribute(p, typeof(CommandLine.BaseOptionAttribute)))
                .Where(o => o != null)
                .Select(o => new KeyValuePair<string, string>(o.UsageName,
                    (o.Required ? "Required. " : "") + (o.DefaultValue != null ? "(Default: " + o.DefaultValue + ") " : "") + o.HelpText))
                .ToList();
            var help = type.GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .Select(m => (CommandLine.HelpOptionAttribute)Attribute.GetCustomAttribute(m, typeof(CommandLine.HelpOptionAttribute)))
                .FirstOrDefault(h => h != null);
            if (help != null)
            {
                entries.Add(new KeyValuePair<string, string>("--" + help.LongName, help.HelpText));
            }

            var column = entries.Max(e => e.Key.Length) + 6;
            foreach (var entry in entries)
            {
                var lines = Wrap(entry.Value ?? "", Width - column);
                sb.Append(("  " + entry.Key).PadRight(column));
                sb.AppendLine(lines.Count > 0 ? lines[0] : "");
                foreach (var line in lines.Skip(1))
                {
                    sb.Append(' ', column).AppendLine(line);
                }
                sb.AppendLine();
            }
            return sb.ToString();
        }

        private static List<string> Wrap(string text, int width)
        {
            var lines = new List<string>();
            var line = new StringBuilder();
            foreach (var word in text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (line.Length > 0 && line.Length + 1 + word.Length > width)
                {
                    lines.Add(line.ToString());
                    line.Clear();
                }
                if (line.Length > 0) line.Append(' ');
                line.Append(word);
            }
            if (line.Length > 0) lines.Add(line.ToString());
            return lines;
        }
    }
}
