/*
 * Enumerations for audit events, audit masks, audit item types, permissions, event sources and
 * locations, with an attribute that tags every audit event type as either a regular event or a
 * permission event. The attribute may be placed only on fields, and here it sits on enum members.
 * It holds one IsRegularOrPermission value, fixed when the attribute is built. The mask and
 * permission enums are bit sets whose named single-bit members combine by OR. The event, item,
 * source and location enums are plain numbered values, several with gaps in their numbering.
 */
using System;

namespace MonitorService.Model.SharePointTypes
{
    /// <summary>
    /// Regular is numbered zero, so default(IsRegularOrPermission) is Regular.
    /// </summary>
    public enum IsRegularOrPermission
    {
        Regular,
        Permission
    }

    /// <summary>
    /// Sorts an SPAuditEventType member into regular or permission events.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class IsRegularOrPermissionAttribute : Attribute
    {
        /// <summary>
        /// Stores the classification given where the attribute is used, for example Permission on
        /// SecGroupCreate.
        /// </summary>
        public IsRegularOrPermissionAttribute(IsRegularOrPermission value)
        {
            Value = value;
        }

        /// <summary>
        /// Only the constructor sets this, so an attribute instance's classification stays fixed
        /// once built.
        /// </summary>
        public IsRegularOrPermission Value { get; private set; }
    }

    /// <summary>
    /// default(SPAuditEventSource) is SharePoint, because SharePoint is the zero member.
    /// </summary>
    public enum SPAuditEventSource
    {
        SharePoint = 0,
        ObjectModel = 1
    }

    /// <summary>
    /// The audit flags of a site, as named in the NewAuditMask of an AuditMaskChange event.
    /// </summary>
    public enum SPAuditMaskType : uint
    {
        /// <summary>
        /// Members combine by bitwise OR; for example, CheckOut | Delete gives 0x1 | 0x8 = 0x9.
        /// </summary>
        None = 0,
        CheckOut = 0x1,
        CheckIn = 0x2,
        View = 0x4,
        Delete = 0x8,
        Update = 0x10,
        ProfileChange = 0x20,
        ChildDelete = 0x40,
        SchemaChange = 0x80,
        SecurityChange = 0x100,
        Undelete = 0x200,
        Workflow = 0x400,
        Copy = 0x800,
        Move = 0x1000,
        Search = 0x2000,
        /// <summary>
        /// All sets all 32 bits, so it also covers bits that no member names, such as 0x4000 and
        /// above.
        /// </summary>
        All = 0xFFFFFFFF
    }

    /// <summary>
    /// No member has the value 2, so casting 2 to this enum gives an unnamed value.
    /// </summary>
    public enum SPAuditItemType
    {
        Document = 1,
        ListItem = 3,
        List = 4,
        Folder = 5,
        Web = 6,
        Site = 7
    }

    /// <summary>
    /// Bits combine by OR; for example, ViewListItems | OpenItems gives 0x1 | 0x20 = 0x21.
    /// </summary>
    public enum SPBasePermissions : ulong
    {
        EmptyMask = 0x0,
        ViewListItems = 0x1,
        AddListItems = 0x2,
        EditListItems = 0x4,
        DeleteListItems = 0x8,
        ApproveItems = 0x10,
        OpenItems = 0x20,
        ViewVersions = 0x40,
        DeleteVersions = 0x80,
        CancelCheckout = 0x100,
        ManagePersonalViews = 0x200,
        ManageLists = 0x800,
        ViewFormPages = 0x1000,
        AnonymousSearchAccessList = 0x2000,
        Open = 0x00010000,
        ViewPages = 0x00020000,
        AddAndCustomizePages = 0x00040000,
        ApplyThemeAndBorder = 0x00080000,
        ApplyStyleSheets = 0x00100000,
        ViewUsageData = 0x00200000,
        CreateSSCSite = 0x00400000,
        ManageSubwebs = 0x00800000,
        CreateGroups = 0x01000000,
        ManagePermissions = 0x02000000,
        BrowseDirectories = 0x04000000,
        BrowseUserInfo = 0x08000000,
        AddDelPrivateWebParts = 0x10000000,
        UpdatePersonalWebParts = 0x20000000,
        ManageWeb = 0x40000000,
        AnonymousSearchAccessWebLists = 0x80000000,
        /// <summary>
        /// From here on the values need more than 32 bits: UseClientIntegration is bit 36
        /// (0x1000000000), which needs the ulong backing type.
        /// </summary>
        UseClientIntegration = 0x1000000000,
        UseRemoteAPIs = 0x2000000000,
        ManageAlerts = 0x4000000000,
        CreateAlerts = 0x8000000000,
        EditMyUserInfo = 0x10000000000,
        EnumeratePermissions = 0x4000000000000000,
        /// <summary>
        /// FullMask sets bits 0 through 62 and leaves bit 63 clear, so it contains
        /// EnumeratePermissions (bit 62) and every other member.
        /// </summary>
        FullMask = 0x7fffffffffffffff
    }

