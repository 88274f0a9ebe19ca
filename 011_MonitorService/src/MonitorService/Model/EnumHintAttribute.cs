/*
 * Attaches a string hint to enum members through EnumHintAttribute, and GetHint reads it back by
 * reflecting over the enum field whose name matches the value.
 */
using System;

namespace MonitorService.Model
{
    public class EnumHintAttribute : Attribute
    {
        private string stringValue;

        public EnumHintAttribute(string stringValue)
        {
            this.stringValue = stringValue;
        }

        public string StringValue
        {
            get
            {
                return stringValue;
            }
            set
            {
                stringValue = value;
            }
        }
    }

    public static class ExtenstionClass
    {
        public static string GetHint(this Enum value)
        {
            EnumHintAttribute[] hints = value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(EnumHintAttribute), false) as EnumHintAttribute[];
            // A member without the attribute yields null, not an empty string.
            if (hints.Length == 0)
            {
                return null;
            }
            return hints[0].StringValue;
        }
    }
}
