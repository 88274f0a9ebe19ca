/*
 * Wraps a native compound filter that is reached through the _ced handle. The constructor creates
 * one for a storage device type, and ProcessEvent flattens each IActivityEvent into a RAW_EVENT
 * and passes it to the native side. HasEvents and FetchEvent then drain the resulting events back
 * as new instances of Event. ProcessTimeout lets the native side act on elapsed time without new
 * input. All calls share the one handle, which Dispose destroys and then sets to zero.
 */
using NLog;
using System;

namespace MonitorService.Model.Filters
{
    /// <summary>
    /// Handles native compound filter.
    /// </summary>
    /// <typeparam name="Event">Event activity class.</typeparam>
    public class CompoundFilter<Event> : IDisposable
        where Event: IActivityEvent, new()
    {
        #region logger

        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        #endregion

        /// <summary>
        /// Constructor. Creates the native compound filter.
        /// </summary>
        /// <param name="type"></param>
        public CompoundFilter(StorageDeviceType type)
        {
            // The device type is passed to the native side as its enum name in text form.
            _ced = NativeMethods.CreateCompoundFilter(type.ToString());
            // A zero handle becomes a NotImplementedException naming the type, so a constructed
            // instance always holds a live handle until it is disposed.
            if (_ced == IntPtr.Zero)
                throw new NotImplementedException("Can't create compound filter for " + type.ToString());
        }

        /// <summary>
        /// Process event.
        /// </summary>
        /// <param name="evt">Event for process.</param>
        public void ProcessEvent(IActivityEvent evt)
        {
            NativeMethods.RAW_EVENT rawEvent;
            try
            {
                rawEvent = ConvertToRawEvent(evt);
            }
            catch (Exception e)
            {
                Log.Error("Convert to raw event failed. {0}", e.Message);
                // A conversion failure is logged and rethrown with its stack intact, and nothing
                // reaches the native filter.
                throw;
            }

            NativeMethods.ProcessEvent(_ced, rawEvent);
        }

        /// <summary>
        /// Process timeout.
        /// </summary>
        public void ProcessTimeout()
        {
            NativeMethods.ProcessTimeout(_ced);
        }

        /// <summary>
        /// Check the compound filter the has not processes events.
        /// </summary>
        public bool HasEvents { get { return NativeMethods.HasEvents(_ced); } }

        /// <summary>
        /// Fetch event from the compound filter the has not processes events.
        /// </summary>
        /// <returns></returns>
        public IActivityEvent FetchEvent()
        {
            // Reads the next pending native event and converts it; HasEvents tells whether one is
            // waiting.
            var raw = NativeMethods.FetchEvent(_ced);
            return ConvertToEvent(raw);
        }

        /// <summary>
        /// Converts Raw event to structured event.
        /// </summary>
        /// <param name="raw"></param>
        /// <returns></returns>
        private IActivityEvent ConvertToEvent(NativeMethods.RAW_EVENT raw)
        {
            // Activator looks for an Event constructor that takes these fifteen arguments in this
            // order, starting with the timestamp as a UTC DateTime rebuilt from file time. The
            // new() constraint does not guarantee such a constructor exists, so a mismatch fails
            // only at run time. The ACL and _process fields sent in ConvertToRawEvent are not
            // passed back.
            return (IActivityEvent) Activator.CreateInstance(typeof(Event), 
                DateTime.FromFileTimeUtc(raw._timestamp), 
                raw._operation, 
                raw._object_type, 
                raw._host, 
                raw._sid,
                raw._filename,
                raw._new_filename, 
                raw._protocol, 
                raw._unc_path, 
                raw._unc_rename_path, 
                raw._ip, 
                raw._account_name, 
                raw._volume,
                raw._json_view,
                raw._share_name);
        }

        /// <summary>
        /// Converts structured event to Raw event.
        /// </summary>
        /// <param name="evt"></param>
        /// <returns></returns>
        private NativeMethods.RAW_EVENT ConvertToRawEvent(IActivityEvent evt)
        {
            // Timestamps cross as Windows file time and enums as their TSV text. The ACL fields
            // are sent empty, _process carries the client IP, and _json_view holds the event's
            // ToString output.
            return new NativeMethods.RAW_EVENT()
            {
                _timestamp = evt.TimeUtc.ToFileTimeUtc(),
                _operation = evt.Operation.ToTsvString(),
                _object_type = evt.ObjectType.ToTsvString(),
                _host = evt.HostName,
                _sid = evt.UserId,
                _filename = evt.Path,
                _new_filename = evt.RenamePath,
                _protocol = evt.Protocol.ToTsvString(),
                _unc_path = evt.UncPath,
                _unc_rename_path = evt.UncRenamePath,
                _account_name = evt.GetAccountName(),
                _volume = evt.GetNasuniVolumeId(),
                _acl = "",
                _acl_type = "",
                _ip = evt.ClientIp,
                _new_acl = "",
                _json_view = evt.ToString(),
                _process = evt.ClientIp,
                _share_name = evt.Parameters[Settings.PARAM_SHARE_NAME]
            };
        }

        #region IDisposable

        public void Dispose()
        {
            // The zero check makes a second Dispose harmless, because the handle is destroyed only
            // once and then cleared.
            if (_ced != IntPtr.Zero)
            {
                NativeMethods.DestroyCompoundFilter(_ced);
                _ced = IntPtr.Zero;
            }
        }

        #endregion

        #region privats

        /// <summary>
        /// The native handle this instance owns; zero means there is none or it has been destroyed.
        /// </summary>
        private IntPtr _ced = IntPtr.Zero;

        #endregion
    }
}
