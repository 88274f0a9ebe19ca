namespace JetBrains.Annotations
{
    /// <summary>
    /// ASP.Net MVC attribute.
    /// If applied to a parameter, indicates that the parameter is a path to a resource for a partial view.
    /// If applied to a method, the MVC partial view path is determined by the method name according to the following patterns: Action, ActionPartial, Display, DisplayForModel, Editor and EditorForModel.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Method | System.AttributeTargets.Parameter)]
    public sealed class AspMvcPartialViewAttribute : PathReferenceAttribute
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public AspMvcPartialViewAttribute()
        {
        }
    }
}
