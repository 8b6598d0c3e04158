/*
 * Static helpers for a file scanner. They build the per-user data paths under the local
 * application data folder (database, logs, cache and temp), and gather the drives and configured
 * folders to scan, collapsing them to their topmost roots. They also normalise paths, read word
 * lists from CSV or TSV files, spot Office processes by window, run shell commands and append to
 * log files. Most methods catch their own exceptions, log them through Log, and return an empty or
 * zero result instead of throwing. The public fields at the end hold shared regex fragments, size
 * limits and extension lists.
 */
using Ionic.Zip;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Diagnostics;
using System.Windows.Forms;
using System.Net.NetworkInformation;
using Microsoft.VisualBasic;

namespace ACheckerClientScan
{
    public class AUtil
    {

        #region Public Methods

        /// <summary>
        /// Reports only whether any network interface is up, not whether a particular host can be
        /// reached.
        /// </summary>
        public static bool IsOnLine( )
        {
            return NetworkInterface.GetIsNetworkAvailable( );
        }

        /// <summary>
        /// Each data path is appended to GetDataPath, which already ends in a backslash, so the
        /// suffixes start without one; no folder is created here.
        /// </summary>
        public static string GetDbName( )
        {
            return AUtil.GetDataPath() + @"db\a-checker.db";
        }

        public static string GetLogPath()
        {
            return AUtil.GetDataPath() + @"log\scan_log.txt";
        }

        public static string GetCachePath()
        {
            return AUtil.GetDataPath() + @"cache\cache.txt";
        }

        public static string GetTmpPath()
        {
            return AUtil.GetDataPath() + @"tmp\";
        }

        public static string GetDataPath()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\ACheckerClient\";
        }

        /// <summary>
        /// Word lists come from a Csvs folder beside the executable, not from the per-user data
        /// folder.
        /// </summary>
        public static string GetPersonCsvPath()
        {
            return Application.StartupPath + @"\Csvs\jp_person_name.csv";
        }
        public static string GetPlaceCsvPath()
        {
            return Application.StartupPath + @"\Csvs\jp_place_name.csv";
        }
        /// <summary>
        /// Flattens every field of every line into one list, so line structure is lost. Splitting
        /// is plain, with no quote handling, and empty fields come through as "". For example,
        /// lines "a,b" and "c" give ["a","b","c"]. A missing file throws to the caller.
        /// </summary>
        public static List<string> ReadCsvOrTsv(string FileName,bool tsv = false)
        {
            List<string> ReturnStrs = new List<string>();
            List<string> strs;
            using (StreamReader sr = new StreamReader(FileName))
            {
                while (!sr.EndOfStream)
                {
                    string tmps = sr.ReadLine();
                    if (tsv)
                    {
                        strs = tmps.Split('\t').ToList();
                    }
                    else
                    {
                        strs = tmps.Split(',').ToList();
                    }
                    ReturnStrs.AddRange(strs);
                }
            }
            return ReturnStrs;
        }
        /// <summary>
        /// Returns 0 when the file cannot be read (missing, no access or a bad path) after logging,
        /// so a failure looks the same as an empty file.
        /// </summary>
        public static long GetFileSize(string FileName)
        {
            long fileSize = 0;
            try
            {
                FileInfo fi = new FileInfo(FileName);
                fileSize = fi.Length;
            }
            catch (Exception ex)
            {
                AUtil.Log(ex.ToString());
            }
            return fileSize;
        }

        /// <summary>
        /// Reflects the bitness of the running process, so a 32-bit process on 64-bit Windows
        /// reports "32".
        /// </summary>
        public static string GetSystemBit( )
        {
            if ( Environment.Is64BitProcess )
            {
                return "64";
            }
            return "32";
        }

