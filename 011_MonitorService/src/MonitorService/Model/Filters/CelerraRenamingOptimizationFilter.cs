using System.Collections.Generic;

namespace MonitorService.Model.Filters
{
    /// <summary>
    /// The filter processes the read-rename-write sequince of attempts and produce only the write event
    /// that is cause by the renaming of immediately preceding read event.
    /// </summary>
    public class CelerraRenamingOptimizationFilter : IFilter
    {
        private HashSet<string> _screenedFiles = new HashSet<string>();

        public FilterResult CheckEvent(IActivityEvent e, string pathUpperCase)
        {
            if (e.ObjectType != ObjectType.File || (e.Operation != Operation.Rename && e.Operation != Operation.Read))
                return FilterResult.ReportEvent;

            if (e.Operation == Operation.Rename)
            {
                // The rename target is recorded, so the next read of the new name is dropped once;
                // RenamePath must not be null for renames.
                _screenedFiles.Add(e.RenamePath.ToUpper());
                return FilterResult.ReportEvent;
            }

            if (_screenedFiles.Contains(pathUpperCase))
            {
                _screenedFiles.Remove(pathUpperCase);
                return FilterResult.IgnoreEvent;
            }
            return FilterResult.ReportEvent;
        }
    }
}
