using System;
using System.Collections.Generic;
using A_Checker_Client_Scan.Lib;

namespace ACheckerClientScan
{
    /// <summary>
    /// Entry point. Only one scan runs at a time, and the named mutex is what enforces that across
    /// processes.
    /// </summary>
    public class Program
    {
        /// <summary>
        /// These are the only switches CmdArgument recognises. Each one takes the next argument as
        /// its value.
        /// </summary>
        private static string[] Keys = { "/datetime", "/stop" };// 引数の最初につける文字

        static void Main(string[] args)
        {
            // An unparsable "/datetime" value never reaches this dictionary, so the run falls back
            // to the current time.
            var keyValues = CmdArgument(args); // 引数に入れた日付をハッシュに入れる

            var mutexName = "ACheckerClientScan";//スキャン起動中の判断をするフラグの名前
            // A named mutex with initialOwner false. Ownership is taken only by the WaitOne below.
            System.Threading.Mutex mutex = new System.Threading.Mutex(false, mutexName);
            bool hasHandle = false;

            // 呼んだ日付か現在の日付を入れる
            var DateNow = DateTime.Now.ToString();
            // The string is passed on as given, and Scan.ScanStart and ScanDataFormatter store it as
            // ran_at.
            if(keyValues.ContainsKey("/datetime") == true)
            {
                DateNow = keyValues["/datetime"];
            }
            
            try
            {
                try
                {
                    // A timeout of 0 means this returns immediately. A second instance exits
                    // instead of queuing behind the first.
                    hasHandle = mutex.WaitOne(0, false); // 待たずにフラグチェック
                }
                catch (System.Threading.AbandonedMutexException)
                {
                    // An abandoned mutex still grants ownership to this thread. A crashed earlier
                    // run therefore does not block scanning for good.
                    hasHandle = true;
                }
                //すでに起動していると終了    
                if (hasHandle == false)
                {
                    AUtil.Log("他が起動中のためスキャンをキャンセル", false);
                    // The finally block still runs, but since hasHandle is false it only closes
                    // the handle and never calls ReleaseMutex.
                    return;
                }

                // メイン処理ここから
                ProcessStart(DateNow);
                // メイン処理ここまで
            }
            finally
            {
                //フラグ後始末  
                if (hasHandle)
                    mutex.ReleaseMutex();
                // ReleaseMutex must come before Close. Releasing a mutex this thread does not own
                // throws, which is why it is guarded by hasHandle.
                mutex.Close();
            }
        }

        /// <summary>
        /// スキャン処理
        /// </summary>
        /// <param name="DateNow">呼んだ日付か、現在の日付（ログファイルのため）</param>
        private static void ProcessStart(string DateNow)
        {
            // スキャン処理の初期化
            ScanInit();
            // Any exception from the scan is logged and swallowed here, so Main always reaches its
            // finally block and releases the mutex.
            try
            {
                // ここでスキャン処理の開始
                Scan.ScanStart(DateNow);
            }
            catch (Exception e)
            {
                // This is logged after ScanInit has deleted the log file, so the new log holds
                // only this run's entries.
                AUtil.Log(e.ToString(), false);
            }
        }

        /// <summary>
        /// スキャン処理始める時、一時ファイルとログファイルがあるなら削除
        /// </summary>
        private static void ScanInit()
        {
            Exception tmpError = null;
            // 一時フォルダがある場合
            try
            {
                // The two deletions are in separate try blocks so that a failure on the temp
                // folder still lets the log file be removed.
                if (System.IO.Directory.Exists(AUtil.GetTmpPath()))
                {
                    // 一時フォルダを空にする
                    System.IO.Directory.Delete(AUtil.GetTmpPath(), true);
                }
            }
            catch (Exception e)
            {
                // If the temp folder could not be deleted, the scan still goes ahead with whatever
                // is left in it; the error is logged once the old log is gone.
                tmpError = e;
            }
            // ログファイルがある場合
            try
            {
                if (System.IO.File.Exists(AUtil.GetLogPath()))
                {
                    // ログファイルを削除
                    System.IO.File.Delete(AUtil.GetLogPath());
                }
            }
            catch (Exception e)
            {
                // If deletion fails, new log entries are added to the existing file.
                AUtil.Log(e.ToString(), false);
            }
            if (tmpError != null)
            {
                AUtil.Log(tmpError.ToString(), false);
            }
        }

        /// <summary>
        /// コマンドラインの引数を解析して追加情報を解釈する
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        private static Dictionary<string, string> CmdArgument(string[] args)
        {
            // Keys are "/datetime" and "/stop". A repeated switch overwrites the earlier value.
            Dictionary<string, string> keyValues = new Dictionary<string, string> { };
            // When true, the next argument that is not itself a switch is taken as the value of
            // currentArgName.
            bool isNextArg = false;
            string currentArgName = "";
            // Example: "/datetime 2019-06-26 18:00" split into separate args stores only
            // "2019-06-26", because only one argument after the switch is read as its value.
            foreach (var arg in args)
            {
                //引数の不程度を確認
                if (Array.IndexOf(Keys, arg) != -1)
                {
                    // A switch directly followed by another switch loses its value. The newer
                    // switch replaces currentArgName.
                    isNextArg = true;
                    currentArgName = arg;
                    continue;
                }

                // Arguments that are not switches and do not follow one are ignored.
                if (!isNextArg)
                    continue;

                //引数の不程度の判定
                switch (currentArgName)
                {
                    case "/datetime":
                        DateTime now;
                        if (DateTime.TryParse(arg, out now))
                        {
                            // The original string is kept rather than the parsed DateTime, so the
                            // caller sees the user's format.
                            keyValues[currentArgName] = arg;
                        }
                        break;
                    case "/stop":
                        // "/stop" consumes the argument that follows it and stores "true" whatever
                        // that argument says. A trailing "/stop" with nothing after it is never
                        // recorded.
                        keyValues[currentArgName] = "true";
                        break;
                }

                // The state is reset so that the next plain argument is ignored until another
                // switch appears.
                currentArgName = "";
                isNextArg = false;
            }
            return keyValues;
        }
    }
}
