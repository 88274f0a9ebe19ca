using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;

namespace Dalsanor.Common.Performance
{
    /// <summary>
    /// Keeps one root Profiler per name for ProfilerManager, created on first request. Lookups and
    /// inserts go through a ReaderWriterLockSlim.
    /// </summary>
    internal class ProfilerFactory
    {
        private readonly Dictionary<string, Profiler> _profilers = new Dictionary<string, Profiler>();
        private readonly ReaderWriterLockSlim _lock = new ReaderWriterLockSlim();

        public Profiler GetProfiler(string profilerName)
        {
            Arg.IsNotNullOrEmpty(profilerName, "profilerName");
            Profiler profiler;

            using (_lock.GetUpgradeableReadLock())
            {
                // The check and the insert share one outer lock scope, so concurrent requests for
                // a new name end up with the same Profiler.
                if (!_profilers.TryGetValue(profilerName, out profiler))
                {
                    profiler = new Profiler(profilerName);
                    using (_lock.GetWriteLock())
                    {
                        _profilers[profilerName] = profiler;
                    }
                }
            }
            return profiler;
        }

        public ReadOnlyCollection<Profiler> GetProfilers()
        {
            using (_lock.GetReadLock())
            {
                // Returns a copied list, so callers can iterate it while other threads add
                // profilers.
                return new ReadOnlyCollection<Profiler>(_profilers.Values.ToList());
            }
        }
    }
}
