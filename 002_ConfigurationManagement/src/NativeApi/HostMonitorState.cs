namespace Configuration.Management.NativeApi
{
    /// <summary>
    /// Values are fixed to match the native API.
    /// </summary>
    public enum HostMonitorState
    {
        HostMonitorState_Disabled = 0,  //!< No active monitor found on host.
        HostMonitorState_Enabled = 1   //!< At least one active monitor found on host.
    }
}
