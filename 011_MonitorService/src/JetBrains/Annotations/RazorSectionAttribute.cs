namespace JetBrains.Annotations
{
    /// <summary>
    /// Razor attribute. Indicates that the marked parameter or method is a Razor section. Use this attribute for custom wrappers similar to System.Web.WebPages.WebPageBase.RenderSection(String).
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Method | System.AttributeTargets.Parameter, Inherited = true)]
    public sealed class RazorSectionAttribute : System.Attribute
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public RazorSectionAttribute()
        {
        }
    }
}
