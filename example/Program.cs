// Does Windows Installer's part for the uninstall: gives the installer the install folder as
// TARGETDIR and calls Uninstall.
using System.Collections;
using System.Configuration.Install;
namespace GWOPInstall
{
    class Program
    {
        static void Main(string[] args)
        {
            Installer installer = new Installer();
            installer.Context = new InstallContext();
            installer.Context.Parameters["TARGETDIR"] = args[0];
            installer.Uninstall(new Hashtable());
        }
    }
}
