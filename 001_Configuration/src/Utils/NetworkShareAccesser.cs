/*
 * Checks that a UNC share can be written to and read from under the given credentials, returning
 * an empty string on success or an error message otherwise. TestShare opens a WNetConnection with
 * the credentials and keeps it for the whole test. Inside it, CreateRemoteDirectory makes a
 * uniquely timestamped directory on the share. A file is then written, renamed, read back, deleted
 * and compared with what was written.
 */
using System;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using MonitorService.Model.Utils.WNet;
using NLog;

namespace Configuration.Utils {
	public class NetworkShareAccesser {
		private static readonly Logger Log = LogManager.GetCurrentClassLogger();

		private static String GetHostNameFromShare(String path) {
			if (!path.StartsWith(@"\\")) {
				throw new Exception("Invalid UNC path " + path);
			}

			// Strips the leading backslashes so the host is the text before the next one, e.g.
			// \\srv\share\x becomes srv\share\x and yields srv.
			path = path.Trim(new Char[] { '\\' });
			return path.Substring(0, path.IndexOf('\\'));
		}

		private static String CreateRemoteDirectory(String unc_path) {
			// Try old unc path knowing that this may take couple of seconds
			String newpath = unc_path;
			try {
				Directory.CreateDirectory(newpath);
			} catch (Exception e) {
				Log.Debug("Failed to create remote directory '{0}'. {1}", newpath, e.Message);

				// Creating by host name failed, so each DNS address of the host is tried in turn
				// until one succeeds.
				Boolean success = false;
				var targethost = GetHostNameFromShare(newpath);
				var hostEntry = Dns.GetHostEntry(targethost);

				String old = newpath;
				foreach (IPAddress currentAddress in hostEntry.AddressList) {
					try {
						newpath = old.Replace(targethost, currentAddress.ToString());
						Directory.CreateDirectory(newpath);
						success = true;
						Log.Trace("Remote directory '{0}' created.", newpath);
						break;
					} catch (Exception ex) {
						Log.Debug("Failed to create remote directory '{0}'. {1}", newpath, ex.Message);
					}
				}

				if (!success) {
					throw new Exception(String.Format("Failed to create directory '{0}'", old));
				}
			}

			// Returns the path that was actually created, which may carry an IP address instead of
			// the host name, so callers must use this value rather than their input.
			return newpath;
		}

		/// <param name="unc_path">unc path to sharing folder</param>
		public static String TestShare(String unc_path, String UserName, String Password) {
			String result = String.IsNullOrEmpty(unc_path)
				? "The UNC path is empty."
				: String.Empty;

			// An empty path returns at once without opening a connection.
			if (result != String.Empty)
				return result;

			using (WNetConnection.Connect(UserName, Password)) {
				String machine_name = String.Empty;
				try {
					var currentDate = DateTime.Now.ToString("yyyyMMddHHmmssfff");
					// The millisecond timestamp makes the directory name unique per run, so a test
					// never reuses an existing folder.
					machine_name = Environment.MachineName + "_" + currentDate;
					var file = Path.Combine(unc_path, Environment.MachineName, machine_name);
					var dirPath = CreateRemoteDirectory(file);
					
					// write tmp file
					var path = Path.Combine(dirPath, "tmp_" + currentDate + ".txt");
					// The file holds its own path, so the read-back comparison proves that the
					// write, rename and read all worked.
					var expected = path;
					using (TextWriter tw = new StreamWriter(path, false)) {
						tw.Write(expected);
						tw.Close();
					}

					// rename tmp file to the new one
					var newpath = Path.Combine(dirPath, "tmpNew_" + currentDate + ".txt");
					File.Move(path, newpath);

					// read from tmp file
					String responce;
					using (TextReader tr = new StreamReader(newpath)) {
						responce = tr.ReadToEnd();
						tr.Close();
					}

					// delete tmp file and delete new test directory
					File.Delete(newpath);
					Directory.Delete(dirPath);

					result = responce.Equals(expected) ? String.Empty : "write/read comparison is failed";
				} catch (Exception ex) {
					// Removes the generated directory name from the error text.
					result = ex.Message.Replace(machine_name, "");
				}
			}
			return result;
		}
	}
}
