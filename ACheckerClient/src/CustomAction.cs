/*
 * Installer hooks run by the setup program. Install and Commit stop the client and scanner
 * processes. Commit then deletes the database and cache and registers the startup task for the
 * installed executable. Uninstall stops both processes, deletes the per-user data folder and
 * removes the scheduled tasks. Errors after the base calls are logged rather than thrown.
 */
using System;
using System.IO;
using System.Linq;
using System.Configuration.Install;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Security.Permissions;
using System.Management;

namespace ACheckerClient
{
    /// <summary>
    /// RunInstaller(true) lets installer tooling find this class and call its overrides.
    /// </summary>
    [System.ComponentModel.RunInstaller(true)]
    public class CustomAction : System.Configuration.Install.Installer
    {
        public CustomAction()
        {
        }

        [SecurityPermissionAttribute(SecurityAction.Demand)]
        public override void Install(IDictionary stateSaver)
        {

            // The client and scanner are stopped before base.Install copies anything.
            AUtil.ProcessStop();
            AUtil.ProcessStop("A-Checker-Client-Scan");

            base.Install(stateSaver);
        }

        [SecurityPermissionAttribute(SecurityAction.Demand)]
        public override void Rollback(IDictionary savedState)
        {
            base.Rollback(savedState);
        }

        [SecurityPermissionAttribute(SecurityAction.Demand)]
        public override void Uninstall(IDictionary savedState)
        {
            base.Uninstall(savedState);
            try
            {
                AUtil.ProcessStop();
                AUtil.ProcessStop("A-Checker-Client-Scan");

                // Deletes the data folder of the account running the uninstaller only; other
                // users' folders are untouched.
                RemoveAppData("ACheckerClient");

                // Runs after the data folder is gone, so a failure here makes Log recreate its log
                // folder inside that path.
                AUtil.RemoveBootRunTask();
            }
            catch (System.Exception rx)
            {
                AUtil.Log(rx.ToString());
            }
        }

        [SecurityPermissionAttribute(SecurityAction.Demand)]
        public override void Commit(IDictionary stateSaver)
        {
            base.Commit(stateSaver);

            AUtil.ProcessStop();

            AUtil.ProcessStop("A-Checker-Client-Scan");

            // One try covers the deletes and the task registration, so a failed delete also skips
            // registering the startup task. targetdir from the installer context is joined
            // straight to the executable name, so it must end with a separator.
            try
            {
                // Database and cache are removed so they start fresh; settings and the log are
                // kept.
                if (File.Exists(AUtil.GetDbName()))
                {
                    File.Delete(AUtil.GetDbName());
                }

                if (File.Exists(AUtil.GetCachePath()))
                {
                    File.Delete(AUtil.GetCachePath());
                }

                // A-Checker-Client.exe
                AUtil.SetCurrentVersionRun(Context.Parameters["targetdir"] + "A-Checker-Client.exe", AUtil.GetLogonUserName());
            }
            catch(Exception e)
            {
                AUtil.Log(e.ToString());
            }
        }

        /// <summary>
        /// 指定したフォルダの削除
        /// </summary>
        /// <param name="dirname">削除するフォルダ名</param>
        private void RemoveAppData(string dirname)
        {
            // Recursive delete. Any error, such as a missing folder or a file in use, is swallowed
            // without a log entry.
            try
            {
                Directory.Delete(
                    Path.Combine(
                        System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData),
                        dirname)
                    , true);
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Finds the newest settings version folder under the data folder and, when it differs from
        /// the running version, copies its user.config into a folder for the running version.
        /// </summary>
        private void CopyLastData()
        {
            try
            {
                // 上書き処理
                // コピー元のディレクトリを取得
                var sourceDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData)
                                        + "\\" + "ACheckerClient";

                bool isExists = System.IO.Directory.Exists(sourceDirectory);
                if (isExists == false)
                {
                    return;
                }


                // コピー元のディレクトリ一覧を取得する
                string[] directories = Directory.GetDirectories(sourceDirectory, "*", System.IO.SearchOption.AllDirectories);
                string targetDirectoryPath = "";

                Dictionary<long,string> ClientVersionRemove = new Dictionary<long, string>();


                Dictionary<long, string> allVersions = new Dictionary<long, string>();


                foreach (string d in directories)
                {
                    // Keeps paths that contain the executable name; v is the last segment. When v
                    // itself holds that name, d is the executable-named folder and becomes the
                    // target, and if there are several, the last one enumerated wins.
                    if (0 <= d.IndexOf("A-Checker-Client.exe"))
                    {
                        string v = d.Split('\\').Last();
                        string[] f = v.Split('.');
                        if (0 <= v.IndexOf("A-Checker-Client.exe"))
                        {
                            targetDirectoryPath = d;
                        }
                        if (f.Length > 3)
                        {
                            ClientVersionRemove[AUtil.GetVersionNumber(v)] = d;
                            allVersions[AUtil.GetVersionNumber(v)] = v;
                        }
                    }
                }

                long[] versionKeys = new long[ClientVersionRemove.Keys.Count];
                ClientVersionRemove.Keys.CopyTo(versionKeys, 0);

                // Sorting then reversing puts the newest version at index 0. With no version
                // folders, index 0 throws and the catch below handles it.
                Array.Sort(versionKeys);
                Array.Reverse(versionKeys);

                // Compares the newest folder's name with the running file version. On a mismatch,
                // its user.config is copied into a new subfolder of the target, and File.Copy
                // throws if that file already exists.
                if (allVersions[versionKeys[0]] != AUtil.GetVersion())
                {
                    Directory.CreateDirectory(targetDirectoryPath + "\\" + AUtil.GetVersion());
                    File.Copy(ClientVersionRemove[versionKeys[0]] + "\\user.config", targetDirectoryPath + "\\" + AUtil.GetVersion() + "\\user.config");
                }
            }
            catch (Exception e)
            {
                // Errors are printed to the console only; nothing is logged.
                Console.WriteLine(e.ToString());
            }
        }
    }
}
