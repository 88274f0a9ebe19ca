using System;

namespace MonitorService.Model.Filters
{
    /// <summary>
    /// The file processes the create-then-delete operation by removing the filename from the history buffer, this saves memory and time.
    /// </summary>
    public class FileActivityOptimizationFilter : ActivityOptimizationFilter<ActivityOptimizationFilterImpl<FileActivityOptimizeStrategy>>
    {
        public FileActivityOptimizationFilter(Operation value, TimeSpan threshold, bool alsoOptimizeForNewFiles = false)
            : base(value, threshold, alsoOptimizeForNewFiles)
        {
        }
    }
    
    /// <summary>
    /// Strategy for optimizing ObjectType.File.
    /// </summary>
    public class FileActivityOptimizeStrategy : IActivityOptimizeStrategy
    {
        public bool IsAddOperation(IActivityEvent e)
        {
            return e.ObjectType == ObjectType.File && e.Operation == Operation.Add;
        }

        public bool IsDeleteOperation(IActivityEvent e)
        {
            return e.ObjectType == ObjectType.File && e.Operation == Operation.Delete;
        }

        /// <summary>
        /// Files are tracked by their full upper-cased path.
        /// </summary>
        public string GetPath(string upperCasePath)
        {
            return upperCasePath;
        }
    }
}
