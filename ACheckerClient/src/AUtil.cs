/*
 * Static helpers shared by the client: path getters rooted in a per-user folder, scheduled-task
 * registration, process lookup and termination, logged-on user and network-adapter queries,
 * version arithmetic, first-run database setup and a rotating text log. Every data path is built
 * by appending to GetDataPath, and the other getters rely on its trailing backslash.
 * databaseInitialization creates the folders and SQLite tables that later writers expect. Log is
 * the shared error sink: many methods catch exceptions, pass them to Log and return a fallback
 * such as an empty string, null or false rather than rethrowing.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Management;
using System.Data.SQLite;
using System.Net.NetworkInformation;
using Microsoft.VisualBasic.FileIO;
using System.Net.Sockets;

namespace ACheckerClient
{
    /// <summary>
    /// Holds only static members. The public fields are mutable statics, so a reassignment by any
    /// caller is seen by every later user of that pattern or interval.
    /// </summary>
    public class AUtil
    {
        /// <summary>
        /// Capturing regex group that matches one separator. The character class covers ASCII and
        /// full-width hyphen and dash variants, the long-vowel mark, dots, commas, asterisks and
        /// underscores; the other branches match whitespace or a tab. Embedding it in a larger
        /// pattern adds a numbered group there.
        /// </summary>
        public static string ConnectionChar = "([‐\\-−ー―─\\.．\\,，*_＿]|\\s|\\t)";
        /// <summary>
        /// Matches one digit written as an ASCII digit, a full-width digit, or a kanji numeral from
        /// zero to nine. Like the other fields, it is a capturing group when embedded in a larger
        /// pattern.
        /// </summary>
        public static string RegexInteger = "(\\d|[０-９]|[〇一二三四五六七八九])";
        /// <summary>
        /// Matches a single square, round (ASCII or full-width) or curly bracket, opening or
        /// closing. The string is verbatim, so the backslashes reach the regex engine unchanged.
        /// </summary>
        public static string Brackets = @"(\[|\]|\(|\)|（|）|\{|\})";

        /// <summary>
        /// 60000, which is one minute when read as milliseconds.
        /// </summary>
        public static int DefaultProcessInterval = 60000;

        /// <summary>
        /// Highest suffix Log keeps when rotating. With 5, rotated copies run from log.txt.0 to
        /// log.txt.5, so six old files sit beside the current one, and .5 is deleted before the
        /// others shift up.
        /// </summary>
        private static int LogMaxNum = 5;

        /// <summary>
        /// ネット接続の有無を返します。
        /// </summary>
        public static bool IsOnLine()
        {
            // Reports that some non-loopback, non-tunnel interface is up, not that any particular
            // host such as the manager can be reached.
            return NetworkInterface.GetIsNetworkAvailable();
        }
        /// <summary>
        /// データベースファイルのフルパスを返します。
        /// </summary>
        public static string GetDbName()
        {
            // The db subfolder must exist before a connection opens this path, which
            // databaseInitialization ensures.
            return AUtil.GetDataPath() + "db\\" + "a-checker.db";
        }
        /// <summary>
        /// 新しいバージョンがアップロードされている場合
        /// ダウンロードするファイルのフルパスを返します。
        /// </summary>
        public static string GetNewMsiPath()
        {
            // Written by AutoUpdate.FileDownload, run by AutoUpdate.AppUpdate, and removed by
            // DataConfFileDelete.
            return AUtil.GetDataPath() + "new_version\\" + "a-checker-client.msi";
        }
        /// <summary>
        /// ログファイルのフルパスを返します。
        /// </summary>
        public static string GetLogPath()
        {
            // Rotated copies sit beside this file, named with a numeric suffix appended, e.g.
            // log.txt.0.
            return AUtil.GetDataPath() + "log\\" + AUtil.GetLogFileName();
        }
        /// <summary>
        /// ログファイル名を返します。
        /// </summary>
        public static string GetLogFileName()
        {
            // Kept separate from the path because FileSystem.RenameFile in Log takes a bare new
            // name, not a full path.
            return "log.txt";
        }
        /// <summary>
        /// キャッシュファイルのフルパスを返します。
        /// </summary>
        public static string GetCachePath()
        {
            // Deleted by DataConfFileDelete and by the installer's Commit step.
            return AUtil.GetDataPath() + "cache\\" + "cache.txt";
        }
        /// <summary>
        /// 一時ディレクトリのフルパスを返します。
        /// </summary>
        public static string GetTmpPath()
        {
            // Ends with a separator so callers can append a file name directly.
            return AUtil.GetDataPath() + "tmp\\";
        }
        /// <summary>
        /// データ保存フォルダのフルパスを返します。
        /// </summary>
        public static string GetScanDataPath()
        {
            return AUtil.GetDataPath() + "scan_data\\";
        }
        /// <summary>
        /// アプリケーションデータフォルダのフルパスを返します。
        /// </summary>
        public static string GetDataPath()
        {
            // Resolves to %LOCALAPPDATA%\ACheckerClient\ for the account running this process, so
            // a process under another account gets a different folder. The trailing backslash is
            // part of the contract, since every getter above appends to it without a separator.
            return System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData)
                  + "\\" + "ACheckerClient" + "\\";
        }
        /// <summary>
        /// api_key を返します。
        /// </summary>
        public static string GetApiKey()
        {
            // Returns a fixed compiled-in string. It is sent in the version JSON, in the installer
            // download body and in the client data request.
            return "YOUR_API_KEY";
        }
        /// <summary>
        /// ファイル上限数を返します。
        /// </summary>
        public static int GetDataPostNum()
        {

            // A fixed value of 1000 handed to callers; nothing in this method enforces it.
            return 1000;
        }
        /// <summary>
        /// (絶対パスで取得 保存時には相対パスで保存する)入力された
        /// アプリケーションフォルダへのフルパスを返します。
        /// </summary>
        public static string GetRunAppPath()
        {
            // exeファイルのあるフルパス
            String strAppFullPath = "";

            try
            {
                // Removes the executable's file name from the entry assembly's path to leave its
                // folder with a trailing backslash, e.g. C:\App\A-Checker-Client.exe becomes
                // C:\App\. Replace is case-sensitive, so if the entry assembly has another name
                // the full file path comes back unchanged. If no entry assembly is available, the
                // exception is logged and "" is returned.
                strAppFullPath = Assembly.GetEntryAssembly().Location.Replace("A-Checker-Client.exe", "");
            }
            catch (Exception e)
            {
                AUtil.Log(e.ToString());
            }


            return strAppFullPath;
        }
        /// <summary>
        /// 入力されたフォルダ内の文件のファイルサイズを合計値を返します。
        /// </summary>
        /// <param name="dirInfo">ディレクトリのパス</param>
        public static long GetDirectorySize(System.IO.DirectoryInfo dirInfo)
        {
            // Returns the total size in bytes of all files below dirInfo, found by recursion. Each
            // loop has its own try, so a folder whose files can't be listed still adds its
            // subfolders, and a subfolder that can't be read adds 0 instead of failing the whole
            // total.
            long size = 0;

            //ディレクトリ内のすべてのファイルのサイズを加算する
            try
            {
                foreach (System.IO.FileInfo fileInfo in dirInfo.GetFiles())
                {
                    size += fileInfo.Length;
                }
            }
            catch (Exception) { }

            try
            {
                //サブディレクトリのサイズを収集し、加算する
                foreach (System.IO.DirectoryInfo subInfo in dirInfo.GetDirectories())
                {
                    size += GetDirectorySize(subInfo);
                }
            }
            catch (Exception) { }

            return size;
        }
        /// <summary>
        /// OS のビット数を返します。
        /// </summary>
        public static string GetSystemBit()
        {
            string strSystemBit = "";
            // Reports the operating system's width, not the process's: a 32-bit process on 64-bit
            // Windows still gets "64".
            if (true == System.Environment.Is64BitOperatingSystem)
            {
                strSystemBit = "64";
            }
            else
            {
                strSystemBit = "32";
            }
            return strSystemBit;
        }
        /// <summary>
        /// 入力されたアプリケーションパスを元にスケジュールタスクの作成を行います。
        /// </summary>
        public static void SetCurrentVersionRun(string appPath, string user = null)
        {
            ATaskScheduler at = new ATaskScheduler();
            // The task path is fixed; user defaults to null and is passed to ATaskScheduler
            // unchanged.
            at.RegisterExecTask("\\Elrenex\\A-Checker-Client", appPath, user);
        }
        /// <summary>
        /// Registers the scanner executable, expected beside the entry assembly, as a second
        /// scheduled task that runs as the interactive user.
        /// </summary>
        public static void SetScanCurrentVersionRun()
        {
            ATaskScheduler at = new ATaskScheduler();

            // Relies on GetRunAppPath ending with a separator; if it returned "", only the bare
            // file name is passed.
            string path = AUtil.GetRunAppPath() + "A-Checker-Client-Scan.exe";

            string username = GetLogonUserName();

            // username = 'SystemName\xxxxxx'
            try
            {
                if (username == null)
                {
                    string systemName = System.Environment.MachineName;
                    string loginUserName = System.Environment.UserName;

                    AUtil.Log(systemName + " : " + loginUserName);

                    username = systemName + "\\" + loginUserName;
                }

                AUtil.Log("username : " + username);
            }
            catch (Exception e)
            {
                AUtil.Log(e.ToString());
            }

            // Runs even when the try block logged an error, with whatever username holds at that
            // point.
            at.ScanRegisterExecTask("\\Elrenex\\A-Checker-Client-Scan-Running", path, username);
        }
        /// <summary>
        /// インストール時に作成したタスクスケジューラーを削除します。
        /// </summary>
        public static void RemoveBootRunTask()
        {
            ATaskScheduler at = new ATaskScheduler();
            // Both tasks are removed first, then the folder that holds them.
            at.RemoveTask("\\Elrenex\\A-Checker-Client");
            at.RemoveTask("\\Elrenex\\A-Checker-Client-Scan-Running");
            at.RemoveTask("\\Elrenex");
        }
        /// <summary>
        /// ウィンドウが開いていない実行中のプロセス一覧を返します。
        /// </summary>
        public static Dictionary<int, string> WindowTitleList()
        {
            // Maps process id to process name for every process whose main window title is empty.
            // That covers processes with no window at all, including those in other sessions,
            // since GetProcesses lists the whole machine.
            Dictionary<int, string> winList = new Dictionary<int, string>();
            Process[] processes = System.Diagnostics.Process.GetProcesses();
            foreach (Process _process in processes)
            {
                if (_process.MainWindowTitle.Length == 0 )
                {
                    winList[_process.Id] = _process.ProcessName;
                }

            }
            return winList;

        }
        /// <summary>
        /// 開いているウィンドウがないOffice系アプリケーションを終了させます。
        /// </summary>
        public static bool InactiveOfficeProcessKill()
        {
            Dictionary<int, string> windowList = WindowTitleList();

            try
            {
                foreach (var kvp in windowList)
                {
                    // Compares names case-insensitively against the three Office executable names
                    // and kills each match, so unsaved work in such a process is lost. One try
                    // covers the whole loop: the first GetProcessById or Kill that throws stops
                    // the remaining kills and makes the method return false.
                    if (string.Compare("WINWORD", kvp.Value, true) == 0 || string.Compare("EXCEL", kvp.Value, true) == 0 || string.Compare("POWERPNT", kvp.Value, true) == 0)
                    {
                        System.Diagnostics.Process.GetProcessById(kvp.Key).Kill();
                    }
                }
            }
            catch (Exception e)
            {
                AUtil.Log(e.ToString());
                return false;
            }

            return true;
        }
        /// <summary>
        /// Windows ログインユーザー名を返します。
        /// </summary>
        public static string GetLogonUserName()
        {
            // Reads the console user from WMI, so it works even when this process runs under a
            // service account. The value can be absent when nobody is signed in interactively.
            string userName = null;
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT UserName FROM Win32_ComputerSystem"))
                using (ManagementObjectCollection results = searcher.Get())
                foreach (ManagementObject mo in results)
                {
                    if (mo["UserName"] != null)
                    {
                        userName = mo["UserName"].ToString();
                        List<string> userAry = userName.Split('\\').ToList();
                        if (userAry.Count() > 2)
                        {
                            userName = userAry[userAry.Count() - 2] + "\\" + userAry[userAry.Count() - 1];
                        }
                    }
                }
            }
            catch (Exception e)
            {
                AUtil.Log(e.ToString());
            }
            if (userName == null)
            {
                try
                {
                    using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_ComputerSystem"))
                    using (ManagementObjectCollection results = searcher.Get())
                    foreach (ManagementObject mo in results)
                    {
                        // Second attempt, reached only when the first query produced nothing. It
                        // joins the computer name with PrimaryOwnerName, the registered owner text
                        // of the installation, so the result need not match a real account.
                        if (mo["Name"] != null && mo["PrimaryOwnerName"] != null)
                        {
                            userName = mo["Name"].ToString() + "\\" + mo["PrimaryOwnerName"].ToString();
                        }
                    }
                }
                catch (Exception e)
                {
                    AUtil.Log(e.ToString());
                }

            }

            // Null only when both queries failed or returned no names.
            return userName;
        }
        /// <summary>
        /// 古いバージョンの設定ファイルを取得し、再度インポートを行います。
        /// </summary>
        public static void SetSettingVersionUpdate()
        {

            // The block runs only while IsVersionUpdate is false, and it ends by setting the flag
            // to true, so later calls skip it.
            if (ACheckerClient.Properties.Settings.Default.IsVersionUpdate == false)
            {
                //古いバージョンの設定ファイルを取得し、再度インポートを行う。
                Dictionary<string, object> setting = new Dictionary<string, object>();

                // Upgrade pulls user-scoped values from the previous version's settings file. They
                // are saved at once, so they stay on disk even if a later step throws.
                ACheckerClient.Properties.Settings.Default.Upgrade();

                ACheckerClient.Properties.Settings.Default.Save();

                // Four values are buffered here because Reset below restores every setting to its
                // default; without this copy the manager address, MAC, first-form flag and client
                // id would be lost.
                setting["ManagerIp"] = ACheckerClient.Properties.Settings.Default.ManagerIp;
                setting["DefaultMacAddress"] = ACheckerClient.Properties.Settings.Default.DefaultMacAddress;
                setting["IsFirstFormView"] = ACheckerClient.Properties.Settings.Default.IsFirstFormView;
                setting["ClientId"] = ACheckerClient.Properties.Settings.Default.ClientId;

                ACheckerClient.Properties.Settings.Default.Reset();
                ACheckerClient.Properties.Settings.Default.ManagerIp = (string)setting["ManagerIp"];
                ACheckerClient.Properties.Settings.Default.DefaultMacAddress = (string)setting["DefaultMacAddress"];
                // Unboxing cast: it throws if the stored value is not a bool, while the string
                // casts accept null.
                ACheckerClient.Properties.Settings.Default.IsFirstFormView = (bool)setting["IsFirstFormView"];
                ACheckerClient.Properties.Settings.Default.ClientId = (string)setting["ClientId"];
                ACheckerClient.Properties.Settings.Default.IsVersionUpdate = true;
                // Mode is forced to "1" after every version change, whatever its previous value.
                ACheckerClient.Properties.Settings.Default.Mode = "1";
                ACheckerClient.Properties.Settings.Default.Save();

                // The old log, database, downloaded installer and cache are removed;
                // databaseInitialization recreates the tables on its next call.
                DataConfFileDelete();
            }
        }
        /// <summary>
        /// データファイルとログを削除します。
        /// </summary>
        public static void DataConfFileDelete()
        {
            // Each file has its own try, so one locked file doesn't stop the others from being
            // deleted. The log is deleted first, so errors from the later deletions start a fresh
            // log.
            try
            {
                if (File.Exists(AUtil.GetLogPath()))
                {
                    File.Delete(AUtil.GetLogPath());
                }
            }
            catch (Exception e)
            {
                AUtil.Log(e.ToString());
            }

            try
            {
                if (File.Exists(AUtil.GetDbName()))
                {
                    File.Delete(AUtil.GetDbName());
                }
            }
            catch (Exception e)
            {
                AUtil.Log(e.ToString());
            }

            try
            {
                if (File.Exists(AUtil.GetNewMsiPath()))
                {
                    File.Delete(AUtil.GetNewMsiPath());
                }
            }
            catch (Exception e)
            {
                AUtil.Log(e.ToString());
            }

            try
            {
                if (File.Exists(AUtil.GetCachePath()))
                {
                    File.Delete(AUtil.GetCachePath());
                }
            }
            catch (Exception e)
            {
                AUtil.Log(e.ToString());
            }

        }

        /// <summary>
        /// コマンドを実行します。
        /// </summary>
        /// <param name="cmd">コマンド</param>
        public static string CmdStart(string cmd, bool runas = false)
        {
            string echo = "";
            try
            {
                System.Diagnostics.Process p = new System.Diagnostics.Process();
                // Runs cmd through the interpreter named by the ComSpec variable with /c and no
                // window, and returns its standard output. Standard error is not captured, and any
                // failure returns "" without logging.
                p.StartInfo.FileName = System.Environment.GetEnvironmentVariable("ComSpec");
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.RedirectStandardOutput = true;
                p.StartInfo.RedirectStandardInput = false;
                p.StartInfo.CreateNoWindow = true;

                // cmd is appended verbatim, so callers must quote paths that contain spaces, as
                // AppUpdate does.
                p.StartInfo.Arguments = @"/c " + cmd;

                p.Start();
                // Output is read to the end before WaitForExit. If the wait came first, a child
                // that filled the pipe buffer would block, and the parent would wait forever.
                echo = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                p.Close();

            }
            catch (System.Exception)
            {
            }

            return echo;
        }

        /// <summary>
        /// プロセスを終了させます。
        /// </summary>
        /// <param name="ProcessName">プロセス名</param>
        /// <returns></returns>
        public static void ProcessStop(string ProcessName = null)
        {
            // With no argument this targets the client's own process name, so a client calling it
            // ends itself too. Matching is exact and case-sensitive, and the name has no .exe.
            var processName = "A-Checker-Client";
            if (ProcessName != null)
            {
                processName = ProcessName;
            }
            foreach (var process in Process.GetProcesses(Environment.MachineName))
            {
                if (process.ProcessName == processName)
                {
                    process.CloseMainWindow();

                    // Kill follows CloseMainWindow without waiting, and exceptions such as access
                    // denied pass to the caller.
                    process.Kill();
                }
            }
        }

        /// <summary>
        /// A-Checker-Clientが持つファイルバージョンを返します。
        /// </summary>
        /// <returns></returns>
        public static string GetVersion()
        {
            return System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).FileVersion;
        }

        /// <summary>
        /// バージョンを数値で返します。
        /// </summary>
        /// <param name="SpecifiedVersion">文字列でバージョンを入力（指定しない場合はGetVersionの値を返します）</param>
        /// <returns></returns>
        public static long GetVersionNumber(string SpecifiedVersion = null)
        {
            string[] version;
            if (SpecifiedVersion == null)
            {
                version = AUtil.GetVersion().Split('.');
            }
            else
            {
                version = SpecifiedVersion.Split('.');
            }
            List<string> nums = new List<string>();

            foreach (var v in version)
            {
                nums.Add(v.PadLeft(3, '0'));
            }

            return long.Parse(string.Join("", nums));
        }

        /// <summary>
        /// 初期化処理を行います。
        /// </summary>
        public static void databaseInitialization()
        {
            try
            {
                // GetDataPath already ends with a backslash, so the subfolder paths below contain
                // a doubled separator, which the Directory methods normalise. CreateDirectory also
                // creates missing parents.
                if (!Directory.Exists(GetDataPath()))
                {
                    Directory.CreateDirectory(GetDataPath());
                }

                if (!Directory.Exists(GetDataPath() + "\\db"))
                {
                    Directory.CreateDirectory(GetDataPath() + "\\db");
                }

                if (!Directory.Exists(GetDataPath() + "\\new_version"))
                {
                    Directory.CreateDirectory(GetDataPath() + "\\new_version");
                }

                if (!Directory.Exists(GetDataPath() + "\\log"))
                {
                    Directory.CreateDirectory(GetDataPath() + "\\log");
                }

                if (!Directory.Exists(GetDataPath() + "\\cache"))
                {
                    Directory.CreateDirectory(GetDataPath() + "\\cache");
                }

                if (!Directory.Exists(GetDataPath() + "\\scan_data"))
                {
                    Directory.CreateDirectory(GetDataPath() + "\\scan_data");
                }

                // Opening a path that has no file creates an empty database, so the db folder must
                // exist first. The "if not exists" clauses make repeated runs leave existing
                // tables and rows as they are.
                using (var cn = new SQLiteConnection("Data Source=" + GetDbName()))
                {
                    cn.Open();
                    using (var cmd1 = cn.CreateCommand())
                    {
                        // Search terms: each row holds a word with its category and search type,
                        // plus an integer target flag.
                        cmd1.CommandText = @"create table if not exists dictionary_data(id INTEGER  PRIMARY KEY AUTOINCREMENT, dictionary_id INTEGER, category TEXT, search_type TEXT, search_word TEXT, is_search_target INTEGER)";
                        cmd1.ExecuteNonQuery();
                    }
                    using (var cmd2 = cn.CreateCommand())
                    {
                        // One row per scanned file, with the run time and a hit count for each
                        // detected category.
                        cmd2.CommandText = @"create table if not exists scan_data(id INTEGER  PRIMARY KEY AUTOINCREMENT, ran_at TEXT, file_name TEXT, place_name_count INTEGER, person_name_count INTEGER, mail_address_count INTEGER, credit_card_count INTEGER, telphone_count INTEGER, postal_code_count INTEGER, my_number_count INTEGER, other_count INTEGER)";
                        cmd2.ExecuteNonQuery();
                    }
                    using (var cmd3 = cn.CreateCommand())
                    {
                        cmd3.CommandText = @"create table if not exists scan_conf(id INTEGER  PRIMARY KEY AUTOINCREMENT, active_format TEXT, add_target_files TEXT, no_target_files TEXT, before_scan_ran_at TEXT, dictionary_data_updated_at TEXT, mode TEXT)";
                        cmd3.ExecuteNonQuery();
                    }
                    cn.Close();
                }


            } catch(Exception e)
            {
                AUtil.Log(e.ToString());
            }
            // The flag is set even when the try block failed, so it records that initialization
            // ran, not that it succeeded.
            ACheckerClient.Properties.Settings.Default.DatabaseInitialization = true;
            ACheckerClient.Properties.Settings.Default.Save();
        }

        /// <summary>
        /// MACアドレスを配列で返します。
        /// </summary>
        /// <returns></returns>
        public static List<string> MacAddressAll()
        {
            List<string> strMacAddressAll = new List<string>();

            NetworkInterface[] interfaces = NetworkInterface.GetAllNetworkInterfaces();
            foreach (NetworkInterface nic in interfaces)
            {
                if (nic.OperationalStatus == OperationalStatus.Up && 
                    nic.NetworkInterfaceType != NetworkInterfaceType.Loopback &&
                    nic.NetworkInterfaceType != NetworkInterfaceType.Tunnel)
                {
                    // Yields uppercase hex with no separators, e.g. 001A2B3C4D5E, in the order the
                    // OS lists adapters. An adapter with no hardware address adds "".
                    strMacAddressAll.Add(nic.GetPhysicalAddress().ToString());
                }
            }

            return strMacAddressAll;
        }

        /// <summary>
        /// MACアドレスから該当するインターフェイスのネットワークを分類番号のみ返します。
        /// </summary>
        /// <param name="MacAddress"></param>
        /// <returns></returns>
        public static string GetNicNumberByMacAddress(string MacAddress)
        {
            // MacAddress must use the same form as MacAddressAll, since the comparison below is a
            // plain string equality.
            string strNicNumberByMacAddress = "";
            if (MacAddress==null || MacAddress=="")
            {
                return strNicNumberByMacAddress;
            }

            try
            {
                NetworkInterface[] interfaces = NetworkInterface.GetAllNetworkInterfaces();
                foreach (NetworkInterface nic in interfaces)
                {
                    string ColumnNumber = "";
                    if (nic.OperationalStatus == OperationalStatus.Up &&
                        nic.NetworkInterfaceType != NetworkInterfaceType.Loopback &&
                        nic.NetworkInterfaceType != NetworkInterfaceType.Tunnel &&
                        nic.GetPhysicalAddress().ToString()== MacAddress)
                    {
                        // The route print interface list has lines such as " 12...00 1a 2b 3c 4d
                        // 5e ......adapter description". The last line containing the adapter's
                        // Description wins, and the text before its first dot, here " 12" with its
                        // leading spaces, is returned. If no line matches, the result is "".
                        string OutputCmd = AUtil.CmdStart("route print");

                        var stringReader = new StringReader(OutputCmd);
                        string line;

                        while ((line = stringReader.ReadLine()) != null)
                        {
                            if (line.IndexOf(nic.Description) >= 0)
                            {
                                ColumnNumber = line;
                            }
                        }
                        strNicNumberByMacAddress = ColumnNumber.Split('.')[0];
                    }
                }
            }
            catch (Exception e)
            {
                AUtil.Log(e.ToString());
            }
            return strNicNumberByMacAddress;
        }
        /// <summary>
        /// MACアドレスから該当するインターフェイスのゲートウェイを返します。
        /// </summary>
        /// <param name="MacAddress">MACアドレス</param>
        /// <returns></returns>
        public static string GetGatewayByMacAddress(string MacAddress)
        {
            string strGateway = "";
            if (MacAddress == null || MacAddress == "")
            {
                return strGateway;
            }

            try
            {
                NetworkInterface[] interfaces = NetworkInterface.GetAllNetworkInterfaces();
                foreach (NetworkInterface nic in interfaces)
                {
                    if (nic.OperationalStatus == OperationalStatus.Up &&
                        nic.NetworkInterfaceType != NetworkInterfaceType.Loopback &&
                        nic.NetworkInterfaceType != NetworkInterfaceType.Tunnel &&
                        nic.GetPhysicalAddress().ToString()== MacAddress)
                    {
                        IPInterfaceProperties ipProps = nic.GetIPProperties();
                        if (ipProps != null)
                        {
                            // When an adapter has several gateways, the last one listed wins; the
                            // text may be IPv4 or IPv6.
                            foreach (GatewayIPAddressInformation address in ipProps.GatewayAddresses)
                            {
                                strGateway = address.Address.ToString();
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                AUtil.Log(e.ToString());
            }
            return strGateway;
        }

        /// <summary>
        /// ファイルスキャンを行わないフォルダの文字列を配列で取得します
        /// </summary>
        public static string[] ExclusionDirectory()
        {
            // Environment lookups return null when a variable is unset, for example
            // ProgramFiles(x86) on 32-bit Windows, so entries can be null. The current directory
            // is read on each call.
            string sysdrive = Environment.GetEnvironmentVariable("SystemDrive") + "\\";
            return new string[] {
                Environment.GetEnvironmentVariable("ALLUSERSPROFILE"),
                Environment.GetEnvironmentVariable("SystemDrive") + "\\Program Files",
                Environment.GetEnvironmentVariable("SystemDrive") + "\\Windows",
                Environment.GetEnvironmentVariable("ProgramFiles(x86)"),
                Environment.GetEnvironmentVariable("SystemRoot"),
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                Directory.GetCurrentDirectory(),
                sysdrive + "A-Checker-Manager",
                sysdrive + "cygwin64"

            };
        }
        /// <summary>
        /// ファイルスキャンが正常に動作しているかを監視します
        /// </summary>
        public static void ScanProcessHealthCheck()
        {
            // When a scanner process matches the check below, ProcessStop ends every process with
            // that name, not only the hung one.
            Process[] p = System.Diagnostics.Process.GetProcesses();

            var processName = "A-Checker-Client-Scan";
            foreach (Process procs in p)
            {
                // .NET answers Responding true for a process with no main window, such as this
                // console scanner, and Mono answers false for every other process: the window is
                // asked for first, so that on either only a hung window stops the scan.
                if (procs.ProcessName == processName && procs.MainWindowHandle != IntPtr.Zero && procs.Responding == false)
                {
                    //応答していない場合はプロセスを終了する
                    AUtil.ProcessStop(processName);

                }
            }
        }
        /// <summary>
        /// 日付型の文字列をファイル名フォーマットに置換します
        /// </summary>
        public static string DatetimeForUnderscoreFormatter(string str)
        {
            // Replaces spaces, slashes and colons with underscores: "yyyy/MM/dd HH:mm:ss" becomes
            // "yyyy_MM_dd_HH_mm_ss".
            return str.Replace(" ", "_").Replace("/", "_").Replace(":", "_");
        }
        /// <summary>
        /// ファイル名を日付型フォーマットに置換します
        /// </summary>
        public static string FileNameForDatetimeFormatter(string str)
        {
            // Reverses DatetimeForUnderscoreFormatter after removing the folder and extension:
            // "yyyy_MM_dd_HH_mm_ss.txt" becomes "yyyy/MM/dd HH:mm:ss". Any other number of
            // underscore parts, including a name with an extra underscore, returns "".
            string[] array = System.IO.Path.GetFileNameWithoutExtension(@str).Split('_');
            if (array.Length != 6)
            {
                return "";
            }
            return array[0] + "/" + array[1] + "/" + array[2] + " " + array[3] + ":" + array[4] + ":" + array[5];
        }

        /// <summary>
        /// ログを書き込み、必要に応じてローテートします。
        /// </summary>
        public static void Log(string logMessage)
        {
            try
            {

                // The folder is checked without a separator and created with one; both paths
                // resolve to the same log folder.
                if (!Directory.Exists(GetDataPath() + "log"))
                {
                    Directory.CreateDirectory(GetDataPath() + "\\log");
                }

                // ログファイルが10MB以上の場合ローテートする
                if (File.Exists(AUtil.GetLogPath()) && new System.IO.FileInfo(AUtil.GetLogPath()).Length > 10000000)
                {
                    // 規定数を超えた文件削除
                    if (File.Exists(AUtil.GetLogPath() + "." + AUtil.LogMaxNum))
                    {
                        // Removes the copy with the highest allowed suffix before the shift, so no
                        // rename targets an existing file.
                        File.Delete(AUtil.GetLogPath() + "." + AUtil.LogMaxNum);
                    }

                    // 規定数以内の文件リネーム
                    for (var i = AUtil.LogMaxNum; i >= 0; i--)
                    {
                        // Counts down so each file moves into a slot already vacated: .4 moves to
                        // .5, then .3 to .4, and so on down to .0 to .1. When i is 0 the name
                        // checked ends in .-1, which this code never creates.
                        if (File.Exists(AUtil.GetLogPath() + "." + (i - 1)))
                        {
                            // RenameFile keeps the folder and takes only the new name, hence
                            // GetLogFileName here.
                            FileSystem.RenameFile(AUtil.GetLogPath() + "." + (i - 1), AUtil.GetLogFileName() + "." + i);
                        }
                    }

                    // ログファイルリネーム
                    FileSystem.RenameFile(AUtil.GetLogPath(), AUtil.GetLogFileName() + ".0");

                    // 新規ファイル作成
                    File.WriteAllText(AUtil.GetLogPath(), "");
                }
                using (StreamWriter w = File.AppendText(AUtil.GetLogPath()))
                {
                    w.Write("\r\nLog Entry : ");
                    // Long time and date formats follow the current culture, so entry headers vary
                    // with regional settings.
                    w.WriteLine("{0} {1}", DateTime.Now.ToLongTimeString(), DateTime.Now.ToLongDateString());
                    w.WriteLine("  :");
                    w.WriteLine("  :{0}", logMessage);
                    w.WriteLine("-------------------------------");
                }
            }
            catch (Exception ex)
            {
                // Logging failures go only to the console, so Log does not throw back into the
                // many catch blocks that call it.
                System.Console.WriteLine(ex.ToString());
            }
        }
    }
}
