/*
 * Cancellation flag backed by a manual-reset event: Cancel sets it, Reset clears it, IsCancelled
 * polls it, and WaitHandle lets threads block until it is set. After Dispose closes the event,
 * every member except Dispose throws ObjectDisposedException.
 */
using System;
using System.Threading;


namespace Dalsanor.Common.Threading
{
    public class CancellationToken : ICancellationToken, IDisposable
    {
        private ManualResetEvent _cancelledEvent = new ManualResetEvent(false);
        
        public WaitHandle WaitHandle
        {
          get
          {
            this.EnsureNotDisposed();
            return (WaitHandle) this._cancelledEvent;
          }
        }

        /// <summary>
        /// determines whether the operation has been cancelled.
        /// </summary>
        public bool IsCancelled
        {
          get
          {
            this.EnsureNotDisposed();
            // A zero timeout checks the state without blocking. The event stays set until Reset,
            // so every later check returns true.
            return this._cancelledEvent.WaitOne(0);
          }
        }

        /// <summary>
        /// signals that the operation is cancelled.
        /// </summary>
        public void Cancel()
        {
          this.EnsureNotDisposed();
          this._cancelledEvent.Set();
        }

        public void Reset()
        {
          this.EnsureNotDisposed();
          this._cancelledEvent.Reset();
        }

        /// <summary>
        /// A second call returns early because the field is already null.
        /// </summary>
        public void Dispose()
        {
            if (this._cancelledEvent == null)
                return;
            this._cancelledEvent.Close();
            this._cancelledEvent = (ManualResetEvent)null;
        }

        private void EnsureNotDisposed()
        {
            if (this._cancelledEvent == null)
                throw new ObjectDisposedException("{0} object is already disposed.".FormatWith((object) this.GetType().Name));
        }
    }
}
