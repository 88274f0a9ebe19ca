/*
 * Lists installation states, and each state carries a display label in its Description attribute.
 */
using System.ComponentModel;

namespace Configuration.Management
{
    public enum InstallState
    {
        [Description("Not installed")]
        NotInstalled,
        /// <summary>
        /// The Unknown state is labelled Connecting, not Unknown, when shown.
        /// </summary>
        [Description("Connecting")]
        Unknown,
        [Description("Installed")]
        Installed,
        [Description("Installing")]
        Installing,
        [Description("Upgrading")]
        Upgrading,
        [Description("Uninstalling")]
        Uninstalling,
        [Description("Outdated")]
        Outdated,
        [Description("Failed")]
        Failed,
    }
}
