using System.Collections.Generic;
using System.Linq;

namespace MonitorService.Model.Filters
{
    /// <summary>
    /// The filter processes the permissions change operation before the update operation.
    ///
    /// That is there is no reason to process a write event that has result only in changing permissions.
    /// </summary>
    public class CelerraPermissionOptimizationFilter : IFilter
    {
        private HashSet<string> _screenedFiles = new HashSet<string>();

        public FilterResult CheckEvent(IActivityEvent e, string pathUpperCase)
        {
            if (e.ObjectType != ObjectType.File || (e.Operation != Operation.PermissionChange && e.Operation != Operation.Update))
                return FilterResult.ReportEvent;

            // The mark is consumed by whichever event comes next for the path, but only an update
            // is dropped; a repeated permission change is reported and leaves the path unmarked.
            if (_screenedFiles.Contains(pathUpperCase))
            {
                _screenedFiles.Remove(pathUpperCase);
                if (e.Operation == Operation.Update)
                    return FilterResult.IgnoreEvent;
                else
                    return FilterResult.ReportEvent;
            }

            if (e.Operation == Operation.PermissionChange)
            {
                // Arms suppression for the next update of this path.
                _screenedFiles.Add(pathUpperCase);
            }

            return FilterResult.ReportEvent;
        }
    }
}
