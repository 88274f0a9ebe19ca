/*
 * Serializable description of a service's name, version, status, account and file path;
 * IsInstalled is true for any status except NotInstalled.
 */
using System;


namespace Configuration.Model
{
	[Serializable]
	public class ServiceInfo
	{
		public string Name { get; set; }
		public string Version { get; set; }
		public ServiceStatus Status { get; set; }
		public string Account { get; set; }
		public string FilePath { get; set; }

		//
		// Properies
		//
		public bool IsInstalled { get { return Status != ServiceStatus.NotInstalled; } }
	}
}
