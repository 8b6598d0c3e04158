/*
 * Runs a tray client's resident loop, which syncs with a manager server, turns finished scans into
 * result files on disk, posts those files and may start scans or self-updates. Run resets several
 * persisted flags, does one pass on a background task, then starts a timer that calls
 * ResidentProcessing again and again. Each pass syncs client info and does nothing more while a
 * scan is running. Otherwise it takes ActiveNetworkRun or NonActiveNetworkRun depending on network
 * availability. Passes share state only through Properties.Settings.Default flags, which are saved
 * after changes so they survive restarts.
 */
using ACheckerClient.Api;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Forms;

namespace ACheckerClient
{
    public class FormsTimer
    {
        /// <summary>
        /// Time string from DateTime.Now.ToString() for the current pass, in the current culture's
        /// format, passed down as the scan's reference time.
        /// </summary>
        private string Now = "";
        private System.Timers.Timer timer = new System.Timers.Timer();
        private FormView formView;
        /// <summary>
        /// Number of consecutive ticks skipped while the client is inactive; it throttles full
        /// passes.
        /// </summary>
        private int count;
        // 重なったタイマー処理が同じスキャン結果を二重に作成・送信しないためのロック
        private static readonly object postLock = new object();

        // アプリケーション稼働中に繰り返す処理
        public void Run(FormView form)
        {
            // Kept so that ResidentProcessing can refresh the tray icon after each pass.
            this.formView = form;

            try
            {

                // 改修起動時にスキャン設定と辞書情報を強制更新する為
                Properties.Settings.Default.ScanConfUpdatedAt = "0001/01/01 00:00";
                Properties.Settings.Default.DictionaryDataUpdatedAt = "0001/01/01 00:00";

                // Clears flags a previous process may have left set; an IsDataPostNow left true
                // would otherwise make ActiveNetworkRun skip posting and everything after it on
                // every pass.
                Properties.Settings.Default.ForciblyScan = false;

                Properties.Settings.Default.IsDataPostNow = false;

                Properties.Settings.Default.ScanPostMiss = false;

                Properties.Settings.Default.Save();


                // WinFormの例外キャッチを登録する
                Application.ThreadException +=
                    new System.Threading.ThreadExceptionEventHandler(
                        Application_ThreadException);

                // スキャン中は同期処理とスキャン関する処理を行わない
                if (!Scan.IsNowScan())
                {
                    // Runs the first pass at once instead of waiting one full timer interval; the
                    // null sender and args are never read by ResidentProcessing.
                    Task task = new Task(() =>
                    {
                        this.ResidentProcessing(null, null);
                    });
                    task.Start();
                }

                // 常駐処理の起動
                this.timer.Elapsed += new ElapsedEventHandler(this.ResidentProcessing);
                // Elapsed fires on a thread-pool thread, so ticks can overlap with a slow pass.
                // postLock and the persisted IsDataPostNow and IsScanPostDataCreate flags are what
                // stop a second pass from building or posting the same results.
                this.timer.Interval = AUtil.DefaultProcessInterval;
                // Timers default to AutoReset, so from here Elapsed keeps firing every interval
                // until the process ends.
                this.timer.Enabled = true;
            }
            catch (Exception ex)
            {
                // A failure anywhere in setup is only logged, so the timer may never have been
                // started.
                AUtil.Log(ex.ToString());
            }
        }

