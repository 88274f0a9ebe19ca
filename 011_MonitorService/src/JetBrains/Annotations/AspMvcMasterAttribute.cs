namespace JetBrains.Annotations
{
    /// <summary>
    /// ASP.Net MVC attribute. Indicates that a parameter is a MVC Master. Use this attribute for custom wrappers similar to System.Web.Mvc.Controller.View(String, String)
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Parameter)]
    public sealed class AspMvcMasterAttribute : System.Attribute
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public AspMvcMasterAttribute()
        {
        }
    }
}
