using System;

namespace MonitorService.Model.Filters
{
    /// <summary>
    /// The filter processes the delete folder sequence of events by removing the folders and children from the history buffer, this saves memory and time.
    /// </summary>
    public class FolderActivityOptimizationFilter : ActivityOptimizationFilter<ActivityOptimizationFilterImpl<FolderActivityOptimizeStrategy>>
    {
        public FolderActivityOptimizationFilter(Operation value, TimeSpan threshold)
            : base(value, threshold, false)
        {
        }
    }
    
    /// <summary>
    /// Strategy for optimizing ObjectType.Folder.
    /// </summary>
    public class FolderActivityOptimizeStrategy : IActivityOptimizeStrategy
    {
        public bool IsAddOperation(IActivityEvent e)
        {
            return e.ObjectType == ObjectType.Folder && e.Operation == Operation.Add;
        }

        public bool IsDeleteOperation(IActivityEvent e)
        {
            return e.ObjectType == ObjectType.Folder && e.Operation == Operation.Delete;
        }

        /// <summary>
        /// Folder events are keyed by the parent folder, so activity inside one folder shares an
        /// entry.
        /// </summary>
        public string GetPath(string upperCasePath)
        {
            return GetParentPath(upperCasePath);
        }

        #region Utility functions

        public static String GetParentPath(string value)
        {
            // Null and empty both yield an empty string.
            if (String.IsNullOrEmpty(value))
                return "";

            // One trailing separator is removed so "A\\B\\" gives "A".
            if (value.EndsWith("/") || value.EndsWith(@"\"))
                value = value.Remove(value.Length - 1);

            var index = value.LastIndexOfAny(new char[] { '\\', '/' });
            // With no separator left the value itself is returned, e.g. "ROOT" gives "ROOT".
            if (index == -1)
                return value;

            return value.Substring(0, index);
        }


        #endregion
    }
}
