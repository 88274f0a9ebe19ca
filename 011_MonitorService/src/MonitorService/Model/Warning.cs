using System;

namespace MonitorService.Model
{
    /// <summary>
    /// A problem the agent reports in its status; equal when message and type are equal, so
    /// lists of warnings can be compared.
    /// </summary>
    [Serializable]
    public class Warning : IEquatable<Warning>
    {
        public string Message { get; set; }
        public WarningType Type { get; set; }

        public bool Equals(Warning other)
        {
            return other != null && Type == other.Type && string.Equals(Message, other.Message);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Warning);
        }

        public override int GetHashCode()
        {
            return ((int)Type * 397) ^ (Message ?? string.Empty).GetHashCode();
        }

        public override string ToString()
        {
            return Type + ": " + Message;
        }
    }
}
