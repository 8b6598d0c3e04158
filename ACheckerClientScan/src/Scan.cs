/*
 * Collects the files to scan, has SearchPersonalInfo count matches in them and saves the result as
 * a JSON cache plus a timestamp row. ScanStart takes roots from AUtil.GetTargetFiles and drops
 * those whose drive letter is excluded. It walks the rest with GetAllFiles and passes the list to
 * SearchPersonalInfo.GetScanData, or builds a placeholder with ScanTargetNo when none qualify.
 * ScanDataFormatter stamps ran_at, serializes the result, writes it through SetCache and updates
 * scan_conf, and GetCache reads that file back keyed by file name. ScanConf reads single scan_conf
 * columns, and the static settings built from them load once, when Scan is first used.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text;
using A_Checker_Client_Scan.Lib;

namespace ACheckerClientScan
{
    /// <summary>
    /// スキャン処理の始まり
    /// </summary>
    public class Scan
    {
        /// <summary>
        /// スキャン速度の速度を格納する
        /// </summary>
        public static string scanSpeed = ScanConf.GetScanSpeed();

        /// <summary>
        /// スキャン対象の拡張子を入れる変数
        /// </summary>
        private static List<string> FileTypes = new List<string>();

        /// <summary>
        /// スキャンしないファイルのリストを取得。garbage_files.csvに設定したファイルも追加
        /// </summary>
        public static string[] ExclusionDirectoryAndFiles = AUtil.ExclusionDirectory();

        /// <summary>
        /// スキャン対象のフォーマットのリストを取得
        /// </summary>
        public static string[] FileType = ScanConf.GetFileType().ToArray();

        /// <summary>
        /// スキャンを始める文書の種類リスト
        /// プレーンテキスト、Excel、Word、PowerPoint
        /// </summary>
        public static List<string> ScanFileTypes = new List<string> { "plain", "xls", "doc", "ppt" };
        /// <summary>
        /// リスト化したスキャンするファイルを保存する変数
        /// </summary>
        private List<string> ScanData = new List<string>();

        /// <summary>
        /// スキャン開始
        /// </summary>
        /// <param name="Datetime">呼び出しから「登録日時」を取得、"2019-06-26 18:00"</param>
        /// <returns></returns>
        public static ScanCacheData ScanStart(string Datetime = null)
        {
            // スキャン日時=null（通常実行）の場合はシステム日時
            if (Datetime == null)
            {
                // Program always passes a non-null string, so this fallback only serves other
                // callers. The same string later becomes ran_at and is parsed back with
                // DateTime.Parse in SearchPersonalInfo, which treats an unparsable value as the
                // newest possible time.
                Datetime = DateTime.Now.ToString();
            }

            //スキャン対象のファイルリストを保存
            List<string> ScanFiles = new List<string>();
            //スキャン対象のドライブを取得
            List<string> Drives    = AUtil.GetTargetFiles();

            //スキャン除外のドライブを保存
            List<string> ExclusionDrive = new List<string>();

            // Only entries shorter than four characters that end in ':' or '\\' count as whole
            // drives, e.g. "D:" or "D:\\". A longer entry such as "D:\\Work" is left to the
            // per-path checks in GetAllFiles.
            foreach(string value in ExclusionDirectoryAndFiles)
            {
                // 文字列の長さが3以下
                if(value.Length < 4)
                {
                    // 文字列の末尾が":"または"\"で終わってる場合
                    if (value.EndsWith(":") || value.EndsWith("\\"))
                    {
                        // スキャン除外ドライブリストに追加
                        ExclusionDrive.Add(value);
                    }
                }
            }

            // スキャン対象ドライブの数分回す
            foreach (string value in Drives)
            {
                // A root is skipped when it is drive-shaped and some excluded drive starts with
                // its first character. Root "D:\\" and exclusion "D:" both give "D" and match,
                // while "d:" would not match because StartsWith is case-sensitive. Roots of four
                // or more characters are never skipped here and always go to GetAllFiles.
                bool check = false;
                // ドライブ文字が3文字以下
                if(value.Length < 4)
                {
                    // ドライブ文字の末尾が":"または"\"で終わっている場合
                    if (value.EndsWith(":") || value.EndsWith("\\"))
                    {
                        // スキャン除外ドライブリストの数だけ回す
                        foreach (string exclusion in ExclusionDrive)
                        {
                            // ドライブが3文字以下ならば
                            if (exclusion.Length < 4)
                            {
                                // 末尾が":"または"\"で終わっている場合
                                if (exclusion.EndsWith(":") || exclusion.EndsWith("\\"))
                                {
                                    // スキャン除外ドライブリストのドライブ文字と一致するならば
                                    if (exclusion.StartsWith(value.Substring(0, 1)))
                                    {
                                        // 除外ドライブはスキャン対象にはならない
                                        check = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                // スキャン対象
                if (check == false)
                {
                    // ファイル取得
                    ScanFiles.AddRange(GetAllFiles(value));
                }
            }

            // The count can include duplicates if AUtil.GetTargetFiles returns overlapping roots.
            // スキャン対象ファイル数をログに出力
            AUtil.Log("target file count : " + ScanFiles.Count, false);

            // 処理結果を格納する構造体
            ScanCacheData data;
            // スキャン対象ファイルリストに数値が入っている場合
            if (ScanFiles.Count > 0)
            {
                // スキャン処理を実行し、その返り値が格納される
                data = SearchPersonalInfo.GetScanData(ScanFiles);
            }
            else
            {
                // スキャン対象ファイルが無かった

                // スキャン対象が0件なのでnoターゲットのファイルを出力
                data = ScanTargetNo();
            }
            // 出力するデータの整形
            ScanDataFormatter(data, Datetime);
            // The same object was given ran_at inside ScanDataFormatter, so the caller sees the
            // stored timestamp.
            return data;
        }

        /// <summary>
        ///　スキャン対象のファイルがなかったらnoターゲットのファイルを生成
        /// </summary>
        /// <returns>構造体型で返却</returns>
        private static ScanCacheData ScanTargetNo()
        {
            // 結果格納用の構造体を初期化
            ScanCacheData NoFile = new ScanCacheData();
            // スキャン対象が0件だからといって結果をNullにしては行けない
            NoFile.scan_details = new System.Collections.Generic.List<ScanCacheData.Data>();

            // 構造情報にファイル情報を登録
            ScanCacheData.Data add = new ScanCacheData.Data();
            // The placeholder row has an empty file name and all counts zero, so scan_details
            // still holds one entry. GetCache then sees a non-empty list, keeps ran_at and stores
            // this row under the key "", which no real path matches.
            add.file_name = "";
            add.place_name_count = 0;
            add.credit_card_count = 0;
            add.mail_address_count = 0;
            add.my_number_count = 0;
            add.other_count = 0;
            add.person_name_count = 0;
            add.postal_code_count = 0;
            add.telphone_count = 0;
            add.is_skip = false;
            NoFile.scan_details.Add(add);
            // 登録した構造情報を返却
            return NoFile;
        }

        /// <summary>
        /// スキャン結果のデータを構造体からJsonに変換して保存する
        /// </summary>
        /// <param name="Data"></param>
        /// <param name="Datetime"></param>
        /// <returns></returns>
        private static string ScanDataFormatter(ScanCacheData Data, string Datetime = null)
        {
            // ScanStart already resolves a null Datetime, so this default only matters for another
            // caller.
            if (Datetime == null) Datetime = DateTime.Now.ToString();
            //出力するデータを格納
            ScanCacheData obj = Data;
            // 日時の登録
            obj.ran_at = Datetime;

            //シリアライズするデータと、データ形式を指定
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(ScanCacheData));
            //出力するデータ構造情報
            MemoryStream ms = new MemoryStream();
            //シリアライズ(serializerにいれたデータ構造をserializerで指定した形式にに変える)
            serializer.WriteObject(ms, obj);
            //msの先頭にポインタを持ってくる。
            ms.Position = 0;
            //msのデータを全て取り出す
            string json = (new StreamReader(ms)).ReadToEnd();
            //スキャン結果をキャッシュファイルに保存
            SetCache(json);

            // スキャン実行時間の登録
            Dictionary<string, object> insert = new Dictionary<string, object>();
            // The scan_conf row with id 1 receives before_scan_ran_at, the same string just
            // written to ran_at. insertList names before_scan_ran_at as the column to write, and
            // "id" is passed as the key column.
            insert["id"] = 1;
            insert["before_scan_ran_at"] = Datetime;
            List<string> insertList = new List<string>();
            insertList.Add("before_scan_ran_at");
            A_Checker_Client_Scan.Lib.ORMapper.InsertAndUpdate("scan_conf", insert, insertList, "id");

            // ScanStart ignores this string; the cache file written above is what later runs read.
            return json;
        }

        /// <summary>
        /// スキャンするファイル（ドキュメント、プレーンテキスト）に分ける
        /// </summary>
        /// <param name="Files"></param>
        /// <returns></returns>
        private static Dictionary<string, List<string>> FileByType(List<string> Files)
        {
            //返却する戻り値、フォーマットに合わせて格納する。
            Dictionary<string, List<string>> obj = new Dictionary<string, List<string>>();
            //文書の種類の数分ループ
            foreach (string value in ScanFileTypes)
            {
                //種類ごとのリストを追加
                obj[value] = new List<string>();
            }
            //ファイルの数分ループ
            foreach (string value in Files)
            {
                // 保存したPPT用の拡張子ファイルと一致するか
                if (Array.IndexOf(AUtil.ppList, Path.GetExtension(value)) != -1)
                {
                    // Lists are tried in the order PowerPoint, Excel, Word, so an extension
                    // present in more than one list lands in the first that matches. The
                    // comparison uses the extension with its dot and exact case, as
                    // Path.GetExtension returns it.
                    obj["ppt"].Add(value);
                }
                // 保存したExcel用の拡張子ファイルと一致するか
                else if (Array.IndexOf(AUtil.xlList, Path.GetExtension(value)) != -1)
                {
                    obj["xls"].Add(value);
                }
                //保存したWord用の拡張子ファイルと一致するか
                else if (Array.IndexOf(AUtil.doList, Path.GetExtension(value)) != -1)
                {
                    obj["doc"].Add(value);
                }
                //それ以外はテキストとして扱う
                else
                {
                    // Anything unmatched, including archives, falls into "plain".
                    obj["plain"].Add(value);
                }
            }
            // Every key of ScanFileTypes is present in the result, with an empty list when no file
            // matched it.
            return obj;
        }

        /// <summary>
        /// スキャン拡張子対象のファイルを再帰的に取得
        /// </summary>
        /// <param name="DirPath"></param>
        /// <returns></returns>
        public static List<string> GetAllFiles(string DirPath)
        {
            //index行列
            List<string> lstStr = new List<string>();
            //エラーハンドル
            try
            {
                //ディレクトリパスが存在しているかチェック
                if (System.IO.Directory.Exists(DirPath))
                {
                    // ディレクリパスの中にあるファイルの数分ループ
                    foreach (string value in System.IO.Directory.GetFiles(DirPath))
                    {
                        //スキャン対象外ファイルのリストか確認、260バイト
                        if (value.Length < 260
                            && Array.IndexOf(ExclusionDirectoryAndFiles, AUtil.PathFormat(value)) == -1
                            && (File.GetAttributes(value) & FileAttributes.Hidden) != FileAttributes.Hidden 
                            && Array.IndexOf(FileType, Path.GetExtension(value)) != -1)
                        {
                            //tar.gzの種類を特定する(.tar.gz) ←スキャン対象
                            if (Path.GetExtension(value) == ".gz")
                            {
                                // .を区切りに分ける
                                string[] GzCheck = value.Split('.');
                                // tarの文字列があるならスキャン対象、tarが無いならスキャん対象外
                                if( GzCheck[GzCheck.Length - 2] == "tar")
                                {
                                    // A .gz file is kept only when the segment before the last dot
                                    // in the whole path is "tar". "C:\\a\\b.tar.gz" splits to
                                    // [..., "tar", "gz"] and is kept, while "C:\\a\\b.gz" yields
                                    // "C:\\a\\b" there and is dropped.
                                    lstStr.Add(value);
                                }
                            }
                            else
                            {
                                // To get here, a file is under 260 characters, not on the
                                // exclusion list, not hidden, and has an extension listed in
                                // FileType, compared with exact case.
                                lstStr.Add(value);
                            }
                        }
                    }
                    //スキャン対象外ファイルのリストと一致した場合、ファイルを返す
                    if (Array.IndexOf(ExclusionDirectoryAndFiles, AUtil.PathFormat(DirPath)) != -1)
                    {
                        // A directory on the exclusion list still has its own files collected
                        // above but is not descended into. Subdirectories are checked against the
                        // list before the recursive call, so this check mainly affects the root
                        // passed in by ScanStart.
                        return lstStr;
                    }
                    // ディレクトリパスの中にあるディレクトリの数分ループ
                    foreach (string value in System.IO.Directory.GetDirectories(DirPath))
                    {
                        //スキャン対象外のフォルダっか確認、最大のパスは248バイト
                        if (value.Length < 248)
                        {
                            // ディレクトリでスキャン対象かつ、隠しファイルではなく、スキャンファイルに存在しない
                            if ((File.GetAttributes(value) & System.IO.FileAttributes.Hidden) != System.IO.FileAttributes.Hidden
                                && Array.IndexOf(ExclusionDirectoryAndFiles, AUtil.PathFormat(value)) == -1)
                            {
                                //再帰的にファイルを取得
                                GetAllFiles(value).ForEach(
                                    str =>
                                    {
                                        // スキャン対象拡張子に拡張子があるならスキャン対象ファイルリストに格納
                                        if (Array.IndexOf(FileType, Path.GetExtension(str)) != -1)
                                        {
                                            // The recursive result was built with the same
                                            // FileType check, so this filter keeps the same files.
                                            lstStr.Add(str);
                                        }
                                    }
                                );
                            }
                            // The pacing from scanSpeed is applied after every subdirectory
                            // shorter than 248 characters, whether or not it was walked.
                            AUtil.WaitForScan(scanSpeed);
                        }
                    }
                }
            }
            // アクセス権限が無い場合、一旦格納したファイルを返す
            catch (UnauthorizedAccessException)
            {
            }
            catch (Exception e)
            {
                // Exceptions are caught per call, so a failure inside one subdirectory only loses
                // that subtree. Files collected in this directory before the failure are still
                // returned, and UnauthorizedAccessException is dropped without a log entry.
                AUtil.Log(e.ToString(), false);
            }
            //ファイルのリストを返す
            return lstStr;
        }

        /// <summary>
        /// スキャンした最後をjsonファイルで取得
        /// </summary>
        /// <returns></returns>
        public static Dictionary<string, object> GetCache()
        {
            // （実行日時前にチェック済のデータ）返却用添字配列
            Dictionary<string, object> obj = new Dictionary<string, object>();
            // 実行日時前にチェック済データのファイルが存在しているか
            if (!File.Exists(AUtil.GetCachePath()))
            {
                // 存在していなければ処理を抜ける
                return obj;
            }
            // JSONデータの格納用変数
            string json = "";
            // The dictionary stays empty unless the file parses and holds at least one entry.
            // GetScanData reads an empty dictionary as no cache and scans every file.
            try
            { // 実行日時前にチェック済データファイルのjsonデータの取得
                using (StreamReader sr = new StreamReader(AUtil.GetCachePath(), System.Text.Encoding.GetEncoding("utf-8")))
                {
                    json = sr.ReadToEnd();
                    sr.Close();
                }
                //デシリアライズするデータと形式を指定
                DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(ScanCacheData));
                // scan_details being null in the JSON would throw at Count and delete the cache.
                using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(json)))
                {
                    //デシリアライズ（serializerで指定したフォーマットのデータをScanCacheDataのフォーマットにする）
                    ScanCacheData data = (ScanCacheData)serializer.ReadObject(ms);
                    // データが存在してるかどうか
                    if (data.scan_details.Count > 0)
                    {
                        // ran_at and scan_datas are set together, so a caller that finds "ran_at"
                        // can rely on "scan_datas" being there too.
                        obj["ran_at"] = data.ran_at;
                        Dictionary<string, ScanCacheData.Data> scan_datas = new Dictionary<string, ScanCacheData.Data>();
                        foreach (ScanCacheData.Data scan_data in data.scan_details)
                        {
                            // Entries are keyed by full path; if a path appears twice, the later
                            // entry wins.
                            scan_datas[scan_data.file_name] = scan_data;
                        }
                        obj["scan_datas"] = scan_datas;
                    }
                }
            }
            catch (Exception e)
            {
                //ログに出力して、jsonファイルを削除する
                AUtil.Log(e.ToString(), false);
                // Deleting the unreadable file means the next run starts with no cache instead of
                // failing on it again.
                File.Delete(AUtil.GetCachePath());
            }
            // 返却用の添字配列返却
            return obj;
        }

        /// <summary>
        /// Jsonファイルにスキャン済の内容を記録する
        /// </summary>
        /// <param name="json"></param>
        public static void SetCache(string json)
        {
            try
            { //jsonファイルにスキャン情報を保存
                // The file is replaced on each call, so it holds only the latest scan's JSON.
                using (StreamWriter sw = new StreamWriter(AUtil.GetCachePath(), false, System.Text.Encoding.GetEncoding("utf-8")))
                {
                    sw.Write(json);
                    sw.Close();
                }
            }
            catch (Exception e)
            {
                AUtil.Log(e.ToString(), false);
            }
        }

    }
    /// <summary>
    /// スキャン結果の格納する構造を
    /// </summary>
    public class ScanCacheData
    {
        /// <summary>
        /// Holds the text given to ScanStart. SearchPersonalInfo reads it back with DateTime.Parse
        /// and compares it with file write times.
        /// </summary>
        public string ran_at { get; set; }

        /// <summary>
        /// One entry per scanned file; a run with no target files stores a single placeholder entry
        /// with an empty name.
        /// </summary>
        public List<Data> scan_details { get; set; }

        /// <summary>
        /// Each count is the number of matches attributed to that category in one file. is_skip
        /// mirrors the "is_skip" value ScanData receives, which is 1 for files over the size limit.
        /// </summary>
        public class Data
        {
            public string file_name { get; set; }
            public int place_name_count { get; set; }
            public int credit_card_count { get; set; }
            public int mail_address_count { get; set; }
            public int my_number_count { get; set; }
            public int other_count { get; set; }
            public int person_name_count { get; set; }
            public int postal_code_count { get; set; }
            public int telphone_count { get; set; }
            public bool is_skip { get; set; }
        }
    }

    /// <summary>
    /// スキャンと情報スキャンをする設定を取得するクラス
    /// </summary>
    public class ScanConf
    {
        //スキャンするファイルと拡強子
        //ファイルやフォルダをスキャン対象に含める
        public static List<string> GetAddTargetFiles()
        {
            // Only the first row of scan_conf is read. A missing row, null or empty value gives an
            // empty list, and any other value must be a JSON array of strings or ReadObject throws
            // to the caller.
            List<string> result = new List<string>();
            List<string> columns = new List<string> { "add_target_files" };
            var obj = A_Checker_Client_Scan.Lib.ORMapper.Select("scan_conf", columns);
            if (obj.Count <= 0) return result;
            string str = (string)obj[0]["add_target_files"];
            if (str == null || str == "") return result;
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(List<string>));
            using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(str)))
            {
                result = (List<string>)serializer.ReadObject(ms);
            }
            return result;
        }

        //ファイルやフォルダをスキャン対象から外す
        public static List<string> GetNoTargetFiles()
        {
            // Same pattern as GetAddTargetFiles, applied to the no_target_files column.
            List<string> result = new List<string>();
            List<string> columns = new List<string> { "no_target_files" };
            var obj = A_Checker_Client_Scan.Lib.ORMapper.Select("scan_conf", columns);
            if (obj.Count <= 0) return result;
            string str = (string)obj[0]["no_target_files"];
            if (str == null || str == "") return result;
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(List<string>));
            using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(str)))
            {
                result = (List<string>)serializer.ReadObject(ms);
            }
            return result;
        }

        //スキャン対象ファイルの設定取得
        public static List<string> GetFileType()
        {
            // Each format becomes an extension with a leading dot, except "tar.gz", which becomes
            // ".gz": ["txt", "tar.gz"] gives [".txt", ".gz"]. GetAllFiles then checks each .gz
            // file for a "tar" segment.
            List<string> result = new List<string>();
            List<string> columns = new List<string> { "active_format" };
            var obj = A_Checker_Client_Scan.Lib.ORMapper.Select("scan_conf", columns);
            if (obj.Count <= 0) return result;
            string str = (string)obj[0]["active_format"];
            if (str == null || str == "") return result;
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(List<string>));
            using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(str)))
            {
                foreach (var format in (List<string>)serializer.ReadObject(ms))
                {
                    // tar.gzなら.gzを追加する
                    if (format == "tar.gz")
                    {
                        result.Add(".gz");
                    }
                    else
                    {
                        result.Add("." + format);
                    }
                }
                return result;
            }
        }

        //ファイルスキャンの速度
        public static string GetScanSpeed()
        {
            // Only "2" is passed through; a missing row, null, empty or any other value yields
            // "1".
            string result = "1";
            List<string> columns = new List<string> { "mode" };
            var obj = A_Checker_Client_Scan.Lib.ORMapper.Select("scan_conf", columns);
            if (obj.Count <= 0) return result;
            string str = (string)obj[0]["mode"];
            if (str == null || str == "") return result;
            if (str == "2")
                result = "2";
            else
                result = "1";
            return result;
        }

        //辞書更新日時
        public static DateTime GetDictionaryDataUpdatedAt()
        {
            // The default is the earliest DateTime, so with no row or an empty value every parsed
            // ran_at is newer and GetScanData takes the cache-aware path.
            DateTime result = DateTime.Parse("0001/01/01 00:00");
            List<string> columns = new List<string> { "dictionary_data_updated_at" };
            var obj = A_Checker_Client_Scan.Lib.ORMapper.Select("scan_conf", columns);
            if (obj.Count <= 0) return result;
            string str = (string)obj[0]["dictionary_data_updated_at"];
            if (str == null || str == "") return result;
            // A value that does not parse throws here; in GetScanData that lands in the catch
            // around the scan and is logged.
            result = DateTime.Parse(str);
            return result;
        }
    }
}
