/*
 * Drops events whose path ends in an excluded extension and reports all others, logging each
 * verdict at trace level. The set is compared as given, so its entries must already have the
 * dotted, upper-case form that Path.GetExtension returns for the upper-case path.
 */
using NLog;
using System.Collections.Generic;
using System.IO;

namespace MonitorService.Model.Filters
{
    /// <summary>
    /// The filter checks if file extension is marked as “excluded” and drops the corresponding event.
    /// </summary>
    public class CheckExcludeExtentionsFilter : IFilter
    {
        private HashSet<string> _extensions = new HashSet<string>();

        #region logger

        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        #endregion

        #region Properties

        public HashSet<string> Extensions { get { return _extensions; } set { _extensions = value; } }

        #endregion Properties

        #region IFilter

        public FilterResult CheckEvent(IActivityEvent e, string path)
        {
            var result = CheckExcludeExtentions(Extensions, e, path);
            Log.Trace("Evaluated to {0}", result);
            return result;
        }

        #endregion IFilter

        #region Private static functions

        private static FilterResult CheckExcludeExtentions(HashSet<string> excludeExtentions, IActivityEvent e, string pathUpperCase)
        {
            // Path.GetExtension keeps the dot and takes only the part after the last one:
            // "\A\B.TAR.GZ" gives ".GZ", so a listed ".TAR.GZ" never matches.
            var combinedExtension = Path.GetExtension(pathUpperCase);
            if (excludeExtentions.Contains(combinedExtension))
            {
                return FilterResult.IgnoreEvent;
            }
            return FilterResult.ReportEvent;
        }

        #endregion Private static functions
    }
}
