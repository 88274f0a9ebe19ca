using System;

namespace MonitorService.Model
{
    /// <summary>
    /// Describes an INI setting (the key-name fields of Settings): what it does and an example value.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class ConfigSettingAttribute : Attribute
    {
        public string Description { get; set; }
        public string Example { get; set; }
    }

    [Flags]
    public enum Hint
    {
        None = 0,
        NoRestart = 1,
        Hidden = 2,
        Encrypted = 4
    }

    /// <summary>
    /// How a setting is handled: applied without restart, hidden from the user, stored encrypted.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class HintAttribute : Attribute
    {
        public HintAttribute(Hint hint)
        {
            Hint = hint;
        }

        public Hint Hint { get; private set; }
    }
}

