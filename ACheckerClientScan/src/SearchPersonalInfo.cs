/*
 * Counts matches per category in each listed file and returns them as a ScanCacheData, reusing
 * cached counts where allowed. GetScanData creates Office application objects and then either
 * scans every file (ScanAll) or reuses cached entries for files unchanged since the cached ran_at
 * (ScanAllCache). It finally quits and releases those objects. Both passes call ScanData, which
 * applies the size limit, picks a loader by extension and copies its nine-key dictionary into a
 * Data record. SearchRegexCount maps each match position to its length, and ScanDataCount picks
 * one category per key and tallies it. The cache, word lists, regexes and temp path are static and
 * load on first use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using A_Checker_Client_Scan.Lib;

namespace ACheckerClientScan
{
    /// <summary>
    /// Deriving from Scan lets this class call GetCache and read scanSpeed without a class prefix.
    /// ScanCache is filled once, so a cache written later in the same process is not seen here.
    /// </summary>
    public class SearchPersonalInfo : Scan
    {
        // スキャン済みの情報が格納されている
        private static Dictionary<string, object> ScanCache = GetCache();

        //スキャンしない言葉が格納されている、garbage_files.csvをデフォルトとして追加
        public static Dictionary<string, List<string>> SearchNotTarget = DictionaryData.GetSearchNotTarget();

        //スキャン対象の単語を格納
        public static Dictionary<string, Regex> SearchTarget = DictionaryData.GetSearchTarget();

        //tmpパスをいれて一時フォルダを生成
        public static string TmpPath = AUtil.GetTmpPath();

        /// <summary>
        /// アプリケーションの変数宣言
        /// </summary>
        public static Microsoft.Office.Interop.Word.Application    Word2       = null;
        /// <summary>
        /// Excel2 and Word2 are created only when the window-title check finds no matching process.
        /// At the end they are quit only when the same check is false again.
        /// </summary>
        public static Microsoft.Office.Interop.Excel.Application   Excel2      = null;
        public static Microsoft.Office.Interop.PowerPoint.Application PowerPoint= null;
        /// <summary>
        /// Excel, Word and PowerPoint are created on every GetScanData call, unlike the two above.
        /// </summary>
        public static Microsoft.Office.Interop.Excel.Application   Excel        = null;
        public static Microsoft.Office.Interop.Word.Application    Word        = null;


        /// <summary>
        /// スキャンした情報を返す
        /// </summary>
        /// <param name="Files"></param>
        /// <returns></returns>
        // 起動条件「始めてスキャンする / スキャンした日時より、スキャン時間が長ければ」
        public static ScanCacheData GetScanData(List<string> Files)
        {
            //返却する変数を保存
            ScanCacheData FilesScanData = new ScanCacheData();
            try
            {
                // windowのプロセスを格納する
                var WinTitle = AUtil.WindowTitleList();
                
                // Both checks read the same window title list, taken once before any Office object
                // is created here.
                if (!AUtil.IsActiveDocProcess(WinTitle))
                {
                    Word2 = new Microsoft.Office.Interop.Word.Application();
                }
                if (!AUtil.IsActiveExeProcess(WinTitle))
                {
                    Excel2 = new Microsoft.Office.Interop.Excel.Application();
                }

                // A throw from any constructor skips the ones after it and leaves those fields
                // unset; the scan still runs.
                Excel           = new Microsoft.Office.Interop.Excel.Application();
                Word            = new Microsoft.Office.Interop.Word.Application();
                PowerPoint      = new Microsoft.Office.Interop.PowerPoint.Application();

            }
                
            catch (Exception e)
            {
                AUtil.Log(e.ToString(), false);
                AUtil.Log("オフィスが起動できませんでした。", false);

            }

            // スキャン実行処理
            // 前回スキャン実行日時がimportした辞書のデータが更新された日時より新しい場合は日時が古い場合に重複スキャンするのでスキャンを分ける
            try
            {
                // A cache exists only when GetCache found at least one entry; otherwise every file
                // is scanned.
                if (ScanCache.ContainsKey("ran_at"))
                {
                    DateTime RanAt;
                    try
                    {
                        // ran_at is the string saved by ScanDataFormatter, parsed here with the
                        // current culture's rules.
                        RanAt = DateTime.Parse(ScanCache["ran_at"].ToString());
                    }
                    catch
                    {
                        // An unparsable ran_at is treated as the newest possible time, so the
                        // cache is trusted instead of being rebuilt; the cache pass reads it too.
                        RanAt = DateTime.Parse("9999/12/31 23:59");
                        ScanCache["ran_at"] = RanAt.ToString();
                    }
                    // When the dictionary data was updated after the cached run, the cached counts
                    // predate it, so every file is rescanned. A ran_at earlier than the update
                    // time gives ScanAll; an equal or later one gives ScanAllCache.
                    if (RanAt < ScanConf.GetDictionaryDataUpdatedAt())
                    {
                        FilesScanData = ScanAll(Files, FilesScanData);
                    }
                    else
                    {
                        FilesScanData = ScanAllCache(Files, FilesScanData);
                    }
                }
                else
                {
                    FilesScanData = ScanAll(Files, FilesScanData);
                }
            }
            catch (Exception e)
            {
                // ScanAll and ScanAllCache fill the object passed in, so entries added before an
                // exception are still returned. An exception before either one runs leaves
                // scan_details null.
                AUtil.Log(e.ToString(), false);
            }

            // The window list is read again so each quit decision below reflects the processes
            // open after the scan.
            var Proc = AUtil.WindowTitleList();
            // Microsoft.Office.Interop.PowerPoint.Application の終了
            try
            {
                // PowerPoint is left running, with its reference kept, when IsActivePPTProcess
                // reports true.
                if (PowerPoint != null
                    && AUtil.IsActivePPTProcess(Proc) == false)
                {
                    PowerPoint.Quit();
                    Marshal.ReleaseComObject(PowerPoint);
                    PowerPoint = null;
                }
            }
            catch (Exception e)
            {
                AUtil.Log(e.ToString(), false);
            }

            // Microsoft.Office.Interop.Excel.Application の終了
            try
            {
                // Excel and Word are quit and released whenever they are non-null, without a
                // window check.
                if (Excel != null)
                {
                    Excel.Quit();
                    Marshal.ReleaseComObject(Excel);
                    Excel = null;
                }
            }
            catch (Exception e)
            {
                AUtil.Log(e.ToString(), false);
            }

            // Microsoft.Office.Interop.Excel.Application の終了
            try
            {
                // Excel2 is only quit when IsActiveExeProcess now returns false; otherwise it
                // stays open and the static field keeps it.
                if (Excel2 != null
                    && AUtil.IsActiveExeProcess(Proc) == false)
                {//使っていない場合
                    Excel2.Quit();
                    Marshal.ReleaseComObject(Excel2);
                    Excel2 = null;
                }
            }
            catch (Exception e)
            {
                AUtil.Log(e.ToString(), false);
            }

            // Microsoft.Office.Interop.Word.Application の終了
            try
            {
                if (Word != null)
                {
                    // Word's Quit takes three optional arguments by reference, so Type.Missing is
                    // passed in each to use their defaults.
                    object Null3 = System.Type.Missing;
                    object Null2 = System.Type.Missing;
                    object Null1 = System.Type.Missing;
                    Word.Quit(ref Null1, ref Null2, ref Null3);
                    Marshal.ReleaseComObject(Word);
                    Word = null;
                }
            }
            catch (Exception e)
            {
                AUtil.Log(e.ToString(), false);
            }

            // Microsoft.Office.Interop.Word.Application の終了
            try
            {
                // Same rule as Excel2, using IsActiveDocProcess.
                if (Word2 != null
                    && AUtil.IsActiveDocProcess(Proc) == false)
                {//使っていない場合
                    object Null1 = System.Type.Missing;
                    object Null2 = System.Type.Missing;
                    object Null3 = System.Type.Missing;
                    Word2.Quit(ref Null1, ref Null2, ref Null3);
                    Marshal.ReleaseComObject(Word2);
                    Word2 = null;
                }
            }
            catch (Exception e)
            {
                AUtil.Log(e.ToString(), false);
            }

            // The result may hold fewer entries than Files when a scan pass threw partway.
            return FilesScanData;
        }

        //（1回目）前回のスキャン実行日時がimportした辞書のデータが更新された日時より新しい場合で、jsonCache情報に処理できるファイルが存在しない場合のスキャン処理
        private static ScanCacheData ScanAll(List<string> Files, ScanCacheData FilesScanData)
        {
            // 返却値の構造体を宣言
            FilesScanData.scan_details = new List<ScanCacheData.Data>();
            // count is 1-based and goes to ScanData and the progress log as the file's position in
            // Files.
            int count       = 0;
            int filecount   = Files.Count();
            // スキャン対象ファイルのリストを回す
            foreach (string FileName in Files)
            {
                //何番目のファイル処理かを数を
                count++;
                // １つのファイルをスキャンして結果を返す
                ScanCacheData.Data filedata = ScanData(FileName, count);
                // ファイルの名前があるならリストから返却する
                if (filedata.file_name != null)
                    FilesScanData.scan_details.Add(filedata);
                // 何番目のファイルをスキャンしたか、ファイル名、ファイルサイズをログにみえるように表示
                AUtil.Log(count.ToString() + "/" + filecount + "  file name is :  " + FileName + "\r\n " + " :filesize is : " + AUtil.GetFileSize(FileName), false);
                // The pacing from scanSpeed is applied after every file, including skipped
                // oversize ones.
                AUtil.WaitForScan(scanSpeed);
            }

            return FilesScanData;
        }
        
        //(2回目)前回のスキャン実行日時がimportした辞書のデータが更新された日時より新しい場合で、jsonCache情報に処理できるファイルが存在している場合のスキャン処理
        private static ScanCacheData ScanAllCache(List<string> Files,ScanCacheData FilesScanData)
        { // 返却するデータの構造情報を初期化
            // Each file either reuses its cached entry or is read again; the output order follows
            // Files, not the cache.
            FilesScanData.scan_details =  new List<ScanCacheData.Data>();
            int count   = 0;
            // スキャン対象ファイルのリストを回す
            foreach (string FileName in Files)
            {
                // 進捗を計算しやすいように、何番目のファイルを処理してるかの番号を順次に足していく
                count++;
                // jsonファイルのキャッシュファイルを取得して格納
                Dictionary<string, ScanCacheData.Data> scan_datas = (Dictionary<string, ScanCacheData.Data>)ScanCache["scan_datas"];
                // ファイルの最終更新日時を取得
                DateTime ScanFileDateTime   =  System.IO.File.GetLastWriteTime(FileName);
                // 何番目のファイルをスキャンしたか、ファイル名、ファイルサイズをログにみえるように表示
                AUtil.Log(count.ToString() + "/" + Files.Count() + "  file name is :  " + FileName + "\r\n " + " :filesize is : " + AUtil.GetFileSize(FileName) + " byte", false);
                //ファイルの更新日時が前回スキャン日時以前で、キャッシュにファイル名が存在する場合
                if (ScanFileDateTime <= DateTime.Parse(ScanCache["ran_at"].ToString()) && scan_datas.ContainsKey(FileName))
                {
                    // A file is reused only when its last write time is not after the cached
                    // ran_at and its full path is a cache key. A file written an hour before
                    // ran_at and cached is reused, while one written after ran_at is rescanned.
                    // The cached object is added as is, with its old counts and is_skip.
                    FilesScanData.scan_details.Add(scan_datas[FileName]);
                }
                else
                {
                    // ファイルをスキャンして結果の構造情報を返す
                    ScanCacheData.Data filedata = ScanData(FileName, count);
                    // ファイル名があるならリストから返却する
                    if (filedata.file_name != null)
                        FilesScanData.scan_details.Add(filedata);
                }
                // The pause follows every file, cached or rescanned.
                AUtil.WaitForScan(scanSpeed);
            }

            return FilesScanData;
        }

        /// <summary>
        /// スキャン対象単語が何か所にあるか計上して返す
        /// </summary>
        /// <param name="Text"></param>
        /// <param name="Data"></param>
        /// <returns></returns>
        public static Dictionary<string, int> ScanDataCount(string Text, Dictionary<string, int> Data)
        {
            // ReList holds the single winning category for each key seen in any category; the
            // nested list and dictionary each carry just one pair here.
            Dictionary<int, List<Dictionary<int, string>>> ReList = new Dictionary<int, List<Dictionary<int, string>>>();
            // MixKeyList can hold the same key several times, once per category that matched
            // there. Each repeat recomputes the same winner and overwrites ReList, so a key is
            // still counted once.
            List<int> MixKeyList = new List<int>(); 
            // Each category's SearchParam returns a dictionary keyed by int whose values are
            // compared below, the larger one winning.
            Dictionary<int, int> PlaceNameMatches = ScanCategories.PlaceName.SearchParam(Text);
            Dictionary<int, int> PersonNameMatches = ScanCategories.PersonName.SearchParam(Text);
            Dictionary<int, int> MailAddressMatches = ScanCategories.MailAddress.SearchParam(Text);
            Dictionary<int, int> CreditCardMatches = ScanCategories.CreditCard.SearchParam(Text);
            Dictionary<int, int> MyNumberMatches = ScanCategories.MyNumber.SearchParam(Text);
            Dictionary<int, int> TelphoneMatches = ScanCategories.Telphone.SearchParam(Text);
            Dictionary<int, int> PostalCodeMatches = ScanCategories.PostalCode.SearchParam(Text);
            Dictionary<int, int> OtherMatches = ScanCategories.Other.SearchParam(Text);
            MixKeyList.AddRange(PlaceNameMatches.Keys);
            MixKeyList.AddRange(PersonNameMatches.Keys);
            MixKeyList.AddRange(MailAddressMatches.Keys);
            MixKeyList.AddRange(CreditCardMatches.Keys);
            MixKeyList.AddRange(TelphoneMatches.Keys);
            MixKeyList.AddRange(PostalCodeMatches.Keys);
            MixKeyList.AddRange(OtherMatches.Keys);
            MixKeyList.AddRange(MyNumberMatches.Keys);

            // Categories are tried in the fixed order place_name, person_name, mail_address,
            // credit_card, my_number, telphone, postal_code, other. One with a larger value than
            // the current best replaces all kept ones, an equal one joins them, and a smaller one
            // is ignored. Example: at key 12, place_name 3 and mail_address 7 leave only
            // mail_address.
            foreach(int mixkey in MixKeyList)
            {
                // Per position, the longest match wins. Ties keep every tied category, but the
                // loop over categoryLengths below then keeps only one of them.
                int MaxSearchCount = 0;
                Dictionary<string, int> categoryLengths = new Dictionary<string, int>();
                if (PlaceNameMatches.ContainsKey(mixkey))
                {
                    categoryLengths["place_name"] = PlaceNameMatches[mixkey];
                    MaxSearchCount = PlaceNameMatches[mixkey];
                }
                if(PersonNameMatches.ContainsKey(mixkey))
                {
                    if(MaxSearchCount == 0 || MaxSearchCount == PersonNameMatches[mixkey])
                    {
                        categoryLengths["person_name"] = PersonNameMatches[mixkey];
                        MaxSearchCount = PersonNameMatches[mixkey];
                    }
                    else if(MaxSearchCount < PersonNameMatches[mixkey]){

                        // A strictly larger value discards whatever categories were kept for this
                        // key.
                        categoryLengths = new Dictionary<string, int>();
                        categoryLengths["person_name"] = PersonNameMatches[mixkey];
                        MaxSearchCount = PersonNameMatches[mixkey];
                    }
                }
                if (MailAddressMatches.ContainsKey(mixkey))
                {
                    if (MaxSearchCount == 0 || MaxSearchCount == MailAddressMatches[mixkey])
                    {
                        categoryLengths["mail_address"] = MailAddressMatches[mixkey];
                        MaxSearchCount = MailAddressMatches[mixkey];
                    }
                    else if (MaxSearchCount < MailAddressMatches[mixkey])
                    {
                        categoryLengths = new Dictionary<string, int>();
                        categoryLengths["mail_address"] = MailAddressMatches[mixkey];
                        MaxSearchCount = MailAddressMatches[mixkey];
                    }
                }
                if (CreditCardMatches.ContainsKey(mixkey))
                {
                    if (MaxSearchCount == 0 || MaxSearchCount == CreditCardMatches[mixkey])
                    {
                        categoryLengths["credit_card"] = CreditCardMatches[mixkey];
                        MaxSearchCount = CreditCardMatches[mixkey];
                    }
                    else if (MaxSearchCount < CreditCardMatches[mixkey])
                    {
                        categoryLengths = new Dictionary<string, int>();
                        categoryLengths["credit_card"] = CreditCardMatches[mixkey];
                        MaxSearchCount = CreditCardMatches[mixkey];
                    }
                }
                if (MyNumberMatches.ContainsKey(mixkey))
                {
                    if (MaxSearchCount == 0 || MaxSearchCount == MyNumberMatches[mixkey])
                    {
                        categoryLengths["my_number"] = MyNumberMatches[mixkey];
                        MaxSearchCount = MyNumberMatches[mixkey];
                    }
                    else if (MaxSearchCount < MyNumberMatches[mixkey])
                    {
                        categoryLengths = new Dictionary<string, int>();
                        categoryLengths["my_number"] = MyNumberMatches[mixkey];
                        MaxSearchCount = MyNumberMatches[mixkey];
                    }
                }
                if (TelphoneMatches.ContainsKey(mixkey))
                {
                    if (MaxSearchCount == 0 || MaxSearchCount == TelphoneMatches[mixkey])
                    {
                        categoryLengths["telphone"] = TelphoneMatches[mixkey];
                        MaxSearchCount = TelphoneMatches[mixkey];
                    }
                    else if (MaxSearchCount < TelphoneMatches[mixkey])
                    {
                        categoryLengths = new Dictionary<string, int>();
                        categoryLengths["telphone"] = TelphoneMatches[mixkey];
                        MaxSearchCount = TelphoneMatches[mixkey];
                    }
                }
                if (PostalCodeMatches.ContainsKey(mixkey))
                {
                    if (MaxSearchCount == 0 || MaxSearchCount == PostalCodeMatches[mixkey])
                    {
                        categoryLengths["postal_code"] = PostalCodeMatches[mixkey];
                        MaxSearchCount = PostalCodeMatches[mixkey];
                    }
                    else if (MaxSearchCount < PostalCodeMatches[mixkey])
                    {
                        categoryLengths = new Dictionary<string, int>();
                        categoryLengths["postal_code"] = PostalCodeMatches[mixkey];
                        MaxSearchCount = PostalCodeMatches[mixkey];
                    }
                }
                if (OtherMatches.ContainsKey(mixkey))
                {
                    if (MaxSearchCount == 0 || MaxSearchCount == OtherMatches[mixkey])
                    {
                        categoryLengths["other"] = OtherMatches[mixkey];
                        MaxSearchCount = OtherMatches[mixkey];
                    }
                    else if (MaxSearchCount < OtherMatches[mixkey])
                    {
                        categoryLengths = new Dictionary<string, int>();
                        categoryLengths["other"] = OtherMatches[mixkey];
                        MaxSearchCount = OtherMatches[mixkey];
                    }
                }

                foreach (KeyValuePair<string, int> keyValuePair in categoryLengths)
                {
                    // The list is recreated on each pass. With tied categories, only the last one
                    // in categoryLengths's order counts.
                    ReList[mixkey] = new List<Dictionary<int, string>>();
                    ReList[mixkey].Add(new Dictionary<int, string> { { keyValuePair.Value, keyValuePair.Key } });
                }
            }

            
            // Each key with a winner adds exactly one to that category's count, so Data ends up
            // counting winning keys, not characters.
            foreach (KeyValuePair<int , List<Dictionary<int , string>>>keyValuePairs in ReList)
            {
                foreach (Dictionary<int , string> kv in keyValuePairs.Value)
                {
                    foreach (string kvs in kv.Values)
                    {
                        // Data must already contain every category name used above, since += on a
                        // missing key throws KeyNotFoundException.
                        Data[kvs] += 1;
                    }
                }
            }
            ReList = null;
            // The same dictionary the caller passed in is updated and returned.
            return Data;
        }

        /// <summary>
        /// スキャン対象単語を見つけて、スキャン対象ファイル情報から正規表現検索で情報をキャッチして返す
        /// </summary>
        /// <param name="regex"></param>
        /// <param name="Text"></param>
        /// <param name="NotTarget"></param>
        /// <returns></returns>
        public static Dictionary<int, int> SearchRegexCount(Regex regex, string Text, List<string> NotTarget)
        {

            // Keys are match start positions and values are match lengths. Regex.Matches returns
            // non-overlapping matches, so positions do not repeat: a three-digit pattern over
            // "123-456" gives {0: 3, 4: 3}.
            Dictionary<int, int> maxSearch = new Dictionary<int, int>();
            foreach (Match match in regex.Matches(Text))
            {
                // A match is dropped only when its exact text is in NotTarget; NotTarget must not
                // be null, or this call throws.
                if (NotTarget.IndexOf(match.Value) == -1)
                {
                    maxSearch[match.Index] = match.Value.Length;
                }
            }
            
            return maxSearch;
        }

        /// <summary>
        /// スキャン対象単語を正規表現用に初期化
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static Regex GetRegex(string str)
        {
            // The pattern is built with default options, so matching is case-sensitive and an
            // invalid pattern throws ArgumentException.
            return new Regex(str);
        }

        /// <summary>
        /// 一定の容量を超えるとスキャンを中断する
        /// </summary>
        /// <returns></returns>
        private static bool IsWithinFileSizeLimit(string FileName)
        {
            // True means within the size limit, so the file is scanned; over the limit returns
            // false.
            bool WithinLimit = true;
            // Archives are recognised by a case-sensitive suffix of the name, so "a.ZIP" falls
            // under the general limit.
            if (FileName.EndsWith(".zip") || FileName.EndsWith(".tar") || FileName.EndsWith(".gz"))
            {
                // A size equal to the limit still counts as within it, since only a greater size
                // fails.
                if (AUtil.GetFileSize(FileName) > AUtil.MaxCompressionFileSize) // 圧縮ファイルサイズ超
                    WithinLimit = false;
            }
            else
            {
                if (AUtil.GetFileSize(FileName) > AUtil.MaxFileSize) // 標準ファイルサイズ超
                    WithinLimit = false;
            }
            return WithinLimit;
        }

        /// <summary>
        /// サイズ上限を超えた場合はキャッチした数値をすべて0で返却する
        /// サイズ上限以下はファイルの拡張子別にファイルを取得して置き換えて結果を返す
        /// </summary>
        private static ScanCacheData.Data ScanData(string FileName, int count)
        {
            ScanCacheData.Data ScanCount = new ScanCacheData.Data();
            Dictionary<string, int> ScanDataObj = new Dictionary<string, int>();
            // Files over their limit are not opened at all; their counts are zero and is_skip is
            // set.
            if (IsWithinFileSizeLimit(FileName))
            {
                // Dispatch uses the same case-sensitive suffixes as the size check, so an archive
                // is measured and read by the same rule. Every other file goes to TextLoader,
                // which receives no count.
                if (FileName.EndsWith(".zip"))
                {
                    ScanDataObj = ZipLoader.ReadBook(FileName, count);
                }
                else if (FileName.EndsWith(".tar"))
                {
                    ScanDataObj = FileTypesRead.TarLoader.ReadBook(FileName, count);
                }
                else if (FileName.EndsWith(".gz"))
                {
                    ScanDataObj = FileTypesRead.TarGzLoader.ReadBook(FileName, count);
                }
                else
                {
                    ScanDataObj = TextLoader.ReadBook(FileName);
                }
            }
            else
            {
                // These nine keys match what the mapping below reads; a loader's result must
                // supply the same keys or the lookup throws.
                ScanDataObj["place_name"]       = 0;
                ScanDataObj["credit_card"]      = 0;
                ScanDataObj["mail_address"]     = 0;
                ScanDataObj["my_number"]        = 0;
                ScanDataObj["other"]            = 0;
                ScanDataObj["person_name"]      = 0;
                ScanDataObj["postal_code"]      = 0;
                ScanDataObj["telphone"]         = 0;
                // is_skip is carried as an int in the dictionary: 1 means skipped, and any other
                // value maps to false below.
                ScanDataObj["is_skip"]          = 1;
            }
            // file_name is always the path as given, so the callers' null checks on it pass for
            // any non-null path. ScanAllCache later looks entries up by this exact string.
            ScanCount.file_name             = FileName;
            ScanCount.place_name_count      = ScanDataObj["place_name"];
            ScanCount.credit_card_count     = ScanDataObj["credit_card"];
            ScanCount.mail_address_count    = ScanDataObj["mail_address"];
            ScanCount.my_number_count       = ScanDataObj["my_number"];
            ScanCount.other_count           = ScanDataObj["other"];
            ScanCount.person_name_count     = ScanDataObj["person_name"];
            ScanCount.postal_code_count     = ScanDataObj["postal_code"];
            ScanCount.telphone_count        = ScanDataObj["telphone"];
            if (ScanDataObj["is_skip"] == 1)
            {
                ScanCount.is_skip = true;
            }
            else
            {
                ScanCount.is_skip = false;
            }

            ScanDataObj = null;

            // スキャン情報を返却
            return ScanCount;
        }
    }
}
