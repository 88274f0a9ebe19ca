using System;
using System.Linq;
using System.Threading;

namespace Dalsanor.Common.Performance
{
    public class Profiler
    {
        private readonly Profiler _parent;
        private long _invocationCount;
        private long _wallTicks;
        private long _measuredTicks;
        private readonly LockFreeLinkedList<Profiler> _childProfilers;
        /// <summary>
        /// Not volatile or locked; Measure may briefly read an old value on another thread.
        /// </summary>
        private bool _enabled;

        private static readonly IMeasurement NoOpMeasurement = new NoOpMeasurement();

        public string Name { get; private set; }

        /// <summary>
        /// Pausing and resuming data collection, if needed
        /// </summary>
        public bool Enabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled != value)
                {
                    _enabled = value;
                    // Enabling or disabling cascades to every child profiler that exists now.
                    ReconfigureChildProfilers();
                }
            }
        }

        public string Path { get; private set; }

        public long InvocationCount
        {
            get { return _invocationCount; }
        }

        /// <summary>
        /// Time actually spent in the profiled code, either in all or individually marked blocks
        /// (as opposed to <see cref="WallTime"/>, which also includes wait time between blocks).
        /// </summary>
        public TimeSpan MeasuredTime
        {
            get { return Ticks.ConvertTicksToTimeSpan(_measuredTicks); }
        }

        /// <summary>
        /// Wall time of profiler's invocations.
        /// </summary>
        public TimeSpan WallTime
        {
            get { return Ticks.ConvertTicksToTimeSpan(_wallTicks); }
        }

        /// <param name="name">Profiler name.</param>
        /// <param name="parent">Parent profiler to aggregate timings to (and for full path calculation).</param>
        public Profiler(string name, Profiler parent = null)
        {
            Arg.IsNotNullOrEmpty(name, "name");

            _parent = parent;
            Name = name;
            // Paths join with '/', e.g. parent "A" and child "B" give "A/B".
            Path = parent != null ? "{0}/{1}".FormatWith(parent.Path, Name) : Name;
            _wallTicks = 0;
            _measuredTicks = 0;
            _childProfilers = new LockFreeLinkedList<Profiler>();
            // Setting the property, not the field, is harmless here because the child list is
            // still empty.
            Enabled = true;
        }

        /// <summary>
        /// Starts measuring time until the returned object is disposed.
        /// While measurement is active, nested measurements are recorded as children of this one.
        /// Optionally allows specifying a target nested profiler name (so that arbitrary blocks
        /// can be aggregated to an existing subpath without nesting the blocks).
        /// </summary>
        public IMeasurement Measure(string name = null)
        {
            if (!Enabled)
            {
                return NoOpMeasurement;
            }

            // A name selects or creates a direct child profiler; null or empty measures this
            // profiler itself.
            IMeasurement measurement = new Measurement(GetTargetProfiler(name));
            return measurement;
        }

        /// <summary>
        /// Each counter is zeroed separately, so a concurrent measurement may be partly kept.
        /// </summary>
        public void Reset()
        {
            _wallTicks = 0;
            _measuredTicks = 0;
            _invocationCount = 0;
            foreach (var child in _childProfilers)
            {
                child.Reset();
            }
        }

        public override string ToString()
        {
            return "{0} called {1}, measured time {2}ms"
                .FormatWith(Path, InvocationCount, MeasuredTime.TotalMilliseconds);
        }

        public CounterData ToCounter()
        {
            return new CounterData(
                Name,
                Path,
                InvocationCount,
                WallTime,
                MeasuredTime,
                details: _childProfilers.Select(p => p.ToCounter()).ToArray());
        }

        /// <summary>
        /// Totals are added to every ancestor too, so a parent's times include its children's.
        /// </summary>
        internal void AddMeasurementResult(long wallTicks, long measuredTicks)
        {
            AddInvocation(wallTicks, measuredTicks);
            if (_parent != null)
            {
                _parent.AddMeasurementResult(wallTicks, measuredTicks);
            }
        }

        internal void AddMarkedBlockResult(string blockName, long elapsedTicks)
        {
            // Override the name of the overall result profiler
            var targetProfiler = GetTargetProfiler(blockName ?? "[unnamed-bug-fixme]");
            // A marked block counts its time as both wall and measured time, and is added to the
            // child only, not to ancestors.
            targetProfiler.AddInvocation(elapsedTicks, elapsedTicks);
        }

        internal void AddIgnoredBlockResult(string blockName, long elapsedTicks)
        {
            // Override the name of the overall result profiler, but record wall time as measured
            var targetProfiler = GetTargetProfiler(blockName ?? "[ignored]");
            // An ignored block keeps its wall time but adds nothing to measured time.
            targetProfiler.AddInvocation(wallTicks: elapsedTicks, measuredTicks: 0);
        }

        private void AddInvocation(long wallTicks, long measuredTicks)
        {
            Interlocked.Add(ref _wallTicks, wallTicks);
            Interlocked.Add(ref _measuredTicks, measuredTicks);
            Interlocked.Increment(ref _invocationCount);
        }

        private Profiler GetTargetProfiler(string name)
        {
            if (name.IsNullOrEmpty())
            {
                return this;
            }
            // Looked up by name among direct children only; the first caller creates the child.
            return _childProfilers.GetOrAdd(p => p.Name == name, () => new Profiler(name, this));
        }

        private void ReconfigureChildProfilers()
        {
            foreach (var child in _childProfilers)
            {
                child.Enabled = Enabled;
            }
        }

    }
}
