/*
 * Declares a selectable item whose event reports the object and its new state.
 */
namespace Configuration.Management.Database.Data
{
    public delegate void SelectionChangedDelegate(object o, bool value);

    public interface ISelectable
    {
        event SelectionChangedDelegate OnSelectionChanged;

        bool IsSelected { get; set; }
    }
}