        // 常駐する処理
        public void ResidentProcessing(object sender, System.EventArgs e)
        {
            // The whole pass is wrapped so that an exception is logged rather than escaping on a
            // timer thread.
            try
            {
                //クライアント無効状態
                if (!Properties.Settings.Default.IsClientActive)
                {
                    // While inactive, ten ticks are skipped and the eleventh falls through: count
                    // goes 1..10 with early returns, then at 10 the check fails and a full pass
                    // runs.
                    if (count < 10)
                    {
                        count++;

                        return;
                    }
                }

                count = 0;

                // クライアント定期同期
                ClientSync();

                // 停止フラグが立っていたらスキャンを停止して処理終了
                if (Scan.IsNowScan())
                {
                    // StopScan is not cleared here, so every tick during a scan calls ScanStop
                    // until something else resets the flag.
                    if (Properties.Settings.Default.StopScan)
                    {
                        Console.WriteLine("スキャン停止フラグ : " + Properties.Settings.Default.StopScan);
                        AUtil.Log("スキャン停止フラグ: " + Properties.Settings.Default.StopScan);

                        Scan.ScanStop();

                        return;
                    }

                    Console.WriteLine("スキャン実行中フラグ : " + Scan.IsNowScan());
                    AUtil.Log("スキャン実行中フラグ: " + Scan.IsNowScan());

                    return;
                }


                // データベース整形
                AUtil.databaseInitialization();

                //接続先情報を取得に処理を追加して処理判定の条件が接続先未設定の場合は処理を行わない
                string Manager_Ip = Properties.Settings.Default.ManagerIp;
                // Without a manager address the pass ends here, after client sync and database
                // shaping but before any posting or scanning.
                if (Manager_Ip == null || Manager_Ip == "")
                {
                    return;
                }

                // 現在時刻の取得
                Now = DateTime.Now.ToString();

                // ネットワーク接続がある場合
                if (System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable())
                {
                    ActiveNetworkRun(Now);
                }
                else
                {
                    NonActiveNetworkRun(Now);
                }

                // Runs only when a branch above completed, showing whatever IsTaskTrayDisplay
                // value that branch left.
                formView.changeTrayIcon(Properties.Settings.Default.IsTaskTrayDisplay);

            }
            catch (Exception ex)
            {
                AUtil.Log(ex.ToString());
            }
        }

        /// <summary>
        /// ネットワーク接続時の処理
        /// </summary>
        /// <param name="Now">現在時刻</param>
        private void ActiveNetworkRun(string Now)
        {
            // スキャン結果送信中はスキャン結果の送信処理を行わない
            if (!Properties.Settings.Default.IsDataPostNow && Monitor.TryEnter(postLock))
            {
                // TryEnter does not wait, so an overlapping tick skips this and everything below
                // instead of blocking; Exit sits in the finally inside this block, so it runs only
                // when the lock was taken.
                try
                {
                    // スキャン結果の作成
                    ScanDataCreate(Now);

                    // スキャン結果送信処理
                    ScanPostStart(Now);
                }
                finally
                {
                    Monitor.Exit(postLock);
                }
            }
            else
            {
                // Skipping also drops account sync, scan start and update for this pass; they wait
                // for a pass that gets the lock.
                return;
            }

            // アカウント情報の同期
            var isSync = ManagerConfSync();

            // The value "0" is never overwritten by this class; any other value becomes "1" after
            // a full sync and "2" after a failed one.
            if (Properties.Settings.Default.IsTaskTrayDisplay != "0")
            {
                if (isSync)
                {
                    Properties.Settings.Default.IsTaskTrayDisplay = "1";
                }
                else
                {
                    Properties.Settings.Default.IsTaskTrayDisplay = "2";
                }
                Properties.Settings.Default.Save();
            }

            // An inactive client stops after syncing; ManagerConfSync reports true in that case,
            // so the tray still gets "1".
            if (!Properties.Settings.Default.IsClientActive)
            {
                return;
            }
            ScanConf.ScanModeUpdate();
            Console.WriteLine("@@@@@アカウント同期終了");
            AUtil.Log("アカウント同期終了");
            // スキャン処理開始
            if (ScanProcessStart(Now) && Properties.Settings.Default.IsTaskTrayDisplay != "0")
            {
                // A started scan overrides the sync state with "3".
                Properties.Settings.Default.IsTaskTrayDisplay = "3";
                Properties.Settings.Default.Save();
            }

            // 次回のスキャン時刻更新
            ScanConf.SetNextScanDate(null);

            // アップデートする設定だった場合アップデート処理開始
            if (isSync && Properties.Settings.Default.IsAutoUpdate)
            {
                // Self-update runs only after every sync step returned success.
                AutoUpdateSync();
            }
        }

