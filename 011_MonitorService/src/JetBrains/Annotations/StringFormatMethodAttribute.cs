namespace JetBrains.Annotations
{
    /// <summary>
    /// Indicates that the marked method is assumed to be formatting method, has a parameter that expects string and can be used like String.Format.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Constructor | System.AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public sealed class StringFormatMethodAttribute : System.Attribute
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public StringFormatMethodAttribute(string formatParameterName)
        {
            // Holds the name of the format-string parameter as text; renaming that parameter does
            // not update this value.
            FormatParameterName = formatParameterName;
        }

        /// <summary>
        /// Specifies the name of the parameter 
        /// </summary>
        [UsedImplicitly]
        public string FormatParameterName { get; private set; }
    }
}
