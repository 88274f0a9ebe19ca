namespace JetBrains.Annotations
{
    /// <summary>
    /// ASP.Net MVC attribute. If applied to a parameter, indicates that the parameter is an MVC display template. Use this attribute for custom wrappers similar to System.ComponentModel.DataAnnotations.UIHintAttribute(System.String).
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Parameter)]
    public sealed class AspMvcDisplayTemplateAttribute : System.Attribute
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public AspMvcDisplayTemplateAttribute()
        {
        }
    }
}
