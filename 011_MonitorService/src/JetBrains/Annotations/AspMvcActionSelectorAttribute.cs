namespace JetBrains.Annotations
{
    /// <summary>
    /// ASP.Net MVC attribute. When applied to a parameter of an attribute, indicates that this parameter is an MVC Action name
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Property | System.AttributeTargets.Parameter)]
    public sealed class AspMvcActionSelectorAttribute : System.Attribute
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public AspMvcActionSelectorAttribute()
        {
        }
    }
}
