/*
 * Reads, creates, copies, renames and deletes registry keys and values on the local machine or a
 * remote one, addressed by full paths such as HKEY_LOCAL_MACHINE\Software\X. Construction decides
 * whether the host is local and fills a per-hive cache of base keys. Locally the cache holds the
 * static Registry keys; remotely each hive is opened on first use. Path-based methods split the
 * path into hive and subkey, fetch the hive from the cache, and open or create subkeys in the
 * chosen View. Dispose closes only the cached remote hive keys, never the static local ones.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Security.AccessControl;

namespace Dalsanor.Common
{
    public class RegistryUtilities : IDisposable
    {
        /// <summary>
        /// Host name given to the constructor. It is used to open remote hives and to reach the
        /// host on the Win32 permission path.
        /// </summary>
        private string hostName;
        /// <summary>
        /// True when the host's DNS name equals this machine's. It decides between static and
        /// remote hive keys, what Dispose closes, and how ChangeRegistryKeyRights applies security.
        /// </summary>
        private bool localHost;
        /// <summary>
        /// RegistryView used when opening, creating or deleting subkeys. Default selects the
        /// overloads that take no view argument.
        /// </summary>
        private RegistryView view;
        
        /// <summary>
        /// Separator that RenameSubKey appends to the old key name for its nesting check; the other
        /// helpers use the same character as a literal.
        /// </summary>
        public const char RegistryKeySplitter = '\\';

        public bool IsLocalHost
        {
          get
          {
            return this.localHost;
          }
        }

        public RegistryView View
        {
          get
          {
            return this.view;
          }
          set
          {
            this.view = value;
          }
        }

        /// <summary>
        /// Resolves the given name through DNS and compares the canonical host name with this
        /// machine's, case-sensitively. Two spellings of one machine count as local only when DNS
        /// returns the same name for both. A lookup failure propagates out of the constructor.
        /// </summary>
        protected static bool IsLocalComputer(string inHostName)
        {
          return string.Compare(System.Net.Dns.GetHostEntry(inHostName).HostName, RegistryUtilities.localDnsName, false) == 0;
        }

        /// <summary>
        /// Computed once at type initialization from this machine's own name. A failed lookup here
        /// surfaces as a TypeInitializationException on first use of the class.
        /// </summary>
        private static string localDnsName = System.Net.Dns.GetHostEntry(System.Net.Dns.GetHostName()).HostName;

        /// <summary>
        /// Splits on backslashes and drops empty pieces, so doubled, leading or trailing separators
        /// vanish; e.g. \HKEY_USERS\\A\ gives HKEY_USERS and A.
        /// </summary>
        public static string[] SplitRegistryPath(string inKeyPath)
        {
          return inKeyPath.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Joins the pieces with single backslashes, reversing the array split. Empty pieces that
        /// the split dropped are not restored.
        /// </summary>
        public static string JoinRegistryPath(string[] inKeyPath)
        {
          return string.Join(new string('\\', 1), inKeyPath);
        }

        /// <summary>
        /// Cache of base keys per hive. Initialize adds an entry for each of the seven hives, so
        /// lookups by those values always find an entry; a null entry means a remote hive that has
        /// not been opened yet.
        /// </summary>
        private Dictionary<RegistryHive, RegistryKey> HiveKeys = new Dictionary<RegistryHive, RegistryKey>();
        /// <summary>
        /// Hive names accepted at the start of a path. Both hive lookups compare them ignoring
        /// case.
        /// </summary>
        public class HKEYString
        {
          public const string HKEY_CLASSES_ROOT = "HKEY_CLASSES_ROOT";

          public const string HKEY_CURRENT_USER = "HKEY_CURRENT_USER";

          public const string HKEY_LOCAL_MACHINE = "HKEY_LOCAL_MACHINE";

          public const string HKEY_USERS = "HKEY_USERS";

          public const string HKEY_PERFORMANCE_DATA = "HKEY_PERFORMANCE_DATA";

          public const string HKEY_CURRENT_CONFIG = "HKEY_CURRENT_CONFIG";

          public const string HKEY_DYN_DATA = "HKEY_DYN_DATA";
        }

        /// <summary>
        /// Uses RegistryView.Default, so subkey operations go through the view-less overloads.
        /// </summary>
        public RegistryUtilities(string inHostName)
        {
          this.Initialize(inHostName, RegistryView.Default);
        }

        public RegistryUtilities(string inHostName, RegistryView view)
        {
          this.Initialize(inHostName, view);
        }

        // Performs local and remote host initialization
        private void Initialize(string inHostName, RegistryView view)
        {
          this.hostName = inHostName;
          this.localHost = IsLocalComputer(this.hostName);
          this.view = view;
          if (this.localHost == true)
          {
              // On local host use standart (static) hive's keys
              HiveKeys.Add(RegistryHive.ClassesRoot, Registry.ClassesRoot);
              HiveKeys.Add(RegistryHive.CurrentConfig, Registry.CurrentConfig);
              HiveKeys.Add(RegistryHive.CurrentUser, Registry.CurrentUser);
              HiveKeys.Add(RegistryHive.DynData, Registry.DynData);
              HiveKeys.Add(RegistryHive.LocalMachine, Registry.LocalMachine);
              HiveKeys.Add(RegistryHive.PerformanceData, Registry.PerformanceData);
              HiveKeys.Add(RegistryHive.Users, Registry.Users);
          }
          else
          {
              // On remote host creates null hive's keys
              HiveKeys.Add(RegistryHive.ClassesRoot, null);
              HiveKeys.Add(RegistryHive.CurrentConfig, null);
              HiveKeys.Add(RegistryHive.CurrentUser, null);
              HiveKeys.Add(RegistryHive.DynData, null);
              HiveKeys.Add(RegistryHive.LocalMachine, null);
              HiveKeys.Add(RegistryHive.PerformanceData, null);
              HiveKeys.Add(RegistryHive.Users, null);
          }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        private void Dispose(bool disposing)
        {
            // Local entries are the shared static Registry keys, so only a remote instance closes
            // its cache. The closed keys stay in the dictionary, so later calls on this instance
            // receive a closed key.
            if ((disposing) && (this.localHost == false))
            {
                // closes remote keys
                foreach (KeyValuePair<RegistryHive, RegistryKey> pair in this.HiveKeys)
                {
                    if (pair.Value != null)
                        pair.Value.Close();
                }
            }
        }

        /// <summary>
        /// On the first request for a hive, opens the remote base key and caches it. On a local
        /// instance the entry is never null, so the static key is returned. OpenRemoteBaseKey
        /// failures propagate unwrapped from here.
        /// </summary>
        public RegistryKey GetRegistryKeyForHive(RegistryHive inHive)
        {
          if (this.HiveKeys[inHive] == null)
          {
            this.HiveKeys[inHive] = RegistryKey.OpenRemoteBaseKey(inHive, this.hostName);
          }
          return this.HiveKeys[inHive];
        }

        /// <summary>
        /// Maps the name to a hive ignoring case (e.g. hkey_local_machine gives LocalMachine), then
        /// fetches its base key. An unknown name, a failed remote open or a null key each become an
        /// ERegistryUtilitiesWarning, so this method never returns null.
        /// </summary>
        public RegistryKey GetRegistryHiveByName(string inHiveName)
        {
          RegistryHive inHive;
          if (string.Compare(inHiveName, RegistryUtilities.HKEYString.HKEY_CLASSES_ROOT, true) == 0)
          {
            inHive = RegistryHive.ClassesRoot;
          }
          else if (string.Compare(inHiveName, RegistryUtilities.HKEYString.HKEY_CURRENT_USER, true) == 0)
          {
            inHive = RegistryHive.CurrentUser;
          }
          else if (string.Compare(inHiveName, RegistryUtilities.HKEYString.HKEY_LOCAL_MACHINE, true) == 0)
          {
            inHive = RegistryHive.LocalMachine;
          }
          else if (string.Compare(inHiveName, RegistryUtilities.HKEYString.HKEY_USERS, true) == 0)
          {
            inHive = RegistryHive.Users;
          }
          else if (string.Compare(inHiveName, RegistryUtilities.HKEYString.HKEY_PERFORMANCE_DATA, true) == 0)
          {
            inHive = RegistryHive.PerformanceData;
          }
          else if (string.Compare(inHiveName, RegistryUtilities.HKEYString.HKEY_CURRENT_CONFIG, true) == 0)
          {
            inHive = RegistryHive.CurrentConfig;
          }
          else
          {
              if (string.Compare(inHiveName, RegistryUtilities.HKEYString.HKEY_DYN_DATA, true) != 0)
                  throw new ERegistryUtilitiesWarning("GetRegistryHiveByName", inHiveName, "Unknown hive name");
              inHive = RegistryHive.DynData;
          }
          RegistryKey registryHive;
          try
          {
              registryHive = this.GetRegistryKeyForHive(inHive);
          }
          catch (Exception ex)
          {
              throw new ERegistryUtilitiesWarning("GetRegistryHiveByName", inHiveName, string.Format("Registry hive not exist ({0})", ex.Message));
          }
          if (registryHive == null)
          {
              throw new ERegistryUtilitiesWarning("GetRegistryHiveByName", inHiveName, "Registry hive not exist");
          }
          return registryHive;
        }

        /// <summary>
        /// Splits at the first backslash into the hive name and the rest. HKEY_USERS\A\B gives
        /// HKEY_USERS and A\B. HKEY_USERS alone gives the whole string as the hive and an empty
        /// subkey, and so does HKEY_USERS\, because the index equals Length-1. Null, empty or a
        /// leading backslash returns false with both outputs empty.
        /// </summary>
        protected static bool SplitRegistryPath(string inKeyPath, out string hiveName, out string subkeyPath)
        {
          hiveName = string.Empty;
          subkeyPath = string.Empty;
          if (string.IsNullOrEmpty(inKeyPath))
          {
            return false;
          }
          int index = inKeyPath.IndexOf('\\');
          if (index == 0)
          {
            return false;
          }
          if (index < 0)
          {
            // With no separator, the whole path is the hive name.
            index = inKeyPath.Length;
          }
          hiveName = inKeyPath.Substring(0, index);
          if (index < inKeyPath.Length - 1)
          {
            subkeyPath = inKeyPath.Substring(index + 1, inKeyPath.Length - index - 1);
          }
          return true;
        }

        /// <summary>
        /// Returns a new handle to the hive when the subkey is empty, so callers that dispose the
        /// result leave the cached hive handle open. Subkeys open writable, and are null when missing.
        /// </summary>
        private RegistryKey GetRegistryKey(string inHiveName, string inSubkeyPath)
        {
            RegistryKey registryHiveByName = this.GetRegistryHiveByName(inHiveName);
            if (registryHiveByName == null)
            {
                return (RegistryKey)null;
            }
            if (string.IsNullOrEmpty(inSubkeyPath))
            {
                return registryHiveByName.OpenSubKey(string.Empty, true);
            }
            // Opens the subkey in the specified view, if this.View is specified
            if (this.View == RegistryView.Default)
                return registryHiveByName.OpenSubKey(inSubkeyPath, true);
            else
                return registryHiveByName.OpenSubKey(inSubkeyPath, true, this.View);
        }

        /// <summary>
        /// Returns null for a path that cannot be split; an unknown hive name still throws from
        /// GetRegistryHiveByName.
        /// </summary>
        public RegistryKey GetRegistryKey(string inKeyPath)
        {
          string inHiveName;
          string inSubkeyPath;
          if (!SplitRegistryPath(inKeyPath, out inHiveName, out inSubkeyPath))
            return (RegistryKey) null;
          return this.GetRegistryKey(inHiveName, inSubkeyPath);
        }

        /// <summary>
        /// Splits off the last path element as outKeyName and opens its parent writable; e.g.
        /// HKEY_CURRENT_USER\A\B opens HKEY_CURRENT_USER\A with outKeyName B. With no backslash, or
        /// only a leading one, outKeyName stays empty and the whole path is opened. A trailing
        /// backslash likewise yields an empty name.
        /// </summary>
        public RegistryKey GetParentRegistryKeyWKeyName(string inKeyPath, out string outKeyName)
        {
            outKeyName = string.Empty;
            if (string.IsNullOrEmpty(inKeyPath))
              return (RegistryKey) null;
            int length = inKeyPath.LastIndexOf('\\');
            if (length > 0)
            {
                outKeyName = inKeyPath.Substring(length + 1, inKeyPath.Length - length - 1);
                inKeyPath = inKeyPath.Substring(0, length);
            }
            return this.GetRegistryKey(inKeyPath);
        }

        /// <summary>
        /// Walks the path from the hive, calling CreateSubKey for each element, so missing levels
        /// are created and existing ones opened; each step replaces the current key. For a path
        /// that names only a hive the loop does not run, and the cached hive key itself is
        /// returned.
        /// </summary>
        public RegistryKey CreateRegistryKey(string inKeyPath)
        {
          string[] strArray = RegistryUtilities.SplitRegistryPath(inKeyPath);
          // An empty path, or one made only of backslashes, splits into no elements.
          if (strArray.Length == 0)
            throw new ERegistryUtilitiesWarning("CreateRegistryKey", inKeyPath, "Registry key name is empty");
          RegistryKey registryKey = this.GetRegistryHiveByName(strArray[0]);
          if (registryKey == null)
            return (RegistryKey) null;
          for (int index = 1; index < strArray.Length; ++index)
          {
            registryKey = registryKey.CreateSubKey(strArray[index], RegistryKeyPermissionCheck.ReadWriteSubTree);
            if (registryKey == null)
              break;
          }
          if (registryKey == null)
            throw new ERegistryUtilitiesWarning("CreateRegistryKey", inKeyPath, "Registry key name is empty");
          return registryKey;
        }

        /// <summary>
        /// Renames the last element of sourceKeyPath within its parent and returns the new key.
        /// E.g. HKEY_CURRENT_USER\A\Old renamed to New gives HKEY_CURRENT_USER\A\New.
        /// </summary>
        public RegistryKey RenameSubKey(string sourceKeyPath, string newSubKeyName, bool createIfNotExist)
        {
          string outKeyName;

          using(RegistryKey parentKey = GetParentRegistryKeyWKeyName(sourceKeyPath, out outKeyName))
          {
              // Throws when the new name lies below the old key, in the current culture and
              // ignoring case, e.g. renaming "abc" to "abc\\d", and when the path names no key.
              if (outKeyName.Length == 0 || newSubKeyName.StartsWith(outKeyName + RegistryKeySplitter, StringComparison.CurrentCultureIgnoreCase))
                  throw new ERegistryUtilitiesWarning("RenameSubKey", sourceKeyPath, "New subkey inside target");
              // With createIfNotExist the source key is created and its handle released at once,
              // so the static overload can open it.
              if(createIfNotExist)
              {
                  RegistryKey sourceKey = CreateRegistryKey(sourceKeyPath);
                  if (sourceKey != null)
                      sourceKey.Dispose();
              }
              if(parentKey == null)
                  throw new ERegistryUtilitiesWarning("RenameSubKey", sourceKeyPath, "Target key does not exist");
              // Passes the instance View, so the static overload opens, creates and deletes in
              // that same view.
              return RenameSubKey(parentKey, outKeyName, newSubKeyName, createIfNotExist, View);
          }
        }

        public static RegistryKey RenameSubKey(RegistryKey parentKey, string subKeyName, string newSubKeyName, bool createIfNotExist)
        {
            return RenameSubKey(parentKey, subKeyName, newSubKeyName, createIfNotExist, RegistryView.Default);
        }

        /// <summary>
        /// Copies the subkey tree to newSubKeyName and only then deletes the original, so an
        /// exception during the copy leaves the source intact. A missing source returns null, or
        /// with createIfNotExist yields an empty new key. An existing target name throws before
        /// anything is written.
        /// </summary>
        public static RegistryKey RenameSubKey(RegistryKey parentKey, string subKeyName, string newSubKeyName, bool createIfNotExist, RegistryView view)
        {
            // The source is opened read-only: it is only read here and is later deleted through
            // parentKey.
            using (RegistryKey sourceKey = (view == RegistryView.Default) ? parentKey.OpenSubKey(subKeyName) : parentKey.OpenSubKey(subKeyName, view))
            {
                if ((sourceKey == null) && (!createIfNotExist))
                    return null;

                using (RegistryKey newKeyCheck = (view == RegistryView.Default) ? parentKey.OpenSubKey(newSubKeyName) : parentKey.OpenSubKey(newSubKeyName, view))
                {
                    if (newKeyCheck != null)
                        throw new ERegistryUtilitiesWarning("CopyRegistryKey", parentKey.Name + @"\" + subKeyName, string.Format("Can't rename key, key with same name is already exist: {0}", newSubKeyName));
                }

                // The destination is left out of a using block because it is the return value.
                RegistryKey destinationKey = (view == RegistryView.Default) ? parentKey.CreateSubKey(newSubKeyName) : parentKey.CreateSubKey(newSubKeyName, view);
                if (sourceKey != null)
                {
                    CopyRegistryKey(sourceKey, destinationKey, view);

                    if (view == RegistryView.Default)
                        parentKey.DeleteSubKeyTree(subKeyName);
                    else
                        parentKey.DeleteSubKeyTree(subKeyName, view);
                }

                return destinationKey;
            }
        }

        public static bool CopyRegistryKey(RegistryKey sourceKey, RegistryKey destinationKey)
        {
            return CopyRegistryKey(sourceKey, destinationKey, RegistryView.Default);
        }

        public static bool CopyRegistryKey(RegistryKey sourceKey, RegistryKey destinationKey, RegistryView view)
        {
            // Copies every value with its own kind. DoNotExpandEnvironmentNames keeps expandable
            // strings in their raw %VAR% form, and SetValue replaces any value of the same name
            // already in the destination.
            String[] valueNames = sourceKey.GetValueNames();
            foreach (String valueName in valueNames)
            {
                object objValue = sourceKey.GetValue(valueName, (object)null, RegistryValueOptions.DoNotExpandEnvironmentNames);
                RegistryValueKind valKind = sourceKey.GetValueKind(valueName);
                destinationKey.SetValue(valueName, objValue, valKind);
            }

            // Recurses depth-first, creating or opening each destination subkey and disposing both
            // handles once its subtree is done. The method either returns true or throws; it never
            // returns false.
            String[] subKeyNames = sourceKey.GetSubKeyNames();
            foreach (String subKeyName in subKeyNames)
            {
                using (RegistryKey sourceSubKey = (view == RegistryView.Default) ? sourceKey.OpenSubKey(subKeyName) : sourceKey.OpenSubKey(subKeyName, view))
                using (RegistryKey destSubKey = (view == RegistryView.Default) ? destinationKey.CreateSubKey(subKeyName) : destinationKey.CreateSubKey(subKeyName, view))
                    CopyRegistryKey(sourceSubKey, destSubKey, view);
            }
            
            return true;
        }

        /// <summary>
        /// Copies between two paths in the instance View. Returns false when the source key does
        /// not exist, and deletes the source tree afterwards when deleteOldKey is set.
        /// </summary>
        public bool CopyRegistryKey(string sourceKey, string destinationKey, bool deleteOldKey)
        {
            bool bRet;
            // Both handles are acquired before the null checks, so the destination path is created
            // even when the source is missing.
            using (RegistryKey source = GetRegistryKey(sourceKey))
            using (RegistryKey destination = CreateRegistryKey(destinationKey))
            {
                if (source == null)
                    return false;

                if (destination == null)
                    throw new ERegistryUtilitiesWarning("CopyRegistryKey", destinationKey, "Can't create registry key");
                
                bRet = CopyRegistryKey(source, destination, View);
            }
            // The deletion runs after the using blocks have closed both handles, so the source
            // tree is removed only once the copy has finished.
            if (bRet && deleteOldKey)
                DeleteRegistryKey(sourceKey);

            return bRet;
        }

        /// <summary>
        /// Deletes a key and its subtree. A missing parent or a missing key returns silently,
        /// whereas DeleteSubKeyTree on its own would throw for a missing subkey.
        /// </summary>
        public void DeleteRegistryKey(string inKeyPath)
        {
            string outKeyName;

            using (RegistryKey parentKey = GetParentRegistryKeyWKeyName(inKeyPath, out outKeyName))
            {
                if (parentKey == null)
                    return;

                using (RegistryKey key = (this.View == RegistryView.Default) ? parentKey.OpenSubKey(outKeyName) : parentKey.OpenSubKey(outKeyName, this.View))
                {
                    if (key != null)
                    {
                        if (View == RegistryView.Default)
                            parentKey.DeleteSubKeyTree(outKeyName);
                        else
                            parentKey.DeleteSubKeyTree(outKeyName, View);
                    }
                    return;
                }
            }
        }

        /// <summary>
        /// Parses the SDDL into access rules and adds them to the key's current rules rather than
        /// replacing those rules. The merged security is then written through SetAccessControl
        /// locally, or as SDDL over the Win32 path for a remote host. A malformed SDDL string
        /// throws before the key is opened.
        /// </summary>
        public void ChangeRegistryKeyRights(string inKeyPath, string inRightsSddl)
        {
          string inMessage = "ChangeRegistryKeyRights";
          RegistrySecurity registrySecurity1 = new RegistrySecurity();
          registrySecurity1.SetSecurityDescriptorSddlForm(inRightsSddl);
          using (RegistryKey key = GetRegistryKey(inKeyPath))
          {
            if (key == null)
              throw new ERegistryUtilitiesWarning(inMessage, inKeyPath, "Registry key not exist");
            RegistrySecurity registrySecurity2 = key.GetAccessControl(AccessControlSections.All);
            // Takes both explicit and inherited rules, with identities translated to account
            // names; a SID that maps to no account makes the translation throw.
            foreach (RegistryAccessRule rule in registrySecurity1.GetAccessRules(true, true, typeof (System.Security.Principal.NTAccount)))
              registrySecurity2.AddAccessRule(rule);
            if (this.localHost)
            {
              key.SetAccessControl(registrySecurity2);
              return;
            }
            this.SetRegistryAccessControlWin32(inKeyPath, registrySecurity2);
          }
        }

        /// <summary>
        /// Converts the merged security to SDDL and passes it to the native path together with the
        /// hive and subkey names. Split failures and native errors are both rethrown as
        /// ERegistryUtilitiesWarning carrying the original message.
        /// </summary>
        private void SetRegistryAccessControlWin32(string inKeyPath, RegistrySecurity inRegistrySecurity)
        {
          string inMessage = "SetRegistryAccessControlWin32";
          string inHive;
          string subKeyName;
          if (!SplitRegistryPath(inKeyPath, out inHive, out subKeyName))
            throw new ERegistryUtilitiesWarning(inMessage, inKeyPath, string.Format("Can't resolve registry path {0}", (object) inKeyPath));
          try
          {
              RegistryUtilities_Win32.SetRegistryKeyPermissions(this.hostName, inHive, subKeyName, inRegistrySecurity.GetSecurityDescriptorSddlForm(AccessControlSections.All));
          }
          catch (Exception ex)
          {
              throw new ERegistryUtilitiesWarning(inMessage, inKeyPath, ex.Message);
          }
        }

        /// <summary>
        /// Writes a value into the key, first creating the key path when createLocation is set. An
        /// existing value is replaced only when overwrite is set; otherwise the method throws.
        /// Unsigned numbers are converted to the signed types that SetValue expects for DWord and
        /// QWord.
        /// </summary>
        public void NewRegistryValue(string inKeyPath, string inValueName, object inValueData, RegistryValueKind inValueKind, bool createLocation, bool overwrite)
        {
          string inMessage = "NewRegistryValue";
          using (RegistryKey registryKey = createLocation ? this.CreateRegistryKey(inKeyPath) : this.GetRegistryKey(inKeyPath))
          {
            if (registryKey == null)
              throw new ERegistryUtilitiesWarning(inMessage, inKeyPath, inValueName, "Target key not exist");
            // try to get value, DoNotExpandEnvironmentNames avoids expanding %PROGRAMFILES% to "C:\Program files" for example
            object value = registryKey.GetValue(inValueName, null, RegistryValueOptions.DoNotExpandEnvironmentNames);
            // if value exists and overwrite is set to true, delete current value
            if(value != null && overwrite == true)
            {
              registryKey.DeleteValue(inValueName, false);
              value = null;
            }
            // if value doesn't exist (or was deleted), create it
            if(value == null)
            {
              switch(inValueKind)
              {
                case RegistryValueKind.DWord: 
                  // In the default unchecked context the cast keeps all 32 bits; e.g. 4294967295u
                  // is stored as -1, which is the same DWORD bits 0xFFFFFFFF.
                  if (inValueData is UInt32)
                    inValueData = (Int32)((UInt32)inValueData);
                  break;
                case RegistryValueKind.QWord:
                  // Same reinterpretation for 64 bits; e.g. UInt64.MaxValue is stored as -1.
                  if (inValueData is UInt64)
                    inValueData = (Int64)((UInt64)inValueData);
                  break;
              }
              registryKey.SetValue(inValueName, inValueData, inValueKind);
              return;
            }
            throw new ERegistryUtilitiesWarning(inMessage, inKeyPath, inValueName, "Registry value already exist, not overwrited");
          }
        }

        /// <summary>
        /// Rewrites a value, optionally renaming it and changing its data or kind. The kind comes
        /// from newValueKind unless that is Unknown, else from the existing value. A null
        /// newValueName keeps the name, and a null newValueData keeps the old data. The old value
        /// is deleted, then NewRegistryValue writes the new one with overwrite set, replacing any
        /// value already under the new name. E.g. renaming A to B with Unknown kind and null data
        /// moves A's data and kind to B.
        /// </summary>
        public void ModifyRegistryValue(string inKeyPath, string inValueName, string newValueName, object newValueData, RegistryValueKind newValueKind, bool createLocation, bool createValue)
        {
          string inMessage = "ModifyRegistryValue";
          // createLocation is also passed on to NewRegistryValue, which opens the key a second
          // time.
          using (RegistryKey registryKey = createLocation ? this.CreateRegistryKey(inKeyPath) : this.GetRegistryKey(inKeyPath))
          {
            if (registryKey == null)
              throw new ERegistryUtilitiesWarning(inMessage, inKeyPath, inValueName, "Target key not exist");
            object oldValueData = registryKey.GetValue(inValueName, (object) null, RegistryValueOptions.DoNotExpandEnvironmentNames);
            bool isNewVal = oldValueData == null;
            if (isNewVal && !createValue)
              throw new ERegistryUtilitiesWarning(inMessage, inKeyPath, inValueName, "Registry value not exist");
            RegistryValueKind valueKind;
            if (newValueKind != RegistryValueKind.Unknown)
              valueKind = newValueKind;
            else if (!isNewVal)
              valueKind = registryKey.GetValueKind(inValueName);
            else
              throw new ERegistryUtilitiesWarning(inMessage, inKeyPath, inValueName, "Registry value not exist. Can't create new");
            if (newValueName == null)
              newValueName = inValueName;
            if (newValueData == null)
            {
              if (isNewVal)
                throw new ERegistryUtilitiesWarning(inMessage, inKeyPath, inValueName, "Registry value not exist. Can't create new");
              newValueData = oldValueData;
            }
            // Deleting before the write means a rename leaves nothing under the old name; when the
            // name is unchanged, NewRegistryValue simply creates the value again.
            if (inValueName != null && !isNewVal)
              registryKey.DeleteValue(inValueName, false);
            this.NewRegistryValue(inKeyPath, newValueName, newValueData, valueKind, createLocation, true);
          }
        }

        /// <summary>
        /// Does nothing when the key is missing, and DeleteValue with false does not throw for a
        /// missing value.
        /// </summary>
        public void DeleteRegistryValue(string inKeyPath, string inValueName)
        {
            using (RegistryKey registryKey = this.GetRegistryKey(inKeyPath))
            {
                if (registryKey != null)
                    registryKey.DeleteValue(inValueName, false);
            }
        }
    }
}
