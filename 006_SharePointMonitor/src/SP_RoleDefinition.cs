/*
 * Wraps a SharePoint role definition and reads its Id and Name by reflection on each access.
 */
namespace SharePointMonitor
{
    public class SP_RoleDefinition
    {
        private readonly object _role;
        public SP_RoleDefinition(object SPRoleDefinition)
        {
            _role = SPRoleDefinition;
        }
        public int Id { get { return (int)SP_Utils.GetPropValue(_role, "Id"); } }
        public string Name { get { return (string)SP_Utils.GetPropValue(_role, "Name"); } }
    }
}