    /// <summary>
    /// The numbers are not contiguous: 9, 18 to 29, 41 to 49 and 53 to 99 have no member. Casting
    /// such a number yields a value with no IsRegularOrPermission attribute to read.
    /// </summary>
    public enum SPAuditEventType
    {
        [IsRegularOrPermission(IsRegularOrPermission.Regular)]
        CheckOut = 1,
        [IsRegularOrPermission(IsRegularOrPermission.Regular)]
        CheckIn = 2,
        [IsRegularOrPermission(IsRegularOrPermission.Regular)]
        View = 3,
        [IsRegularOrPermission(IsRegularOrPermission.Regular)]
        Delete = 4, 
        [IsRegularOrPermission(IsRegularOrPermission.Regular)]
        Update = 5,
        [IsRegularOrPermission(IsRegularOrPermission.Regular)]
        ProfileChange = 6,
        [IsRegularOrPermission(IsRegularOrPermission.Regular)]
        ChildDelete = 7,
        [IsRegularOrPermission(IsRegularOrPermission.Regular)]
        SchemaChange = 8,
        [IsRegularOrPermission(IsRegularOrPermission.Regular)]
        Undelete = 10,
        [IsRegularOrPermission(IsRegularOrPermission.Regular)]
        Workflow = 11,
        [IsRegularOrPermission(IsRegularOrPermission.Regular)]
        Copy = 12,
        [IsRegularOrPermission(IsRegularOrPermission.Regular)]
        Move = 13,
        [IsRegularOrPermission(IsRegularOrPermission.Regular)]
        AuditMaskChange = 14,
        [IsRegularOrPermission(IsRegularOrPermission.Regular)]
        Search = 15,
        [IsRegularOrPermission(IsRegularOrPermission.Regular)]
        ChildMove = 16,
        [IsRegularOrPermission(IsRegularOrPermission.Regular)]
        FileFragmentWrite = 17,
        /// <summary>
        /// Members 30 through 52 are tagged Permission, and every other member is tagged Regular.
        /// </summary>
        [IsRegularOrPermission(IsRegularOrPermission.Permission)]
        SecGroupCreate = 30,
        [IsRegularOrPermission(IsRegularOrPermission.Permission)]
        SecGroupDelete = 31,
        [IsRegularOrPermission(IsRegularOrPermission.Permission)]
        SecGroupMemberAdd = 32,
        [IsRegularOrPermission(IsRegularOrPermission.Permission)]
        SecGroupMemberDel = 33,
        [IsRegularOrPermission(IsRegularOrPermission.Permission)]
        SecRoleDefCreate = 34,
        [IsRegularOrPermission(IsRegularOrPermission.Permission)]
        SecRoleDefDelete = 35,
        [IsRegularOrPermission(IsRegularOrPermission.Permission)]
        SecRoleDefModify = 36,
        [IsRegularOrPermission(IsRegularOrPermission.Permission)]
        SecRoleDefBreakInherit = 37,
        [IsRegularOrPermission(IsRegularOrPermission.Permission)]
        SecRoleBindUpdate = 38,
        [IsRegularOrPermission(IsRegularOrPermission.Permission)]
        SecRoleBindInherit = 39,
        [IsRegularOrPermission(IsRegularOrPermission.Permission)]
        SecRoleBindBreakInherit = 40,
        [IsRegularOrPermission(IsRegularOrPermission.Permission)]
        EventsDeleted = 50,
        [IsRegularOrPermission(IsRegularOrPermission.Permission)]
        AppPermissionGrant = 51,
        [IsRegularOrPermission(IsRegularOrPermission.Permission)]
        AppPermissionDelete = 52,
        /// <summary>
        /// Custom is tagged Regular, even though it comes after the block of permission events.
        /// </summary>
        [IsRegularOrPermission(IsRegularOrPermission.Regular)]
        Custom = 100,
        /// <summary>
        /// Events with their own event data (a location, a new name, search rows, a search
        /// query) that no server value above carries; they come after Custom.
        /// </summary>
        [IsRegularOrPermission(IsRegularOrPermission.Regular)]
        ItemDelete = 101,
        [IsRegularOrPermission(IsRegularOrPermission.Regular)]
        ItemMove = 102,
        [IsRegularOrPermission(IsRegularOrPermission.Regular)]
        ItemVersionDelete = 103,
        [IsRegularOrPermission(IsRegularOrPermission.Regular)]
        SearchQueryPerformed = 104,
        [IsRegularOrPermission(IsRegularOrPermission.Regular)]
        SecureObject = 105
    }

    public enum SPAuditLocationType
    {
        /// <summary>
        /// Invalid is -1, so default(SPAuditLocationType) is Url rather than Invalid.
        /// </summary>
        Invalid = -1,
        Url = 0,
        ClientLocation = 1
    }
}
