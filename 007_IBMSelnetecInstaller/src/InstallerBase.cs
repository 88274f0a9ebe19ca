using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

using IBM.Selnetec.BaseForms;
using IBM.Selnetec.Diagnostics;

namespace IBM.Selnetec.Installer
{
    /// <summary>
    /// Base of a product installer: shows the wizard pages in turn, runs the prerequisite
    /// programs (FormPrerequisite), carries out the file operations and writes the installer's
    /// text log. A product installer derives from it and puts its pages and steps together.
    /// </summary>
    public abstract class InstallerBase : IDisposable
    {
        /// <summary>Exit code reported for a prerequisite that did not end in time (WAIT_TIMEOUT).</summary>
        public const int WaitTimeout = 258;

        private TextLog log;
        private bool disposed = false;

        protected InstallerBase(string logFileName)
        {
            log = new TextLog(logFileName);
        }

        /// <summary>The installer's text log file.</summary>
        public string LogFileName
        {
            get { return log.FileName; }
        }

        public void WriteLog(TextLogEntryType type, string category, string message)
        {
            log.Write(type, category, message);
        }

        /// <summary>
        /// Runs a program and waits for it: timeout in milliseconds, 0 or less waits without
        /// limit. Returns its exit code, or WaitTimeout after killing a program that ran too long.
        /// </summary>
        public int ExecuteCommand(string command, string arguments, bool noWindows, int timeout)
        {
            ProcessStartInfo info = new ProcessStartInfo(command, arguments ?? "");
            info.UseShellExecute = false;
            info.CreateNoWindow = noWindows;

            using (Process process = Process.Start(info))
            {
                if (timeout > 0)
                {
                    if (!process.WaitForExit(timeout))
                    {
                        process.Kill();
                        WriteLog(TextLogEntryType.Error, "Execute", command + " did not end within " + timeout + " ms");
                        return WaitTimeout;
                    }
                }
                else
                    process.WaitForExit();

                WriteLog(TextLogEntryType.Debug, "Execute", command + " exited with " + process.ExitCode);
                return process.ExitCode;
            }
        }

        /// <summary>
        /// Shows the pages in turn: Next (Yes) goes to the next page, Back (No) to the previous one,
        /// anything else (Cancel, closing the window) ends the wizard. True when the last page was
        /// left with Next.
        /// </summary>
        protected bool RunWizard(IList<FormRoot> pages)
        {
            int index = 0;

            while (index < pages.Count)
            {
                DialogResult rc = pages[index].ShowDialog();
                WriteLog(TextLogEntryType.Debug, "Wizard", pages[index].Name + ": " + rc);

                if (rc == DialogResult.Yes)
                    index++;
                else if (rc == DialogResult.No)
                    index = Math.Max(0, index - 1);
                else
                {
                    WriteLog(TextLogEntryType.Information, "Wizard", "Installation cancelled");
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Runs the prerequisites one after the other with the progress dialog; returns null when
        /// all of them succeeded, else the error that stopped them.
        /// </summary>
        protected Exception RunPrerequisites(Prerequisite[] prerequisites)
        {
            if (prerequisites == null || prerequisites.Length == 0)
                return null;

            using (FormPrerequisite form = new FormPrerequisite(this, prerequisites))
            {
                form.ShowDialog();
                if (form.Error != null)
                    WriteLog(TextLogEntryType.Error, "PreReq", form.Error.Message + ": " + form.Error.InnerException.Message);
                return form.Error;
            }
        }

        /// <summary>
        /// Carries out the file operations in order. An operation whose target is in use is
        /// deferred until the next restart (a copy is made beside the target and moved over it at
        /// the restart). Returns true when a restart is needed to finish.
        /// </summary>
        protected bool RunFileOperations(IEnumerable<FileOperation> operations)
        {
            bool rebootNeeded = false;

            foreach (FileOperation operation in operations)
            {
                try
                {
                    Perform(operation);
                    operation.State = FileOperationState.Completed;
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                {
                    WriteLog(TextLogEntryType.Warning, "Files", operation.TargetFile + ": " + ex.Message + "; deferred until restart");
                    try
                    {
                        Defer(operation);
                        operation.State = FileOperationState.Deferred;
                        rebootNeeded = true;
                    }
                    catch (Exception deferError)
                    {
                        operation.State = FileOperationState.Failed;
                        WriteLog(TextLogEntryType.Error, "Files", operation.TargetFile + ": " + deferError.Message);
                        throw;
                    }
                }
                WriteLog(TextLogEntryType.Debug, "Files", operation.GetType().Name + " " + operation.TargetFile + ": " + operation.State);
            }
            return rebootNeeded;
        }

        private static void Perform(FileOperation operation)
        {
            FileCopy copy = operation as FileCopy;
            FileMove move = operation as FileMove;

            if (copy != null)
            {
                if (!copy.ReplaceExisting && File.Exists(copy.TargetFile))
                    return;
                Directory.CreateDirectory(Path.GetDirectoryName(copy.TargetFile));
                File.Copy(copy.SourceFile, copy.TargetFile, true);
            }
            else if (move != null)
            {
                if (File.Exists(move.TargetFile))
                {
                    if (!move.ReplaceExisting)
                        return;
                    File.Delete(move.TargetFile);
                }
                Directory.CreateDirectory(Path.GetDirectoryName(move.TargetFile));
                File.Move(move.SourceFile, move.TargetFile);
            }
            else if (operation is FolderDelete)
            {
                if (Directory.Exists(operation.TargetFile))
                    Directory.Delete(operation.TargetFile, false);
            }
            else if (File.Exists(operation.TargetFile))
                File.Delete(operation.TargetFile);
        }

        private static void Defer(FileOperation operation)
        {
            FileCopy copy = operation as FileCopy;

            if (copy != null)
            {
                // A copy cannot be deferred: the new file is put beside the target and moved over
                // it at the restart.
                string folder = Path.GetDirectoryName(copy.TargetFile);
                string pending = Path.GetFileName(copy.TargetFile) + ".pending";
                File.Copy(copy.SourceFile, Path.Combine(folder, pending), true);
                new FileMove(folder, pending, folder, Path.GetFileName(copy.TargetFile), true).Defer();
            }
            else
                operation.Defer();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            disposed = true;
        }
    }
}
