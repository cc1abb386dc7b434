/*
 * Seeds or clears the Uninstall registry key, runs installutil in-process on GWOPInstall.dll, and
 * checks the exit code plus the log file and msiexec.log it leaves. The static constructor sets up
 * the environment once for all tests.
 */
using System;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace GWOPInstall.Tests
{
    // The install job as Mono's installutil runs it: OnBeforeInstall, Install, OnAfterInstall.
    // Unattended: there is no display, so nobody could close a box.
    public class InstallTests
    {
        private const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
        private const string LogFile = "C:\\nowypliczek.txt.";

        static InstallTests()
        {
            string baseDir = AppDomain.CurrentDomain.BaseDirectory;
            // Mono keeps its registry in files under this folder, so Registry.LocalMachine writes
            // land beside the test binaries.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(baseDir, "registry"));
            // Prepended, so programs in stubs are found before any of the same name elsewhere on
            // PATH.
            Environment.SetEnvironmentVariable("PATH", Path.GetFullPath(Path.Combine(baseDir, "../../../../stubs")) + ":" + Environment.GetEnvironmentVariable("PATH"));
            // Relative names such as msiexec.log and GWOPInstall.dll resolve against this folder.
            Directory.SetCurrentDirectory(baseDir);
            Environment.SetEnvironmentVariable("DISPLAY", null);
        }

        [Theory]
        [InlineData("MsiExec.exe /I{1234-ABCD}")]
        [InlineData("MsiExec.exe /X{1234-ABCD}")]
        public void OlderCopyIsLoggedAndItsRemovalStarted(string uninstallString)
        {
            // Both the /I and the /X forms must lead to the same removal call: the product code is
            // kept and run with /x.
            Register("{OLD}", "Generator Wniosków Płatniczych dla PO KL 1.0", uninstallString);
            Register("{OTHER}", "Other product", "MsiExec.exe /I{9999-0000}");

            Assert.Equal(0, RunInstallUtil());

            // Single means only the matching entry is removed, not {OTHER}.
            string line = Assert.Single(File.ReadAllLines("msiexec.log"));
            Assert.Contains("/norestart /q /x{1234-ABCD}", line);
            Assert.Contains(uninstallString, File.ReadAllText(LogFile));
        }

        [Fact]
        public void WithoutUninstallKeyInstallGoesOn()
        {
            // With false, no exception is thrown if the key is already absent.
            Registry.LocalMachine.DeleteSubKeyTree(UninstallKey, false);

            Assert.Equal(0, RunInstallUtil());

            Assert.False(File.Exists(LogFile));
            Assert.False(File.Exists("msiexec.log"));
        }

        private static void Register(string code, string displayName, string uninstallString)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(UninstallKey + "\\" + code))
            {
                key.SetValue("DisplayName", displayName);
                key.SetValue("UninstallString", uninstallString);
            }
        }

        private static int RunInstallUtil()
        {
            // Clears output from earlier runs. File.Delete does nothing for a missing file.
            File.Delete(LogFile);
            File.Delete("msiexec.log");
            string installUtil = Path.Combine(Path.GetDirectoryName(typeof(object).Assembly.Location), "installutil.exe");
            // Runs installutil's entry point in this AppDomain and returns its exit code.
            return AppDomain.CurrentDomain.ExecuteAssembly(installUtil, new[] { "GWOPInstall.dll" });
        }
    }
}
