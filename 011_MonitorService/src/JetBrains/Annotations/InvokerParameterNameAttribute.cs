namespace JetBrains.Annotations
{
    /// <summary>
    /// Indicates that the marked parameter holds the name of one of the caller's parameters.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Parameter, AllowMultiple = false, Inherited = true)]
    public sealed class InvokerParameterNameAttribute : System.Attribute
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public InvokerParameterNameAttribute()
        {
        }
    }
}
