/*
 * Controls an external scan process and moves its results between JSON, a SQLite table and a cache
 * file. ScanStart, ScanStop and IsNowScan start, stop and detect the process named
 * "A-Checker-Client-Scan", and keep the related user settings in step. SetScanData stores the
 * per-file counts from a scan's JSON as scan_data rows. GetOldScanData reads one ran_at's rows
 * back as a payload, limited to AUtil.GetDataPostNum rows, together with their ids for
 * oldScanDataDelete. GetScanData rebuilds a request from the cache file that SetCache writes, but
 * only when scan_conf's before_scan_ran_at is newer than the last posted time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.Runtime.Serialization.Json;
using System.IO;
using System.Data;
using ACheckerClient.Api;

namespace ACheckerClient
{
    public class Scan
    {
        private List<string> ScanData = new List<string>();
        /// <summary>
        /// The column list used by every scan_data select in this class; it includes id, which
        /// SetScanData never writes.
        /// </summary>
        public static string[] columns = new string[] { "id", "ran_at", "file_name", "place_name_count"
          ,"person_name_count","mail_address_count","mail_address_count","credit_card_count","telphone_count"
          ,"postal_code_count","my_number_count","other_count"};
        /// <summary>
        /// Starting is left to AUtil.SetScanCurrentVersionRun; any exception is logged and
        /// swallowed, so the caller cannot tell whether a scan started.
        /// </summary>
        public static void ScanStart(string Datetime = null)
        {
            try
            {
                // バージョンが異なる場合はここで起動
                AUtil.SetScanCurrentVersionRun();
            }
            catch (Exception ex)
            {
                AUtil.Log(ex.ToString());
            }
        }

        public static void ScanStop()
        {
            try
            {
                // The scan process is stopped by name first, then the inactive Office processes
                // are killed.
                AUtil.ProcessStop("A-Checker-Client-Scan");
                AUtil.InactiveOfficeProcessKill();
                // The flags are cleared and saved only after both process steps succeed; if either
                // throws, the catch logs it and StopScan and ForciblyScan keep their old values.
                Properties.Settings.Default.StopScan = false;
                Properties.Settings.Default.ForciblyScan = false;
                Properties.Settings.Default.Save();
            }
            catch (Exception ex)
            {
                AUtil.Log(ex.ToString());
            }
        }

        /// <summary>
        /// Stamps the request with the MAC address, ran_at, API key and client id, then returns the
        /// whole object as a JSON string.
        /// </summary>
        public static string ScanDataFormatter(ScanRegistrationRequest Data, string Datetime = null)
        {
            if(Datetime == null)
            {
                // DateTime.Now.ToString() uses the current culture's general format, so the ran_at
                // text depends on the machine's regional settings.
                Datetime = DateTime.Now.ToString();
            }
            // postData is the caller's object itself, so the caller sees these fields set.
            ScanRegistrationRequest postData = Data;
            postData.mac_address = Properties.Settings.Default.DefaultMacAddress;
            postData.ran_at = Datetime;
            postData.api_key = AUtil.GetApiKey();
            postData.client_id = Properties.Settings.Default.ClientId;

            DataContractJsonSerializer json = new DataContractJsonSerializer(typeof(ScanRegistrationRequest));
            MemoryStream memoryStream = new MemoryStream();

            //オブジェクトをシリアライズして、jsonデータを作成
            json.WriteObject(memoryStream, postData);

            //シリアライズしたデータを文字列として返す
            memoryStream.Position = 0;
            // The stream was rewound just above; without that, ReadToEnd would start after the
            // written bytes and return an empty string.
            StreamReader streamReader = new StreamReader(memoryStream);
            return streamReader.ReadToEnd();
        }

        public static bool IsNowScan()
        {
            // True when any running process on this machine has the scan process name.
            bool result = false;

            Process[] ps = Process.GetProcesses(Environment.MachineName);
            foreach (Process p in ps)
            {
                if (p.ProcessName == "A-Checker-Client-Scan")
                {
                    result = true;
                    // Runs once for each matching process, so two processes with that name mean
                    // two health checks.
                    AUtil.ScanProcessHealthCheck();
                }
            }

            // A tray value of "0" is never changed here; any other value becomes "3" while a scan
            // runs and is otherwise saved unchanged.
            if (Properties.Settings.Default.IsTaskTrayDisplay != "0")
            {
                if (result)
                {
                    Properties.Settings.Default.IsTaskTrayDisplay = "3";
                }
                Properties.Settings.Default.Save();
            }

            return result;
        }

        /// <summary>
        /// スキャンデータをsqliteに格納する
        /// </summary>
        public static void SetScanData(string data)
        {
            try
            {
                // ScanRegistrationData has no data-contract attributes, so the serializer maps its
                // public properties by name, and the JSON keys must match the property names
                // exactly.
                DataContractJsonSerializer json = new DataContractJsonSerializer(typeof(ScanRegistrationData));
                using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(data)))
                {
                    ScanRegistrationData jsonData = (ScanRegistrationData)json.ReadObject(ms);
                    string datetime = jsonData.ran_at;

                    // One scan_data row is inserted per file, all sharing the scan's ran_at; a
                    // parse or insert failure is logged, and rows already inserted remain.
                    foreach (ScanRegistrationData.Data LocalData in jsonData.scan_details)
                    {
                        // The keys are the scan_data column names; is_skip is not stored, and id
                        // is not supplied here.
                        Dictionary<string, object> DataToInsert = new Dictionary<string, object>();
                        DataToInsert["ran_at"] = datetime;
                        DataToInsert["place_name_count"] = LocalData.place_name_count;
                        DataToInsert["mail_address_count"] = LocalData.mail_address_count;
                        DataToInsert["my_number_count"] = LocalData.my_number_count;
                        DataToInsert["credit_card_count"] = LocalData.credit_card_count;
                        DataToInsert["file_name"] = LocalData.file_name;
                        DataToInsert["other_count"] = LocalData.other_count;
                        DataToInsert["person_name_count"] = LocalData.person_name_count;
                        DataToInsert["postal_code_count"] = LocalData.postal_code_count;
                        DataToInsert["telphone_count"] = LocalData.telphone_count;
                        ORMapper.Insert("scan_data", DataToInsert);
                    }
                }
            }
            catch (Exception ex)
            {
                AUtil.Log(ex.ToString());
                Console.WriteLine(ex);
                Console.WriteLine("スキャンデータの保存に失敗しました");
            }
        }

        /// <summary>
        /// 旧スキャンデータをsqliteから取得する
        /// 取得に失敗した場合は、空の文字列を返却する
        /// </summary>
        /// <returns>
        /// OldScanRanAts取得で取得したREAN_ATでScanデータを返す
        /// </returns>
        public static Dictionary<string, object> GetOldScanData(object ran_at)
        {
            // Returns a dictionary with "ScanDataIds" (the ids of the rows in the payload) and
            // "data" (the serialized ScanRegistrationData) for the rows whose ran_at equals the
            // argument.
            Dictionary<string, object> returnData = new Dictionary<string, object>();

            try
            {
                Dictionary<string, object> conditions = new Dictionary<string, object>();

                conditions["ran_at"] = ran_at;

                List<Dictionary<string, object>> selectData = ORMapper.Select("scan_data", columns.ToList(), conditions);

                ScanRegistrationData jsonData = new ScanRegistrationData();
                jsonData.scan_details = new List<ScanRegistrationData.Data>();
                List<int> fileList = new List<int>();
                string datetime = "";

                //APIに送信するデータ数が初期設定値より大きいかどうか判定する
                if (selectData.Count() > AUtil.GetDataPostNum())
                {
                    //指定の初期設定値の制限で、スキャンデータ送信
                    selectData = selectData.GetRange(0, AUtil.GetDataPostNum());
                }
                // After the cap above, with 250 matching rows and a post limit of 100, only the
                // first 100 rows in the order Select returns them are packed and their ids
                // recorded; the other 150 stay in the table for a later call.
                foreach (Dictionary<string, object> localData in selectData)
                {
                    ScanRegistrationData.Data data = new ScanRegistrationData.Data();
                    data.place_name_count = Convert.ToInt32(localData["place_name_count"]);
                    data.mail_address_count = Convert.ToInt32(localData["mail_address_count"]);
                    data.my_number_count = Convert.ToInt32(localData["my_number_count"]);
                    data.credit_card_count = Convert.ToInt32(localData["credit_card_count"]);
                    data.file_name = (string)localData["file_name"];
                    data.other_count = Convert.ToInt32(localData["other_count"]);
                    data.person_name_count = Convert.ToInt32(localData["person_name_count"]);
                    data.postal_code_count = Convert.ToInt32(localData["postal_code_count"]);
                    data.telphone_count = Convert.ToInt32(localData["telphone_count"]);
                    // Every selected row matched the same ran_at condition, so overwriting on each
                    // row leaves that value; with no rows it stays "" and the payload has an empty
                    // scan_details list.
                    datetime = (string)localData["ran_at"];
                    fileList.Add(Convert.ToInt32(localData["id"]));
                    jsonData.scan_details.Add(data);
                }
                // These ids belong to exactly the rows put into the payload, so passing them to
                // oldScanDataDelete removes only what this call returned.
                returnData["ScanDataIds"] = fileList;
                jsonData.mac_address = Properties.Settings.Default.DefaultMacAddress;
                jsonData.client_id = Properties.Settings.Default.ClientId;
                jsonData.ran_at = datetime;
                jsonData.api_key = AUtil.GetApiKey();

                DataContractJsonSerializer json = new DataContractJsonSerializer(typeof(ScanRegistrationData));
                MemoryStream memoryStream = new MemoryStream();
                json.WriteObject(memoryStream, jsonData);
                memoryStream.Position = 0;
                StreamReader streamReader = new StreamReader(memoryStream);
                returnData["data"] = streamReader.ReadToEnd();

                return returnData;
            }
            catch (Exception ex)
            {
                Console.WriteLine("エラー : " + ex);
                // On failure the dictionary holds "ran_at" and "data", both empty strings, and no
                // "ScanDataIds" entry.
                returnData["ran_at"] = "";
                returnData["data"] = "";

                return returnData;
            }
        }

        /// <summary>
        /// 今実行しているスキャン以外のスキャンをキャッシュから呼び出し
        /// </summary>
        public static ScanRegistrationRequest GetScanData(string now)
        {
            // Every early exit returns this fresh request, so callers receive an object in each
            // case, not null.
            ScanRegistrationRequest Data = new ScanRegistrationRequest();

            if (!File.Exists(AUtil.GetCachePath()))
            {
                return Data;
            }

            string json = "";

            try
            {
                List<string> column = new List<string>();
                column.Add("before_scan_ran_at");
                // Indexing [0] on an empty result throws; the catch logs it and the empty request
                // is returned.
                Dictionary<string, object> select = ORMapper.Select("scan_conf", column)[0];

                // If the key is missing, this test is false and the Parse below throws
                // KeyNotFoundException, which the catch handles the same way.
                if (select.ContainsKey("before_scan_ran_at") && select["before_scan_ran_at"] == null)
                {
                    return Data;
                }

                // For example, a before_scan_ran_at of 10:00 with BeforeScanPostRanAt already at
                // 10:00 returns the empty request; only a strictly later time reads the cache
                // file.
                if (DateTime.Parse(select["before_scan_ran_at"].ToString()) <= Properties.Settings.Default.BeforeScanPostRanAt)
                {
                    return Data;
                }

                using (StreamReader sr = new StreamReader(AUtil.GetCachePath(), Encoding.GetEncoding("utf-8")))
                {
                    json = sr.ReadToEnd();
                    sr.Close();
                }

                DataContractJsonSerializer jsonRead = new DataContractJsonSerializer(typeof(ScanRegistrationRequest));

                using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(json)))
                {
                    ScanRegistrationRequest requestData = (ScanRegistrationRequest)jsonRead.ReadObject(ms);

                    //スキャンデータが1件もない場合は送る対象外
                    if (requestData.scan_details.Count <= 0)
                    {
                        return Data;
                    }
                    List<ScanRegistrationRequest.Data> saveData = new List<ScanRegistrationRequest.Data>();

                    //1つ以上検知している、またはskipがtrueのデータのみを送信対象とする
                    foreach (ScanRegistrationRequest.Data scanData in requestData.scan_details)
                    {
                        // A file with every count at 0 and is_skip false is dropped; one telphone
                        // hit, or a skipped file, keeps it.
                        if (scanData.mail_address_count > 0
                                || scanData.my_number_count > 0
                                || scanData.other_count > 0
                                || scanData.person_name_count > 0
                                || scanData.place_name_count > 0
                                || scanData.postal_code_count > 0
                                || scanData.telphone_count > 0
                                || scanData.credit_card_count > 0
                                || scanData.is_skip
                        )
                        {
                            saveData.Add(scanData);
                        }
                    }

                    // Only the filtered details and ran_at are copied over; any other fields read
                    // from the cache are not carried into the result.
                    Data.scan_details = saveData;
                    Data.ran_at = requestData.ran_at;
                }
            }
            catch (Exception ex)
            {
                AUtil.Log(ex.ToString());
            }

            return Data;
        }

        /// <summary>
        /// スキャン実行中 送信失敗したScanのJSONをキャッシュファイルへ保存。
        /// </summary>
        public static void SetCache(string json)
        {
            // The false argument overwrites the file, so the cache holds only the most recently
            // saved JSON, and exceptions reach the caller.
            using (StreamWriter sw = new StreamWriter(AUtil.GetCachePath(), false, Encoding.GetEncoding("utf-8")))
            {
                sw.Write(json);
                sw.Close();
            }
        }

        private static List<string> FileTypes = new List<string>();
        /// <summary>
        /// True when scan_data holds at least one row.
        /// </summary>
        public static bool isOldScanData()
        {

            if (OldScanDataCount() > 0) {
                return true;
            }else{
                return false;
            }
        }

        /// <summary>
        /// SQliteからscanデータを成型して取得
        /// </summary>
        public static List<Dictionary<string, object>> OldScanRanAts()
        {
            // Passes "ran_at" as the fourth Select argument; the rows supply the ran_at values
            // given to GetOldScanData.
            return ORMapper.Select("scan_data", columns.ToList(), null, "ran_at");
        }

        /// <summary>
        /// スキャンデータの格納個数
        /// </summary>
        public static int OldScanDataCount()
        {
            // The count is taken after loading every row and all listed columns, so the cost grows
            // with the table.
            return ORMapper.Select("scan_data", columns.ToList()).Count();
        }

        /// <summary>
        /// スキャンデータのidいずれか存在するスキャンデータの削除
        /// </summary>
        /// <param name="ids"></param>
        public static void oldScanDataDelete(List<int> ids)
        {
            // All rows whose id is in the list are deleted; ids that are not present match
            // nothing.
            Dictionary<string, List<int>> conditions = new Dictionary<string, List<int>>();
            conditions["id"] = ids;

            ORMapper.DeleterWhereIn("scan_data", conditions);
        }

        /// <summary>
        /// スキャンデータカレントのran_at（yyyy-mm-dd hh:MM:ss)からスキャン頻度に応じた期間以上経過しているものを削除
        /// </summary>
        /// <param name="ran_at"></param>
        public static void oldScanDataExpirationDelete(string ran_at)
        {
            // Deletes scan-data folders whose name-derived time is earlier than a cutoff counted
            // back from ran_at; a ran_at that DateTime.Parse rejects throws to the caller.
            DateTime dt = DateTime.Parse(ran_at);
            DateTime nowStartDate = new DateTime();
            // For ran_at 2020-06-15 with month_one the cutoff is 2020-03-15; weekly, daily and
            // manual all use one month, giving 2020-05-15.
            switch (Properties.Settings.Default.ScanFrequencyType.ToString())
            {
                case "month_one":
                    nowStartDate = dt.AddMonths(-3);
                    break;
                case "weekly":
                    nowStartDate = dt.AddMonths(-1);
                    break;
                case "daily":
                    nowStartDate = dt.AddMonths(-1);
                    break;
                case "manual":
                    nowStartDate = dt.AddMonths(-1);
                    break;
                // Any other frequency leaves the cutoff at DateTime.MinValue, which no parsed
                // folder time is earlier than, so nothing is deleted.
                default:
                    break;
            }

            // The listing is taken once and includes nested folders, so a folder deleted earlier
            // in the loop can still appear; the Exists check skips those, and a folder name that
            // does not parse as a date throws out of the loop.
            foreach (var directoryPath in Directory.GetDirectories(AUtil.GetScanDataPath(), "*", SearchOption.AllDirectories))
            {
                //フォルダが存在し、フォルダ名から導かれるスキャン開始時間が期限より前なら、フォルダを削除する
                if (Directory.Exists(directoryPath) && DateTime.Parse(AUtil.FileNameForDatetimeFormatter(directoryPath)) < nowStartDate)
                {
                    Directory.Delete(directoryPath, true);
                }
            }
        }

        /// <summary>
        /// スキャン完了のAPI送信用json
        /// </summary>
        public static string GetScanRegistrationEnd(string ran_at)
        {
            // Builds the JSON by string concatenation in the key order mac_address, ran_at,
            // api_key, client_id, with no scan_details.
            return @"{""mac_address"":""" + Properties.Settings.Default.DefaultMacAddress + @""",""ran_at"":""" + ran_at + @""",""api_key"":""" + AUtil.GetApiKey() + @""",""client_id"":""" + Properties.Settings.Default.ClientId + @"""}";
        }
    }

    /// <summary>
    /// The JSON shape read by SetScanData and written by GetOldScanData; the property names are the
    /// JSON keys.
    /// </summary>
    public class ScanRegistrationData
    {
        /// <summary>
        /// One scanned file; apart from is_skip, each property has a scan_data column of the same
        /// name.
        /// </summary>
        public class Data
        {
            public string file_name
            {
                get;set;
            }
            public int place_name_count
            {
                get; set;
            }
            public int credit_card_count
            {
                get; set;
            }
            public int mail_address_count
            {
                get; set;
            }
            public int my_number_count
            {
                get; set;
            }
            public int other_count
            {
                get; set;
            }
            public int person_name_count
            {
                get; set;
            }
            public int postal_code_count
            {
                get; set;
            }
            public int telphone_count
            {
                get; set;
            }
            /// <summary>
            /// Not stored in scan_data, so rows read back by GetOldScanData always carry false.
            /// </summary>
            public bool is_skip
            {
                get; set;
            }
        }

        public string api_key
        {
            get; set;
        }

        public string mac_address
        {
            get; set;
        }

        public string ran_at
        {
            get; set;
        }

        public string client_id
        {
            get; set;
        }

        /// <summary>
        /// SetScanData iterates this list without a null check, so JSON missing the key throws into
        /// its catch.
        /// </summary>
        public List<Data> scan_details
        {
            get; set;
        }
    }
}
