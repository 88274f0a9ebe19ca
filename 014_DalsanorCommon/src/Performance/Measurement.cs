/*
 * Times one Profiler invocation from construction to Dispose with Stopwatch timestamps, and lets
 * the caller mark or ignore one block at a time within it. MarkBlockAs and IgnoreBlock return this
 * same object, so the first Dispose after a block call ends that block. Only a Dispose with no
 * open block reports the whole invocation to the profiler. Time in ignored blocks is subtracted
 * from measured time but stays in wall time.
 */
using System;
using System.Diagnostics;

namespace Dalsanor.Common.Performance
{
    internal sealed class Measurement : IMeasurement
    {
        private readonly Profiler _profiler;

        private readonly long _startTicks;

        private string _currentBlockName;
        private long _currentBlockStartTicks;
        private bool _currentBlockIsIgnore;

        /// <summary>
        /// Sum of the ignored blocks closed so far; MeasuredTicks and the final result subtract it
        /// from wall ticks.
        /// </summary>
        private long _totalIgnoredTicks;

        public Measurement(Profiler profiler)
        {
            _profiler = profiler;
            _startTicks = Stopwatch.GetTimestamp();
        }

        public void Dispose()
        {
            // An open block means this Dispose closes only that block and returns early, leaving
            // the invocation itself open.
            if (_currentBlockName != null)
            {
                // Ends the block started by MarkBlockAs/IgnoreBlock.
                var elapsed = Stopwatch.GetTimestamp() - _currentBlockStartTicks;
                if (_currentBlockIsIgnore)
                {
                    _totalIgnoredTicks += elapsed;
                    // The profiler files this under a child named after the block, as wall time
                    // with zero measured time.
                    _profiler.AddIgnoredBlockResult(blockName: _currentBlockName, elapsedTicks: elapsed);
                }
                else
                {
                    // Counted as both wall and measured time in the child profiler named after the
                    // block.
                    _profiler.AddMarkedBlockResult(blockName: _currentBlockName, elapsedTicks: elapsed);
                }

                _currentBlockName = null;
                _currentBlockStartTicks = 0;
                return;
            }

            var current = Stopwatch.GetTimestamp();
            var wallTicks = current - _startTicks;
            // E.g. 1000 wall ticks with 300 ignored give 700 measured ticks.
            var measuredTicks = wallTicks - _totalIgnoredTicks;

            _profiler.AddMeasurementResult(wallTicks, measuredTicks);
        }

        public long WallTicks
        {
            get { return Stopwatch.GetTimestamp() - _startTicks; }
        }

        public TimeSpan WallTime
        {
            get { return Ticks.ConvertTicksToTimeSpan(WallTicks); }
        }

        public long MeasuredTicks
        {
            get { return WallTicks - _totalIgnoredTicks; }
        }

        public TimeSpan MeasuredTime
        {
            get { return Ticks.ConvertTicksToTimeSpan(MeasuredTicks); }
        }

        public IDisposable MarkBlockAs(string blockName)
        {
            // A second block call before Dispose replaces the open block's name and start time.
            _currentBlockName = blockName;
            _currentBlockIsIgnore = false;
            _currentBlockStartTicks = Stopwatch.GetTimestamp();
            // When disposed, current block duration will be measured and recorded to 
            // target profiler (specified in MarkBlockAs call)
            return this;
        }

        public IDisposable IgnoreBlock(string description = null)
        {
            // A null description falls back to "[ignored]" as the child profiler name.
            _currentBlockName = description ?? "[ignored]";
            _currentBlockIsIgnore = true;
            _currentBlockStartTicks = Stopwatch.GetTimestamp();
            return this;
        }

        [Conditional("DEBUG")]
        private void EnsureNoNestedBlocks()
        {
            if (_currentBlockName != null)
                throw new InvalidOperationException(
                    "MarkBlockAs and/or IgnoreBlock calls cannot be nested and must be disposed. Block '{0}' {1} is active now."
                    .FormatWith(_currentBlockName, _currentBlockIsIgnore ? "(ignore)" : ""));
        }
    }
}
