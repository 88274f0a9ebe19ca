using System.Threading;

namespace Dalsanor.Common.Threading
{
	#region CancellationToken

	/// <summary>
	/// Interface enabling the consumer to monitor a cancellation token
	/// for a potential cancellation signal.
	/// </summary>
	public interface ICancellationToken
	{
		/// <summary>
		/// Retrieves a <see cref="WaitHandle" /> that is signalled when
		/// a cancellation request is made.
		/// </summary>
		WaitHandle WaitHandle { get; }

		/// <summary>
		/// True if a cancellation has been requested.
		/// </summary>
		bool IsCancelled { get; }
	}
	#endregion
}
