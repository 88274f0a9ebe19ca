/*
 * Reports an event only when its path lies at or under one of the listed include paths, and
 * ignores it otherwise; each verdict is logged at trace level. Events whose runtime type is named
 * SharePointActivityEvent are matched with a plain prefix test on their FullPath property, which
 * is read through reflection. All other events get the slash-normalized, folder-bounded test that
 * CheckExcludePathesFilter also uses.
 */
using MonitorService.Model.Utils;
using NLog;
using System.Collections.Generic;

namespace MonitorService.Model.Filters
{
    /// <summary>
    /// The filter checks if paths is marked as “included” for monitoring and passes the matching events.
    /// If path is empty, everything is passes.
    /// </summary>
    public class CheckIncludePathesFilter : IFilter
    {
        #region logger

        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        #endregion

        #region Properties

        /// <summary>
        /// Unlike the other filters, this list starts out null, so it must be set before CheckEvent
        /// runs. An empty list ignores every event.
        /// </summary>
        public List<string> Pathes { get; set; }

        #endregion Properties

        #region IFilter

        public FilterResult CheckEvent(IActivityEvent e, string path)
        {
            var result = CheckIncludePathes(Pathes, e, path);
            Log.Trace("Evaluated to {0}", result);
            return result;
        }

        #endregion IFilter

        #region Private static functions

        private static FilterResult CheckIncludePathes(List<string> includePathes, IActivityEvent e, string pathUpperCase)
        {
            // The type is recognized by name alone, so an event class with another name takes the
            // else branch even if it has a FullPath property.
            if (e.GetType().Name == "SharePointActivityEvent")
            {
                var FullPath = ((string)e.GetType().GetProperty("FullPath").GetValue(e, null)).ToUpper();
                foreach (var inPath2 in includePathes)
                {
                    Log.Trace("Check {0} with {1}.", FullPath, inPath2);
                    // This is a plain StartsWith with no folder boundary: an entry "/SITES/A" also
                    // accepts "/SITES/AB". Entries must be upper case to match the upper-cased
                    // FullPath.
                    if (FullPath.StartsWith(inPath2))
                    {
                        return FilterResult.ReportEvent;
                    }
                }
            }
            else
            {
                foreach (var inPath in includePathes)
                {
                    var tmp = inPath.Replace('/', '\\');
                    pathUpperCase = pathUpperCase.Replace('/', '\\');
                    Log.Trace("Check {0} with {1}. {2} with {3}", pathUpperCase, tmp, pathUpperCase.CutLeadingCFromFilePath(), tmp.CutLeadingCFromFilePath());
                    // A prefix test on whole folder names: including "\\DATA" reports "\\DATA\\X" but not "\\DATABASE\\X".
                    var eventPath = pathUpperCase.CutLeadingCFromFilePath();
                    var listedPath = tmp.CutLeadingCFromFilePath();
                    if (eventPath == listedPath || eventPath.StartsWith(listedPath.Length == 0 || listedPath.EndsWith("\\") ? listedPath : listedPath + "\\"))
                        return FilterResult.ReportEvent;
                }
            }
            // Reached when no entry matched, which includes the case of an empty list.
            return FilterResult.IgnoreEvent;
        }

        #endregion Private static functions
    }
}
