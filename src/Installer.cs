/*
 * Installer class run during setup that removes an earlier install before installing and clears
 * the install folder on uninstall. Before install, it scans the machine's Uninstall registry
 * entries, and for each whose DisplayName contains a fixed text, it runs a quiet MSI removal and
 * waits for it. On uninstall, it deletes the TARGETDIR tree, then climbs upward deleting parent
 * folders that have no subdirectories. Each step swallows its own exceptions, so the base class
 * methods still run.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.IO;
using Microsoft.Win32;
using System.ComponentModel;
using System.Windows.Forms;
using System.Diagnostics;
namespace GWOPInstall
{
    /// <summary>
    /// RunInstaller(true) lets installation tools find this class and call its overrides.
    /// </summary>
    [RunInstaller(true)]
    public class Installer : System.Configuration.Install.Installer
    {
        private IContainer components;

        public Installer()
        {
            InitializeComponent();
        }
        /// <summary>
        /// TARGETDIR comes from the setup's context parameters; if it is missing, the DirectoryInfo
        /// constructor throws, the outer catch skips both deletes, and base.Uninstall still runs.
        /// </summary>
        public override void Uninstall(IDictionary savedState)
        {
            try
            {
                string targetDir = Context.Parameters["TARGETDIR"];
                DirectoryInfo targetDirectory = new DirectoryInfo(targetDir);

                try
                {
                    try
                    {
                        DeleteDirectory(targetDir);
                    }
                    catch (Exception e)
                    {
                    }
                }
                catch (Exception e)
                {
                }

                try
                {
                    // Runs after the target tree's removal has been tried; for C:\A\B\App it
                    // deletes B if B has no subdirectories left, then A, and so on.
                    DeleteParentDirectoryRecursive(targetDirectory.Parent);
                }
                catch (Exception e)
                {

                }
            }
            catch (Exception e)
            {
            }
            base.Uninstall(savedState);
        }
        /// <summary>
        /// Only subdirectories are checked, not files; the climb stops at the first directory that
        /// has subdirectories, or when Delete throws (for example because files remain), with the
        /// exception passed to the caller.
        /// </summary>
        public static void DeleteParentDirectoryRecursive(DirectoryInfo directory)
        {
            DirectoryInfo[] subdirs = directory.GetDirectories();
            if (subdirs.Length == 0)
            {
                directory.Delete();
                DeleteParentDirectoryRecursive(directory.Parent);
            }
        }

        /// <summary>
        /// Deletes bottom-up: files first, then each subdirectory by recursion, then the folder
        /// itself; each failure is skipped so the rest still go.
        /// </summary>
        public static void DeleteDirectory(string targetDir)
        {
            string[] files = Directory.GetFiles(targetDir);
            string[] dirs = Directory.GetDirectories(targetDir);

            foreach (string file in files)
            {
                try
                {
                    // Resetting attributes to Normal clears ReadOnly, since File.Delete throws on
                    // read-only files.
                    File.SetAttributes(file, FileAttributes.Normal);
                    File.Delete(file);
                }
                catch (Exception e)
                {
                }
            }

            foreach (string dir in dirs)
            {
                try
                {
                    DeleteDirectory(dir);
                }
                catch (Exception e)
                {                    
                }
            }

            try
            {
                // The recursive delete sweeps up whatever the earlier steps left.
                Directory.Delete(targetDir, true);
            }
            catch (Exception e)
            {
            }
        }

        protected override void OnAfterInstall(IDictionary savedState)
        {
            Trace.WriteLine("after");
            base.OnAfterInstall(savedState);
        }
        public override void Install(IDictionary stateSaver)
        {
            Trace.WriteLine("install");
            base.Install(stateSaver);
        }
        /// <summary>
        /// Runs before the base install; any failure in the scan is caught, so the install goes
        /// ahead.
        /// </summary>
        protected override void OnBeforeInstall(IDictionary savedState)
        {

            try
            {
                Trace.WriteLine("beforeInstall");
                // Opened read-only; if any key on the path is absent, OpenSubKey returns null, the
                // next call throws, and the whole scan is skipped.
                RegistryKey key = Registry.LocalMachine.OpenSubKey("SOFTWARE").OpenSubKey("Microsoft").OpenSubKey("Windows").OpenSubKey("CurrentVersion").OpenSubKey("Uninstall");

                string[] sub_key_names = key.GetSubKeyNames();

                foreach (string sub_key_name in sub_key_names)
                {
                    RegistryKey sub_key = key.OpenSubKey(sub_key_name);

                    // Either value may be missing, giving null; only DisplayName is null-checked.
                    string uninstall_path = (string)sub_key.GetValue("UninstallString");
                    string display_name = (string)sub_key.GetValue("DisplayName");

                    if (display_name != null && display_name.Contains("Generator Wniosków Płatniczych dla PO KL"))
                    {
                        Trace.WriteLine("Znalazl");
                        // Created or overwritten for each match, so only the last match's
                        // uninstall string stays; disposing the writer closes the stream.
                        System.IO.FileStream plik = new FileStream("C:\\nowypliczek.txt.", FileMode.Create);
                        using (StreamWriter writer = new StreamWriter(plik))
                        {
                            writer.WriteLine(uninstall_path);
                        }

                        System.Diagnostics.Process proces = new System.Diagnostics.Process();
                        // Builds the MSI removal switch from the product code. For "MsiExec.exe
                        // /I{ABC}" or "/X{ABC}", the part after "/" is "I{ABC}" or "X{ABC}". Split
                        // on '{', that gives "I" or "X" and "ABC}": the argument becomes "/x{ABC}".
                        string removalSwitch = "/x{" + uninstall_path.Split("/".ToCharArray())[1].Split("{".ToCharArray())[1];
                        // The executable is the text before the first "/", e.g. "MsiExec.exe".
                        proces.StartInfo.FileName = uninstall_path.Split("/".ToCharArray())[0].Trim();
                            proces.StartInfo.Arguments = "/norestart /q " + removalSwitch;
                        proces.StartInfo.UseShellExecute = false;
                        proces.StartInfo.CreateNoWindow = true;
                            // The install goes on once the old copy's removal has ended; its exit
                            // code is not checked.
                            proces.Start();
                            proces.WaitForExit();
                        Trace.WriteLine("Proces odpalony");

                    }

                    // Reached only if nothing above threw for this entry.
                    sub_key.Close();
                    
                }
            }
            catch (Exception e)
            {
                
            }

            base.OnBeforeInstall(savedState);


        }
        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
        }
        /// <summary>
        /// Disposes the designer container created in InitializeComponent.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion
    }
}
