/*
 * Runs the Nasuni connection test from another application domain; as a MarshalByRefObject, it is
 * called across the domain boundary through a proxy. Its constructor lets that domain find
 * dependencies next to this assembly, and Run forwards to Program.TestEx and turns any exception
 * into a failed result.
 */
using NLog;
using MonitorService.Model;
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;

namespace NasuniMonitor
{
    public class Test : MarshalByRefObject
    {
        private static readonly NLog.Logger Log =
            NLog.LogManager.GetCurrentClassLogger();
        public Test()
        {
            System.AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
        }

        private Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            // Looks for the requested assembly's simple name plus .dll in this assembly's folder;
            // returning null lets the load fail as it normally would.
            var assemblyFile = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), new AssemblyName(args.Name).Name + ".dll");
            Log.Debug("Load assembly {0} into {1}", assemblyFile, System.AppDomain.CurrentDomain.FriendlyName);
            if (!File.Exists(assemblyFile))
            {
                Log.Error("Assembly {0} doesn't exist. Failed to resolve dependency for app domain {1}", assemblyFile, System.AppDomain.CurrentDomain.FriendlyName);
                return null;
            }
            return Assembly.LoadFrom(assemblyFile);
        }

        public object Run(Object parameters)
        {
            try
            {
                Log.Info("Nasuni test");
                var program = new Program();
                return program.TestEx(parameters);
            }
            catch (Exception ex)
            {
                return new TestNasuniResult()
                {
                    Message = ex.Message,
                    Successful = false
                };
            }
        }
    }
}
