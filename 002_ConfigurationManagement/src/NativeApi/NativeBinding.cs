/*
 * Exposes monitored storage devices to native callers through COM, translating between the agent
 * model and marshalled host structures. One AgentManager created in the constructor supplies the
 * agents and their devices, and both host reads and host updates first refresh every agent.
 * GetMonitoredHosts packs the matching devices into an unmanaged host set whose address is written
 * to caller memory, and the caller later passes that address to DestroyMonitoredHosts to release
 * it. SetMonitoredHost reads a configuration structure from caller memory, switches each matching
 * device on or off and then pushes its settings, waiting for each update. Methods ending in 32 or
 * 64 take pointers as integers and forward to the IntPtr versions, and results are integer status
 * codes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

using MonitorService.Model;

using Dalsanor.Common;
using Dalsanor.Common.Threading;
using IO = System.IO;


namespace Configuration.Management.NativeApi
{
    /// <summary>
    /// Used by native code (most likely DLL written in C++)
    /// </summary>
    [ComVisible( true )]
    [ClassInterface( ClassInterfaceType.AutoDual )]
    public class NativeBinding
    {
        /// <summary>
        /// If the AgentManager constructor throws, _agentManager stays null and later public calls
        /// fail inside their own catch blocks, returning ACTIVITY_INTERNAL_ERROR.
        /// </summary>
        public NativeBinding()
        {
            try
            {
                this._agentManager = new AgentManager( true );
                this.Refresh();
            }
            catch ( System.Exception x )
            {
                // This isn't a good way of noticing the errors, but it will be more useful 
                // at this early stage of development than just having it fail.
                Console.WriteLine( x.Message );
            }
        }

        /// <summary>
        /// Native function pointer installed by SetLogger; until one is set, Log discards its
        /// messages. It is static, so all instances share one logger.
        /// </summary>
        private static Logger _logger;
        public static void Log( string fmt, params object[] data )
        {
            
            // The message is formatted even when no logger is set, then sent with an M: prefix.
            var s = string.Format( fmt, data );
            if ( _logger != null )
                _logger( string.Format( "M: {0}", s ) );
        }

        /// <summary>
        /// Single-bit flags of the operations mask shared with native code, one per Record property
        /// of a device; the int constants below are the status codes the public methods return.
        /// </summary>
        private const uint ACTIVITY_OPERATION_FILE_READ = 0x00000001;
        private const uint ACTIVITY_OPERATION_FILE_UPDATE = 0x00000002;
        private const uint ACTIVITY_OPERATION_FILE_ADD = 0x00000004;
        private const uint ACTIVITY_OPERATION_FILE_RENAME = 0x00000008;
        private const uint ACTIVITY_OPERATION_FILE_DELETE = 0x00000010;
        private const uint ACTIVITY_OPERATION_FILE_PERMISSION = 0x00000020;
        private const uint ACTIVITY_OPERATION_DIRECTORY_ADD = 0x00000040;
        private const uint ACTIVITY_OPERATION_DIRECTORY_RENAME = 0x00000080;
        private const uint ACTIVITY_OPERATION_DIRECTORY_DELETE = 0x00000100;
        private const uint ACTIVITY_OPERATION_DIRECTORY_PERMISSION = 0x00000200;
        private const int ACTIVITY_INTERNAL_ERROR = 1;
        private const int ACTIVITY_INVALID_PARAMETER = 2;
        private const int ACTIVITY_HOST_NOT_FOUND = 3;
        private const int ACTIVITY_SUCCESS = 0;

        private readonly AgentManager _agentManager;

        /// <summary>
        /// Returns ACTIVITY_SUCCESS even when the 30-second wait ends before all agents have
        /// answered, since the wait's result is ignored; only an exception gives
        /// ACTIVITY_INTERNAL_ERROR.
        /// </summary>
        public int Refresh()
        {
            try
            {
                // The latch counts one signal per agent, so each RefreshAsync callback must fire
                // exactly once for WaitOne to finish early. It is not disposed: a callback may
                // signal it after the wait has timed out.
                var o = new CountdownLatch( this._agentManager.Agents.Count );
                foreach ( var a in this._agentManager.Agents )
                {
                    a.RefreshAsync( true, ( e, o1 ) => o.Signal() );
                }

                o.WaitOne( TimeSpan.FromSeconds( 30 ) );
            }
            catch ( System.Exception ex )
            {
                Log( "Refresh failed. {0}", ex );
                return ACTIVITY_INTERNAL_ERROR;
            }

            return ACTIVITY_SUCCESS;
        }

        /// <summary>
        /// The 64-bit argument is cast to a 32-bit integer, keeping its low 32 bits as the pointer
        /// of a 32-bit caller.
        /// </summary>
        public void DestroyMonitoredHosts32( UInt64 pData )
        {
            this.DestroyMonitoredHosts( new IntPtr( (Int32) pData ) );
        }

        public void DestroyMonitoredHosts64( UInt64 pData )
        {
            this.DestroyMonitoredHosts( new IntPtr( (Int64) pData ) );
        }

        /// <summary>
        /// An empty hostName selects every device of every agent, otherwise only devices whose Host
        /// matches without regard to case. pdata must point to 8 bytes of caller memory that
        /// receive the address of a newly allocated host set, which the caller then owns.
        /// </summary>
        public int GetMonitoredHosts( string hostName, IntPtr pdata )
        {
            try
            {
                int r = this.Refresh();
                if ( r != ACTIVITY_SUCCESS )
                    return r;

                var devs =
                    GetDevices()
                        .Where( o => hostName.Length == 0 || o.Device.Host.EqualsNoCase( hostName ) )
                        .ToList();

                // No match returns ACTIVITY_HOST_NOT_FOUND before any memory is allocated.
                if ( devs.Count == 0 )
                    return ACTIVITY_HOST_NOT_FOUND;

                var hostSet = new ActivityMonitorHostSet();
                // Sized for devs.Count entries, which are filled by index below in the order of
                // the device list.
                ActivityMonitorHostSet.Allocate( ref hostSet, (UInt32) devs.Count );
                try
                {
                    for ( int i = 0; i < devs.Count; ++i )
                    {
                        var d = devs[i].Device;
                        var a = devs[i].Agent;
                        var h = new ActivityMonitorHost();

                        // An agent without status, or without counters for this device's section,
                        // reports DateTime.MinValue as the last event time.
                        var counters = a.Status?.GetCountersForHostName( d.Name.SectionName );
                        ActivityMonitorHost.SetEventRecevedTime( ref h, counters != null ? counters.LastUpdateUtc : DateTime.MinValue );
                        ActivityMonitorHost.SetHostName( ref h, d.Host );
                        ActivityMonitorHost.SetMessage( ref h, a.ErrorMessage );
                        ActivityMonitorHost.SetPlatform( ref h, this.ActivityMonitorPlatformFromDeviceType( d.DeviceType ) );
                        // The status is always ok here; an agent error travels only as the message
                        // text set above.
                        ActivityMonitorHost.SetStatus( ref h, ActivityMonitorStatus.ActivityMonitorStatus_ok );

                        var cs = new ActivityMonitorHostConfig();
                        cs.state = d.IsEnabled
                            ? HostMonitorState.HostMonitorState_Enabled
                            : HostMonitorState.HostMonitorState_Disabled;

                        // A device recording only reads and deletes gives 0x01 | 0x10 = 0x11.
                        cs.operationsMask = GetOperationsMask( d );
                        ActivityMonitorHostConfig.SetAccountsExclusion( ref cs, d.ExcludeSIDs );
                        ActivityMonitorHostConfig.SetComment( ref cs, d.Comment );
                        ActivityMonitorHostConfig.SetPathsExclusion( ref cs, d.ExcludePaths );
                        ActivityMonitorHostConfig.SetPathsInclusion( ref cs, d.IncludePaths );
                        ActivityMonitorHostConfig.SetSyslogUri( ref cs, d.SyslogUri );

                        // PublicProperties supplies the extra options as one flat array of
                        // alternating names and values.
                        ActivityMonitorHostConfig.SetExtraOptions( ref cs, PublicProperties.GetExtraOptions( d ) );

                        ActivityMonitorHost.SetConfig( ref h, cs );
                        ActivityMonitorHostSet.SetActivityMonitorHost(
                            ref hostSet,
                            i,
                            h );
                    }

                    // The set itself gets its own HGlobal block, and its address is always written
                    // to the caller's slot as 64 bits, even for a 32-bit caller.
                    IntPtr pHostSet = Marshal.AllocHGlobal( Marshal.SizeOf( typeof( ActivityMonitorHostSet ) ) );
                    try
                    {
                        Marshal.StructureToPtr( hostSet, pHostSet, false );
                        Marshal.WriteInt64( new IntPtr( (long) pdata ), pHostSet.ToInt64() );
                    }
                    catch
                    {
                        // The block is freed only on failure; after a successful write it belongs
                        // to the caller until DestroyMonitoredHosts.
                        Marshal.FreeHGlobal( pHostSet );
                        throw;
                    }
                }
                catch
                {
                    // Any failure while filling or publishing the set frees the memory held by its
                    // entries before the error is logged and reported as ACTIVITY_INTERNAL_ERROR.
                    ActivityMonitorHostSet.Clear( ref hostSet );
                    throw;
                }
            }
            catch ( System.Exception ex )
            {
                Log( "GetMonitoredHosts failed. {0}", ex );
                return ACTIVITY_INTERNAL_ERROR;
            }

            return ACTIVITY_SUCCESS;
        }

        /// <summary>
        /// The unsigned 32-bit address is reinterpreted as a signed 32-bit value to build the
        /// IntPtr.
        /// </summary>
        public int GetMonitoredHosts32( string hostName, UInt32 pdata )
        {
            return this.GetMonitoredHosts( hostName, new IntPtr( (Int32) pdata ) );
        }

        public int GetMonitoredHosts64( string hostName, UInt64 pdata )
        {
            return this.GetMonitoredHosts( hostName, new IntPtr( (Int64) pdata ) );
        }

        /// <summary>
        /// pdata must be a native function pointer matching the Logger delegate; it replaces any
        /// earlier logger for all instances.
        /// </summary>
        public void SetLogger( IntPtr pdata )
        {
            _logger = (Logger) Marshal.GetDelegateForFunctionPointer( pdata, typeof( Logger ) );
            Log( "Logger provided {0}", pdata );
        }

        public void SetLogger32( UInt64 pdata )
        {
            this.SetLogger( new IntPtr( (long) pdata ) );
        }

        public void SetLogger64( UInt64 pdata )
        {
            this.SetLogger( new IntPtr( (long) pdata ) );
        }

        /// <summary>
        /// hostName is first matched against each device's FullName and only if none match against
        /// Host, so a bare host name can select every device on that host.
        /// </summary>
        public int SetMonitoredHost( string hostName, IntPtr pdata )
        {
            try
            {
                int r = this.Refresh();
                if ( r != ACTIVITY_SUCCESS )
                    return r;

                r = ACTIVITY_SUCCESS;

                Log( "Set monitor host {0}, {1}", hostName, pdata );

                IntPtr pConfig = new IntPtr( (long) pdata );
                // The configuration is copied out of caller memory once, and the callbacks below
                // read this copy, not the caller's structure.
                var config = (ActivityMonitorHostConfig) Marshal.PtrToStructure( pConfig, typeof( ActivityMonitorHostConfig ) );

                var devs =
                    GetDevices()
                        .Where( o => o.Device.FullName.EqualsNoCase( hostName ) )
                        .ToList();

                if ( devs.Count == 0 )
                    devs =
                        GetDevices()
                            .Where( o => o.Device.Host.EqualsNoCase( hostName ) )
                            .ToList();

                if ( devs.Count == 0 )
                    return ACTIVITY_HOST_NOT_FOUND;

                Log( "Found {0} devices with name {1}", devs.Count, hostName );

                // Devices are handled one after another; a timeout on one sets
                // ACTIVITY_INTERNAL_ERROR, but the remaining devices are still processed.
                foreach ( var di in devs )
                {
                    var a = di.Agent;
                    var d = di.Device;
                    using ( var evt = new System.Threading.ManualResetEvent( false ) )
                    {
                        // The settings are applied only in the EnableDeviceAsync callback, so a
                        // device is switched first and updated afterwards; the event is set only
                        // when UpdateDeviceAsync calls back.
                        a.EnableDeviceAsync( di.Device, config.state == HostMonitorState.HostMonitorState_Enabled,
                            ( e, o ) =>
                            {
                                Log( "Device {0} state changed to {1}", di.Device.Name, config.state );
                                d.IsEnabled = ( config.state == HostMonitorState.HostMonitorState_Enabled );
                                d.ExcludeSIDs = ActivityMonitorHostConfig.GetAccountsExclusion( ref config );
                                d.ExcludePaths = ActivityMonitorHostConfig.GetPathsExclusion( ref config );
                                d.IncludePaths = ActivityMonitorHostConfig.GetPathsInclusion( ref config );
                                d.SyslogUri = ActivityMonitorHostConfig.GetSyslogUri( ref config );
                                d.Comment = ActivityMonitorHostConfig.GetComment( ref config );

                                // Each flag is decoded from its own bit, so a mask of 0x11 turns
                                // on RecordReads and RecordDeletes and turns off the other eight
                                // flags.
                                d.RecordCreates = ( config.operationsMask & ACTIVITY_OPERATION_FILE_ADD ) == ACTIVITY_OPERATION_FILE_ADD;
                                d.RecordDeletes = ( config.operationsMask & ACTIVITY_OPERATION_FILE_DELETE ) == ACTIVITY_OPERATION_FILE_DELETE;
                                d.RecordDirCreates = ( config.operationsMask & ACTIVITY_OPERATION_DIRECTORY_ADD ) == ACTIVITY_OPERATION_DIRECTORY_ADD;
                                d.RecordDirDeletes = ( config.operationsMask & ACTIVITY_OPERATION_DIRECTORY_DELETE ) == ACTIVITY_OPERATION_DIRECTORY_DELETE;
                                d.RecordDirPermissionChanges = ( config.operationsMask & ACTIVITY_OPERATION_DIRECTORY_PERMISSION ) == ACTIVITY_OPERATION_DIRECTORY_PERMISSION;
                                d.RecordDirRenames = ( config.operationsMask & ACTIVITY_OPERATION_DIRECTORY_RENAME ) == ACTIVITY_OPERATION_DIRECTORY_RENAME;
                                d.RecordPermissionChanges = ( config.operationsMask & ACTIVITY_OPERATION_FILE_PERMISSION ) == ACTIVITY_OPERATION_FILE_PERMISSION;
                                d.RecordReads = ( config.operationsMask & ACTIVITY_OPERATION_FILE_READ ) == ACTIVITY_OPERATION_FILE_READ;
                                d.RecordRenames = ( config.operationsMask & ACTIVITY_OPERATION_FILE_RENAME ) == ACTIVITY_OPERATION_FILE_RENAME;
                                d.RecordUpdates = ( config.operationsMask & ACTIVITY_OPERATION_FILE_UPDATE ) == ACTIVITY_OPERATION_FILE_UPDATE;

                                // If this throws, UpdateDeviceAsync is never requested and the
                                // event is never set, so the wait below times out and the device
                                // counts as failed.
                                PublicProperties.SetExtraOptions( d, ActivityMonitorHostConfig.GetExtraOptions( ref config ) );


                                Log( "Invoke device {0} update", di.Device.Name );
                                a.UpdateDeviceAsync( d, ( e1, o1 ) =>
                                {
                                    try
                                    {
                                        evt.Set();
                                    }
                                    catch ( ObjectDisposedException )
                                    {
                                        // The wait already timed out and released the event.
                                    }
                                } );
                            } );

                        Log( "Wait till device updated {0} update", di.Device.Name );
                        // The five seconds cover both the enable and the update of this device.
                        if ( !evt.WaitOne( 5000 ) )
                        {
                            Log( "Failed to update {0}", di.Device.Name );
                            r = ACTIVITY_INTERNAL_ERROR;
                        }
                        else
                            Log( "Device updated {0} update", di.Device.Name );

                    }
                }

                // r stays ACTIVITY_SUCCESS only if every device finished within its wait.
                return r;
            }
            catch ( System.Exception ex )
            {
                Log( "SetMonitoredHost failed. {0}", ex );
                return ACTIVITY_INTERNAL_ERROR;
            }
        }

        public int SetMonitoredHost32( string hostName, UInt32 pdata )
        {
            return this.SetMonitoredHost( hostName, new IntPtr( (Int32) pdata ) );
        }

        public int SetMonitoredHost64( string hostName, UInt64 pdata )
        {
            return this.SetMonitoredHost( hostName, new IntPtr( (Int64) pdata ) );
        }

        private class DeviceInfo
        {
            internal StorageDevice Device { get; set; }
            internal Agent Agent { get; set; }
        }

        /// <summary>
        /// Builds the mask that SetMonitoredHost decodes, one bit per Record property; an all-false
        /// device gives 0.
        /// </summary>
        private static uint GetOperationsMask( StorageDevice device )
        {
            uint opearations = 0;
            if ( device.RecordReads )
                opearations |= ACTIVITY_OPERATION_FILE_READ;
            if ( device.RecordUpdates )
                opearations |= ACTIVITY_OPERATION_FILE_UPDATE;
            if ( device.RecordCreates )
                opearations |= ACTIVITY_OPERATION_FILE_ADD;
            if ( device.RecordRenames )
                opearations |= ACTIVITY_OPERATION_FILE_RENAME;
            if ( device.RecordDeletes )
                opearations |= ACTIVITY_OPERATION_FILE_DELETE;
            if ( device.RecordPermissionChanges )
                opearations |= ACTIVITY_OPERATION_FILE_PERMISSION;
            if ( device.RecordDirCreates )
                opearations |= ACTIVITY_OPERATION_DIRECTORY_ADD;
            if ( device.RecordDirRenames )
                opearations |= ACTIVITY_OPERATION_DIRECTORY_RENAME;
            if ( device.RecordDirDeletes )
                opearations |= ACTIVITY_OPERATION_DIRECTORY_DELETE;
            if ( device.RecordDirPermissionChanges )
                opearations |= ACTIVITY_OPERATION_DIRECTORY_PERMISSION;
            return opearations;
        }

        /// <summary>
        /// Windows, Generic, Unknown and any unlisted type all map to the invalid platform.
        /// </summary>
        private ActivityMonitorPlatform ActivityMonitorPlatformFromDeviceType( StorageDeviceType value )
        {
            switch ( value )
            {
                case StorageDeviceType.Windows:

                case StorageDeviceType.Generic:

                case StorageDeviceType.Unknown:
                    return ActivityMonitorPlatform.ActivityMonitorPlatform_Invalid;

                case StorageDeviceType.NetApp:
                    return ActivityMonitorPlatform.ActivityMonitorPlatform_NetApp;

                case StorageDeviceType.Celerra:
                    return ActivityMonitorPlatform.ActivityMonitorPlatform_EmcCelerra;

                case StorageDeviceType.Isilon:
                    return ActivityMonitorPlatform.ActivityMonitorPlatform_EmcIsilon;

                case StorageDeviceType.Hitachi:
                    return ActivityMonitorPlatform.ActivityMonitorPlatform_Hitachi;

                case StorageDeviceType.SharePoint:
                    return ActivityMonitorPlatform.ActivityMonitorPlatform_SharePoint;

                case StorageDeviceType.Unity:
                    return ActivityMonitorPlatform.ActivityMonitorPlatform_EmcUnity;

                case StorageDeviceType.Nasuni:
                    return ActivityMonitorPlatform.ActivityMonitorPlatform_Nasuni;
                default:
                    return ActivityMonitorPlatform.ActivityMonitorPlatform_Invalid;
            }
        }


        /// <summary>
        /// Releases the contents of the set at data and the block holding the set itself.
        /// </summary>
        private void DestroyMonitoredHosts( IntPtr data )
        {
            // The set is read back from unmanaged memory so the memory held by its entries can be
            // freed before the block allocated by GetMonitoredHosts itself; the address must not
            // be used afterwards.
            var v = (ActivityMonitorHostSet) Marshal.PtrToStructure( data, typeof( ActivityMonitorHostSet ) );
            ActivityMonitorHostSet.Clear( ref v );
            Marshal.FreeHGlobal( data );
        }

        /// <summary>
        /// Flattens all agents into one list in agent order, pairing each device with its agent for
        /// status lookups and updates.
        /// </summary>
        private List<DeviceInfo> GetDevices()
        {
            var l = new List<DeviceInfo>();
            foreach ( var a in this._agentManager.Agents )
                foreach ( var d in a.Devices )
                    l.Add( new DeviceInfo { Agent = a, Device = d } );

            return l;
        }

        /// <summary>
        /// Zero selects Info tracing and any other value Trace; the result of SetTraceLevelAsync is
        /// discarded, so only exceptions thrown by the call itself give ACTIVITY_INTERNAL_ERROR.
        /// </summary>
        private int SetDebug( Int32 value )
        {
            try
            {
                if ( value == 0 )
                    this._agentManager.SetTraceLevelAsync(
                        ServiceTraceLevel.Info );
                else
                    this._agentManager.SetTraceLevelAsync(
                        ServiceTraceLevel.Trace );

            }
            catch ( System.Exception ex )
            {
                Log( "SetDebug failed. {0}", ex );
                return ACTIVITY_INTERNAL_ERROR;
            }

            return ACTIVITY_SUCCESS;
        }

        private int SetDebug32( Int32 value )
        {
            return this.SetDebug( value );
        }

        private int SetDebug64( Int32 value )
        {
            return this.SetDebug( value );
        }
    }
}
