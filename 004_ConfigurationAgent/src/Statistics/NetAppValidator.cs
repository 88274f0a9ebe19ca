/*
 * Produces certificate-expiry warnings for the FPolicy server when certificate authentication is
 * enabled, caching the result between calls. CheckFPolicyServerCertificate decides whether to
 * rebuild the cache, and RefreshCache parses the certificate and replaces the cached array. With
 * authentication off, the cache is emptied.
 */
using MonitorService.Model;
using Dalsanor.Common;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using NLog;

namespace ConfigurationAgent.Statistics
{
    /// <summary>
    /// This class has only static methods realted to NetApp related checks.
    /// </summary>
    internal static class NetAppValidator
    {
        #region Private members

        /// <summary>
        /// Shared result returned by every call; it is replaced as a whole array and never edited
        /// in place.
        /// </summary>
        private static MonitorService.Model.Warning[] _cachedWarnings = new MonitorService.Model.Warning[0];
        /// <summary>
        /// Detects a changed certificate string by its hash. It starts at 0, so the first
        /// certificate whose hash is not 0 triggers a refresh.
        /// </summary>
        private static int _certificateHashCode = 0;
        private static Stopwatch _lastRefreshTime = Stopwatch.StartNew();
        /// <summary>
        /// Read from configuration with a default of 30 and compared against a whole number of days
        /// until expiry.
        /// </summary>
        private static readonly int ExpireDaysWarning = Config.Get("FPolicyServerCertificate.IntervalSec", 30);
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        #endregion Private members

        public static Warning[] CheckFPolicyServerCertificate(ConfigFile configFile)
        {
            bool useCert = configFile.AgentSettings.FPolicyServerAuth != FPolicyServerAuth.NoAuth;
            if (useCert)
            {
                var certificate = configFile.AgentSettings.FPolicyServerCertificate;
                int hashCode = certificate.GetHashCode();
                // Rebuilds on a new certificate or after more than a day, so an approaching expiry
                // date is noticed even without a certificate change.
                if ((_certificateHashCode != hashCode) ||
                    (_lastRefreshTime.Elapsed > TimeSpan.FromDays(1)))
                {
                    _certificateHashCode = hashCode;
                    _lastRefreshTime.Restart();
                    RefreshCache(certificate);
                }
            }
            else
            {
                _cachedWarnings = new Warning[0];
            }

            return _cachedWarnings;
        }

        private static void RefreshCache(string certificate)
        {
            var warnings = new List<Warning>();
            DateTime notAfterDate;
            var errorHasOccurred = false;

            try
            {
                var x509 = Configuration.Utils.CertificateUtils.LoadCertificateFromString(certificate);
                var notAfter = x509.Certificate.NotAfter;
                notAfterDate = notAfter.Date;
            }
            catch (Exception e)
            {
                // A certificate that cannot be loaded yields a single Warning, and the expiry
                // checks below are skipped.
                warnings.Add(new Warning
                {
                    Type = WarningType.Warning,
                    Message = "Failed to load the FPolicy server certificate. {0}".FormatWith(e.Message)
                });
                errorHasOccurred = true;
                var notAfter = DateTime.MinValue;
                notAfterDate = notAfter.Date;
            }

            if (!errorHasOccurred)
            {
                // Whole days between the expiry date and today, truncated. Expiring tomorrow gives
                // 1 and today gives 0; at the default threshold both produce a Warning rather than
                // an Error.
                int days = (int)(notAfterDate - DateTime.Today).TotalDays;
                if (days < 0)
                {
                    warnings.Add(new Warning
                    {
                        Type = WarningType.Error,
                        Message = "FPolicy server certificate expired on {0}".FormatWith(notAfterDate.ToShortDateString())
                    });
                }
                else if (days <= ExpireDaysWarning)
                {
                    warnings.Add(new Warning
                    {
                        Type = WarningType.Warning,
                        Message = "FPolicy server certificate will expire in {0} days".FormatWith(days)
                    });
                }
            }

            _cachedWarnings = warnings.ToArray();
        }
    }
}
