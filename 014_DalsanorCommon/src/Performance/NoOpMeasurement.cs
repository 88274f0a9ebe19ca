using System;

namespace Dalsanor.Common.Performance
{
    /// <summary>
    /// Measurement that records nothing, handed out by a disabled Profiler. Times read as zero, and
    /// the block calls return this same object, so disposing them does nothing.
    /// </summary>
    public sealed class NoOpMeasurement : IMeasurement
    {
        public TimeSpan WallTime
        {
            get { return TimeSpan.Zero; }
        }
        public TimeSpan MeasuredTime
        {
            get { return TimeSpan.Zero; }
        }
        public void Dispose()
        {
            // intentionally left blank
        }

        public IDisposable MarkBlockAs(string blockName)
        {
            return this;
        }

        public IDisposable IgnoreBlock(string description = null)
        {
            return this;
        }
    }
}
