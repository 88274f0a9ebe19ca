/*
 * Defines status severities numbered 0 for ok, 1 for warning and 2 for failure.
 */
namespace Configuration.Management.NativeApi
{
    #region Common Types

    public enum ActivityMonitorStatus
    {
        ActivityMonitorStatus_ok = 0,
        ActivityMonitorStatus_warning,
        ActivityMonitorStatus_failure
    }

    #endregion
}