        /// <summary>
        /// Runs cmd through the command interpreter named by ComSpec with /c and returns what it
        /// wrote to standard output; standard error is not captured. If the process cannot be
        /// started, the exception is swallowed and "" is returned.
        /// </summary>
        public static string CmdStart(string cmd, bool returnVal = false )
        {
            string returnString = "";
            try {
                Process p = new Process();
                p.StartInfo.FileName = Environment.GetEnvironmentVariable("ComSpec");
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.RedirectStandardOutput = true;
                p.StartInfo.RedirectStandardInput = false;
                p.StartInfo.CreateNoWindow = true;
                p.StartInfo.Arguments = "/c " + cmd;
                p.Start();
                // Reading the output to the end before WaitForExit keeps the child from blocking
                // on a full output pipe.
                returnString = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                p.Close();
            }
            catch(Exception) {

            }
            return returnString;
        }

        /// <summary>
        /// Speed "2" pauses 1 ms per call; any other value uses Sleep(0), which only gives up the
        /// rest of the time slice.
        /// </summary>
        public static void WaitForScan(string scanSpeed)
        {
            if(scanSpeed == "2")
            {
                System.Threading.Thread.Sleep(1);
            }
            else
            {
                System.Threading.Thread.Sleep(0);
            }
        }

        /// <summary>
        /// Collects the process names, not the titles, of processes that have a non-empty main
        /// window title, and logs each name as it is found; the IsActive checks below take this
        /// list.
        /// </summary>
        public static List<string> WindowTitleList()
        {
            List<string> processList = new List<string>();
            foreach (Process p in Process.GetProcesses())
            {

                if (0 != p.MainWindowTitle.Length)
                {
                    AUtil.Log(p.ProcessName);
                    processList.Add(p.ProcessName);
                }
            }
            return processList;
        }

        /// <summary>
        /// The three IsActive checks differ only in the process name they look for, matched
        /// ignoring case: "POWERPNT", "EXCEL" and "WINWORD".
        /// </summary>
        public static bool IsActivePPTProcess(List<string> proNames)
        {
            foreach (string proName in proNames)
            {
                if (String.Compare("POWERPNT", proName, true) == 0)
                {
                    return true;
                }
            }

            return false;
        }

        public static bool IsActiveExeProcess(List<string> proNames)
        {
            foreach (string proName in proNames)
            {
                if (String.Compare("EXCEL", proName, true) == 0)
                {
                    return true;
                }
            }
            return false;
        }

