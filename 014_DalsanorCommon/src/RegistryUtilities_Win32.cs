/*
 * Applies a DACL given as SDDL to a key on another machine through native Advapi32 calls. The hive
 * name is mapped to its predefined handle, and RegConnectRegistry connects to that hive on the
 * host. RegOpenKey then opens the subkey, and the SDDL is converted and written with
 * RegSetKeySecurity. Each failure throws a plain Exception, which RegistryUtilities wraps.
 */
using System;
using Microsoft.Win32;

namespace Dalsanor.Common
{
    class RegistryUtilities_Win32
    {
      /// <summary>
      /// Matches case-insensitively against the HKEYString names; any other name throws.
      /// </summary>
      public static IntPtr GetHiveByName(string inHiveName)
      {
        if (string.Compare(RegistryUtilities.HKEYString.HKEY_CLASSES_ROOT, inHiveName, true) == 0)
          return HivePtrs.HKEY_CLASSES_ROOT;
        if (string.Compare(RegistryUtilities.HKEYString.HKEY_CURRENT_USER, inHiveName, true) == 0)
          return HivePtrs.HKEY_CURRENT_USER;
        if (string.Compare(RegistryUtilities.HKEYString.HKEY_LOCAL_MACHINE, inHiveName, true) == 0)
          return HivePtrs.HKEY_LOCAL_MACHINE;
        if (string.Compare(RegistryUtilities.HKEYString.HKEY_USERS, inHiveName, true) == 0)
          return HivePtrs.HKEY_USERS;
        if (string.Compare(RegistryUtilities.HKEYString.HKEY_PERFORMANCE_DATA, inHiveName, true) == 0)
          return HivePtrs.HKEY_PERFORMANCE_DATA;
        if (string.Compare(RegistryUtilities.HKEYString.HKEY_CURRENT_CONFIG, inHiveName, true) == 0)
          return HivePtrs.HKEY_CURRENT_CONFIG;
        if (string.Compare(RegistryUtilities.HKEYString.HKEY_DYN_DATA, inHiveName, true) == 0)
          return HivePtrs.HKEY_DYN_DATA;
        throw new Exception("Failed to resolve hive name: " + inHiveName);
      }

      /// <summary>
      /// Only the DACL is written, so the owner, group and audit parts of the SDDL are not applied.
      /// The subkey handle is closed in finally whether the conversion or the set fails. 1U is the
      /// SDDL revision passed to the conversion.
      /// </summary>
      public static void SetRegistryKeyPermissions(string hostName, string hiveName, string keyName, string sddl)
      {
        IntPtr phkResult1;
        if (Imports.RegConnectRegistry(hostName, RegistryUtilities_Win32.GetHiveByName(hiveName), out phkResult1) != 0)
          throw new Exception("Failed to access host " + hostName);
        IntPtr phkResult2;
        if (Imports.RegOpenKey(phkResult1, keyName, out phkResult2) != 0)
          throw new Exception("Failed to access registry key " + keyName);
        try
        {
          IntPtr pSecurityDescriptor;
          uint securityDescriptorSize;
          if (Imports.ConvertStringSecurityDescriptorToSecurityDescriptor(sddl, 1U, out pSecurityDescriptor, out securityDescriptorSize) == 0)
            throw new Exception("Failed to read SDDL string");
          if (Imports.RegSetKeySecurity(phkResult2, SECURITY_INFORMATION.DACL_SECURITY_INFORMATION, pSecurityDescriptor) != 0)
            throw new Exception("Failed to set security on registry key " + keyName);
        }
        finally
        {
          Imports.RegCloseKey(phkResult2);
        }
      }
    }
}
