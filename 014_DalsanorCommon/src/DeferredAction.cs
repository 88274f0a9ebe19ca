using System;
using System.Threading;

namespace Dalsanor.Common
{
    /// <summary>
    /// Runs an action once, on a thread-pool thread, after a delay unless it is cancelled first.
    /// Callers debounce bursts of events by cancelling the pending action and making a new one.
    /// </summary>
    public sealed class DeferredAction
    {
        private readonly object _sync = new object();
        private readonly Action _action;
        private Timer _timer;

        public DeferredAction(Action action, TimeSpan delay)
        {
            Arg.IsNotNull(action, "action");
            _action = action;
            lock (_sync)
            {
                _timer = new Timer(_ => Run(), null, delay, Timeout.InfiniteTimeSpan);
            }
        }

        /// <summary>
        /// Stops the action from running if it has not started yet.
        /// </summary>
        public void Cancel()
        {
            lock (_sync)
            {
                if (_timer != null)
                {
                    _timer.Dispose();
                    _timer = null;
                }
            }
        }

        private void Run()
        {
            lock (_sync)
            {
                if (_timer == null)
                    return;
                _timer.Dispose();
                _timer = null;
            }
            _action();
        }
    }
}
