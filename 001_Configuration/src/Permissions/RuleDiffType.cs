/*
 * Kinds of change a rule diff records, each with display text.
 */
namespace Configuration.Permissions
{
    using System.ComponentModel;

    public enum RuleDiffType
    {
        [Description("Removed")]
        Removed = 0,

        [Description("Updated")]
        Updated = 1,

        [Description("Added")]
        Added = 2
    }
}
