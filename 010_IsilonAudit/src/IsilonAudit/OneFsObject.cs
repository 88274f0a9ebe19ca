/*
 * Data classes for shares and access zones. AccessZone derives a Windows-style path each time its
 * path is set, and AccessZoneComparer matches zones by name without regard to case.
 */
using System;
using System.Collections.Generic;
using Dalsanor.Common;

namespace IsilonAudit
{
    class SmbShare
    {
        public string name { get; set; }
        public string path { get; set; }

        public override string ToString()
        {
            return name + ", path=" + path;
        }
    }
    class NfsShare
    {
        public string name { get; set; }
        public string path { get; set; }

        public override string ToString()
        {
            return name + ", path=" + path;
        }
    }

    public static class AccessZoneConstant
    {
        /// <summary>
        /// The wildcard "*" stands for every zone.
        /// </summary>
        public static string AllZones = "*";
    }

    /// <summary>
    /// Access Zone object.
    /// </summary>
    public class AccessZone
    {
        private string _path;
        private string _path_c;

        public string name { get; set; }

        public string path
        {
            get { return _path; }
            set
            {
                _path = value;
                // path_c is filled only here, so it stays null until path has been assigned. When
                // IsNullOrEmpty reports true, path_c becomes just "C:".
                _path_c = value.IsNullOrEmpty() ? "C:" : ConvertPathToWin(value);
            }
        }

        public string path_c { get { return _path_c; } }

        private static string ConvertPathToWin(string value)
        {
            // "/ifs/data/z1" becomes "C:\ifs\data\z1". A path that does not start with "/", such
            // as "ifs/a", is returned unchanged with its forward slashes.
            return !value.StartsWith("/") ? value : "C:" + value.Replace("/", "\\");
        }

        public override string ToString()
        {
            return name;
        }

    }

    /// <summary>
    /// Access Zone equality comparer - compares zones by name.
    /// </summary>
    public class AccessZoneComparer : IEqualityComparer<AccessZone>
    {
        public bool Equals(AccessZone x, AccessZone y)
        {
            // Also returns false when both arguments are null.
            if (x == null || y == null)
            {
                return false;
            }

            if (ReferenceEquals(x, y))
            {
                return true;
            }

            return x.name.EqualsNoCase(y.name);
        }

        public int GetHashCode(AccessZone zone)
        {
            if (zone.name != null)
            {
                // The name is lower-cased before hashing so that names differing only in case hash
                // alike, which matches the case-insensitive Equals. A null name hashes to 0.
                return zone.name.ToLowerInvariant().GetHashCode();
            }
            return 0;
        }
    }
}
