/*
 * Describes the cluster's audit settings. Equals compares every field, so a settings object read
 * from the server can be checked against one built locally. Clone gives a copy whose lists are new
 * List instances, so changes to the copy's lists leave the original as it is.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RestSharp;
using Dalsanor.Common;

namespace IsilonAudit
{
    /// <summary>
    /// Deserialization class for OneFS audit/settings REST response and serialization class for PUT request.
    /// </summary>
    public class AuditSettings : IEquatable<AuditSettings>
    {
        public List<string> audited_zones { get; set; }
        public List<string> cee_server_uris { get; set; }
        public bool config_auditing_enabled { get; set; }
        public string hostname { get; set; }
        public bool protocol_auditing_enabled { get; set; }

        /// <summary>
        /// Checks both flags first, then the hostname, then the two lists. It returns false at the
        /// first field that differs.
        /// </summary>
        public bool Equals(AuditSettings other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            if (!config_auditing_enabled.Equals(other.config_auditing_enabled))
            {
                return false;
            }

            if (!protocol_auditing_enabled.Equals(other.protocol_auditing_enabled))
            {
                return false;
            }

            // Ordinal comparison, so hostnames that differ only in case count as different.
            if (!string.Equals(hostname, other.hostname))
            {
                return false;
            }

            // Order matters. ["a","b"] against ["b","a"] is unequal, and so is null against an
            // empty list.
            if (!ListsEqual(audited_zones, other.audited_zones))
            {
                return false;
            }

            if (!ListsEqual(cee_server_uris, other.cee_server_uris))
            {
                return false;
            }

            return true;
        }

        public AuditSettings Clone()
        {
            // The strings can be shared because strings are immutable. Only the lists need new
            // instances.
            return new AuditSettings
            {
                audited_zones = (audited_zones != null) ? new List<string>(audited_zones) : null,
                cee_server_uris = (cee_server_uris != null)  ? new List<string>(cee_server_uris) : null,
                config_auditing_enabled = config_auditing_enabled,
                hostname = hostname,
                protocol_auditing_enabled = protocol_auditing_enabled
            };
        }

        private static bool ListsEqual(List<string> list1, List<string> list2)
        {
            // The static Equals is true when both lists are null or are the same instance.
            // Otherwise both must be non-null and hold equal items in the same order.
            return Equals(list1, list2) || (list1 != null && list2 != null && list1.SequenceEqual(list2));
        }
    }

    /// <summary>
    /// Deserialization class for OneFS errors.
    /// </summary>
    class ErrorDescription
    {
        public string code { get; set; }
        public string message{ get; set; }
    }
}
