/*
 * Static entry point to a process-wide set of named root profilers. It hands them out, applies one
 * global enable switch to all of them, and builds snapshots or resets across all of them.
 */
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Dalsanor.Common.Performance
{
    public static class ProfilerManager
    {
        private static readonly ProfilerFactory Factory = new ProfilerFactory();

        private static bool _profilingEnabled = true;

        public static bool ProfilingEnabled
        {
            get { return _profilingEnabled; }
            set
            {
                if (_profilingEnabled != value)
                {
                    _profilingEnabled = value;
                    ReconfigureExistingProfilers();
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)] // Required to determine the current method's class name
        public static Profiler GetCurrentClassProfiler()
        {
            // Frame 1 is the method that called this one, and its declaring type's full name
            // becomes the profiler name.
            return GetProfiler(new StackFrame(1, false).GetMethod().DeclaringType.FullName);
        }

        public static Profiler GetProfiler(string profilerName)
        {
            Arg.IsNotNullOrEmpty(profilerName, "profilerName");

            var profiler = Factory.GetProfiler(profilerName);
            // Each fetch reapplies the global switch, overriding any Enabled value set directly on
            // the profiler since the last fetch. The Profiler setter passes a change down to its
            // children.
            profiler.Enabled = ProfilingEnabled;
            return profiler;
        }

        public static Snapshot GetSnapshot()
        {
            var counters = Factory.GetProfilers()
                .Select(p => p.ToCounter());
            // Built from root profilers only; each ToCounter call nests that profiler's children
            // as Details.
            return new Snapshot(counters);
        }

        public static void ResetAll()
        {
            foreach (var profiler in Factory.GetProfilers())
            {
                // Reset clears each profiler's own counters and then recurses into its children.
                profiler.Reset();
            }
        }

        private static void ReconfigureExistingProfilers()
        {
            foreach (var profiler in Factory.GetProfilers())
            {
                profiler.Enabled = ProfilingEnabled;
            }
        }
    }
}
