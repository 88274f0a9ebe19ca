/*
 * Frozen view of profiler counters with totals and a text report. The totals add up only the
 * counters passed in, not their Details. The report prints each counter tree as aligned columns,
 * sorted by measured time at every level, followed by the largest own times across the flattened
 * tree.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using Dalsanor.Common.Collections;

namespace Dalsanor.Common.Performance
{
    public class Snapshot
    {
        public readonly ReadOnlyCollection<CounterData> Counters;

        public readonly long TotalInvocationCount;
        public readonly TimeSpan TotalMeasuredTime;
        public readonly TimeSpan TotalWallTime;

        public Snapshot(IEnumerable<CounterData> counters)
        {
            Arg.IsNotNull(counters, "counters");

            Counters = new ReadOnlyCollection<CounterData>(counters.ToList());
            // Summed over top-level counters only; ProfilerManager passes root profilers here.
            TotalInvocationCount = Counters.Sum(c => c.InvocationCount);
            TotalMeasuredTime = Counters.Sum(c => c.MeasuredTime);
            TotalWallTime = Counters.Sum(c => c.WallTime);
        }

        public IEnumerable<CounterData> GetTopMostExpensiveMeasuredTime(int count)
        {
            Arg.Satisfies(count > 0, "count", "Must be positive.");
            // Considers top-level counters only, and drops those with zero measured time.
            return Counters
                .Where(c => c.MeasuredTime > TimeSpan.Zero)
                .OrderByDescending(c => c.MeasuredTime)
                .Take(count);
        }

        public IEnumerable<CounterData> GetTopMostExpensiveOwnTime(int count)
        {
            Arg.Satisfies(count > 0, "count", "Must be positive.");
            // Unlike the measured-time query, this searches counters together with their Details
            // via Flatten, ranked by own time, so a nested child can lead the list.
            return Counters.Flatten(c => c.Details)
                .Where(c => c.OwnTime > TimeSpan.Zero)
                .OrderByDescending(c => c.OwnTime)
                .Take(count);
        }

        public override string ToString()
        {
            var builder = new StringWriter();
            Dump(builder, 5);
            return builder.ToString();
        }

        public void Dump(TextWriter writer, int topOwnTimeCount)
        {
            Arg.IsNotNull(writer, "writer");

            writer.WriteLine("Counters: {0}, total invocations: {1}, total measured time: {2}, total wall time: {3}.",
                Counters.Count,
                TotalInvocationCount,
                FormatMilliseconds(TotalMeasuredTime),
                FormatMilliseconds(TotalWallTime));

            // With no counters only the summary line is written; this also keeps the Max below
            // from running on an empty sequence, which throws.
            if (Counters.Count == 0) return;

            // The longest name across the flattened tree sizes the first column, plus 6 characters
            // for indentation.
            var maxNameLength = Counters.Flatten(c => c.Details).Max(c => c.Name.Length);


            var header = new[] { "Counter name", "Invocations", "Subtree", "Own time", "Wall time" };

            var columnWidths = new[]
            {
                maxNameLength + 6, 
                10,
                12,
                12,
                12
            };

            // Each width is the larger of its header text and its preset. E.g. a longest name of 4
            // gives 10, but "Counter name" forces 12, and "Invocations" raises 10 to 11.
            var actualColumnWidths = 
                header.Select(h => h.Length)
                .Zip(columnWidths, Math.Max)
                .ToArray();

            // The name is left-aligned and the four numeric columns are right-aligned, e.g.
            // "{0,-12} {1,11} {2,12} {3,12} {4,12}".
            var formatString = "{0,-" + actualColumnWidths[0] + "} " +
                               "{1," + actualColumnWidths[1] + "} " +
                               "{2," + actualColumnWidths[2] + "} " +
                               "{3," + actualColumnWidths[3] + "} " +
                               "{4," + actualColumnWidths[4] + "}";

            int i = 0;
            foreach (var counter in Counters.Where(c => c.InvocationCount >= 0).OrderByDescending(c => c.MeasuredTime))
            {
                // The header is printed once, just before the first row, so it is omitted when no
                // counter qualifies.
                if (i == 0)
                {
                    writer.WriteLine(formatString, header[0], header[1], header[2], header[3], header[4]);
                }
                DumpCounter(writer, formatString, counter, level: 0, withChildren: true);
                i++;
            }

            // The own-time list follows only when at least one tree was printed and a positive
            // count was asked for. A zero count skips it instead of failing the Arg.Satisfies
            // check.
            if (i > 0 && topOwnTimeCount > 0)
            {
                writer.WriteLine();
                writer.WriteLine("Top {0} most expensive by Own time:", topOwnTimeCount);
                foreach (var c in GetTopMostExpensiveOwnTime(topOwnTimeCount))
                {
                    writer.WriteLine("{0} - {1} own time", c.Path, FormatMilliseconds(c.OwnTime));
                }
            }
        }

        private void DumpCounter(TextWriter writer, string formatString, CounterData counter, int level, bool withChildren)
        {
            var name = new System.Text.StringBuilder();
            // Two spaces of indent per nesting level.
            name.Append(' ', level * 2);
            name.Append(counter.Name);
            writer.WriteLine(
                formatString,
                name,
                counter.InvocationCount,
                FormatMilliseconds(counter.MeasuredTime),
                FormatMilliseconds(counter.OwnTime),
                FormatMilliseconds(counter.WallTime));
            if (withChildren)
            {
                // Children are sorted by measured time at every level, as the roots are.
                foreach (var details in counter.Details.OrderByDescending(c => c.MeasuredTime))
                {
                    DumpCounter(writer, formatString, details, level + 1, withChildren: true);
                }
            }
        }

        private string FormatPercent(double value)
        {
            var digits = value < 5 ? 2 : (value < 20 ? 1 : 0);
            return Math.Round(value, digits).ToString("##0.##\\%", CultureInfo.InvariantCulture);
        }

        private static string FormatMilliseconds(TimeSpan timeSpan)
        {
            var ms = timeSpan.TotalMilliseconds;
            // Two decimals under 5 ms, one under 20 ms, none above. E.g. 3.456 gives "3.46 ms",
            // 12.34 gives "12.3 ms" and 1234.6 gives "1,235 ms".
            var digits = ms < 5 ? 2 : (ms < 20 ? 1 : 0);
            return Math.Round(ms, digits).ToString("###,###,###,##0.## ms", CultureInfo.InvariantCulture);
        }
    }
}
