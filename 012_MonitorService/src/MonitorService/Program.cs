/*
 * Entry point that reads "--name=value" switches into a Config and runs in one of three modes.
 * Test mode loads the monitor, prints the result of its Test call and exits. A non-interactive
 * session runs the Windows service. An interactive session runs App in the console until 'q' is
 * pressed. Config.IniFilePath prefers the path stored in the registry and otherwise uses a file
 * next to the executable.
 */
using Branding;
using ConfigurationAgent.Management;
using ConfigurationAgent.Utils;
using MonitorService.Model;
using MonitorService.Model.Utils;
using Dalsanor.Common;
using System;
using System.ServiceProcess;

namespace MonitorService
{
    static class Program
    {
		public struct Config
		{
			public string AssemblyFileName { get; set; }
			public string IniFile { get; set; }
			/// <summary>
			/// The path is computed on every read, so each access queries the registry and may run
			/// Initialize.
			/// </summary>
			public string IniFilePath { get { return GetConfigFilePath(this.IniFile); } }
			/// <summary>
			/// TestParams is a class, so copies of this struct share one instance, and GetConfig
			/// changes its fields in place.
			/// </summary>
			public TestParams Test { get; set; }
		}

		public class TestParams
		{
			public bool IsEnabled { get; set; }
			public string UserName { get; set; }
			public string Password { get; set; }
			public string URLs { get; set; }
		}

		private static string GetConfigFilePath(string ini_file)
		{
			// Read from registry
			string file = FileMonitorInstallation.GetIniFilePath();
			// For example, with no usable registry path the file MonitoredHosts.ini in the
			// executable's directory is used.
			if (file.IsNullOrEmpty() || !System.IO.File.Exists(file))
				file = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), ini_file);
			return file;
		}

		public static Config GetConfig(string[] args)
		{
			// Predefined values
			Config config = new Config
			{
				IniFile = Strings.IniFileName,
				AssemblyFileName = "",
				Test = new TestParams { IsEnabled = false }
			};

			// Get command line parameters
			if (args != null)
			{
				// GetCommandLineArgs puts the program path at index 0, which matches no prefix and
				// is skipped. Matching is case-sensitive, and a repeated switch overwrites the
				// earlier value.
				for (int i = 0; i < args.Length; ++i)
				{
					if (args[i].StartsWith("--assembly="))
					{
						config.AssemblyFileName = args[i].Substring("--assembly=".Length);
					}
					if (args[i].StartsWith("--ini-file="))
					{
						config.IniFile = args[i].Substring("--ini-file=".Length);
					}
					if (args[i].StartsWith("--test="))
					{
						bool b = false;
						string value = args[i].Substring("--test=".Length).Trim().ToLower();
						// "1" and "true" enable test mode, and "false" disables it. Any other
						// value, such as "yes" or "0", fails TryParse and leaves the flag false.
						if ( value == "1" || value == "true" )
						{
							config.Test.IsEnabled = true;
						}
						else if (bool.TryParse(value, out b))
						{
							config.Test.IsEnabled = b;
						}
					}
					if (args[i].StartsWith("--UserName="))
					{
						config.Test.UserName = args[i].Substring("--UserName=".Length).Trim();
					}
					if (args[i].StartsWith("--Password="))
					{
						config.Test.Password = args[i].Substring("--Password=".Length).Trim();
					}
					if (args[i].StartsWith("--URLs="))
					{
						config.Test.URLs = args[i].Substring("--URLs=".Length).Trim();
					}
				}
			}
			// Check command line parameters
			if (config.AssemblyFileName.IsNullOrEmpty())
				throw new ArgumentNullException("--assembly", "Required parametered is missing");
			// Done
			return config;
		}

		private static readonly NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();

		static void Main(string[] args)
        {
			try
			{
				// Handle test command
				try
				{
					// A missing --assembly throws here and the exception is swallowed. In console
					// mode the same call below throws again, and that exception reaches the outer
					// handler.
					var conf = GetConfig(Environment.GetCommandLineArgs());
					if (conf.Test.IsEnabled)
					{
						Test(conf.AssemblyFileName, conf.Test);
						return;
					}
				}
				catch { }

				// Run service
				if (!Environment.UserInteractive)
				{
					// The log level is taken from the registry before the service starts.
					TraceUtils.SetNLogLevel(TraceUtils.GetTraceLevelFromRegistry());
					var ServicesToRun = new ServiceBase[] { new Service() };
					ServiceBase.Run(ServicesToRun);
				}
				// Run in console mode
				else
				{
					var conf = GetConfig(Environment.GetCommandLineArgs());
					var logs = new ConsoleLog("MonitorService", true);
					using (var app = new App(null, conf.IniFilePath, conf.AssemblyFileName))
					{
						app.Start();
						Console.WriteLine("Monitoring has been started. Press 'q' to terminate, +/- to change logging verbosity.");
						while (true)
						{
							// The key is not echoed, and it is lowercased so that 'Q' also quits.
							var c = char.ToLower(Console.ReadKey(true).KeyChar);
							if ('q' == c)
								break;
							logs.ProcessKeyInput(c);
						}
						Console.WriteLine("\nStopping...\n");
						// The explicit Stop clears the thread, so disposing the app at the end of
						// the using block does not stop it again.
						app.Stop();
					}
				}
			}
			catch (Exception ex)
			{
				Log.FatalException("Unhandled exception.", ex);
				// The bare throw rethrows with the original stack after the fatal log entry.
				throw;
			}
		}

		private static void Test(string assemblyFileName, TestParams param)
		{
			try
			{
				// Test mode never creates an App. Test receives the user name, password and URLs
				// in that order, and any of them may be null.
				var monitor = App.GetActivityMonitor(assemblyFileName);
				Console.WriteLine(monitor.Test(new string[] { param.UserName, param.Password, param.URLs }));
			}
			catch (Exception ex)
			{
				// Any failure is printed as a serialized result with Successful set to false and
				// the exception message, so the process still exits normally.
				var response = new TestSharePointResult { Successful = false, Message = ex.Message };
				Console.WriteLine(response.SerializeToString());
			}
		}

	}
}
