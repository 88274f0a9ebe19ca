namespace JetBrains.Annotations
{
    /// <summary>
    /// Indicates that the marked method is assumed to be pure (non side effecting). This annotation is a subset of .NET 4 Code Contracts annotations.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Method, Inherited = true)]
    public sealed class PureAttribute : System.Attribute
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public PureAttribute()
        {
        }
    }
}
