namespace JetBrains.Annotations
{
    /// <summary>
    /// When applied to target attribute, specifies a type that marked attribute affects beforehand. 
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    [BaseTypeRequired(typeof(System.Attribute))]
    public sealed class BaseTypeRequiredAttribute : System.Attribute
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public BaseTypeRequiredAttribute(System.Type baseType)
        {
            // Always a single-element array, one per attribute instance; AllowMultiple lets
            // several required base types be listed.
            BaseTypes = new[] {baseType};
        }

        #region Properties

        public System.Type[] BaseTypes { get; private set; }

        #endregion
    }
}
