/*
 * File system helpers for the service: a write probe for directories, a copy that replaces the
 * target through a temporary name, recursive clearing of a directory, a content hash, and paths
 * relative to the running assembly. ComputeFileHash is what FileObserver uses to tell real content
 * changes from touches.
 */
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using Dalsanor.Common;

namespace MonitorService.Model.Utils
{
  public static class FileUtils
  {
    public static bool IsDirectoryEmpty(string path)
    {
      // Only direct children are checked, which is enough because any subdirectory already makes
      // the directory non-empty.
      return Directory.GetFiles(path).Length == 0 && Directory.GetDirectories(path).Length == 0;
    }

    public static void EnsureCanWriteToDirectory(string directoryPath)
    {
      Arg.IsNotNullOrEmpty(directoryPath, "directoryPath");
      // Records whether this call created the directory, so the finally block never removes a
      // directory that existed before.
      bool directoryCreated = false;
      if (!Directory.Exists(directoryPath))
      {
        try
        {
          Directory.CreateDirectory(directoryPath);
          directoryCreated = true;
        }
        catch (Exception ex)
        {
          throw new InvalidOperationException("Cannot create directory {0}. {1}".FormatWith(directoryPath, ex.Message), ex);
        }
      }
      try
      {
        // A random name avoids clashing with existing files. The file is written and then deleted
        // to prove both operations work.
        var path = Path.Combine(directoryPath, "write-test-" + Path.GetRandomFileName());
        try
        {
          using (var sw = File.CreateText(path))
          {
            sw.WriteLine("Write test. You can safely delete this file.");
          }
          File.Delete(path);
        }
        catch (Exception ex)
        {
          throw new InvalidOperationException("Cannot create or delete a test file in the directory '{0}'. Error: {1}".FormatWith(directoryPath, ex.Message), ex);
        }
      }
      finally
      {
        // Remove the directory only if it was created here.
        if (directoryCreated && Directory.Exists(directoryPath) && IsDirectoryEmpty(directoryPath))
        {
          // An exception thrown here replaces any exception from the write test that is still
          // propagating.
          try
          {
            Directory.Delete(directoryPath);
          }
          catch (Exception ex)
          {
            throw new InvalidOperationException("Cannot delete directory {0}. {1}".FormatWith(directoryPath, ex.Message), ex);
          }
        }
      }
    }

    public static void CopyFileToDirectory(string sourceFileName, string destinationDirectory)
    {
      Arg.IsNotNullOrEmpty(sourceFileName, "sourceFileName");
      Arg.IsNotNullOrEmpty(destinationDirectory, "destinationDirectory");
      Arg.Satisfies(!Path.GetFileName(sourceFileName).IsNullOrEmpty(), "sourceFileName", "Cannot extract a file name from the path.");
      // For example, copying "D:\a\x.cfg" into "E:\out" goes first to "E:\out\x.cfg.<random
      // name>". The existing target is removed only once the full copy exists.
      string path = Path.Combine(destinationDirectory, Path.GetFileName(sourceFileName));
      string randPath = path + "." + Path.GetRandomFileName();
      Directory.CreateDirectory(Path.GetDirectoryName(path));
      File.Copy(sourceFileName, randPath, true);
      try
      {
        if (File.Exists(path))
        {
          // Attributes are reset so a read-only target can be deleted.
          File.SetAttributes(path, FileAttributes.Normal);
          File.Delete(path);
        }
        File.Move(randPath, path);
      }
      catch (Exception)
      {
        // The temporary copy is removed before rethrowing. A failure in File.Copy itself happens
        // before this try and skips this cleanup.
        File.Delete(randPath);
        throw;
      }
    }

    /// <summary>
    /// Remove all files and directories in the specified directory.
    /// </summary>
    /// <param name="directoryPath"></param>
    public static void CleanDirectory(string directoryPath)
    {
      Arg.IsNotNullOrEmpty(directoryPath, "directoryPath");
      if (!Directory.Exists(directoryPath))
      {
        return;
      }
      var di = new DirectoryInfo(directoryPath);
      // The directory itself is kept and only its contents go. The read-only flag is cleared first
      // because FileInfo.Delete fails on read-only files.
      foreach (var file in di.GetFiles())
      {
        file.IsReadOnly = false;
        file.Delete();
      }
      foreach (var dir in di.GetDirectories())
      {
        // Recursing first clears the read-only flags on nested files, which Delete(true) would
        // otherwise fail on.
        CleanDirectory(dir.FullName);
        dir.Delete(true);
      }
    }

    public static string ComputeFileHash(string filePath)
    {
      Arg.IsNotNullOrEmpty(filePath, "filePath");

      using (var stream = File.OpenRead(filePath))
      {
        using (var sha1 = new SHA1CryptoServiceProvider())
        {
          // Returns the SHA-1 of the content as a 28-character Base64 string. FileObserver treats
          // equal strings as unchanged content.
          return Convert.ToBase64String(sha1.ComputeHash(stream));
        }
      }
    }

    public static string CutLeadingCFromFilePath(this string filePath)
    {
      // Strips a C: drive prefix in either case: "C:\Temp" becomes "\Temp", "C:" alone becomes
      // "\", and "D:\Temp" or "Temp" come back unchanged.
      if (filePath.Length > 0 && filePath.Length >= 2)
      {
        if ('C' == filePath[0] || 'c' == filePath[0])
        {
          if (':' == filePath[1])
          {
            if (filePath.Length != 2)
            {
              string res = filePath.Substring(2);
              return res;
            }
            return @"\";
          }
        }
      }
      return filePath;
    }

    public static string GetCurrentServiceLocation()
    {
      // The directory of the assembly that contains this class, not the process working directory.
      return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
    }

    public static string GetLocalPath(string value)
    {
      // If value is already rooted, Path.Combine returns it unchanged.
      return Path.Combine(GetCurrentServiceLocation(), value);
    }
  }
}
