/*
 * Holds one host's monitoring settings in a layout native code can read, where every list and text
 * value is an IntPtr to HGlobal memory rather than a managed object. Each Set method first runs
 * the matching Clear method, stores the new count, allocates a pointer array and fills each slot
 * with an ANSI copy from StringToHGlobalAnsi. Each Get method walks the same array and copies the
 * strings back. The Clear methods free the strings, then the array, then reset pointer and count
 * to zero, so a second Clear does nothing.
 */
namespace Configuration.Management.NativeApi {
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Unmanaged structure for each host.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet=CharSet.Ansi)]
    public struct ActivityMonitorHostConfig {

        public HostMonitorState state;

        public uint operationsMask;

        /// <summary>
        /// Address of an array of accountExclusionCount pointers, each pointing to an ANSI string
        /// or holding zero.
        /// </summary>
        public IntPtr accountExclusions; // string* accountExclusions

        public uint accountExclusionCount;

        /// <summary>
        /// Same shape as accountExclusions, sized by pathInclusionCount.
        /// </summary>
        public IntPtr pathInclusions; // string* PathsInclusion

        public uint pathInclusionCount;

        /// <summary>
        /// Same shape as accountExclusions, sized by pathExclusionCount.
        /// </summary>
        public IntPtr pathExclusions; // string* pathExclusions

        public uint pathExclusionCount;

        /// <summary>
        /// Single ANSI string; zero reads back as an empty string.
        /// </summary>
        public IntPtr comment; // string* comment

        public IntPtr syslogUri; // string* syslogUri

        /// <summary>
        /// Flat pointer array of extraOptionsCount strings, where each even slot holds a key and
        /// the slot after it holds that key's value.
        /// </summary>
        public IntPtr extraOptions; // string options[key/value]

        public uint extraOptionsCount;

        public static Dictionary<string, string> GetExtraOptions(ref ActivityMonitorHostConfig config) {
            var options = new Dictionary<string, string>();
            // i walks the value slots (1, 3, 5, ...). With a count of 5, the pairs 0/1 and 2/3 are
            // read and slot 4 is never read. A count of 0 or 1 returns an empty dictionary without
            // touching the pointer.
            for (var i = 1; i < config.extraOptionsCount; i += 2) {
                var key = GetExtraOption(ref config, i - 1);
                var value = GetExtraOption(ref config, i);
                // Indexer assignment lets a repeated key keep the value from its last pair instead
                // of throwing.
                options[key] = value;
            }
            return options;
        }

        private static string GetExtraOption(ref ActivityMonitorHostConfig config, int i) {
            // Slot addresses step by pointer size, so in a 64-bit process slot 3 sits 24 bytes
            // past the array start.
            var ptr = new IntPtr(config.extraOptions.ToInt64() + (IntPtr.Size * i));
            var item = Marshal.ReadIntPtr(ptr);
            // A zero slot comes back as an empty string, so a key or value is never null.
            if (item == IntPtr.Zero)
                return "";
            return Marshal.PtrToStringAnsi(item);
        }

        public static void SetExtraOptions(ref ActivityMonitorHostConfig config, string[] values) {
            // The old strings and the old array are freed before the count is replaced, because
            // ClearExtraOptions walks the old count.
            ClearExtraOptions(ref config);
            // The count must be set before filling, because SetExtraOption checks each index
            // against it.
            config.extraOptionsCount = (uint)values.Length;
            // An empty array leaves extraOptions at zero.
            if (config.extraOptionsCount == 0)
                return;
            // Memory from AllocHGlobal is not zeroed; the loop below writes every slot.
            config.extraOptions = Marshal.AllocHGlobal(IntPtr.Size * values.Length);
            for (var i = 0; i < values.Length; ++i)
                SetExtraOption(ref config, i, values[i]);
        }

        private static void SetExtraOption(ref ActivityMonitorHostConfig config, int index, string value) {
            if (index < 0 || index >= config.extraOptionsCount)
                throw new IndexOutOfRangeException();
            // Each string gets its own HGlobal block, which the config owns until
            // ClearExtraOptions frees it.
            var s = Marshal.StringToHGlobalAnsi(value);
            var ptr = new IntPtr(config.extraOptions.ToInt64() + (index * IntPtr.Size));
            Marshal.WriteIntPtr(ptr, s);
        }

        public static void SetComment(ref ActivityMonitorHostConfig config, string value) {
            ClearComment(ref config);
            // ClearComment frees the earlier string, so replacing the comment does not leave the
            // old block allocated.
            config.comment = Marshal.StringToHGlobalAnsi(value);
        }

        public static string GetComment(ref ActivityMonitorHostConfig config) {
            if (config.comment == IntPtr.Zero)
                return "";
            return Marshal.PtrToStringAnsi(config.comment);            
        }

        public static void SetSyslogUri(ref ActivityMonitorHostConfig config, string value) {
            ClearSyslogUri(ref config);
            config.syslogUri = Marshal.StringToHGlobalAnsi(value);
        }

        public static string GetSyslogUri(ref ActivityMonitorHostConfig config) {
            if (config.syslogUri == IntPtr.Zero)
                return "";
            return Marshal.PtrToStringAnsi(config.syslogUri);
        }

        public static string[] GetAccountsExclusion(ref ActivityMonitorHostConfig config) {
            // A zero array pointer yields an empty array even if accountExclusionCount is not
            // zero.
            if (config.accountExclusions == IntPtr.Zero)
                return new string[] {};
            // The result length follows the stored count, so the count must match the real length
            // of the native array.
            var values = new string[config.accountExclusionCount];
            for (var i = 0; i < config.accountExclusionCount; ++i)
                values[i] = GetAccountExclusion(ref config, i);
            return values;
        }

        private static string GetAccountExclusion(ref ActivityMonitorHostConfig config, int i) {
            if (i < 0 || i >= config.accountExclusionCount)
                throw new IndexOutOfRangeException();
            var ptr = new IntPtr(config.accountExclusions.ToInt64() + (IntPtr.Size * i));
            var item = Marshal.ReadIntPtr(ptr);
            if (item == IntPtr.Zero)
                return "";
            return Marshal.PtrToStringAnsi(item);
        }

        public static void SetAccountsExclusion(ref ActivityMonitorHostConfig config, string[] values) {
            // Same order as SetExtraOptions: free the old data, set the count, allocate, then fill
            // each slot.
            ClearAccountExclusions(ref config);
            config.accountExclusionCount = (uint)values.Length;
            if (config.accountExclusionCount == 0)
                return;
            // One pointer-sized slot per value, so 3 values in a 64-bit process take 24 bytes.
            config.accountExclusions = Marshal.AllocHGlobal(IntPtr.Size * values.Length);
            for (var i = 0; i < values.Length; ++i)
                SetAccountExclusion(ref config, i, values[i]);
        }

        private static void SetAccountExclusion(ref ActivityMonitorHostConfig config, int index, string value) {
            if (index < 0 || index >= config.accountExclusionCount)
                throw new IndexOutOfRangeException();
            var s = Marshal.StringToHGlobalAnsi(value);
            var ptr = new IntPtr(config.accountExclusions.ToInt64() + (index * IntPtr.Size));
            Marshal.WriteIntPtr(ptr, s);
        }

        /// <summary>
        /// Same walk as GetAccountsExclusion, over the path inclusion array.
        /// </summary>
        public static string[] GetPathsInclusion(ref ActivityMonitorHostConfig config) {
            if (config.pathInclusions == IntPtr.Zero)
                return new string[] { };
            var values = new string[config.pathInclusionCount];
            for (var i = 0; i < config.pathInclusionCount; ++i)
                values[i] = GetPathInclusion(ref config, i);
            return values;
        }

        private static string GetPathInclusion(ref ActivityMonitorHostConfig config, int i) {
            if (i < 0 || i >= config.pathInclusionCount)
                throw new IndexOutOfRangeException();
            var ptr = new IntPtr(config.pathInclusions.ToInt64() + (IntPtr.Size * i));
            var item = Marshal.ReadIntPtr(ptr);
            if (item == IntPtr.Zero)
                return "";
            return Marshal.PtrToStringAnsi(item);
        }

        /// <summary>
        /// Same walk as GetAccountsExclusion, over the path exclusion array.
        /// </summary>
        public static string[] GetPathsExclusion(ref ActivityMonitorHostConfig config) {
            if (config.pathExclusions == IntPtr.Zero)
                return new string[] { };
            var values = new string[config.pathExclusionCount];
            for (var i = 0; i < config.pathExclusionCount; ++i)
                values[i] = GetPathExclusion(ref config, i);
            return values;
        }

        private static string GetPathExclusion(ref ActivityMonitorHostConfig config, int i) {
            if (i < 0 || i >= config.pathExclusionCount)
                throw new IndexOutOfRangeException();
            var ptr = new IntPtr(config.pathExclusions.ToInt64() + (IntPtr.Size * i));
            var item = Marshal.ReadIntPtr(ptr);
            if (item == IntPtr.Zero)
                return "";
            return Marshal.PtrToStringAnsi(item);
        }

        public static void SetPathsExclusion(ref ActivityMonitorHostConfig config, string[] values) {
            // Frees the old path exclusions before the count changes, as in SetAccountsExclusion.
            ClearPathExclusions(ref config);
            config.pathExclusionCount = (uint)values.Length;
            if (config.pathExclusionCount == 0)
                return;
            config.pathExclusions = Marshal.AllocHGlobal(IntPtr.Size * values.Length);
            for (var i = 0; i < values.Length; ++i)
                SetPathExclusion(ref config, i, values[i]);
        }

        private static void SetPathExclusion(ref ActivityMonitorHostConfig config, int index, string value) {
            if (index < 0 || index >= config.pathExclusionCount)
                throw new IndexOutOfRangeException();
            var s = Marshal.StringToHGlobalAnsi(value);
            var ptr = new IntPtr(config.pathExclusions.ToInt64() + (index * IntPtr.Size));
            Marshal.WriteIntPtr(ptr, s);
        }

        public static void SetPathsInclusion(ref ActivityMonitorHostConfig config, string[] values) {
            // Frees the old path inclusions before the count changes, as in SetAccountsExclusion.
            ClearPathInclusions(ref config);
            config.pathInclusionCount = (uint)values.Length;
            if (config.pathInclusionCount == 0)
                return;
            config.pathInclusions = Marshal.AllocHGlobal(IntPtr.Size * values.Length);
            for (var i = 0; i < values.Length; ++i)
                SetPathInclusion(ref config, i, values[i]);
        }

        private static void SetPathInclusion(ref ActivityMonitorHostConfig config, int index, string value) {
            if (index < 0 || index >= config.pathInclusionCount)
                throw new IndexOutOfRangeException();
            var s = Marshal.StringToHGlobalAnsi(value);
            var ptr = new IntPtr(config.pathInclusions.ToInt64() + (index * IntPtr.Size));
            Marshal.WriteIntPtr(ptr, s);
        }

        /// <summary>
        /// Releases every HGlobal block the config owns and zeroes all its pointers and counts;
        /// state and operationsMask stay as they are. ActivityMonitorHost.ClearConfig calls this
        /// before freeing the config block itself.
        /// </summary>
        public static void Clear(ref ActivityMonitorHostConfig config) {
            ClearAccountExclusions(ref config);
            ClearPathInclusions(ref config);
            ClearPathExclusions(ref config);
            ClearComment(ref config);
            ClearSyslogUri(ref config);
            ClearExtraOptions(ref config);
        }

        public static void ClearExtraOptions(ref ActivityMonitorHostConfig config) {
            if (config.extraOptions == IntPtr.Zero)
                return;
            // The strings are freed before the array that holds their addresses, because that
            // array is needed to find them.
            for (var i = 0; i < config.extraOptionsCount; ++i)
                ClearExtraOption(ref config, i);
            Marshal.FreeHGlobal(config.extraOptions);
            config.extraOptions = IntPtr.Zero;
            config.extraOptionsCount = 0;
        }

        public static void ClearExtraOption(ref ActivityMonitorHostConfig config, int index) {
            // There is no range check here; ClearExtraOptions only passes indexes below
            // extraOptionsCount.
            var ptr = new IntPtr(config.extraOptions.ToInt64() + (index * IntPtr.Size));
            var accountExclusion = Marshal.ReadIntPtr(ptr);
            if (accountExclusion != IntPtr.Zero) {
                // clear
                Marshal.FreeHGlobal(accountExclusion);
                // The slot is zeroed, so a later read of this index returns an empty string
                // instead of a freed address.
                Marshal.WriteIntPtr(ptr, IntPtr.Zero);
            }
        }

        public static void ClearComment(ref ActivityMonitorHostConfig config) {
            if (config.comment == IntPtr.Zero)
                return;
            Marshal.FreeHGlobal(config.comment);
            config.comment = IntPtr.Zero;
        }

        public static void ClearSyslogUri(ref ActivityMonitorHostConfig config) {
            if (config.syslogUri == IntPtr.Zero)
                return;
            Marshal.FreeHGlobal(config.syslogUri);
            config.syslogUri = IntPtr.Zero;
        }

        public static void ClearAccountExclusion(ref ActivityMonitorHostConfig config, int index) {
            var ptr = new IntPtr(config.accountExclusions.ToInt64() + (index * IntPtr.Size));
            var accountExclusion = Marshal.ReadIntPtr(ptr);
            if (accountExclusion != IntPtr.Zero) {
                // clear
                Marshal.FreeHGlobal(accountExclusion);
                Marshal.WriteIntPtr(ptr, IntPtr.Zero);
            }
        }

        public static void ClearAccountExclusions(ref ActivityMonitorHostConfig config) {
            if (config.accountExclusions == IntPtr.Zero)
                return;
            for (var i = 0; i < config.accountExclusionCount; ++i)
                ClearAccountExclusion(ref config, i);
            // Once the strings are gone, the array is freed and the count reset, so the next Set
            // starts from zero.
            Marshal.FreeHGlobal(config.accountExclusions);
            config.accountExclusions = IntPtr.Zero;
            config.accountExclusionCount = 0;
        }

        public static void ClearPathExclusion(ref ActivityMonitorHostConfig config, int index) {
            var ptr = new IntPtr(config.pathExclusions.ToInt64() + (index * IntPtr.Size));
            var str = Marshal.ReadIntPtr(ptr);
            // Unlike ClearAccountExclusion there is no zero check here, but FreeHGlobal does
            // nothing for IntPtr.Zero.
            Marshal.FreeHGlobal(str);
            Marshal.WriteIntPtr(ptr, IntPtr.Zero);
        }

        public static void ClearPathExclusions(ref ActivityMonitorHostConfig config) {
            if (config.pathExclusions == IntPtr.Zero)
                return;
            for (var i = 0; i < config.pathExclusionCount; ++i)
                ClearPathExclusion(ref config, i);
            Marshal.FreeHGlobal(config.pathExclusions);
            config.pathExclusions = IntPtr.Zero;
            config.pathExclusionCount = 0;
        }

        public static void ClearPathInclusion(ref ActivityMonitorHostConfig config, int index) {
            var ptr = new IntPtr(config.pathInclusions.ToInt64() + (index * IntPtr.Size));
            var str = Marshal.ReadIntPtr(ptr);
            // Frees one path inclusion string the same way ClearPathExclusion does.
            Marshal.FreeHGlobal(str);
            Marshal.WriteIntPtr(ptr, IntPtr.Zero);
        }

        public static void ClearPathInclusions(ref ActivityMonitorHostConfig config) {
            if (config.pathInclusions == IntPtr.Zero)
                return;
            for (var i = 0; i < config.pathInclusionCount; ++i)
                ClearPathInclusion(ref config, i);
            Marshal.FreeHGlobal(config.pathInclusions);
            config.pathInclusions = IntPtr.Zero;
            config.pathInclusionCount = 0;
        }
    }
}
