/*
 * Runs the monitoring app as a Windows service. OnStart builds an App from the start arguments'
 * config (ini file path and assembly name) and starts it, and OnStop disposes it. Start and stop
 * failures are logged as fatal and rethrown.
 */
using System;
using System.ComponentModel;
using System.ServiceProcess;

namespace MonitorService
{
    public class Service : ServiceBase
    {
        private static readonly NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();

        private App _app;

        private IContainer components = null;

        public Service()
        {
            InitializeComponent();
        }

        protected override void OnStart(string[] args)
        {
            try
            {
                var config = MonitorService.Program.GetConfig(args);

                _app = new App(this, config.IniFilePath, config.AssemblyFileName);
                _app.Start();

            }
            catch (Exception e)
            {
                // Rethrowing after logging lets the exception propagate out of OnStart, so the
                // service is not left reported as running.
                Log.FatalException("Failed to start the service. " + e.Message, e);
                throw;
            }
        }

        protected override void OnStop()
        {
            try
            {
                _app.Dispose();
                // Clearing the field drops the reference to the disposed app.
                _app = null;
            }
            catch (Exception e)
            {
                Log.FatalException("Failed to stop the service. " + e.Message, e);
                throw;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
            // 
            // Service
            // 
            this.ServiceName = "Service1";
        }
    }
}
