/*
 * Drops events whose path is a listed excluded folder or lies under one, and reports the rest,
 * logging each verdict at trace level. Both sides have forward slashes turned into backslashes and
 * pass through CutLeadingCFromFilePath before they are compared. The entries must be upper case to
 * match the upper-case event path; DefaultFilters builds them that way.
 */
using NLog;
using System.Collections.Generic;
using MonitorService.Model.Utils;

namespace MonitorService.Model.Filters
{
    /// <summary>
    /// The filter checks if path is marked as “excluded” and drops the corresponding event.
    /// </summary>
    public class CheckExcludePathesFilter : IFilter
    {
        private List<string> _pathes = new List<string>();

        #region logger

        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        #endregion

        #region Properties

        public List<string> Pathes { get { return _pathes; } set { _pathes = value; } }

        #endregion Properties

        #region IFilter

        public FilterResult CheckEvent(IActivityEvent e, string path)
        {
            var result = CheckExcludePathes(Pathes, e, path);
            Log.Trace("Evaluated to {0}", result);
            return result;
        }

        #endregion IFilter

        #region Private static functions

        private static FilterResult CheckExcludePathes(List<string> excludePathes, IActivityEvent e, string pathUpperCase)
        {
            foreach (var exPath in excludePathes)
            {
                var tmp = exPath.Replace('/', '\\');
                // Normalizing both sides lets a listed "/DATA" match the event path "\DATA\X".
                pathUpperCase = pathUpperCase.Replace('/', '\\');
                // A prefix test on whole folder names: excluding "\\DATA" drops "\\DATA\\X" but not "\\DATABASE\\X".
                var eventPath = pathUpperCase.CutLeadingCFromFilePath();
                var listedPath = tmp.CutLeadingCFromFilePath();
                // An empty listed path, or one ending in a backslash, is used as the prefix
                // unchanged, so an empty entry excludes every event.
                if (eventPath == listedPath || eventPath.StartsWith(listedPath.Length == 0 || listedPath.EndsWith("\\") ? listedPath : listedPath + "\\"))
                    return FilterResult.IgnoreEvent;
            }
            return FilterResult.ReportEvent;
        }

        #endregion Private static functions
    }
}
