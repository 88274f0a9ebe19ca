/*
 * Pairs a file-system access or audit rule with the kind of change made to it and a rights value.
 */
namespace Configuration.Permissions
{
    using System.Security.AccessControl;

    public struct AccessRuleDiff
    {
        public RuleDiffType Type;

        public FileSystemAccessRule Rule;

        public FileSystemRights NewRights;
    }

    public struct AuditRuleDiff
    {
        public RuleDiffType Type;

        public FileSystemAuditRule Rule;

        public FileSystemRights NewRights;
    }
}
