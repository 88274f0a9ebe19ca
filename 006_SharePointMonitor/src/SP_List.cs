/*
 * Reads the Title of a late-bound SharePoint list object through reflection.
 */
namespace SharePointMonitor
{
    public class SP_List
    {
        object _list;

        public SP_List(object SPList)
        {
            _list = SPList;
        }

        public string Title
        {
            get { return (string)SP_Utils.GetPropValue(_list, "Title"); }
        }
    }
}
