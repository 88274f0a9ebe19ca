using System;

namespace Dalsanor.Common
{
	/// <summary>
	/// Provides access to the normal system clock.
	/// </summary>
	/// <remarks>
	/// This interface is used primarily to facilitate testing of time-
	/// dependent classes without having to use a real system clock.
	/// The interface only defines a minimal set of members for
	/// compatibility with custom date/time services that operate on
	/// timescales different from the system clock (e.g. a "world clock"
	/// or a clock that has an alternative notion of date/time).
	/// </remarks>
	public interface ISystemClock
	{
		/// <summary>
		/// Retrieves the current system time in local time.
		/// </summary>
		DateTime Now { get; /* no side-effects */ }

		/// <summary>
		/// Retrieves the current system time in UTC.
		/// </summary>
		DateTime UtcNow { get; /* no side-effects */ }
	}
}
