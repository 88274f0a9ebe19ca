/*
 * Finds the native Program Files folder and lists the root paths of the local fixed drives.
 */
using System;
using System.IO;
using System.Linq;
using Dalsanor.Common;

namespace MonitorService.Model
{
  public static class HostUtils
  {
    public static string GetNativeProgramFilesPath()
    {
      // ProgramW6432 comes first because on 64-bit Windows it names the native folder even in a
      // 32-bit process. The remaining candidates are fallbacks.
      return new[]
      {
        Environment.GetEnvironmentVariable("ProgramW6432"),
        Environment.GetEnvironmentVariable("ProgramFiles"),
        Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles)
      }.FirstOrDefault(path => !path.IsNullOrEmpty());
    }

    public static string[] GetLocalFixedDrives()
    {
      // Trailing separators are trimmed, so "C:\" becomes "C:".
      return DriveInfo.GetDrives().Where(drive => drive.DriveType == DriveType.Fixed)
        .Select(drive => drive.RootDirectory.FullName.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar))
        .ToArray();
    }
  }
}
