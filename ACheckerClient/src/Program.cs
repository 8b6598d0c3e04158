/*
 * Entry point that applies AUtil's settings version update, then shows FormView only on the very
 * first launch and clears that flag. Later launches run without a visible main form.
 */
using System;
using System.Data.SQLite;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;

namespace ACheckerClient
{
     public class Program
    {
        [STAThread]
        static void Main()
        {
            AUtil.SetSettingVersionUpdate();

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            System.Windows.Forms.Form form = new FormView();

            if (Properties.Settings.Default.IsFirstFormView == true)
            {
                Properties.Settings.Default.IsFirstFormView = false;
                Properties.Settings.Default.Save();
                Application.Run(form);
            }
            else
            {
                // A message loop with no form keeps running until Application.Exit is called.
                Application.Run();
            }
        }
    }
}
