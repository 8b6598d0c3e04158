using System;
using System.Collections;
using System.Configuration.Install;
using System.IO;
using ACheckerClient;

namespace InstallerHost
{
    /// <summary>
    /// An example that does the Windows Installer's part for the client's CustomAction:
    /// "install" calls Install then Commit, "uninstall" calls Uninstall, with /targetdir set to
    /// the folder of the built client.
    /// </summary>
    public class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 1 || (args[0] != "install" && args[0] != "uninstall"))
            {
                Console.WriteLine("usage: InstallerHost.exe install|uninstall");
                return 1;
            }

            string targetdir = Path.GetDirectoryName(typeof(CustomAction).Assembly.Location) + Path.DirectorySeparatorChar;
            CustomAction action = new CustomAction();
            // Windows Installer passes /targetdir=...; the "/" is left out here because Mono's
            // InstallContext keeps it in the parameter's name, and .NET takes both forms.
            action.Context = new InstallContext(null, new string[] { "targetdir=" + targetdir });

            IDictionary state = new Hashtable();
            if (args[0] == "install")
            {
                action.Install(state);
                action.Commit(state);
            }
            else
            {
                action.Uninstall(state);
            }
            return 0;
        }
    }
}
