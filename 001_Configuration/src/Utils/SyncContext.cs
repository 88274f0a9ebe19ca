using System;
using System.Threading;

namespace Configuration.Utils
{
	/// <summary>
	/// Hands callbacks to the synchronization context captured at construction (e.g. the UI thread's),
	/// or runs them inline on the calling thread when there is none.
	/// </summary>
	public class SyncContext
	{
		private readonly SynchronizationContext _context;

		/// <summary>
		/// Captures the context of the constructing thread.
		/// </summary>
		public SyncContext()
			: this(SynchronizationContext.Current)
		{
		}

		public SyncContext(SynchronizationContext context)
		{
			_context = context;
		}

		public void Call(Action action)
		{
			if (_context == null)
			{
				action();
				return;
			}

			_context.Post(state => action(), null);
		}
	}
}
