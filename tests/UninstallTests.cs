/*
 * Builds a throwaway folder tree under a fresh temp root, runs Uninstall with TARGETDIR pointing
 * at a Prog folder inside it, and checks which folders survive. Dispose removes the root after
 * each test.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.IO;
using Xunit;

namespace GWOPInstall.Tests
{
    // The uninstall job as the host runs it: a Context with TARGETDIR, then Uninstall.
    public class UninstallTests : IDisposable
    {
        /// <summary>
        /// A new Guid per test instance keeps each test's tree apart from the others.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "gwop-" + Guid.NewGuid());

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        [Fact]
        public void TargetAndEmptyParentAreDeletedUpToAFolderWithAFile()
        {
            string target = Path.Combine(root, "Company", "Prog");
            Directory.CreateDirectory(Path.Combine(target, "Sub"));
            File.WriteAllText(Path.Combine(root, "keep.txt"), "");
            string readOnly = Path.Combine(target, "Sub", "file.txt");
            File.WriteAllText(readOnly, "");
            // The read-only file must still be removed, since Company is expected to vanish.
            File.SetAttributes(readOnly, FileAttributes.ReadOnly);

            // The trailing separator is included. Prog goes, then the emptied Company, and root
            // stays because keep.txt is in it.
            Uninstall(target + Path.DirectorySeparatorChar);

            Assert.False(Directory.Exists(Path.Combine(root, "Company")));
            Assert.True(File.Exists(Path.Combine(root, "keep.txt")));
        }

        [Fact]
        public void ParentWithAnotherFolderStays()
        {
            string target = Path.Combine(root, "Company", "Prog");
            Directory.CreateDirectory(target);
            // This sibling keeps Company non-empty, so removal stops after Prog.
            Directory.CreateDirectory(Path.Combine(root, "Company", "Other"));

            Uninstall(target + Path.DirectorySeparatorChar);

            Assert.False(Directory.Exists(target));
            Assert.True(Directory.Exists(Path.Combine(root, "Company", "Other")));
        }

        [Fact]
        public void WithoutTargetDirUninstallReturns()
        {
            // Created only so that Dispose has a folder to delete. The test passes if Uninstall
            // returns without throwing.
            Directory.CreateDirectory(root);
            Uninstall(null);
        }

        private static void Uninstall(string targetDir)
        {
            Installer installer = new Installer();
            installer.Context = new InstallContext();
            // A null argument leaves the key out of Parameters altogether.
            if (targetDir != null)
                installer.Context.Parameters["TARGETDIR"] = targetDir;
            installer.Uninstall(new Hashtable());
        }
    }
}
