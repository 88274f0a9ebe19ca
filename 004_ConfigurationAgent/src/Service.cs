/*
 * Windows service wrapper of the agent: OnStart creates and starts an App on the INI path, and
 * OnStop disposes it. Failures in either are logged as fatal with their message and rethrown, so
 * the service control manager sees the start or stop fail.
 */
using System;
using System.ComponentModel;
using System.ServiceProcess;

namespace ConfigurationAgent
{
    public class Service : ServiceBase
    {
        private static readonly NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();

        private App _app;

        public Service()
        {
            ServiceName = Branding.Strings.ConfigurationAgentServiceName;
        }

        protected override void OnStart(string[] args)
        {
            try
            {
                _app = new App(Program.GetIniFilePath());
                _app.Start();
            }
            catch (Exception e)
            {
                Log.FatalException("Failed to start the service. " + e.Message, e);
                throw;
            }
        }

        protected override void OnStop()
        {
            try
            {
                _app.Dispose();
                _app = null;
            }
            catch (Exception e)
            {
                Log.FatalException("Failed to stop the service. " + e.Message, e);
                throw;
            }
        }
    }
}
