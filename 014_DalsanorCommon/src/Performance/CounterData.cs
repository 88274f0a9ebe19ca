/*
 * Immutable node of a profiling report tree, built by Profiler.ToCounter. A null details array
 * becomes the shared empty array, and OwnTime is derived once in the constructor.
 */
using System;
using Dalsanor.Common.Collections;

namespace Dalsanor.Common.Performance
{
    public sealed class CounterData
    {
        public readonly string Name;
        public readonly string Path;
        public readonly long InvocationCount;
        public readonly TimeSpan WallTime;
        public readonly TimeSpan MeasuredTime;
        public readonly TimeSpan OwnTime;
        public readonly CounterData[] Details;

        public CounterData(string name, string path, long invocationCount, TimeSpan wallTime, TimeSpan measuredTime, CounterData[] details)
        {
            Name = name;
            Path = path;
            InvocationCount = invocationCount;
            WallTime = wallTime;
            MeasuredTime = measuredTime;
            Details = details ?? NoDetails;
            // Own time is measured time minus the children's measured time, e.g. 100 ms with
            // children of 30 ms and 50 ms gives 20 ms.
            OwnTime = MeasuredTime - Details.Sum(d => d.MeasuredTime);
        }

        private static readonly CounterData[] NoDetails = new CounterData[0];
    }
}
