/*
 * Detects the installed SharePoint version from the registry. The string overload checks the 14.0,
 * 15.0 and 16.0 Web Server Extensions keys in that order, returns the first version found and puts
 * its Location in the out parameter. The enum overload maps the major number of that string to a
 * SharePointVersion.
 */
using System;
using Microsoft.Win32;

using MonitorService.Model.Utils;


namespace Configuration.Model
{
	public static class SharePointVersions
	{
		public static string GetVersion(out string ssom_location)
		{
			ssom_location = string.Empty;
			string version = String.Empty;

			var sp2010 = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Shared Tools\Web Server Extensions\14.0");
			var sp2013 = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Shared Tools\Web Server Extensions\15.0");
			var sp2016 = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Shared Tools\Web Server Extensions\16.0");
			Object result;
			// A key counts only when its SharePoint value is "Installed" and it has a Version;
			// otherwise the next key is tried.
			if (sp2010 != null && (String)sp2010.GetValue("SharePoint") == "Installed")
			{
				result = sp2010.GetValue("Version");
				if (result != null)
				{
					version = result.ToString();
					ssom_location = (string)sp2010.GetValue("Location");
					return version;
				}
			}
			if (sp2013 != null && (String)sp2013.GetValue("SharePoint") == "Installed")
			{
				result = sp2013.GetValue("Version");
				if (result != null)
				{
					version = result.ToString();
					ssom_location = (string)sp2013.GetValue("Location");
					return version;
				}
			}
			if (sp2016 != null && (String)sp2016.GetValue("SharePoint") == "Installed")
			{
				result = sp2016.GetValue("Version");
				if (result != null)
				{
					version = result.ToString();
					ssom_location = (string)sp2016.GetValue("Location");
				}
			}

			// Empty when no key qualifies, which the enum overload maps to Unknown.
			return version;
		}


		public static SharePointVersion GetVersion()
		{
			string dummy;
			var sp_ver_str = GetVersion(out dummy);
			if (sp_ver_str.StartsWith("14."))
				return SharePointVersion.SharePoint2010;

			if (sp_ver_str.StartsWith("15."))
				return SharePointVersion.SharePoint2013;

			if (sp_ver_str.StartsWith("16."))
				return SharePointVersion.SharePoint2016;

			return SharePointVersion.Unknown;
		}


		/// <summary>
		/// Extension method returning the enum member's description text through EnumValue.
		/// </summary>
		public static string GetDescription(this SharePointVersion value)
		{
			return EnumValue.FindDescriptionFor(value);
		}
	}
}
