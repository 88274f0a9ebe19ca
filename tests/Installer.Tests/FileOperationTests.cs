/*
 * Drives the installer base class's file operations and prerequisite runs through a small subclass
 * that exposes its protected runners. One test applies copies, a move and deletes together and
 * checks every state and file; one shows a blocked move being deferred and a missing source
 * failing; one shows prerequisites returning null on success and the wrapped exit code of a
 * failing program.
 */
using System;
using System.ComponentModel;
using System.IO;
using IBM.Selnetec.Installer;
using Xunit;

namespace Installer.Tests
{
    /// <summary>The installer's file operations and prerequisite programs (InstallerBase).</summary>
    public class FileOperationTests
    {
        public FileOperationTests()
        {
            // xUnit builds a new instance for each test, so the shared test environment is ensured
            // before every one.
            TestEnvironment.Ensure();
        }

        private class Installer : InstallerBase
        {
            public Installer() : base(Path.Combine(TestEnvironment.Root, "operations.log")) { }
            public bool Files(params FileOperation[] operations) { return RunFileOperations(operations); }
            public Exception Prerequisites(params Prerequisite[] prerequisites) { return RunPrerequisites(prerequisites); }
        }

        [Fact]
        public void CopiesMovesAndDeletesAtOnce()
        {
            string source = TestEnvironment.NewFolder("source");
            string target = TestEnvironment.NewFolder("target");
            File.WriteAllText(Path.Combine(source, "new.txt"), "new");
            File.WriteAllText(Path.Combine(source, "move.txt"), "moved");
            File.WriteAllText(Path.Combine(target, "kept.txt"), "old");
            File.WriteAllText(Path.Combine(target, "old.txt"), "old");
            Directory.CreateDirectory(Path.Combine(target, "empty"));

            // The first copy creates the sub folder in the target; the second, with false, finds
            // kept.txt present and leaves its old text, yet still ends Completed.
            FileOperation[] operations =
            {
                new FileCopy(source, "new.txt", target, "sub/new.txt"),
                new FileCopy(source, "new.txt", target, "kept.txt", false),
                new FileMove(source, "move.txt", target, "moved.txt"),
                new FileDelete(target, "old.txt"),
                new FolderDelete(Path.Combine(target, "empty")),
            };
            using (Installer installer = new Installer())
                Assert.False(installer.Files(operations));

            Assert.All(operations, o => Assert.Equal(FileOperationState.Completed, o.State));
            Assert.Equal("new", File.ReadAllText(Path.Combine(target, "sub", "new.txt")));
            Assert.Equal("old", File.ReadAllText(Path.Combine(target, "kept.txt")));
            Assert.Equal("moved", File.ReadAllText(Path.Combine(target, "moved.txt")));
            Assert.False(File.Exists(Path.Combine(source, "move.txt")));
            Assert.False(File.Exists(Path.Combine(target, "old.txt")));
            Assert.False(Directory.Exists(Path.Combine(target, "empty")));
        }

        [Fact]
        public void ATargetThatCannotBeReplacedIsDeferredUntilRestartAMissingSourceFailsTheInstall()
        {
            string source = TestEnvironment.NewFolder("source");
            string target = TestEnvironment.NewFolder("target");
            File.WriteAllText(Path.Combine(source, "service.exe"), "new");
            // A folder at the target file's path makes the move impossible now, so it is deferred
            // instead of failing.
            Directory.CreateDirectory(Path.Combine(target, "service.exe", "in-use"));   // stands where the file must go

            FileMove move = new FileMove(source, "service.exe", target, "service.exe");
            FileCopy copy = new FileCopy(source, "missing.dll", target, "missing.dll");   // a copy that cannot be made fails
            using (Installer installer = new Installer())
            {
                Assert.True(installer.Files(move));
                // The missing source surfaces as FileNotFoundException from the call itself, and
                // the copy's state is left Failed.
                Assert.Throws<FileNotFoundException>(() => installer.Files(copy));
            }

            Assert.Equal(FileOperationState.Deferred, move.State);
            Assert.Equal(FileOperationState.Failed, copy.State);
        }

        [Fact]
        public void PrerequisitesStopAtTheFirstFailingProgram()
        {
            using (Installer installer = new Installer())
            {
                // Programs that all exit 0 give null; the first failure comes back as an
                // ApplicationException whose inner Win32Exception carries the exit code, 3 here.
                Assert.Null(installer.Prerequisites(new Prerequisite("first", "/bin/true", ""), new Prerequisite("second", "/bin/sh", "-c \"exit 0\"")));

                Exception error = installer.Prerequisites(new Prerequisite("ok", "/bin/true", ""), new Prerequisite("failing", "/bin/sh", "-c \"exit 3\""));
                Assert.IsType<ApplicationException>(error);
                Assert.Equal(3, ((Win32Exception)error.InnerException).NativeErrorCode);

                // The sleep runs for ten seconds, so the 200 limit ends the wait first and
                // WaitTimeout is returned.
                Assert.Equal(InstallerBase.WaitTimeout, installer.ExecuteCommand("/bin/sleep", "10", true, 200));
            }
        }
    }
}
