/*
 * Reads SharePoint audit entries over a time window and reports each one to the outputs of the
 * monitored hosts. The constructor links each host to its Polling entry, takes the smallest
 * polling interval, and loads the SharePoint object model assembly from the install path found in
 * the registry. GetAuditLogs logs on with the first host's credential, runs the read with elevated
 * privileges, and restarts the stopwatch that IsPollingIntervalElapsed checks. The elevated code
 * walks the administration and farm web applications site by site, fills the caches, queries each
 * site's audit log and finally saves the range end.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using Microsoft.Win32;
using MonitorService.Model;
using MonitorService.Model.SharePointEvent;
using NLog;
using Dalsanor.Common.Threading;
using EnPath = System.IO.Path;
using EnFile = System.IO.File;
using MonitorService.Model.Utils.WNet;

namespace SharePointMonitor
{
    public class SharePointServer
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        private readonly uint _pollingIntervalSec;

        /// <summary>
        /// The stopwatch does not run until the first GetAuditLogs completes, so the first check
        /// always reports the interval as elapsed.
        /// </summary>
        private Stopwatch stopWatch = new Stopwatch();

        private readonly List<SPMonitoredHost> _sphosts;
        /// <summary>
        /// True only when the SharePoint assembly was loaded. It is cleared if SP_Farm.Local
        /// throws, after which every GetAuditLogs of this instance returns early.
        /// </summary>
        private bool _init;
        private readonly CancellationToken _cancelToken;
        private readonly Polling _polling;
       
        public SharePointServer(List<SPMonitoredHost> sphosts, Polling polling, CancellationToken cancelToken)
        {
            _sphosts = sphosts;
            _polling = polling;
            foreach (var sphost in _sphosts)
            {
                // HostById returns null for an id Polling does not hold. Program passes every
                // SharePoint id, so each enabled host finds its entry.
                sphost.PollingHost = polling.HostById(sphost.Id);
                // The later of the saved position and START_TIME wins. With no polling.xml,
                // RangeStart is DateTime.MinValue, so it becomes the host's StartTime; a saved
                // position later than START_TIME is kept.
                if (sphost.StartTime > sphost.PollingHost.RangeStart)
                {
                    sphost.PollingHost.RangeStart = sphost.StartTime;
                }
            }
            // Min throws on an empty list, so at least one host is required. With intervals of 15
            // and 60 seconds, both hosts are polled every 15 seconds.
            _pollingIntervalSec = _sphosts.Select(s => s.PollingIntervalSec).Min();
            _cancelToken = cancelToken;
            // If the object model library is not found, _init stays false and GetAuditLogs does
            // nothing for the lifetime of this instance (a connection test fails).
            _init = RunMonitor();
        }

        public bool IsTest { get { return _sphosts.Count() == 1 && _sphosts[0].Id == "test"; } }

        internal bool IsPollingIntervalElapsed()
        {
            if (!stopWatch.IsRunning) return true;
            // With an interval of 15, 14.9 seconds since the last completed poll gives false and
            // 15.0 gives true. A failed poll does not restart the stopwatch, so the check stays
            // true and the loop tries again on its next pass.
            return (stopWatch.Elapsed.TotalSeconds) >= _pollingIntervalSec;
        }

        private CancellationToken CancelToken { get; set; }
        private bool RunMonitor()
        {
            Log.Debug(".Net Version: {0}", Environment.Version.ToString());

            string location;
            // location stays empty when no checked version is registered as installed.
            var versionSharePoint = GetSharePointVerions(out location);
            var versionFileSharePoint = string.Empty;

            Log.Debug("SharePoint version: {0}", versionSharePoint);

            if (!string.IsNullOrEmpty(location))
            {
                location = EnPath.Combine(location, @"ISAPI\Microsoft.SharePoint.dll");
                if (EnFile.Exists(location))
                {
                    // Loads the assembly by the full name read from the file and hands it to
                    // SP_Utils for its later calls.
                    var spAsm = Assembly.Load(AssemblyName.GetAssemblyName(location).FullName);
                    SP_Utils.SharePointAssembly = spAsm;
                    versionFileSharePoint = FileVersionInfo.GetVersionInfo(spAsm.Location).FileVersion;
                    Log.Debug("Microsoft.SharePoint.dll version: {0}", versionFileSharePoint);
                }
            }

            // This is reached with an empty version when the file was missing or no location was
            // found.
            if (versionFileSharePoint == string.Empty)
            {
                Log.Error("Can't start: SharePoint Server-side Object Model library not found.");
                return false;
            }
            return true;
        }

        public void GetAuditLogs()
        {
            if (!_init)
            {
                // A connection test fails here instead of passing without the library.
                if (IsTest) throw new Exception("SharePoint Server-side Object Model library not found.");
                return;
            }
            var credential = _sphosts[0].Credential;
            using (WNetConnection.Connect(credential.UserName, credential.Password, WNetConnection.LogonType.LOGON32_LOGON_BATCH))
            {
                // The elevated callback runs against this server. An exception from it propagates
                // and skips the stopwatch restart below.
                SP_Security.RunWithElevatedPrivileges(new SP_Security.CodeToRunElevated(CodeToRunWithElevatedPrivileges), this);
            }
            stopWatch.Stop();
            // Restarting after the read measures the interval from the end of a completed poll.
            stopWatch = Stopwatch.StartNew();
        }

        private void CodeToRunWithElevatedPrivileges()
        {
            Log.Debug("RunWithElevatedPrivileges User: {0}\\{1}", Environment.UserDomainName, Environment.UserName);
            var appWebs = new List<SP_WebApplication>();
            // The central administration web application is walked first, then the farm's web
            // applications.
            var webApplication = SP_AdministrationWebApplication.Local;
            appWebs.Add(webApplication);
            SP_Farm farm = null;
            try
            {
                farm = SP_Farm.Local;
            }
            catch
            {
                // A failure to reach the local farm clears _init, so later calls return at once,
                // or throw in a test, and the exception still reaches the caller. This happens
                // before the try, so nothing is saved.
                _init = false;
                throw;
            }
            var farmWebApplications = farm.WebApplication;
            appWebs.AddRange(farmWebApplications);
            // The window starts at the earliest RangeStart of all hosts, so one query covers every
            // host. The private GetAuditLogs then filters events for each host.
            DateTime rangeStart = GetMinLastPollingTime();
            DateTime rangeEnd = DateTime.UtcNow;
            try
            {
                foreach (var webApp in appWebs)
                {
                    IterateBySites(webApp, rangeStart, rangeEnd);
                    if (_cancelToken != null && _cancelToken.IsCancelled)
                    {
                        break;
                    }
                }
            }
            finally
            {
                // This runs even after a cancel or an exception, so every host's RangeStart and
                // the saved file move to rangeEnd and the next poll starts from there. A test
                // never saves.
                if (!IsTest)
                {
                    _sphosts.ForEach(h => {
                        h.PollingHost.RangeStart = rangeEnd;
                    });
                    _polling.SaveToFile(rangeEnd);
                }
            }
        }

        /// <summary>
        /// Every site is disposed in finally, including when caching or reading throws, and every
        /// web once read. Once the first web fills a site's caches, HasSite stops the later webs
        /// from reloading them.
        /// </summary>
        void IterateBySites(SP_WebApplication webApp, DateTime rangeStart, DateTime rangeEnd)
        {
            foreach (var site in webApp.Sites)
            {
                try
                {
                    if (!IsTest)
                    {
                        foreach (var web in site.AllWebs)
                        using (web)
                        {
                            if (!SPCacheUsers.Instance.HasSite(site.ID))
                            {
                                var users = web.SiteUsers.Select(u => new KeyValuePair<int, string>(u.ID, u.Name));
                                SPCacheUsers.Instance.Init(site.ID, users);
                            }
                            if (!SPCacheGroups.Instance.HasSite(site.ID))
                            {
                                var groups = web.SiteGroups.Select(g => new KeyValuePair<int, string>(g.ID, g.Name));
                                SPCacheGroups.Instance.Init(site.ID, groups);
                            }
                            if (!SPCacheRoles.Instance.HasSite(site.ID))
                            {
                                var roles = web.RoleDefinitions.Select(r => new KeyValuePair<int, string>(r.Id, r.Name));
                                SPCacheRoles.Instance.Init(site.ID, roles);
                            }
                        }
                    }
                    // The audit query runs for every site, including in a test, where caching is
                    // skipped.
                    GetAuditLogs(site, rangeStart, rangeEnd);

                    if (_cancelToken != null && _cancelToken.IsCancelled)
                    {
                        break;
                    }
                }
                finally
                {
                    site.Dispose();
                }
            }
        }

        private DateTime GetMinLastPollingTime()
        {
            // In a test the window starts now and ends a moment later, so the query exercises the
            // connection while matching few or no entries.
            if(IsTest) return DateTime.UtcNow;
            return _sphosts.Select(h => h.PollingHost.RangeStart).Min();
        }

        private void GetAuditLogs(SP_Site site, DateTime rangeStart, DateTime rangeEnd)
        {
            // The site's root web supplies the audit collection, and it is disposed once all its
            // entries have been reported.
            using (var web = site.OpenWeb())
            {
                var spQuery = new SP_AuditQuery(site.SPSite);
                spQuery.SetRangeStart(rangeStart);
                spQuery.SetRangeEnd(rangeEnd);

                var spEntries = web.Audit.GetEntries(spQuery);
                Log.Debug("Polling range: {0} - {1}, Entries: {2}, Web: \"{3}\"",
                    rangeStart.ToString("yyyy-MM-dd HH:mm:ss.fffffff"),
                    rangeEnd.ToString("yyyy-MM-dd HH:mm:ss.fffffff"),
                    spEntries.Count(),
                    web.Title);
                foreach (var spEntry in spEntries)
                {
                    var sharepointActivityEvent = new SharePointActivityEvent(spEntry.Occurred);
                    sharepointActivityEvent.SiteId = spEntry.SiteId;
                    {
                        // The entry's own site is opened by id because it can differ from the site
                        // being iterated. It is disposed after the event is filled in.
                        using (var evtSite = new SP_Site(spEntry.SiteId))
                        {
                            sharepointActivityEvent.SiteUrl = evtSite.Url;
                            sharepointActivityEvent.WebTitle = SP_Utils.GetWebTitle(evtSite, spEntry.DocLocation);
                            sharepointActivityEvent.HostName = evtSite.HostName;
                            sharepointActivityEvent.WebApplicationName = evtSite.WebApplication.DisplayName;
                            sharepointActivityEvent.DocLocation = spEntry.DocLocation;
                            sharepointActivityEvent.UserId = spEntry.UserId.ToString();
                            sharepointActivityEvent.ItemID = spEntry.ItemId;
                            sharepointActivityEvent.ItemTitle = SP_Utils.GetItemTitle(spEntry);
                            sharepointActivityEvent.ItemType = spEntry.ItemType;
                            sharepointActivityEvent.EventType = spEntry.Event;
                            sharepointActivityEvent.EventSource = spEntry.EventSource;
                            sharepointActivityEvent.LocationType = spEntry.LocationType;
                            // The user fields stay empty when the user id is 0 or below -1, or
                            // when the lookup fails.
                            sharepointActivityEvent.UserName = string.Empty;
                            sharepointActivityEvent.UserLogin = string.Empty;
                            sharepointActivityEvent.UserSid = string.Empty;
                            try
                            {
                                if (spEntry.UserId > 0)
                                {
                                    // For an entry from another site, the user is looked up in
                                    // that site's root web; otherwise the web already open is
                                    // used.
                                    if (site.ID != spEntry.SiteId)
                                    {
                                        using (var sitesspweb = evtSite.OpenWeb())
                                        {
                                            {
                                                var spUser = GetUserById(sitesspweb, spEntry.UserId);
                                                if (spUser != null)
                                                {
                                                    sharepointActivityEvent.UserName = spUser.Name;
                                                    sharepointActivityEvent.UserLogin = spUser.LoginName;
                                                    sharepointActivityEvent.UserSid = spUser.Sid;
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        var spUser = GetUserById(web, spEntry.UserId);
                                        if (spUser != null)
                                        {
                                            sharepointActivityEvent.UserName = spUser.Name;
                                            sharepointActivityEvent.UserLogin = spUser.LoginName;
                                            sharepointActivityEvent.UserSid = spUser.Sid;
                                        }
                                    }
                                }
                                else if (spEntry.UserId == -1)
                                {
                                    sharepointActivityEvent.UserName = "System Account";
                                    sharepointActivityEvent.UserLogin = @"SHAREPOINT\system";
                                    sharepointActivityEvent.UserSid = "S-1-0-0";
                                }
                            }
                            catch(Exception e)
                            {
                                // A failed user lookup is only logged at debug level, and the
                                // event is still reported.
                                Log.Debug(e.Message);
                            }
                            sharepointActivityEvent.AppPrincipalId = spEntry.AppPrincipalId.ToString();
                            sharepointActivityEvent.SourceName = spEntry.SourceName;
                            // Null event data becomes empty. Line feeds and tabs turn into spaces
                            // and carriage returns are dropped, so "a\r\nb\tc" becomes "a b c".
                            sharepointActivityEvent.EventData = (spEntry.EventData == null ? string.Empty : spEntry.EventData).Replace("\n", " ").Replace("\r", "").Replace("\t", " ");
                            // Enrichment runs only when a web is found for the document location,
                            // and that web is disposed even if enrichment throws.
                            var spWeb = SP_Utils.TryGetWeb(evtSite, spEntry.DocLocation);
                            if (spWeb != null)
                            {
                                try
                                {
                                    sharepointActivityEvent.Param = SP_Utils.GetEventEnrichment(spWeb, sharepointActivityEvent);
                                }
                                finally
                                {
                                    spWeb.Dispose();
                                }
                            }
                        }
                        Log.Trace(sharepointActivityEvent);
                        // The window began at the earliest RangeStart, so each host receives only
                        // events whose TimeUtc is at or after its own RangeStart. With host A at T
                        // and host B at T plus five minutes, an event at T plus two minutes
                        // reaches only A's outputs.
                        foreach (var ph in _sphosts)
                        {
                            if (sharepointActivityEvent.TimeUtc >= ph.PollingHost.RangeStart)
                            {
                                foreach (var output in ph.Outputs)
                                {
                                    output.ReportEvent(sharepointActivityEvent);
                                }
                            }
                        }
                        // Cancellation is checked after each entry. Breaking out lets the using
                        // blocks dispose the open web.
                        if (_cancelToken != null && _cancelToken.IsCancelled)
                        {
                            break;
                        }
                    }
                }
            }
        }

        private static SP_User GetUserById(SP_Web web, int userId)
        {
            // Tries AllUsers first, then SiteUsers, and ignores exceptions from either. A null
            // result means neither lookup found the id.
            SP_User spUser = null;
            try
            {
                spUser = web.AllUsers.GetByID(userId);
            }
            catch
            {
            }
            if (spUser == null)
            {
                try
                {
                    spUser = web.SiteUsers.GetByID(userId);
                }
                catch
                {
                }
            }
            return spUser;
        }

        /// <summary>
        /// The registry keys 14.0, 15.0 and 16.0 are checked in that order. The first key marked
        /// SharePoint=Installed that also has a Version value supplies both the version and the
        /// location. A key marked installed but without Version leaves o null, so the next key is
        /// tried, and with no match both outputs stay empty.
        /// </summary>
        static string GetSharePointVerions(out string location)
        {
            location = string.Empty;
            var version = string.Empty;

            var key14 = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Shared Tools\Web Server Extensions\14.0");
            var key15 = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Shared Tools\Web Server Extensions\15.0");
            var key16 = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Shared Tools\Web Server Extensions\16.0");
            object o = null;
            if (key14 != null && (string)key14.GetValue("SharePoint") == "Installed")
            {
                if ((o = key14.GetValue("Version")) != null)
                {
                    version = o.ToString();
                    location = (string)key14.GetValue("Location");
                }
            }
            if (o == null && key15 != null && (string)key15.GetValue("SharePoint") == "Installed")
            {
                if ((o = key15.GetValue("Version")) != null)
                {
                    version = o.ToString();
                    location = (string)key15.GetValue("Location");
                }
            }
            if (o == null && key16 != null && (string)key16.GetValue("SharePoint") == "Installed")
            {
                if ((o = key16.GetValue("Version")) != null)
                {
                    version = o.ToString();
                    location = (string)key16.GetValue("Location");
                }
            }

            return version;
        }
    }
}
