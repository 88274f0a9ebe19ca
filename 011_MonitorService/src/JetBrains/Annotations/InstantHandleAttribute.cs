namespace JetBrains.Annotations
{
    /// <summary>
    /// Indicates the parameter is an enumerable that should be handled right away, e.g. iterated or assigned to a variable.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Parameter, Inherited = true)]
    public sealed class InstantHandleAttribute : System.Attribute
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public InstantHandleAttribute()
        {
        }
    }
}
