using System.Collections.Generic;
using System.Linq;

namespace MonitorService.Model.Filters
{
    /// <summary>
    /// The filter processes the delete operation before the read operation.
    /// That is there is no reason to process the read event that has result in deleting the file.
    /// </summary>
    public class CelerraDeleteOptimizationFilter : IFilter
    {
        private HashSet<string> _screenedFiles = new HashSet<string>();

        public FilterResult CheckEvent(IActivityEvent e, string pathUpperCase)
        {
            if (e.ObjectType != ObjectType.File || (e.Operation != Operation.Delete && e.Operation != Operation.Read))
                return FilterResult.ReportEvent;

            // A read or delete that follows a recorded delete for the same path is dropped, and
            // the mark is cleared so only one follow-up is suppressed.
            if (_screenedFiles.Contains(pathUpperCase))
            {
                _screenedFiles.Remove(pathUpperCase);
                return FilterResult.IgnoreEvent;
            }

            if (e.Operation == Operation.Delete)
            {
                // Only deletes mark a path; a read alone never arms suppression.
                _screenedFiles.Add(pathUpperCase);
            }

            return FilterResult.ReportEvent;
        }
    }
}
