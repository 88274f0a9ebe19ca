/*
 * Converts Operation values to and from their description strings through EnumValue; text that
 * matches no description maps back to Operation.Unknown.
 */
using MonitorService.Model.Utils;

namespace MonitorService.Model
{
    public static class OperationExtension
    {
        public static string ToTsvString(this Operation value)
        {
            return EnumValue.FindDescriptionFor(value);
        }

        public static Operation StringToOperation(this string value)
        {
            return EnumValue.GetByDescriptionOrDefault(value,Operation.Unknown);
        }
    }
}
