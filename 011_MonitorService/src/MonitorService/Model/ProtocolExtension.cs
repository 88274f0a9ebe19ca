/*
 * Converts Protocol values to and from their description strings through EnumValue, mapping
 * unmatched text to Protocol.UNKNOWN.
 */
using MonitorService.Model.Utils;

namespace MonitorService.Model
{
    public static class ProtocolExtension
    {
        public static string ToTsvString(this Protocol value)
        {
            return EnumValue.FindDescriptionFor(value);
        }

        public static Protocol StringToProtocol(this string value)
        {
            return EnumValue.GetByDescriptionOrDefault(value, Protocol.UNKNOWN);
        }
    }
}
