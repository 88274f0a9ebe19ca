namespace JetBrains.Annotations
{
    /// <summary>
    /// Indicates that marked element should be localized or not
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.All, AllowMultiple = false, Inherited = true)]
    public sealed class LocalizationRequiredAttribute : System.Attribute
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public LocalizationRequiredAttribute()
            : this(true)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="required">Specifies required value</param>
        public LocalizationRequiredAttribute(bool required)
        {
            // The parameterless constructor passes true, so a bare attribute means localization is
            // required.
            Required = required;
        }

        /// <summary>
        /// True, if element should be localized
        /// </summary>
        [UsedImplicitly]
        public bool Required { get; private set; }

        /// <summary>
        /// Check for equality to specified object
        /// </summary>
        public override bool Equals(object obj)
        {
            var attribute = obj as LocalizationRequiredAttribute;
            // Equal only to another LocalizationRequiredAttribute with the same Required value.
            return attribute != null && attribute.Required == Required;
        }

        /// <summary>
        /// Get hash code
        /// </summary>
        public override int GetHashCode()
        {
            // Not derived from Required, so two attributes that compare equal can still produce
            // different hash codes.
            return base.GetHashCode();
        }
    }
}
