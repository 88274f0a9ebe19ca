using System.Reflection;
using System.Windows.Forms;
using IBM.Selnetec.BaseForms;

namespace Installer.Tests
{
    /// <summary>Reaches a page's controls the way a user does: by its (non-public) control fields.</summary>
    internal static class Forms
    {
        public static T Control<T>(Form page, string name) where T : Control
        {
            for (System.Type type = page.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
                if (field != null)
                    return (T)field.GetValue(page);
            }
            throw new System.ArgumentException(name);
        }

        /// <summary>Clicks Next and returns the page's result: Yes goes on, None stays on the page.</summary>
        public static DialogResult Next(FormRoot page)
        {
            Control<Button>(page, "buttonNext").PerformClick();
            return page.DialogResult;
        }
    }
}
