/*
 * Hosts one monitor plug-in. It loads a named assembly from the executable's own folder, requires
 * exactly one concrete IActivityMonitor implementation in it, and runs that implementation's
 * Monitor method on a dedicated thread, passing this agent and a shared cancellation token. Stop
 * cancels the token and waits for the thread to finish. Dispose calls Stop only while the thread
 * still exists, then defers to the base class. Each constructor call replaces the static instance
 * that Current returns.
 */
using Dalsanor.Common.Performance;
using Dalsanor.Common.Threading;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;

namespace MonitorService
{
	class App : global::MonitorService.Model.Agent, IDisposable
	{
		/// <summary>
		/// This is the single token handed to Monitor; cancelling it is the only way Stop asks the
		/// monitor to return.
		/// </summary>
		private readonly CancellationToken _cancel_source = new CancellationToken();
		private readonly string _ini_file = Branding.Strings.IniFileName;
		private System.Threading.Thread _thread;
		private Model.IActivityMonitor _monitor;
		private string _assembly;
		private bool _disposed = false;
		static private App _instance;
		private ServiceBase _service;
		
		private static readonly NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();

        // Declare properties
        public static App Current
		{
			get { return _instance; }
		}


		public App(ServiceBase service, string ini_file, string assemblyFileName) : base(ini_file, Branding.Strings.IniLocationRegistryKey)
		{
			this._service = service;
			_instance = this;
			// The log file is named after the plug-in, so "Foo.dll" logs as "Foo".
			MonitorService.Model.TraceUtils.SetLogFile(Path.GetFileNameWithoutExtension(assemblyFileName));
			ConfigurationAgent.Utils.UnhandledExceptionsLogger.Initialize();
			MonitorService.Model.Utils.LogUtils.DumpEnvironmentInfo();
			_assembly = assemblyFileName;
			if (string.IsNullOrEmpty(_assembly))
			{
				throw new ArgumentException("Missing required parameter '--assembly [file]'");
			}
			Log.Info("Agent created for {0}", assemblyFileName);
		}

        // It might happen that part of the types we need to return are NULL because the
        // assembly tried to use IsolatedStorage or any classes
        // from other file we didn't install by mistake.
        public static IEnumerable<Type> GetLoadableTypes(Assembly assembly)
        {
            try
            {
              // When some types fail to load, the exception's Types array holds null in their
              // places, and only those nulls are filtered out.
              return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }

		public static Model.IActivityMonitor GetActivityMonitor(string assemblyFileName)
		{
			// Only the file name part of the argument is used, joined to the executable's
			// directory. For example, "C:\x\Foo.dll" loads Foo.dll from beside the executable.
			var classes = GetLoadableTypes(Assembly.Load(AssemblyName.GetAssemblyName(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), Path.GetFileName(assemblyFileName)))))
				.Where(o => !o.IsInterface && !o.IsAbstract)
				.Where(o => typeof(MonitorService.Model.IActivityMonitor).IsAssignableFrom(o)).ToArray();
			// Exactly one match is accepted; both zero and several matches throw, naming the
			// assembly.
			if (classes.Length == 0)
				throw new Exception(string.Format("{0}: No classes found that implements IActivityMonitor interface", assemblyFileName));
			if (classes.Length > 1)
				throw new Exception(string.Format("{0}: Several classes implement IActivityMonitor interface", assemblyFileName));
			// CreateInstance needs a public parameterless constructor and throws
			// MissingMethodException without one.
			return Activator.CreateInstance(classes[0]) as MonitorService.Model.IActivityMonitor;
		}

		public void Start()
		{
			Log.Info("Starting monitoring.");
			_monitor = GetActivityMonitor(_assembly);
			// A new Thread is a foreground thread by default, so the process keeps running until
			// Monitor returns.
			_thread = new System.Threading.Thread(() =>
			{
				_monitor.Monitor(this, _cancel_source);
			});
			_thread.Start();
			Log.Info("Monitoring has been started.");
		}

		public void Stop()
		{
			Log.Info("Application is closing.");
			// The token is cancelled before the join so that Monitor can see the request. If
			// Monitor never checks the token, Join blocks indefinitely.
			_cancel_source.Cancel();
			if (null != _thread)
			{
				_thread.Join();
				_thread = null;
			}
			Log.Info("Monitoring was stopped.");
			Log.Debug(ProfilerManager.GetSnapshot().ToString());
		}

		/// <summary>
		/// Stops monitoring, then lets the base dispose the INI watcher and the registry monitor.
		/// Repeat calls do nothing.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (_disposed)
				return;
			if (disposing)
			{
				Log.Info("Freeing the resources.");
				// After an explicit Stop the thread is null, so a later Dispose does not stop it a
				// second time.
				if (null != _thread)
					Stop();
			}
			_disposed = true;
			base.Dispose(disposing);
		}

		public override void RestartMeAsync()
		{
			// Without a service, as in console mode, the process ends at once with exit code 0.
			if (_service != null)
				_service.Stop();
			else
				Environment.Exit(0);
		}

    }
}