        /// <summary>
        /// ネットワーク非接続時の処理
        /// </summary>
        /// <param name="Now">現在時刻</param>
        private static void NonActiveNetworkRun(string Now)
        {
            // Nothing is posted offline; result files stay on disk until a later online pass finds
            // them.
            Console.WriteLine("@@@@@ネットワーク非接続");
            AUtil.Log("ネットワーク非接続");
            //タスクトレイの通信状態メッセージ
            if (Properties.Settings.Default.IsTaskTrayDisplay != "0")
            {
                Properties.Settings.Default.IsTaskTrayDisplay = "2";
                Properties.Settings.Default.Save();
            }

            if (!Properties.Settings.Default.IsClientActive)
            {
                return;
            }

            // スキャン結果を作成
            ScanDataCreate(Now);

            // スキャン処理開始
            if (ScanProcessStart(Now) && Properties.Settings.Default.IsTaskTrayDisplay != "0")
            {
                Properties.Settings.Default.IsTaskTrayDisplay = "3";
                Properties.Settings.Default.Save();
            }
            // 次回のスキャン時刻更新
            ScanConf.SetNextScanDate(null);
        }

        /// <summary>
        /// スキャン処理開始処理
        /// </summary>
        private static bool ScanProcessStart(string DateNow)
        {
            // True only when ScanStartFlg allowed a scan and ScanStart returned without throwing;
            // any exception yields false.
            bool isScan = false;
            try
            {
                if (ScanConf.ScanStartFlg(null))
                {
                    Scan.ScanStart(DateNow);

                    // Clearing this lets ScanDataCreate build files for the new scan on a later
                    // pass.
                    Properties.Settings.Default.IsScanPostDataCreate = false;

                    Properties.Settings.Default.Save();

                    AUtil.Log("スキャンスタート");
                    Console.WriteLine("@@@@@スキャンスタート");

                    isScan = true;
                }
            }
            catch (Exception e)
            {
                AUtil.Log(e.ToString());
                Console.WriteLine(e.ToString());
            }

            return isScan;
        }

