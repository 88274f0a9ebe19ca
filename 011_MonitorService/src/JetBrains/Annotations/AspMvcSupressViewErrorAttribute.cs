namespace JetBrains.Annotations
{
    /// <summary>
    /// ASP.Net MVC attribute. Allows disabling inspections for MVC views within a class or a method.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Class | System.AttributeTargets.Method)]
    public sealed class AspMvcSupressViewErrorAttribute : System.Attribute
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public AspMvcSupressViewErrorAttribute()
        {
        }
    }
}
