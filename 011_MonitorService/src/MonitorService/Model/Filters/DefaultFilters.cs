/*
 * Builds the filter chain for a monitored host and evaluates events through it. Create reads the
 * host settings and normalizes them: it trims entries, upper-cases them, drops blanks and gives
 * extensions a leading dot. It then puts an ordered list of IFilter objects under one AndFilter,
 * so an event is reported only if every filter in turn reports it. SharePoint hosts get a shorter
 * chain of path, identity and operation filters. The raw setting lists and flags are also kept on
 * the instance for the properties, and Dispose passes disposal on to the chain.
 */
using MonitorService.Model.SharePointTypes;
using MonitorService.Model.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace MonitorService.Model.Filters
{
    /// <summary>
    /// DefaultFilters contains a list of filters.
    /// </summary>
    public class DefaultFilters : IFilters, IDisposable
    {
        /// <summary>
        /// The root of the chain, an AndFilter when built by Create. Evaluate delegates to it, and
        /// Dispose clears it.
        /// </summary>
        private IFilter _filter;

        /// <summary>
        /// Create fills these fields with the host's lists as returned, without normalizing them.
        /// Only the properties below read them; Evaluate never does.
        /// </summary>
        private List<String> _excludeExtension = new List<String>();
        private List<String> _excludePaths = new List<String>();
        private List<String> _excludeUserIDs = new List<String>();
        protected List<String> _includePaths = new List<String>();
        private bool _reportReads = false;
        private bool _skipConsecutiveReads = false;

        /// <summary>
        /// The constructor is protected, so instances come from Create or from derived classes.
        /// </summary>
        protected DefaultFilters(IFilter filter)
        {
            _filter = filter;
        }

        protected IFilter Filter
        {
            get { return _filter; }
        }

        /// <summary>
        /// The path is upper-cased once here, because the filters compare it against upper-case
        /// sets and lists built by the Convert helpers.
        /// </summary>
        public virtual FilterResult Evaluate(IActivityEvent activityEvent)
        {
            return _filter.CheckEvent(activityEvent, activityEvent.Path.ToUpper());
        }

        public IList<String> ExcludeExtensions
        {
            get { return _excludeExtension; }
        }

        public IList<String> ExcludePaths
        {
            get { return _excludePaths; }
        }

        public IList<String> ExcludeUserIDs
        {
            get { return _excludeUserIDs; }
        }

        public IList<String> IncludePaths
        {
            get { return _includePaths; }
        }

        public bool ReportReads
        {
            get { return _reportReads; }
            set { _reportReads = value; }
        }

        /// <summary>
        /// There is no setter: only Create sets this, from the host's read-optimize flag.
        /// </summary>
        public bool SkipConsecutiveReads
        {
            get { return _skipConsecutiveReads; }
        }

        #region Private static functions

        /// <summary>
        /// Example: [" /data ", "", "x"] becomes ["/DATA", "X"]. Blank entries are dropped because
        /// an empty include or exclude path would match every event.
        /// </summary>
        protected static void ConvertPathes(List<string> inPathes, out List<string> outPathes)
        {
            outPathes = inPathes
                .Select((o) => o.Trim().ToUpper())
                .Where(o => (o.Length > 0))
                .ToList();
        }

        /// <summary>
        /// The result is a set, so entries that differ only in case or in surrounding spaces
        /// collapse to one.
        /// </summary>
        private static void ConvertSIDs(List<string> inSids, out HashSet<string> outSids)
        {
            outSids = new HashSet<string>(
                inSids
                .Select((o) => o.Trim().ToUpper())
                .Where(o => (o.Length > 0)));
        }

        /// <summary>
        /// Example: " tmp " and ".Tmp" both become ".TMP", the form Path.GetExtension returns for
        /// an upper-case path, so CheckExcludeExtentionsFilter can match them with a set lookup.
        /// </summary>
        private static void ConvertExtentions(List<string> inExtentions, out HashSet<string> outExtentions)
        {
            outExtentions = new HashSet<string>(inExtentions
                .Select((o) => o.Trim().ToUpper())
                .Where(o => (o.Length > 0))
                .Select((o) => o.StartsWith(".") ? o : "." + o));
        }

        private static void ConvertAccessZones(List<string> inAccessZones, out HashSet<string> outAccessZones)
        {
            outAccessZones = new HashSet<string>(inAccessZones
                .Select((o) => o.Trim().ToUpper())
                .Where(o => (o.Length > 0)));
        }

        /// <summary>
        /// The SharePoint chain holds include paths, excluded identities and allowed operations,
        /// each added only when its setting yields entries. None of the file-system optimization
        /// filters are added.
        /// </summary>
        private static IFilters CreateSharePointFilters(IMonitoredHost host)
        {
            var filters = new List<IFilter>();

            if (host.GetIncludePaths().Count > 0)
            {
                List<String> includePathes;
                ConvertPathes(host.GetIncludePaths(), out includePathes);
                if (includePathes.Count > 0)
                    filters.Add(new CheckIncludePathesFilter { Pathes = includePathes });
            }

            if (host.GetExcludeSIDs().Count > 0)
            {
                HashSet<String> excludeSIDs;
                ConvertSIDs(host.GetExcludeSIDs(), out excludeSIDs);
                if (excludeSIDs.Count > 0)
                    filters.Add(new CheckExcludeSIDsFilter { Sids = excludeSIDs });
            }

            List<SPAuditEventType> operations = host.GetSharePointOperations();
            if (operations.Count() > 0)
            {
                filters.Add(new CheckSharePointOperationsFilter { Operations = new HashSet<SPAuditEventType>(operations) });
            }

            if (filters.Count == 0)
            {
                // When no setting adds a filter, the chain gets a single AlwaysPassFilter instead
                // of staying empty.
                filters.Add(new AlwaysPassFilter());
            }

            // Only _includePaths is kept for SharePoint hosts; the other lists stay empty and both
            // flags stay false.
            var defaultFilters = new DefaultFilters(new AndFilter { Filters = filters });
            // Keep for UI.
            defaultFilters._includePaths = host.GetIncludePaths();
            return defaultFilters;
        }

        #endregion

        #region Public static functions

        /// <summary>
        /// Same as the two-argument overload with no extra filters.
        /// </summary>
        public static IFilters Create(IMonitoredHost host)
        {
            return Create(host, new List<IFilter>());
        }

        /// <summary>
        /// AndFilter stops at the first IgnoreEvent, so the stateless drops placed first keep
        /// dropped events out of the stateful filters added later, such as the Celerra and activity
        /// optimization filters. extraFilters are appended last, and they are not used for
        /// SharePoint hosts.
        /// </summary>
        public static IFilters Create(IMonitoredHost host, List<IFilter> extraFilters)
        {
            if (host.HostType == StorageDeviceType.SharePoint)
            {
                return CreateSharePointFilters(host);
            }

            var filters = new List<IFilter>();
            // When a host does not record reads, reads are dropped at the head of the chain, and
            // the read-specific filters further down are not added.
            if (!host.GetRecordReads())
            {
                filters.Add(new DropReadEventsFilter());
            }

            filters.Add(new DropUselessNamesFilter());
            if (host.GetExcludePaths().Count > 0)
            {
                List<String> excludePathes;
                ConvertPathes(host.GetExcludePaths(), out excludePathes);
                if (excludePathes.Count > 0)
                    filters.Add(new CheckExcludePathesFilter { Pathes = excludePathes });
            }

            if (host.GetIncludePaths().Count > 0)
            {
                List<String> includePathes;
                ConvertPathes(host.GetIncludePaths(), out includePathes);
                if (includePathes.Count > 0)
                    filters.Add(new CheckIncludePathesFilter { Pathes = includePathes });
            }

            if (host.GetExcludeSIDs().Count > 0)
            {
                HashSet<String> excludeSIDs;
                ConvertSIDs(host.GetExcludeSIDs(), out excludeSIDs);
                if (excludeSIDs.Count > 0)
                    filters.Add(new CheckExcludeSIDsFilter { Sids = excludeSIDs });
            }

            if (host.GetExcludeExtentions().Count > 0)
            {
                HashSet<String> excludeExtentions;
                ConvertExtentions(host.GetExcludeExtentions(), out excludeExtentions);
                if (excludeExtentions.Count > 0)
                    filters.Add(new CheckExcludeExtentionsFilter { Extensions = excludeExtentions });
            }

            // The Celerra permission, delete and rename filters each keep a set of paths whose
            // state spans all events evaluated by this instance.
            if (host.HostType == StorageDeviceType.Celerra || host.HostType == StorageDeviceType.Isilon)
            {
                // The filter is only added for zones and permissions stuff.
                filters.Add(new CelerraPermissionOptimizationFilter());
                if (host.GetAccessZones().Count > 0)
                {
                    HashSet<String> accessZones;
                    ConvertAccessZones(host.GetAccessZones(), out accessZones);
                    if (accessZones.Count > 0)
                    {
                        var skip = false;
                        // A zone list made up only of "*" means every zone, so no zone filter is
                        // added. A "*" listed alongside other names is kept as a literal entry.
                        if (accessZones.Count == 1)
                        {
                            var enumerator = accessZones.GetEnumerator();
                            enumerator.MoveNext();
                            skip = (enumerator.Current == "*");
                        }
                        if(!skip)
                        {
                            filters.Add(new CheckAccessZonesFilter { AccessZones = accessZones });
                        }
                    }
                }
            }

            // Aggregate the update.
            filters.Add(new FileActivityOptimizationFilter(Operation.Update, TimeSpan.FromMinutes(1), true));

            if (host.HostType == StorageDeviceType.Celerra || host.HostType == StorageDeviceType.Isilon)
            {
                filters.Add(new CelerraDeleteOptimizationFilter());
            }

            // Added only when reads are recorded, because this filter works by ignoring a read of
            // a renamed file's new path; with reads dropped at the head of the chain, it would
            // never see one.
            if (host.HostType == StorageDeviceType.Celerra || host.HostType == StorageDeviceType.Isilon)
            {
                if (host.GetRecordReads())
                {
                    filters.Add(new CelerraRenamingOptimizationFilter());
                }
            }

            if (host.HostType == StorageDeviceType.NetApp)
            {
                filters.Add(new NetAppDropAddsForExistingFileFilter(Operation.Add, TimeSpan.FromMinutes(1)));
            }

            // Reads are aggregated per file unless read optimization is on. In that case
            // FolderActivityOptimizationFilter is used, whose strategy maps each path to its
            // parent folder.
            if (host.GetRecordReads())
            {
                // Aggregate the read.
                filters.Add(!host.GetReadOptimize() ? new FileActivityOptimizationFilter(Operation.Read, TimeSpan.FromMinutes(1), true)
                               : (IFilter)new FolderActivityOptimizationFilter(Operation.Read, TimeSpan.FromMinutes(1)));
            }
            
            filters.AddRange(extraFilters);

            if (filters.Count == 0)
            {
                filters.Add(new AlwaysPassFilter());
            }

            // The kept lists are the host's unnormalized settings. Filtering uses only the
            // converted lists and sets held by the filters.
            return new DefaultFilters(new AndFilter { Filters = filters })
            {
                _includePaths = host.GetIncludePaths(),
                _excludePaths = host.GetExcludePaths(),
                _excludeExtension = host.GetExcludeExtentions(),
                _excludeUserIDs = host.GetExcludeSIDs(),
                _reportReads = host.GetRecordReads(),
                _skipConsecutiveReads = host.GetReadOptimize()
            };
        }

        #endregion

        #region IDisposable

        /// <summary>
        /// Setting _filter to null makes a second Dispose a no-op, since a null reference is not
        /// IDisposable.
        /// </summary>
        public void Dispose()
        {
            if (_filter is IDisposable)
                (_filter as IDisposable).Dispose();
            _filter = null;
        }

        #endregion
    }
}