        public static bool IsActiveDocProcess(List<string> proNames)
        {
            foreach (string proName in proNames)
            {
                if (String.Compare("WINWORD", proName, true) == 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Keeps CD, fixed, RAM and removable drives. Unknown, NoRootDirectory and any type not
        /// listed, such as Network, are skipped. An exception stops the loop and returns the drives
        /// gathered so far.
        /// </summary>
        public static List<string> GetDrives()
        {
            List<string> returnList = new List<string>();
            try
            {
                foreach (string drive in Directory.GetLogicalDrives())
                {
                    DriveInfo d = new DriveInfo(drive);
                    switch ( d.DriveType )
                    {
                        case DriveType.Unknown:
                            continue;
                        case DriveType.NoRootDirectory:
                            continue;
                        case DriveType.CDRom:
                            returnList.Add(drive);
                            continue;
                        case DriveType.Fixed:
                            returnList.Add(drive);
                            continue;
                        case DriveType.Ram:
                            returnList.Add(drive);
                            continue;
                        case DriveType.Removable:
                            returnList.Add(drive);
                            continue;
                    }
                }
            }
            catch (Exception er)
            {
                AUtil.Log(er.ToString());
            }
            return returnList;
        }

        /// <summary>
        /// Merges the configured extra targets with all drives, normalises them, and keeps only the
        /// topmost path of each chain of nested entries, so nothing is scanned twice. For example,
        /// "C:\", "C:\Data" and "D:\Work" give "C:\" and "D:\Work", because "C:\Data" lies under
        /// "C:\".
        /// </summary>
        public static List<string> GetTargetFiles()
        {
            List<string> returnList = new List<string>();
            List<string> workList = ScanConf.GetAddTargetFiles();
            List<string> workList2 = new List<string>();

            foreach ( string drive in GetDrives())
            {
                // The drives are appended to the same list that GetAddTargetFiles returned.
                workList.Add(drive);
            }

            foreach (string val in workList)
            {
                if ( val != null && val != "")
                {
                    workList2.Add(PathFormat(val));
                }
            }
            string[] lis = workList2.ToArray();
            // Sorting shortest first means the first entry that covers value1 is its shortest
            // ancestor. Later matches are longer and fail the length test below, so maxPath ends
            // as the topmost root.
            Array.Sort(lis, new LengthComparer());
            foreach (string value1 in lis)
            {
                string maxPath = "";
                foreach (string value2 in lis)
                {
                    // A path is under another only at a folder boundary, so "C:\Data2" is not under
                    // "C:\Data"; a path always matches itself, so maxPath is never left empty for a
                    // non-empty entry.
                    if ((value1 == value2 || value1.StartsWith(value2.TrimEnd('\\') + "\\")) && value1.Length >= value2.Length)
                    {
                        if(value2 != null && maxPath != "" && value2.Length <= maxPath.Length)
                        {
                            maxPath = PathFormat(value2);
                        }
                        else if(maxPath == "")
                        {
                            maxPath = PathFormat(value2);
                        }
                    }
                }
                // Several entries can reduce to the same root, so duplicates are collapsed here.
                if (!returnList.Contains(maxPath))
                {
                    returnList.Add(maxPath);
                }
            }
            // Drops any root that PathFormat turned into "" after a logged failure.
            returnList.RemoveAll(s => s == "");
            return returnList;
        }

        /// <summary>
        /// Converts full-width characters to half-width, turns forward slashes into backslashes and
        /// upper-cases only the first character, so "c:/Data" becomes "C:\Data". An empty string
        /// gives "". A null argument raises an exception that is logged, and "" is returned.
        /// </summary>
        public static string PathFormat( string file_path )
        {
            string returnString = "";
            try
            {
                if (file_path.Length > 0)
                {
                    returnString = Strings.StrConv(file_path, VbStrConv.Narrow, 0x0411);
                    returnString = returnString.Replace("/", @"\");
                    string preStr = returnString.Substring(0, 1);
                    returnString = returnString.Remove(0, 1);
                    returnString = preStr.ToUpper() + returnString;
                }
            }
            catch (Exception er )
            {
                AUtil.Log(er.ToString());
            }
            return returnString;
        }
        /// <summary>
        /// Lists folders to leave out of a scan: system and profile folders, the current directory,
        /// a manager folder on the system drive and the configured non-target paths, each passed
        /// through PathFormat. An unset environment variable becomes null and then "" after
        /// PathFormat. The SystemDrive concatenations still yield a rooted path such as "\Windows".
        /// </summary>
        public static string[] ExclusionDirectory()
        {
            
            string SystemDrive = Environment.GetEnvironmentVariable("SystemDrive") + @"\";
            List<string> Return = new List<string>();
            //★システムドライブの場合はここを指定する
            foreach (string dir in new string[]{
                        System.Environment.GetEnvironmentVariable("ALLUSERSPROFILE"),
                        Environment.GetEnvironmentVariable("SystemDrive") + @"\Program Files",
                        Environment.GetEnvironmentVariable("SystemDrive") + @"\Windows",
                        System.Environment.GetEnvironmentVariable("ProgramFiles(x86)"),
                        System.Environment.GetEnvironmentVariable("SystemRoot"),
                        System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                        System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                        System.IO.Directory.GetCurrentDirectory(), SystemDrive + "A-Checker-Manager"
                    }.Concat(ScanConf.GetNoTargetFiles().ToArray()).ToArray())
            {
                Return.Add(AUtil.PathFormat(dir));
            }

            foreach(string dir in Return)
            {
                // Each excluded folder is also echoed to the console.
                Console.WriteLine(dir);
            }

            return Return.ToArray();
        }
        /// <summary>
        /// Appends to the scan log. With only set, the message is written raw, with no header or
        /// line break; otherwise it is written as a block under a timestamp header. Any write
        /// failure, such as a missing log folder, goes to the console instead of throwing.
        /// </summary>
        public static void Log(string logMessage, bool only = false)
        {
            try
            {
                using (StreamWriter w = File.AppendText(AUtil.GetLogPath()))
                {
                    if (only)
                    {
                        w.Write(logMessage);
                    }
                    else
                    {

                        w.Write("\r\nLog Entry : ");
                        w.WriteLine("{0} {1}", DateTime.Now.ToLongTimeString(),
                            DateTime.Now.ToLongDateString());
                        w.WriteLine("  :");
                        w.WriteLine("  :{0}", logMessage);
                        w.WriteLine("  :{0}", "-------------------------------");
                    }
                }
            }
            catch(Exception er)
            {
                Console.WriteLine(er.ToString());
            }
        }
        /// <summary>
        /// Unlike Log, exceptions here reach the caller. Each entry is a new line holding the
        /// message and then the file name.
        /// </summary>
        public static void RunLog( string fileName, string logMessage )
        {
            using (StreamWriter w = File.AppendText(GetDataPath() + @"log\run_log.txt"))
            {
                w.Write("\r\n{0} {1}", logMessage, fileName);
            }
        }
        #endregion
        #region Public Fields
        /// <summary>
        /// ConnectionChar matches one separator or any whitespace: hyphens and dashes, dots,
        /// commas, an asterisk, underscores, colons, semicolons or a full-width space, in half- and
        /// full-width forms. TelHeadStr is a "tel" label in any listed form, optionally followed by
        /// one such separator.
        /// </summary>
        public static string ConnectionChar = @"([‐\-−ー―－─\.．\,，*_＿:;：；　]|\s)";
        public static string NotConnectionChar = @"[^0-9０-９a-zA-Z‐\-−ー―－─\.．\,，*_＿]";
        /// <summary>
        /// RegexInteger matches a single digit, whether half-width, full-width or a kanji numeral.
        /// </summary>
        public static string RegexInteger = @"(\d|[０-９]|[〇一二三四五六七八九])";
        public static string Brackets = @"(\[|\]|\(|\)|（|）|\{|\})";
        public static string TelHeadStr = @"((tel|Tel|TEL|ＴＥＬ|Ｔｅｌ|ｔｅｌ)" + ConnectionChar + "?)";
        public static long MaxFileSize = 5000000;
        public static long MaxCompressionFileSize = 10000000;
        /// <summary>
        /// TextLoader matches these lists with Array.IndexOf against Path.GetExtension, which is
        /// case-sensitive and keeps the dot, so each entry needs the dot and lower case. A file
        /// whose extension is in no list is read as plain text.
        /// </summary>
        public static string[] toxyActiveType = {".doc",".xls",".xlsx",".pdf"};
        public static string[] plain = { ".csv", ".tsv", ".txt" };
        public static string[] ppList = { ".ppt", ".pptx", ".pptm", ".pot", ".potx", ".potm", ".ppam", ".pps", ".ppsx", ".ppsx", ".ppsm" };
        public static string[] xlList = { ".xlsm", ".xlt", ".xltx", ".xltm", ".xlsb", ".xlam" };
        public static string[] doList = { ".docx", ".docm", ".dot", ".dotx", ".dotm" };
        #endregion

    }

    /// <summary>
    /// Orders objects by string length only, with nulls first. Equal lengths compare as 0, so
    /// Array.Sort may order same-length paths either way. A non-string argument throws
    /// ArgumentException.
    /// </summary>
    public class LengthComparer : System.Collections.IComparer
    {
        public int Compare(Object x, Object y)
        {
            if (x == null && y == null)
            {
                return 0;
            }
            if (x == null)
            {
                return -1;
            }
            if (y == null)
            {
                return 1;
            }
            if (!(x is string))
            {
                throw new ArgumentException("String型でなければなりません。", "x");
            }
            if (!(y is string))
            {
                throw new ArgumentException("String型でなければなりません。", "y");
            }
            string xStr = (string)x;
            string yStr = (string)y;

            return xStr.Length.CompareTo(yStr.Length);
        }
    }
}