        /// <summary>
        /// スキャン結果送信処理
        /// </summary>
        private static void ScanPostStart(string DateNow)
        {
            Dictionary<string, object> result;
            // Stays true until any file fails to post; only then are the end call and the
            // directory deletion skipped.
            bool error_flg = true;

            try
            {
                // A stored date means an earlier end call failed, so it is retried before anything
                // new is sent.
                if (Properties.Settings.Default.ScanEndErrorRanAt != null &&
                    Properties.Settings.Default.ScanEndErrorRanAt != "")
                {
                    scanRegistrationEnd(Properties.Settings.Default.ScanEndErrorRanAt);
                }

                // スキャン結果ファイルがある場合
                string[] pathName = Directory.GetDirectories(AUtil.GetScanDataPath(), "*", System.IO.SearchOption.AllDirectories);
                // Only pathName[0] is handled per pass; any other result directories wait for
                // later passes.
                if (pathName.Length == 0)
                {
                    // This return also skips the flag reset at the end, so IsScanPostDataCreate
                    // keeps its value.
                    return;
                }

                // Saved at once so that a pass on another timer thread sees posting in progress
                // and skips.
                Properties.Settings.Default.IsDataPostNow = true;
                Properties.Settings.Default.Save();

                // スキャン結果ファイルのパスを取得
                string[] filePath = Directory.GetFiles(pathName[0], "*", System.IO.SearchOption.AllDirectories);

                // ファイルの中身を読んで送信を行う
                int endNum = filePath.Length;
                // A failed file is kept and the loop goes on to the next one; successful files are
                // deleted, so a later pass resends only the failures.
                for (int i = 0; endNum > i; i++)
                {
                    if (File.Exists(filePath[i]))
                    {
                        StreamReader file = new StreamReader(filePath[i], Encoding.GetEncoding("utf-8"));
                        string postData = file.ReadToEnd();
                        file.Close();

                        result = ApiPost.GetScanRegistrationData(postData);

                        if (System.Convert.ToString(result["status"]) == "success")
                        {
                            AUtil.Log("スキャンデータ送信 : " + filePath[i] + " " + (i + 1) + "/" + endNum);

                            File.Delete(filePath[i]);
                        }
                        else
                        {
                            Properties.Settings.Default.ScanPostMiss = true;
                            error_flg = false;

                            IsHttpConnection(result["message"]);

                            AUtil.Log("スキャン送信エラー : " + result["message"]);
                            Console.WriteLine("エラー" + result["message"]);
                        }

                        // Each attempted post waits 30 seconds, so a directory of 5 files holds
                        // the post lock for about two and a half minutes.
                        Thread.Sleep(30000);
                    }
                }

                // 送信が完了したらスキャン結果送信終了apiを叩く
                if (error_flg)
                {
                    // The end date is derived from the directory name that ScanDataCreate built
                    // from ran_at.
                    scanRegistrationEnd(AUtil.FileNameForDatetimeFormatter(pathName[0]));

                    Properties.Settings.Default.ScanPostMiss = false;

                    if (Directory.Exists(pathName[0]))
                    {
                        // The directory is removed even if the end call failed; that call keeps
                        // its date in ScanEndErrorRanAt for retry.
                        Directory.Delete(pathName[0], true);
                    }
                }

            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
                AUtil.Log(e.ToString());
            }
            // Both flags are cleared after success, failure or exception, allowing the next scan's
            // files to be built.
            Properties.Settings.Default.IsScanPostDataCreate = false;
            Properties.Settings.Default.IsDataPostNow = false;

            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// スキャン結果を作成する
        /// </summary>
        /// <param name="DateNow">現在の時間</param>
        private static void ScanDataCreate(string DateNow)
        {
            try
            {
                // Set once files exist for the latest scan; ScanPostStart and ScanProcessStart
                // clear it.
                if (Properties.Settings.Default.IsScanPostDataCreate)
                {
                    return;
                }

                ScanRegistrationRequest body = Scan.GetScanData(DateNow);

                // Skips a scan with no time, one not newer than the last one turned into files, or
                // one whose directory already exists.
                if (body.ran_at == null || body.ran_at == "" ||
                    Properties.Settings.Default.LastScanDateCreateAt >= DateTime.Parse(body.ran_at) ||
                    Directory.Exists(AUtil.GetScanDataPath() + "\\" + AUtil.DatetimeForUnderscoreFormatter(body.ran_at)))
                {
                    return;
                }

                Console.WriteLine("@@@@@スキャンス終了");
                AUtil.Log("スキャンス終了");

                // Marks work in progress, so ActiveNetworkRun on an overlapping pass skips posting
                // while files are written.
                Properties.Settings.Default.IsDataPostNow = true;
                Properties.Settings.Default.Save();

                // 同じ日付フォルダ削除
                if (Directory.Exists(AUtil.GetScanDataPath() + "\\" + AUtil.DatetimeForUnderscoreFormatter(body.ran_at)))
                {
                    Directory.Delete(AUtil.GetScanDataPath() + "\\" + AUtil.DatetimeForUnderscoreFormatter(body.ran_at), true);
                }

                Directory.CreateDirectory(AUtil.GetScanDataPath() + "\\" + AUtil.DatetimeForUnderscoreFormatter(body.ran_at));


                // スキャン結果が設定の件数以上あった場合分割したデータを作成
                List<ScanRegistrationRequest.Data> scan_details = body.scan_details;
                // With a post size of 100 and 250 details, the quotient is 2, so the loop runs 3
                // times and writes 100, 100 and 50; an exact multiple such as 200 gives a last
                // file with 0 details.
                int scanTotalNum = body.scan_details.Count;
                int setScanTotalDataNum = body.scan_details.Count / AUtil.GetDataPostNum();
                int createScanDataNum = 0;

                for (int i = 0; setScanTotalDataNum + 1 > i; i++)
                {
                    ScanRegistrationRequest body2 = new ScanRegistrationRequest();

                    // Only the final remainder reaches this branch, so the list is left as it is.
                    if (scan_details.Count < AUtil.GetDataPostNum())
                    {
                        body2.scan_details = scan_details.GetRange(0, scan_details.Count);
                    }
                    else
                    {
                        // scan_details is the same list as body.scan_details, so removing each
                        // chunk consumes the scan's list as files are written.
                        body2.scan_details = scan_details.GetRange(0, AUtil.GetDataPostNum());
                        scan_details.RemoveRange(0, AUtil.GetDataPostNum());
                    }

                    createScanDataNum += body2.scan_details.Count();
                    AUtil.Log("スキャン結果ファイル作成 : " + createScanDataNum + " / " + scanTotalNum);

                    string Data = Scan.ScanDataFormatter(body2, body.ran_at);

                    // Chunks go to 0.data, 1.data and so on inside the folder named from ran_at;
                    // an existing file is overwritten.
                    using (StreamWriter output = new StreamWriter(AUtil.GetScanDataPath() + "\\" +
                        AUtil.DatetimeForUnderscoreFormatter(body.ran_at) + "\\" + i + ".data", false, Encoding.GetEncoding("utf-8")))
                    {
                        output.Write(Data);
                    }
                }
                // These values are saved only by the Save after the catch.
                Properties.Settings.Default.LastScanDateCreateAt = DateTime.Parse(body.ran_at);
                Properties.Settings.Default.IsScanPostDataCreate = true;
            }
            catch (Exception e)
            {
                AUtil.Log(e.ToString());
                Console.WriteLine(e.ToString());
            }

            // Runs even after an exception, so a failed build never leaves the posting flag set.
            Properties.Settings.Default.IsDataPostNow = false;
            Properties.Settings.Default.Save();
        }

        // サーバーに保存されてない日付の古いスキャン結果を送信する
        private static void OldScanDataPost()
        {
            try
            {
                // Sends stored results for earlier scans, one ran_at at a time, with the rows
                // grouped under "data" and their ids under "ScanDataIds".
                if (Scan.isOldScanData())
                {
                    AUtil.Log("古いスキャン結果を送信");

                    List<Dictionary<string, object>> ran_ats = Scan.OldScanRanAts();

                    foreach (Dictionary<string, object> ran_at in ran_ats)
                    {
                        Dictionary<string, object> body = Scan.GetOldScanData(ran_at["ran_at"]);

                        Dictionary<string, object> response = ApiPost.GetScanRegistrationData((string)body["data"]);

                        if (System.Convert.ToString(response["status"]) == "success")
                        {

                            // Sent rows are deleted and the date is queried again; the end call is
                            // made only when no ids remain for that ran_at.
                            Scan.oldScanDataDelete((List<int>)body["ScanDataIds"]);

                            if (((List<int>)Scan.GetOldScanData(ran_at["ran_at"])["ScanDataIds"]).Count == 0)
                            {
                                scanRegistrationEnd((string)ran_at["ran_at"]);
                            }

                            Thread.Sleep(30000);
                        }
                        else
                        {
                            AUtil.Log("古いスキャン結果送信失敗 :" + response["message"]);
                            // The first failure stops the loop; dates not yet sent are tried again
                            // on a later pass.
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                AUtil.Log(e.ToString());
            }
        }

        // スキャン結果送信終了処理
        public static void scanRegistrationEnd(string date)
        {
            try
            {
                // On success the pending retry date is cleared and this date is recorded as the
                // last posted scan.
                Dictionary<string, object> response = ApiPost.GetScanRegistrationEndData(Scan.GetScanRegistrationEnd(date), "scan_registration_end");
                if (System.Convert.ToString(response["status"]) == "success")
                {
                    Properties.Settings.Default.ScanEndErrorRanAt = "";
                    Properties.Settings.Default.BeforeScanPostRanAt = DateTime.Parse(date);
                    Properties.Settings.Default.Save();

                    AUtil.Log("スキャン終了API送信成功");
                }
                else
                {
                    // A failed call stores the date for ScanPostStart to retry; a date that does
                    // not parse is stored as empty, which ScanPostStart never retries.
                    try
                    {
                        DateTime.Parse(date);
                    }
                    catch (Exception e)
                    {
                        AUtil.Log(e.ToString());
                        date = "";
                    }
                    Properties.Settings.Default.ScanEndErrorRanAt = date;

                    AUtil.Log("スキャン終了API送信失敗");
                }
                Properties.Settings.Default.Save();

            }
            catch (Exception e)
            {
                AUtil.Log(e.ToString());
            }
        }

        // クライアント情報を同期する
        private static bool ClientSync()
        {
            AUtil.Log("クライアント同期");

            try
            {
                // Returns false only on a non-success status; an exception is logged and still
                // returns true, and ResidentProcessing ignores the result anyway.
                Dictionary<string, object> response = ApiPost.GetClientData(ClientData.GetJsonClientData());

                if (System.Convert.ToString(response["status"]) == "success")
                {
                    ScanConf.ClientConfUpdate(response["data"]);
                }
                else
                {
                    IsHttpConnection(response["message"]);
                    AUtil.Log("クライアントAPIエラー : " + response["message"]);
                    Console.WriteLine("クライアントAPIエラー : " + response["message"]);
                    return false;
                }
            }
            catch (Exception e)
            {
                AUtil.Log(e.ToString());
            }

            AUtil.Log("クライアント同期終了");
            return true;
        }

        // 辞書情報とスキャン設定情報を更新する
        private static bool ManagerConfSync()
        {
            //クライアント無効の場合更新しない
            if (!Properties.Settings.Default.IsClientActive)
            {
                // Reports success so that callers do not mark the connection as failed.
                AUtil.Log("クライアントステータス無効中");
                return true;
            }

            // サーバーに送られてないスキャン結果の送信
            try
            {
                // Older unsent results go out before the expiry cleanup, which uses the current
                // time string.
                OldScanDataPost();

                Scan.oldScanDataExpirationDelete(DateTime.Now.ToString());
            }
            catch (Exception e)
            {
                AUtil.Log(e.ToString());
            }

            AUtil.Log("辞書情報同期");

            // 辞書情報の更新
            try
            {
                // A failed dictionary sync returns false before the scan settings are synced;
                // exceptions here count as success.
                Dictionary<string, object> response = ApiPost.GetDictionaryData(DictionaryData.GetDictionaryDataUpdatedAt(), "dictionary_sync");
                if (System.Convert.ToString(response["status"]) == "success")
                {
                    DictionaryData.DictionaryDataUpdate(response["data"]);
                }
                else
                {
                    IsHttpConnection(response["message"]);
                    AUtil.Log("辞書APIエラー : " + response["message"]);
                    Console.WriteLine("辞書APIエラー : " + response["message"]);
                    return false;
                }
            }
            catch (Exception e)
            {
                AUtil.Log(e.ToString());
            }

            AUtil.Log("辞書情報同期終了");

            AUtil.Log("スキャン設定情報同期");

            // スキャン設定情報の更新
            try
            {
                // Exceptions are logged and treated as success, just as in the dictionary step.
                Dictionary<string, object> response = ApiPost.GetScanConfData(ScanConf.GetScanConfUpdatedAt(), "scan_conf_sync");
                if (System.Convert.ToString(response["status"]) == "success")
                {
                    ScanConf.ScanConfUpdate(response["data"]);
                }
                else
                {
                    IsHttpConnection(response["message"]);
                    AUtil.Log("スキャン設定APIエラー : " + response["message"]);
                    Console.WriteLine("スキャン設定APIエラー : " + response["message"]);
                    return false;
                }
            }
            catch (Exception e)
            {
                AUtil.Log(e.ToString());
            }

            AUtil.Log("スキャン設定情報同期終了");

            return true;
        }

        /// <summary>
        /// アップデートが必要かどうかを確認して
        /// アップデートする
        /// </summary>
        private static void AutoUpdateSync()
        {
            // Stays empty if the version request throws, which makes the comparison below skip the
            // update.
            string newVersionID = "";

            AUtil.Log("@@@@@最新バージョンチェック");

            try
            {
                Dictionary<string, object> response = ApiPost.GetUpdateVersionData(AutoUpdate.GetJsonClientVersion(), "client_new_version");

                // 正しくapiから情報が送られてきたら
                if (System.Convert.ToString(response["status"]) == "success")
                {
                    newVersionID = AutoUpdate.GetVersion(response["data"]);
                }
                else
                {
                    IsHttpConnection(response["message"]);

                    AUtil.Log("バージョンチェックエラー : " + response["message"]);
                    return;
                }
            }
            catch (Exception e)
            {
                AUtil.Log(e.ToString());
            }

            AUtil.Log("@@@@@最新バージョンチェック終了");

            // Apiから送られてきたバージョンがこのクライアントのバージョンより大きい場合
            // 送られてきた最新ファイルをダウンロードしてアップデートを行う
            try
            {
                // The server's version must parse as a long; text that does not parse throws and
                // is caught below, with no download.
                if (newVersionID != null && newVersionID != "" && long.Parse(newVersionID) > AUtil.GetVersionNumber(null))
                {
                    Console.WriteLine("@@@@@ダウンロード");
                    AUtil.Log("ダウンロード開始");

                    AutoUpdate.FileDownload();

                    AUtil.Log("ダウンロード終了");
                    Console.WriteLine("@@@@@ダウンロード終了");

                    // スキャン中はファイルの置換を行わない
                    if (!Scan.IsNowScan())
                    {
                        AUtil.Log("アップデートスタート");
                        Console.WriteLine("@@@@@アップデートスタート");

                        // If a scan is running, the downloaded files stay on disk and the update
                        // is tried again on a later pass.
                        AutoUpdate.AppUpdate();
                    }
                }
            }
            catch (IOException e)
            {
                AUtil.Log(e.ToString());
                Console.WriteLine(e.ToString());
            }
            catch (Exception e)
            {
                AUtil.Log(e.ToString());
                Console.WriteLine(e.ToString());
            }
        }

        /******* 以下ネットワークエラー処理 *******/
        private static void IsHttpConnection(object type)
        {
            try
            {
                // The message may be an exception object rather than text; a
                // NullReferenceException object or the string "NotRsponse" switches the tray to
                // "2", and anything else is only logged. A null message throws here and is logged
                // by the catch.
                if (type.GetType().Name == "NullReferenceException")
                {
                    NotNetworkTrayDisplay();
                    AUtil.Log(type.ToString());
                }
                else if (type.ToString() == "NotRsponse")
                {
                    NotNetworkTrayDisplay();
                    AUtil.Log(type.ToString());
                }
                else
                {
                    AUtil.Log(type.ToString());
                }
            }
            catch (Exception e)
            {
                AUtil.Log(e.ToString());
            }
        }
        /// <summary>
        /// Shows "2" unless the display is "0", the same rule the network branches use.
        /// </summary>
        private static void NotNetworkTrayDisplay()
        {
            if (Properties.Settings.Default.IsTaskTrayDisplay != "0")
            {
                Properties.Settings.Default.IsTaskTrayDisplay = "2";
                Properties.Settings.Default.Save();
            }
        }

        /// <summary>
        /// Windowsフォームでキャッチされなかった例外を
        /// ログファイルに吐き出して終了する
        /// </summary>
        private static void Application_ThreadException(object sender,
            System.Threading.ThreadExceptionEventArgs e)
        {
            // Covers only exceptions on the UI thread; timer-thread passes catch their own. The
            // app exits even if logging throws.
            try
            {
                AUtil.Log(e.Exception.Message);
            }
            finally
            {
                System.Windows.Forms.Application.Exit();
            }
        }
    }
}
