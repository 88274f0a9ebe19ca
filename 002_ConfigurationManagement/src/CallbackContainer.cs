using System;

namespace Configuration.Management
{
    /// <summary>
    /// Completion callback of native callers, as a function pointer (see Agent.MakeCallback).
    /// </summary>
    public delegate void delegateDef(Exception e, object state);

    /// <summary>
    /// Holds a native function pointer handed over by Agent.MakeCallbackObject.
    /// </summary>
    public class CallbackContainer
    {
        public IntPtr Value { get; set; }
    }
}
