/*
 * Picks one of four installer variants from the running executable's name, runs it, then
 * optionally starts another process. Main first compiles every method of this assembly and five
 * helper assemblies in advance. It then uses two named events to sync with a splash screen, runs
 * the installer, and disposes it. After that it starts whatever ProcessStartInfo was assigned
 * through AppProc.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.Security.Principal;
using System.Threading;

using Guard = GuardVersion.Version;
using IBM.Selnetec.Installer;
using System.Runtime.CompilerServices;
using System.Reflection;
using IBM.Selnetec.BaseForms;

namespace FamForNasAndSharePointInstaller
{
    /// <summary>
    /// Each value equals the index of its name in the array in setCurrentProduct, so a match index
    /// casts straight to this enum; none (0) means no match.
    /// </summary>
    enum Products
    {
        none,
        EC_NAS,
        EC_SP,
        FAM_NAS,
        FAM_SP,
    }

    class Program
    {
        // Names of various attributes to be displayed
        private const string ProductName = "Windows FamForNasAndSharePoint";
        private const string CompanyName = "IBM";

        /// <summary>
        /// Main disposes this with its using block before the follow-up process is started.
        /// </summary>
        static famForNasAndSharePointInstaller m_Installer;
        static ProcessStartInfo appProc;

        /// <summary>
        /// Write-only; Main reads the stored value only after the installer has run and been
        /// disposed.
        /// </summary>
        public static ProcessStartInfo AppProc
        {
            set { appProc = value; }
        }

        [STAThread]
        public static int Main(string[] args)
        {
            string productName = "";
            int scanOption = 0;

            // Example: a process named "FAMforNASInstaller" matches index 3, giving productName
            // "FAMforNAS" and FAM_NAS.
            setCurrentProduct(out productName, out scanOption);

            // Incorrect Product or Service not installed properly.
            if (scanOption < (int)Products.EC_NAS ||
                scanOption > (int)Products.FAM_SP)
            {
                // No match leaves scanOption at 0, so the program exits here without installing
                // anything.
                return 0;
            }

            switch ((Products)scanOption)
            {
                case Products.EC_NAS: m_Installer = new EcNAS(productName, CompanyName, Guard.GUARD_VER_TEXT); break;
                case Products.EC_SP: m_Installer = new EcSharePoint(productName, CompanyName, Guard.GUARD_VER_TEXT); break;
                case Products.FAM_NAS: m_Installer = new FamNAS(productName, CompanyName, Guard.GUARD_VER_TEXT); break;
                case Products.FAM_SP: m_Installer = new FamSharePoint(productName, CompanyName, Guard.GUARD_VER_TEXT); break;
                default: return 0;
            }
            using (m_Installer)
            {
                Assembly assembly;

                // Sync Splash screen
                // First, make sure all related dll's are JIT-ed so we won't get locked
                // sometime in between
                assembly = Assembly.GetExecutingAssembly();
                JitAssembly(assembly);

                // LoadFrom resolves these relative paths against the current directory.
                assembly = Assembly.LoadFrom("IBM.Selnetec.BaseForms.dll");
                JitAssembly(assembly);

                assembly = Assembly.LoadFrom("IBM.Selnetec.Diagnostics.dll");
                JitAssembly(assembly);

                assembly = Assembly.LoadFrom("IBM.Selnetec.Installer.dll");
                JitAssembly(assembly);

                assembly = Assembly.LoadFrom("IBM.Selnetec.Interop.dll");
                JitAssembly(assembly);

                assembly = Assembly.LoadFrom("IBM.Selnetec.IO.dll");
                JitAssembly(assembly);

                // If either event does not exist, the handshake stops there and the installer runs
                // anyway.
                try
                {
                    // Names come from the matched product name, e.g.
                    // "FAMforNASInstallerRunning#Event"; setting it signals that the installer is
                    // up.
                    EventWaitHandle wh = EventWaitHandle.OpenExisting(productName + "InstallerRunning#Event");
                    wh.Set();
                    wh.Close();

                    wh = EventWaitHandle.OpenExisting(productName + "InstallerSplash#Done");
                    // Blocks with no timeout until the other side sets the Done event.
                    wh.WaitOne();
                    wh.Close();
                }
                catch (WaitHandleCannotBeOpenedException) { }

                m_Installer.Run(null);
            }

            // Started only after the installer has been disposed.
            if (appProc != null)
                Process.Start(appProc);

            return 0;
        }

        /// <summary>
        /// Case-insensitive: both sides are upper-cased before comparing. On no match, scanOption
        /// stays 0 and productName keeps the full process name.
        /// </summary>
        private static void setCurrentProduct(out string productName, out int scanOption)
        {
            scanOption = 0;
            productName = Process.GetCurrentProcess().ProcessName;
            string[] arrProduct = new string[] { "None", "FDECforNAS", "FDECforSP", "FAMforNAS", "FAMforSP" };

            // A process named "NoneInstaller" would match index 0, which Main then rejects.
            for (int i = 0; i < arrProduct.Length; i++) {
                if (arrProduct[i].ToUpper() + "installer".ToUpper() == productName.ToUpper())
                {
                    scanOption = i;
                    productName = arrProduct[i];
                    break;
                }
            }
        
        }

        /// <summary>
        /// Compiles every declared method of every type ahead of use. A method that PrepareMethod
        /// rejects is skipped on its own without stopping the rest.
        /// </summary>
        private static void JitAssembly(Assembly assembly)
        {
            Type[] types = assembly.GetTypes();
            foreach (Type type in types)
            {
                MethodInfo[] methods = type.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Static |
                    BindingFlags.Public | BindingFlags.NonPublic);

                foreach (MethodInfo method in methods)
                {
                    try
                    {
                        System.Runtime.CompilerServices.RuntimeHelpers.PrepareMethod(method.MethodHandle);
                    }
                    catch (Exception)
                    {
                        // Intentionaly ignored
                    }
                }
            }
        }
    }
}
