/*
 * Wraps a SharePoint list item and reads its Title and DisplayName by reflection each time they
 * are accessed.
 */
namespace SharePointMonitor
{
    public class SP_ListItem
    {
        private readonly object _listItem;
        public SP_ListItem(object SPListItem)
        {
            _listItem = SPListItem;
        }
        public string Title { get { return (string)SP_Utils.GetPropValue(_listItem, "Title"); } }
        public string DisplayName { get { return (string)SP_Utils.GetPropValue(_listItem, "DisplayName"); } }
    }
}
