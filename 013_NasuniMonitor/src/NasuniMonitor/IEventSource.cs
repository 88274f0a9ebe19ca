/*
 * Contract for a source that raises tag/value messages and runs under a cancellation token.
 */
using System.Threading;

namespace NasuniMonitor
{
    public delegate void OnMessageReceivedDelegate(string tag, string value);
    public interface IEventSource
    {
        event OnMessageReceivedDelegate OnMessageReceived;
        void Run(CancellationToken token);
    }
}
