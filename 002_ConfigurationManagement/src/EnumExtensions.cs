using System;
using MonitorService.Model.Utils;

namespace Configuration.Management
{
    static class EnumExtensions
    {
        /// <summary>
        /// The Description attribute text of the value, or its name (EnumValue.FindDescriptionFor).
        /// </summary>
        public static string FindDescriptionFor(this Enum value)
        {
            return EnumValue.FindDescriptionFor((object) value);
        }
    }
}
