namespace MonitorService.Model
{
    /// <summary>
    /// Extensible event attributes specific for particular vendor
    /// </summary>
    public class ExtendedEventAttributes
    {
        /// <summary>
        /// Key names for ActivityEvent.Parameters; that dictionary ignores case when looking them
        /// up.
        /// </summary>
        public const string ZONE_NAME = "ZoneName";
        public const string NASUNI_VOLUME = "volume";
        public const string ACCOUNT_NAME = "username";
    }
}
