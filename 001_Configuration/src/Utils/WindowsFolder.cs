/*
 * Adds an Allow rule for a SID on a folder, returning false and logging a warning instead of
 * throwing when anything fails.
 */
using System;
using System.Security.AccessControl;
using System.Security.Principal;
using System.IO;
using NLog;

namespace Configuration.Utils
{
	public class WindowsFolder
	{
		private static readonly Logger Log = LogManager.GetCurrentClassLogger();

		public static bool GrantAccess(string folder, string sid, System.Security.AccessControl.FileSystemRights access)
		{
			try
			{
				DirectoryInfo dInfo = new DirectoryInfo(folder);
				DirectorySecurity dSecurity = dInfo.GetAccessControl();
				SecurityIdentifier identifier = new SecurityIdentifier(sid);
				
				// ContainerInherit with ObjectInherit and PropagationFlags.None makes the rule
				// apply to the folder and to its subfolders and files.
				dSecurity.AddAccessRule(new FileSystemAccessRule(identifier,
					access,
					InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
					PropagationFlags.None,
					AccessControlType.Allow));
				// The rule only takes effect once the modified security is written back here.
				dInfo.SetAccessControl(dSecurity);
				return true;
			}
			catch (Exception ex)
			{
				Log.Warn("GrantAccessOnFolder fail: {0}", ex.Message);
				return false;
			}
		}


	}
}
