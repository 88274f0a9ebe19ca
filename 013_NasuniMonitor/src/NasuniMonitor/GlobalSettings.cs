/*
 * Holds the monitored hosts and answers per-filer audit setting questions from them. The
 * constructor groups hosts of type Nasuni by host name into _filers, so several configuration
 * sections for one filer are merged, and every per-filer query then looks only at the enabled
 * sections in that group. Included and excluded volumes and included paths are unions across
 * enabled sections, while excluded paths and extensions are intersections. The Record* methods
 * return true when any enabled section asks for that event kind. The protocol, host-validation and
 * certificate lookups instead go by host Id across all hosts.
 */
using MonitorService.Model;
using Dalsanor.Common;
using Configuration.Monitor;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NasuniMonitor
{
    public class GlobalSettings
    {
        private static readonly NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Every host passed to the constructor, of any type; it stays an empty list when the
        /// constructor receives null.
        /// </summary>
        public List<IMonitoredHost> Hosts { get; set; } = new List<IMonitoredHost>();

        /// <summary>
        /// Nasuni hosts keyed by host name; a name with several sections maps to a list of all of
        /// them, in input order.
        /// </summary>
        Dictionary<string, List<IMonitoredHost>> _filers = new Dictionary<string, List<IMonitoredHost>>();

        public GlobalSettings(List<IMonitoredHost> hosts)
        {
            // A null list leaves Hosts and _filers empty, so every per-filer query returns its
            // empty or false default.
            if (hosts == null)
            {
                return;
            }
            Hosts = hosts;
            Log.Trace("Construct global settings based on {0} hosts", hosts.Count);
            foreach (var h in Hosts)
            {
                // A Nasuni host without a name cannot be keyed in _filers, so it is logged and
                // dropped; a nameless host of another type falls through to the next check and is
                // skipped without a log entry.
                if (h.HostName.IsNullOrEmpty() && h.HostType == StorageDeviceType.Nasuni)
                {
                    Log.Error("Host name is null. Skip record. Type {0}", h.HostType);
                    continue;
                }
                if (h.HostType != StorageDeviceType.Nasuni)
                {
                    continue;
                }

                // Two sections that share a host name end up in one list, which is what lets the
                // getters below merge them.
                if (!_filers.ContainsKey(h.HostName))
                {
                    _filers[h.HostName] = new List<IMonitoredHost>();
                }
                _filers[h.HostName].Add(h);
            }
        }

        /// <summary>
        /// True when at least one host, of any type and whether enabled or not, selects plain
        /// Https; HttpsIgnoreCertificateErrors does not count.
        /// </summary>
        public bool EnableCertificateValidation
        {
            get
            {
                return Hosts.Any(o => o.GetNasuniApiProtocol() == NasuniApiProtocol.Https);
            }
        }

        /// <summary>
        /// Looks up by Id, not by filer name; an unknown Id falls back to Https.
        /// </summary>
        public NasuniApiProtocol GetApiProtocol(string id)
        {
            var host = Hosts.Where(o => o.Id == id).FirstOrDefault();
            if (null == host)
            {
                return NasuniApiProtocol.Https;
            }
            return host.GetNasuniApiProtocol();
        }

        /// <summary>
        /// Union of included volumes over the enabled sections of the filer; sections listing {v1}
        /// and {v2} give {v1, v2}. An unknown filer gives an empty set, which ShouldEnableAudit
        /// reads as no restriction.
        /// </summary>
        HashSet<string> GetIncVolumes(string filer)
        {
            var result = new HashSet<string>();
            if (!_filers.ContainsKey(filer))
            {
                Log.Trace("Filer {0} was not found among {1}", filer, string.Join("; ", _filers.Keys));
                return result;
            }

            foreach (var host in _filers[filer])
            {
                if (!host.IsEnabled)
                {
                    continue;
                }
                foreach (var i in host.Parameters.GetArrayValue(Settings.INC_VOLUMES))
                {
                    result.Add(i);
                }
            }
            return result;
        }

        /// <summary>
        /// Names of all hosts, including non-Nasuni and disabled ones; duplicate names collapse in
        /// the set.
        /// </summary>
        public HashSet<string> GetHosts()
        {
            var result = new HashSet<string>();

            foreach (var host in Hosts)
            {
                result.Add(host.HostName);
            }
            return result;
        }

        /// <summary>
        /// True when the filer is known and at least one of its sections is enabled; the Record*
        /// methods and ShouldEnableAudit rely on this check before indexing _filers.
        /// </summary>
        private bool IsEnabled(string filer)
        {
            if (!_filers.ContainsKey(filer))
            {
                return false;
            }
            foreach (var i in _filers[filer])
            {
                if (i.IsEnabled)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same union as GetIncVolumes, built from the exclusion setting instead.
        /// </summary>
        HashSet<string> GetExcVolumes(string filer)
        {
            var result = new HashSet<string>();
            if (!_filers.ContainsKey(filer))
            {
                return result;
            }
            foreach (var host in _filers[filer])
            {
                if (!host.IsEnabled)
                {
                    continue;
                }
                foreach (var i in host.Parameters.GetArrayValue(Settings.EXC_VOLUMES))
                {
                    result.Add(i);
                }
            }
            return result;
        }

        /// <summary>
        /// Union of include paths over enabled sections; unlike the exclusion getters, a path
        /// listed by any single section is included.
        /// </summary>
        public HashSet<string> GetIncPathes(string filer)
        {
            var result = new HashSet<string>();

            if (!_filers.ContainsKey(filer))
            {
                return result;
            }

            foreach (var host in _filers[filer])
            {
                if (!host.IsEnabled)
                {
                    continue;
                }

                foreach (var i in host.Parameters.GetArrayValue(Settings.INCPATH))
                {
                    result.Add(i);
                }
            }
            return result;
        }

        /// <summary>
        /// Intersection of excluded paths over enabled sections, so a path is excluded only when
        /// every enabled section excludes it. Example: sections excluding {/a, /b} and {/b} give
        /// {/b}.
        /// </summary>
        public HashSet<string> GetExcPathes(string filer)
        {
            if (!_filers.ContainsKey(filer))
            {
                return new HashSet<string>();
            }

            // Null marks that no enabled section has been seen yet, which tells the first section
            // apart from later ones.
            HashSet<string> result = null;
            foreach (var host in _filers[filer])
            {
                if (!host.IsEnabled)
                {
                    continue;
                }

                if (result == null)
                {
                    result = new HashSet<string>(host.Parameters.GetArrayValue(Settings.EXCPATH));
                    // Once the set is empty, further intersections cannot add anything back, so
                    // the method returns early.
                    if (result.Count == 0)
                    {
                        return result;
                    }
                    continue;
                }

                result.IntersectWith(host.Parameters.GetArrayValue(Settings.EXCPATH));
                if (result.Count == 0)
                {
                    return result;
                }
            }

            // A filer with no enabled section gives an empty set rather than null.
            if (result == null)
            {
                result = new HashSet<string>();
            }

            return result;
        }

        /// <summary>
        /// An unknown Id gives false, unlike GetApiProtocol, which defaults to Https.
        /// </summary>
        internal bool GetEnableHostValidation(string id)
        {
            var host = Hosts.Where(o => o.Id == id).FirstOrDefault();
            if (null == host)
            {
                return false;
            }
            return host.GetApiEnableHostVerfication();
        }

        /// <summary>
        /// Returns null for an unknown Id, an empty certificate string, or any failure while
        /// loading it; failures are logged as warnings and not rethrown.
        /// </summary>
        internal System.Security.Cryptography.X509Certificates.X509Certificate2 GetApiCertificate(string id)
        {
            try
            {
                var host = Hosts.Where(o => o.Id == id).FirstOrDefault();
                if (null == host)
                {
                    return null;
                }
                var customCertificateString = host.GetApiCertificateString();
                if (customCertificateString.IsNullOrEmpty())
                {
                    Log.Trace("API cert blob is empty");
                    return null;
                }
                var container = Configuration.Utils.CertificateUtils.LoadCertificateFromString(customCertificateString);
                return container.Certificate;
            }
            catch (Exception ex)
            {
                Log.Warn("Failed to get certificate for host {0}. {1}", id, ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Intersection of excluded extensions over enabled sections, built the same way as
        /// GetExcPathes: sections excluding {tmp, log} and {log} give {log}.
        /// </summary>
        public HashSet<string> GetExcExtensions(string filer)
        {
            if (!_filers.ContainsKey(filer))
            {
                return new HashSet<string>();
            }
            HashSet<string> result = null;
            foreach (var host in _filers[filer])
            {
                if (!host.IsEnabled)
                {
                    continue;
                }

                if (result == null)
                {
                    result = new HashSet<string>(host.Parameters.GetArrayValue(Settings.EXCEXTS));
                    if (result.Count == 0)
                    {
                        return result;
                    }
                    continue;
                }

                result.IntersectWith(host.Parameters.GetArrayValue(Settings.EXCEXTS));
                if (result.Count == 0)
                {
                    return result;
                }
            }
            if (result == null)
            {
                result = new HashSet<string>();
            }

            return result;
        }

        /// <summary>
        /// Decides per volume, and the include list takes priority over the exclude list. With
        /// include {v1} and exclude {v1, v2}, v1 is enabled, v2 is disabled, and v3 is disabled
        /// because the include list is not empty. With include empty and exclude {v2}, v3 is
        /// enabled.
        /// </summary>
        public bool ShouldEnableAudit(string filer, string vol)
        {
            if (!IsEnabled(filer))
            {
                Log.Trace("All sections for filer {0} are disabled. Audit will be disabled", filer);
                return false;
            }

            var includeVolumes = GetIncVolumes(filer);
            var excludeVolumes = GetExcVolumes(filer);

            // With neither list set, every volume of an enabled filer is audited.
            if (includeVolumes.Count == 0 && excludeVolumes.Count == 0)
            {
                Log.Trace("No included or excluded volumes. Audit will be enabled");
                return true;
            }
            if (includeVolumes.Contains(vol))
            {
                Log.Trace("Include volume list contains {0}. Audit will be enabled", vol);
                return true;
            }
            if (excludeVolumes.Contains(vol))
            {
                Log.Trace("Exclude volume list contains {0}. Audit will be disabled", vol);
                return false;
            }
            // Reached only when the volume is in neither list: an empty include list means
            // everything not excluded is audited, otherwise only listed volumes are.
            if (includeVolumes.Count == 0)
            {
                Log.Trace("Include list is empty. Volume {0} not found in exclude list. Audit will be enabled", vol);
                return true;
            }
            Log.Trace("Exclude list is empty. Volume {0} was not found in include list. Audit will be disabled", vol);
            return false;
        }

        /// <summary>
        /// IsEnabled has confirmed that the key exists, so the indexer below cannot throw; the
        /// method returns true as soon as one enabled section records reads.
        /// </summary>
        public bool RecordReads(string filer)
        {
            if (!IsEnabled(filer))
            {
                return false;
            }
            foreach (var host in _filers[filer])
            {
                if (!host.IsEnabled)
                {
                    continue;
                }
                if (host.GetRecordReads())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// File creates and directory creates both count; either flag in any enabled section turns
        /// this on.
        /// </summary>
        public bool RecordCreates(string filer)
        {
            if (!IsEnabled(filer))
            {
                return false;
            }
            foreach (var host in _filers[filer])
            {
                if (!host.IsEnabled)
                {
                    continue;
                }
                if (host.GetRecordCreates() || host.GetRecordDirCreates())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// As RecordCreates, combining the file and directory delete flags.
        /// </summary>
        public bool RecordDeletes(string filer)
        {
            if (!IsEnabled(filer))
            {
                return false;
            }
            foreach (var host in _filers[filer])
            {
                if (!host.IsEnabled)
                {
                    continue;
                }
                if (host.GetRecordDeletes() || host.GetRecordDirDeletes())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// As RecordCreates, combining the file and directory rename flags.
        /// </summary>
        public bool RecordRenames(string filer)
        {
            if (!IsEnabled(filer))
            {
                return false;
            }
            foreach (var host in _filers[filer])
            {
                if (!host.IsEnabled)
                {
                    continue;
                }
                if (host.GetRecordRenames() || host.GetRecordDirRenames())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Only the update flag is checked; there is no directory counterpart here.
        /// </summary>
        public bool RecordUpdates(string filer)
        {
            if (!IsEnabled(filer))
            {
                return false;
            }
            foreach (var host in _filers[filer])
            {
                if (!host.IsEnabled)
                {
                    continue;
                }
                if (host.GetRecordUpdates())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// As RecordCreates, combining the file and directory permission-change flags.
        /// </summary>
        public bool RecordPermChanges(string filer)
        {
            if (!IsEnabled(filer))
            {
                return false;
            }
            foreach (var host in _filers[filer])
            {
                if (!host.IsEnabled)
                {
                    continue;
                }
                if (host.GetRecordPermChanges() || host.GetRecordDirPermChanges())
                {
                    return true;
                }
            }
            return false;
        }
    }
}
