using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using ACheckerClient;
using ACheckerClient.Api;
using Xunit;
using Settings = ACheckerClient.Properties.Settings;

namespace Tests
{
    public class ClientTests
    {
        /// <summary>
        /// Ends with a separator, so file names can be appended directly.
        /// </summary>
        static string Bin = Path.GetDirectoryName(typeof(ClientTests).Assembly.Location) + Path.DirectorySeparatorChar;

        static string NewFolder()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(path);
            return path;
        }

        static void WaitFor(Func<bool> done, int seconds)
        {
            // The condition is checked once more after the deadline, so a wait that succeeds at
            // the last moment still passes.
            for (DateTime end = DateTime.Now.AddSeconds(seconds); !done() && DateTime.Now < end; )
            {
                Thread.Sleep(500);
            }
            Assert.True(done());
        }

        static Process StartClient(string workDir)
        {
            // The path is quoted so it stays one argument if it contains spaces. The working
            // directory holds the Docs folder that the test later expects among the target files.
            return Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(Bin, "A-Checker-Client.exe") + "\"") { UseShellExecute = false, WorkingDirectory = workDir });
        }

        static bool IsRunning(string name)
        {
            // ProcessName throws for a process that exits between listing and reading, so such a
            // process counts as not a match.
            return Process.GetProcesses().Any(p => { try { return p.ProcessName == name; } catch (InvalidOperationException) { return false; } });
        }

        [Fact]
        public void ClientSyncsScansAndPostsThroughTheManagerStandIn()
        {
            string work = NewFolder();
            Directory.CreateDirectory(Path.Combine(work, "Docs"));
            // One name, one mail address, one phone number and the dictionary word 社外秘 match the
            // counts asserted below.
            File.WriteAllText(Path.Combine(work, "Docs", "報告書.txt"), "佐藤さん test@example.com 電話 03-1234-5678 社外秘\n");
            string data = NewFolder();
            foreach (string file in Directory.GetFiles(Path.Combine(Bin, "..", "..", "stubs", "ManagerServer", "data")))
            {
                File.Copy(file, Path.Combine(data, Path.GetFileName(file)));
            }
            // Turning auto_update on makes the client fetch the installer checked at the end.
            File.WriteAllText(Path.Combine(data, "client.json"), File.ReadAllText(Path.Combine(data, "client.json")).Replace("\"auto_update\": \"0\"", "\"auto_update\": \"1\""));
            File.WriteAllText(Path.Combine(data, "version.txt"), "1000000001");

            // A clean data folder and no client settings yet.
            string settingsDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "A-Checker-Client");
            // Both are removed so the client runs as if started for the first time.
            foreach (string dir in new[] { AUtil.GetDataPath(), settingsDir })
            {
                if (Directory.Exists(dir)) Directory.Delete(dir, true);
            }

            var server = new ManagerServer.Server(data);
            server.Start();
            Process client = null;
            try
            {
                // The first start shows the window and records that it was shown.
                client = StartClient(work);
                Func<string> userConfig = () => Directory.Exists(settingsDir) ? Directory.GetFiles(settingsDir, "user.config", SearchOption.AllDirectories).FirstOrDefault() : null;
                WaitFor(() => userConfig() != null && Regex.IsMatch(File.ReadAllText(userConfig()), "IsFirstFormView\" serializeAs=\"String\">\\s*<value>False"), 60);
                client.Kill();
                // Waiting for exit lets the database and user.config be changed without the killed
                // client still using them.
                client.WaitForExit();

                // One older result left unsent.
                AUtil.databaseInitialization();
                // This row must show up both in a scan_registration body and in a
                // scan_registration_end body.
                ORMapper.Insert("scan_data", new Dictionary<string, object> { { "ran_at", "2026/12/01 09:00:00" }, { "file_name", "old.txt" }, { "place_name_count", 0 },
                    { "person_name_count", 2 }, { "mail_address_count", 0 }, { "credit_card_count", 0 }, { "telphone_count", 0 }, { "postal_code_count", 0 }, { "my_number_count", 0 }, { "other_count", 0 } });

                // The address as the window saves it; the next start syncs at once.
                string config = File.ReadAllText(userConfig());
                // The pattern only matches an empty ManagerIp value, so an address that is already
                // set is left alone.
                File.WriteAllText(userConfig(), Regex.Replace(config, "(\"ManagerIp\" serializeAs=\"String\">\\s*<value>)\\s*(</value>)", "${1}127.0.0.1$2"));
                client = StartClient(work);

                string received = Path.Combine(data, "received");
                // The trailing "-" keeps "scan_registration" from also matching the
                // "scan_registration_end-" files.
                Func<string[], string[]> bodies = names => Directory.Exists(received) ? Directory.GetFiles(received).Where(f => names.Any(n => Path.GetFileName(f).StartsWith(n + "-"))).Select(f => File.ReadAllText(f, Encoding.UTF8)).ToArray() : new string[0];
                // Two end calls are awaited. The older row's ran_at must be in one of them.
                WaitFor(() => bodies(new[] { "scan_registration" }).Any(b => b.Contains("報告書.txt")) && bodies(new[] { "scan_registration_end" }).Length >= 2, 300);

                string[] posted = bodies(new[] { "scan_registration" });
                Assert.Contains(posted, b => b.Contains("\"file_name\":\"old.txt\"") && b.Contains("\"person_name_count\":2"));
                string result = posted.Single(b => b.Contains("報告書.txt"));
                Assert.Contains("\"client_id\":\"1\"", result);
                foreach (string count in new[] { "\"mail_address_count\":1", "\"other_count\":1", "\"person_name_count\":1", "\"telphone_count\":1", "\"my_number_count\":0" })
                {
                    Assert.Contains(count, result);
                }
                Assert.Contains(bodies(new[] { "scan_registration_end" }), b => b.Contains("\"ran_at\":\"2026/12/01 09:00:00\""));

                // Rows that were posted are removed from scan_data.
                Assert.Empty(ORMapper.Select("scan_data", new List<string> { "id" }));
                Assert.Contains(ORMapper.Select("dictionary_data", new List<string> { "search_word" }), r => (string)r["search_word"] == "社外秘");
                Assert.Contains("Docs", (string)ORMapper.Select("scan_conf", new List<string> { "add_target_files" })[0]["add_target_files"]);
                // Each tick downloads the newer installer again, deleting the old copy first.
                byte[] msi = File.ReadAllBytes(Path.Combine(data, "a-checker-client.msi"));
                // While the client deletes and rewrites the file, a read can fail. That counts as
                // not done yet.
                WaitFor(() => { try { return File.ReadAllBytes(AUtil.GetNewMsiPath()).SequenceEqual(msi); } catch (IOException) { return false; } }, 30);
                WaitFor(() => Regex.IsMatch(File.ReadAllText(userConfig()), "\"ClientId\" serializeAs=\"String\">\\s*<value>1</value>"), 30);
            }
            finally
            {
                // The server is stopped even when an assertion fails.
                if (client != null && !client.HasExited) client.Kill();
                server.Stop();
            }
        }

        [Fact]
        public void InterruptedInstallerDownloadLeavesNoInstallerToRun()
        {
            // A manager that promises 1000 bytes, sends 10 and closes.
            var listener = new TcpListener(IPAddress.Loopback, 3031);
            listener.Start();
            var manager = new Thread(() =>
            {
                using (TcpClient connection = listener.AcceptTcpClient())
                using (NetworkStream stream = connection.GetStream())
                {
                    var request = new StringBuilder();
                    var buffer = new byte[4096];
                    // Reads until a body containing api_key follows the headers, so the whole
                    // request is consumed before answering.
                    while (!Regex.IsMatch(request.ToString(), "\\r\\n\\r\\n.*api_key", RegexOptions.Singleline))
                        request.Append(Encoding.ASCII.GetString(buffer, 0, stream.Read(buffer, 0, buffer.Length)));
                    // Content-Length promises 1000 bytes, but only 10 are sent before the
                    // connection closes.
                    byte[] answer = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 1000\r\nConnection: close\r\n\r\n0123456789");
                    stream.Write(answer, 0, answer.Length);
                }
            });
            manager.Start();
            try
            {
                Settings.Default.ManagerIp = "127.0.0.1";
                Directory.CreateDirectory(Path.GetDirectoryName(AUtil.GetNewMsiPath()));
                AutoUpdate.FileDownload();
                Assert.False(File.Exists(AUtil.GetNewMsiPath()));
            }
            finally
            {
                // The timeout keeps the test from hanging if the client never connects.
                manager.Join(10000);
                listener.Stop();
            }
        }

        [Fact]
        public void VersionUpdateKeepsTheConnectionSettingsAndResetsTheRest()
        {
            Settings.Default.IsVersionUpdate = false;
            Settings.Default.ManagerIp = "127.0.0.1";
            Settings.Default.DefaultMacAddress = "001122334455";
            Settings.Default.IsFirstFormView = false;
            Settings.Default.ClientId = "7";
            Settings.Default.ScanFrequencyType = "daily";
            Settings.Default.Save();

            AUtil.SetSettingVersionUpdate();

            // Reload rereads the saved values, so the asserts see what was stored, not what is in
            // memory.
            Settings.Default.Reload();
            Assert.Equal("127.0.0.1", Settings.Default.ManagerIp);
            Assert.Equal("001122334455", Settings.Default.DefaultMacAddress);
            Assert.False(Settings.Default.IsFirstFormView);
            Assert.Equal("7", Settings.Default.ClientId);
            Assert.Equal("", Settings.Default.ScanFrequencyType);
            Assert.True(Settings.Default.IsVersionUpdate);
        }

        [Fact]
        public void NextScanDateFollowsTheFrequency()
        {
            Settings.Default.NextScanDate = new DateTime(2000, 1, 1);
            Settings.Default.ScanFrequencyType = "manual";
            // Manual leaves the date untouched.
            ScanConf.SetNextScanDate(null);
            Assert.Equal(new DateTime(2000, 1, 1), Settings.Default.NextScanDate);

            Settings.Default.ScanFrequencyType = "daily";
            // Midnight today has already passed, so the next run is midnight tomorrow.
            Settings.Default.ScanFrequencyTime = "0000";
            ScanConf.SetNextScanDate(null);
            Assert.Equal(DateTime.Today.AddDays(1), Settings.Default.NextScanDate);

            Settings.Default.ScanFrequencyType = "weekly";
            // The weekday three days ahead gives today plus three days.
            Settings.Default.ScanFrequencyNum = ((int)DateTime.Today.AddDays(3).DayOfWeek).ToString();
            ScanConf.SetNextScanDate(null);
            Assert.Equal(DateTime.Today.AddDays(3), Settings.Default.NextScanDate);

            Settings.Default.ScanFrequencyType = "month_one";
            Settings.Default.ScanFrequencyNum = "1";
            ScanConf.SetNextScanDate(DateTime.Today.ToString());
            // The first of this month if today is the 1st. Otherwise the first of next month; from
            // the 15th, that is the next month's 1st.
            Assert.Equal(new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddMonths(DateTime.Today.Day == 1 ? 0 : 1), Settings.Default.NextScanDate);

            // A time that is not four digits gives DateTime.MinValue, which ScanStartFlg treats as
            // not due.
            Settings.Default.ScanFrequencyTime = "9";
            ScanConf.SetNextScanDate(null);
            Assert.Equal(DateTime.MinValue, Settings.Default.NextScanDate);
        }

        [Fact]
        public void ScanStartsWhenDueOrForcedOnceAndNeverWhenStopped()
        {
            Settings.Default.StopScan = false;
            Settings.Default.ForciblyScan = false;
            Settings.Default.NextScanDate = DateTime.MinValue;
            Assert.False(ScanConf.ScanStartFlg(null));

            Settings.Default.NextScanDate = DateTime.Now.AddMinutes(-1);
            Assert.True(ScanConf.ScanStartFlg(null));

            Settings.Default.NextScanDate = DateTime.MinValue;
            Settings.Default.ForciblyScan = true;
            Assert.True(ScanConf.ScanStartFlg(null));
            // A forced scan is used up by the first call.
            Assert.False(ScanConf.ScanStartFlg(null));

            Settings.Default.ForciblyScan = true;
            Settings.Default.StopScan = true;
            Assert.False(ScanConf.ScanStartFlg(null));
            // Settings.Default is shared between tests, so the flag is reset here.
            Settings.Default.StopScan = false;
        }

        [Fact]
        public void ClientStateDropsAForcedScanWhileScanningOrAfterAFailedPost()
        {
            var state = new Dictionary<string, string> { { "forcibly_scan", "1" }, { "is_active", "0" }, { "client_id", "9" } };
            Settings.Default.ForciblyScan = false;
            Settings.Default.ScanPostMiss = false;
            Settings.Default.IsTaskTrayDisplay = "3";
            // With a tray state of "3", the forced scan is dropped, while is_active and client_id
            // are still applied.
            ScanConf.ClientConfUpdate(state);
            Assert.False(Settings.Default.ForciblyScan);
            Assert.False(Settings.Default.IsClientActive);
            Assert.Equal("9", Settings.Default.ClientId);

            Settings.Default.IsTaskTrayDisplay = "1";
            Settings.Default.ScanPostMiss = true;
            // A failed earlier post also drops the forced scan.
            ScanConf.ClientConfUpdate(state);
            Assert.False(Settings.Default.ForciblyScan);

            Settings.Default.ScanPostMiss = false;
            ScanConf.ClientConfUpdate(state);
            Assert.True(Settings.Default.ForciblyScan);
            Settings.Default.IsClientActive = true;
            Settings.Default.ForciblyScan = false;
        }

        [Fact]
        public void FailedPostsTellNoAnswerFromOtherFailuresAndKeepTheEndCallForARetry()
        {
            Settings.Default.ManagerIp = "127.0.0.1";
            Dictionary<string, object> result = ApiPost.GetClientData("{}");
            Assert.NotEqual("success", result["status"]);
            // With nothing listening, the message is the literal "NotRsponse", spelled as the
            // client sets it.
            Assert.Equal("NotRsponse", result["message"]);

            FormsTimer.scanRegistrationEnd("2026/12/01 10:00:00");
            // A failed end call keeps ran_at for a retry. A value that cannot be parsed clears it.
            Assert.Equal("2026/12/01 10:00:00", Settings.Default.ScanEndErrorRanAt);
            FormsTimer.scanRegistrationEnd("not a date");
            Assert.Equal("", Settings.Default.ScanEndErrorRanAt);

            Settings.Default.ManagerIp = "";
            result = ApiPost.GetScanRegistrationData("{}");
            Assert.NotEqual("success", result["status"]);
            // With no address, the exception object itself is returned as the message.
            Assert.IsAssignableFrom<Exception>(result["message"]);
        }

        [Fact]
        public void InsertTextKeepsAnApostropheInsideItsValue()
        {
            var value = new Dictionary<string, object> { { "name", "O'Brien" } };
            // One mapper quotes column names and the other does not. Both double the apostrophe
            // inside the value.
            Assert.Equal("insert into t (\"name\") values('O''Brien')", ORMapper.InsertStr("t", value));
            Assert.Equal("insert into t (name) values('O''Brien')", A_Checker_Client_Scan.Lib.ORMapper.InsertStr("t", value));
        }

        [Fact]
        public void ScanResultsKeepOnlyFilesWithHitsOrSkipsOfANewerScan()
        {
            AUtil.databaseInitialization();
            // b.txt has no hits and is not skipped, so it is the one dropped.
            File.WriteAllText(AUtil.GetCachePath(), "{\"ran_at\":\"2026/12/10 10:00:00\",\"scan_details\":["
                + "{\"file_name\":\"a.txt\",\"mail_address_count\":1,\"is_skip\":false},"
                + "{\"file_name\":\"b.txt\",\"is_skip\":false},{\"file_name\":\"c.zip\",\"is_skip\":true}]}");
            var row = new Dictionary<string, object> { { "id", 1 }, { "before_scan_ran_at", "2026/12/10 10:00:00" } };
            ORMapper.InsertAndUpdate("scan_conf", row, row.Keys.ToList(), "id");

            // A last post older than the cached run sends the details. An equal one sends none.
            Settings.Default.BeforeScanPostRanAt = DateTime.Parse("2026/12/10 09:00:00");
            ScanRegistrationRequest request = Scan.GetScanData(null);
            Assert.Equal("2026/12/10 10:00:00", request.ran_at);
            Assert.Equal(new[] { "a.txt", "c.zip" }, request.scan_details.Select(d => d.file_name));

            Settings.Default.BeforeScanPostRanAt = DateTime.Parse("2026/12/10 10:00:00");
            Assert.Null(Scan.GetScanData(null).scan_details);
            File.Delete(AUtil.GetCachePath());
        }

        [Fact]
        public void ExpiredResultFoldersAreDeleted()
        {
            AUtil.databaseInitialization();
            string oldDir = Path.Combine(AUtil.GetScanDataPath(), "2026_10_01_10_00_00");
            string newDir = Path.Combine(AUtil.GetScanDataPath(), "2026_12_01_10_00_00");
            Directory.CreateDirectory(oldDir);
            Directory.CreateDirectory(newDir);
            Settings.Default.ScanFrequencyType = "daily";

            // Under daily frequency, the folder months older than the run is removed and the one
            // twelve days older is kept.
            Scan.oldScanDataExpirationDelete("2026/12/13 10:00:00");

            Assert.False(Directory.Exists(oldDir));
            Assert.True(Directory.Exists(newDir));
            Directory.Delete(newDir);
        }

        [Fact]
        public void ScanStopEndsTheScannerAndClearsTheFlags()
        {
            // A process that bears the scanner's name.
            string scanner = Path.Combine(NewFolder(), "A-Checker-Client-Scan");
            // A copy of sleep under the scanner's name is enough for IsNowScan to see a running
            // scan.
            File.Copy("/bin/sleep", scanner);
            Process process = Process.Start(new ProcessStartInfo(scanner, "60") { UseShellExecute = false });
            Settings.Default.StopScan = true;
            Settings.Default.ForciblyScan = true;

            WaitFor(() => Scan.IsNowScan(), 10);
            Scan.ScanStop();

            Assert.True(process.WaitForExit(10000));
            Assert.False(Scan.IsNowScan());
            Assert.False(Settings.Default.StopScan);
            Assert.False(Settings.Default.ForciblyScan);
        }

        [Fact]
        public void InstallerCommitStartsTheClientAndUninstallRemovesItsData()
        {
            AUtil.databaseInitialization();
            var action = new CustomAction();
            // targetdir points at the test output, so Commit starts the client built there.
            action.Context = new InstallContext(null, new[] { "targetdir=" + Bin });
            IDictionary state = new Hashtable();

            action.Install(state);
            action.Commit(state);
            WaitFor(() => IsRunning("A-Checker-Client"), 30);

            action.Uninstall(state);
            WaitFor(() => !IsRunning("A-Checker-Client"), 10);
            Assert.False(File.Exists(AUtil.GetDbName()));
        }

        [Fact]
        public void LogRotatesPastTenMegabytes()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(AUtil.GetLogPath()));
            // One byte over ten million triggers rotation. The old log must move to ".0"
            // unchanged.
            File.WriteAllBytes(AUtil.GetLogPath(), new byte[10000001]);

            AUtil.Log("rotated");

            Assert.Equal(10000001, new FileInfo(AUtil.GetLogPath() + ".0").Length);
            Assert.Contains("rotated", File.ReadAllText(AUtil.GetLogPath()));
            File.Delete(AUtil.GetLogPath() + ".0");
        }
    }
}
