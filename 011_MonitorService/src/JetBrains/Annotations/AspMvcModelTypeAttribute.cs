namespace JetBrains.Annotations
{
    /// <summary>
    /// ASP.Net MVC attribute. when applied to a parameter of an attribute, indicates that this parameter is an MVC model type. Use this attribute for custom wrappers similar to System.Web.Mvc.Controller.View(String, Object).
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Parameter)]
    public sealed class AspMvcModelTypeAttribute : System.Attribute
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public AspMvcModelTypeAttribute()
        {
        }
    }
}
