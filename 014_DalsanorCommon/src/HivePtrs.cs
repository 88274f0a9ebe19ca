/*
 * Predefined root-key handles, one per hive name, that RegistryUtilities_Win32.GetHiveByName hands
 * to RegConnectRegistry.
 */
using System;

namespace Dalsanor.Common
{
    class HivePtrs
    {
	    /// <summary>
	    /// Each literal exceeds Int32.MaxValue, so unchecked((int)...) keeps its bits as a negative
	    /// int; e.g. 0x80000000 becomes Int32.MinValue, which the IntPtr(int) constructor accepts.
	    /// </summary>
	    public static readonly IntPtr HKEY_CLASSES_ROOT = new IntPtr(unchecked((int)0x80000000));
	    public static readonly IntPtr HKEY_CURRENT_USER = new IntPtr(unchecked((int)0x80000001));
	    public static readonly IntPtr HKEY_LOCAL_MACHINE = new IntPtr(unchecked((int)0x80000002));
	    public static readonly IntPtr HKEY_USERS = new IntPtr(unchecked((int)0x80000003));
	    public static readonly IntPtr HKEY_PERFORMANCE_DATA = new IntPtr(unchecked((int)0x80000004));
	    public static readonly IntPtr HKEY_CURRENT_CONFIG = new IntPtr(unchecked((int)0x80000005));
	    public static readonly IntPtr HKEY_DYN_DATA = new IntPtr(unchecked((int)0x80000006));
    }
}
