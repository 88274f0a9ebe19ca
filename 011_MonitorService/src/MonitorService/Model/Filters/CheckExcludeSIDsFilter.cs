/*
 * Drops an event when its user id, or any of its UserLogin, UserName or UserSid parameters, is in
 * the Sids set after upper-casing. Every other event is reported, and each verdict is logged at
 * trace level. Despite the set's name, any of these four identity values can trigger the match.
 * DefaultFilters trims and upper-cases the entries.
 */
using NLog;
using System.Collections.Generic;

namespace MonitorService.Model.Filters
{
    /// <summary>
    /// The filter drops the event in case the event SID is in the list of ignored SIDs.
    /// </summary>
    public class CheckExcludeSIDsFilter : IFilter
    {
        private HashSet<string> _sids = new HashSet<string>();

        #region logger

        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        #endregion

        #region Properties

        public HashSet<string> Sids { get { return _sids; } set { _sids = value; } }

        #endregion Properties

        #region IFilter

        public FilterResult CheckEvent(IActivityEvent e, string path)
        {
            var result = CheckExcludeSIDs(Sids, e, path);
            Log.Trace("Evaluated to {0}", result);
            return result;
        }

        #endregion IFilter

        #region Private static functions

        private static FilterResult CheckExcludeSIDs(HashSet<string> excludeSIDs, IActivityEvent e, string pathUpperCase)
        {
            // Checks run in order and the first hit returns IgnoreEvent. Parameters the event
            // lacks are skipped by the ContainsKey tests instead of being looked up.
            if (excludeSIDs.Contains(e.UserId.ToUpper()))
                return FilterResult.IgnoreEvent;
            if (e.Parameters.ContainsKey("UserLogin") && excludeSIDs.Contains(e.Parameters["UserLogin"].ToUpper()))
                return FilterResult.IgnoreEvent;
            if (e.Parameters.ContainsKey("UserName") && excludeSIDs.Contains(e.Parameters["UserName"].ToUpper()))
                return FilterResult.IgnoreEvent;
            if (e.Parameters.ContainsKey("UserSid") && excludeSIDs.Contains(e.Parameters["UserSid"].ToUpper()))
                return FilterResult.IgnoreEvent;
            return FilterResult.ReportEvent;
        }

        #endregion Private static functions
    }
}
