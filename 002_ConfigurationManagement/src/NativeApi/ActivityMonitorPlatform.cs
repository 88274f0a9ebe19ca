/*
 * Numbers the supported storage and collaboration platforms.
 */
namespace Configuration.Management.NativeApi
{
    public enum ActivityMonitorPlatform
    {
        /// <summary>
        /// Every value is set explicitly, with -1 marking an invalid platform, so code that passes
        /// these values as integers depends on the numbers staying the same.
        /// </summary>
        ActivityMonitorPlatform_Invalid = -1,
        ActivityMonitorPlatform_NetApp = 0, //!< Netapp 7/8/9
        ActivityMonitorPlatform_EmcCelerra = 1, //!< Celerra
        ActivityMonitorPlatform_EmcIsilon = 2, //! Isilon
        ActivityMonitorPlatform_EmcUnity = 3, //! Unity
        ActivityMonitorPlatform_Hitachi = 4, //! HNAS
        ActivityMonitorPlatform_SharePoint = 5, //! SharePoint
        ActivityMonitorPlatform_Nasuni = 6 //! Nasuni
    }
}
