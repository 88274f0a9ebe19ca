namespace JetBrains.Annotations
{
    /// <summary>
    /// Marks a publicly available API that is treated as used even when no usage is found.
    /// </summary>
    [MeansImplicitUse]
    public sealed class PublicAPIAttribute : System.Attribute
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public PublicAPIAttribute()
        {
        }

        /// <summary>
        /// The comment argument is accepted and not stored.
        /// </summary>
        public PublicAPIAttribute(string comment)
        {
        }
    }
}
