/*
 * Wraps a SharePoint group object and reads its ID and Name by reflection on each access.
 */
namespace SharePointMonitor
{
    public class SP_Group
    {
        private readonly object _group;
        public SP_Group(object SPGroup)
        {
            _group = SPGroup;
        }
        public int ID { get { return (int)SP_Utils.GetPropValue(_group, "ID"); } }
        public string Name { get { return (string)SP_Utils.GetPropValue(_group, "Name"); } }
    }
}
