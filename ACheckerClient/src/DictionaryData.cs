/*
 * Syncs a local SQLite dictionary table with server responses and reads it back grouped by
 * category. GetDictionaryDataUpdatedAt builds the JSON request body from the last stored sync time
 * and the API key. DictionaryDataUpdate applies the server's records by deleting inactive or
 * deleted entries and upserting the rest by dictionary_id. It then stamps the sync time both in
 * application settings and in scan_conf row 1. GetDictionaryDatas turns the table into a map from
 * category to target and non-target word lists.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data.SQLite;
using System.Linq;
using System.IO;

namespace ACheckerClient
{
	/// <summary>
	/// DictionaryData
	/// </summary>
	public class DictionaryData
	{
		/// <summary>
		/// カラム一覧
		/// </summary>
		public static string[] columns = { "id", "category", "search_type", "search_word", "is_search_target" };

		/// <summary>
		/// 辞書の種類リスト
		/// </summary>
		public static string[] categories = {
			"place_name",
			"credit_card",
			"mail_address",
			"my_number",
			"other",
			"postal_code",
			"person_name",
			"telphone"
		};

		/// <summary>
		/// 辞書データ更新日時
		/// </summary>
		/// <returns>json</returns>
		public static string GetDictionaryDataUpdatedAt()
		{
			var value = Properties.Settings.Default.DictionaryDataUpdatedAt;
			if (value == null || value == "")
			{
				// When no sync has been recorded yet, the minimum DateTime text is sent as the
				// last update time.
				value = "0001/01/01 00:00:00";
			}
			return "{\"updated_at\":\"" + value + "\",\"api_key\":\"" + AUtil.GetApiKey() + "\"}";
		}

		/// <summary>
		/// 辞書データを更新する
		/// </summary>
		/// <param name="data">server response</param>
		public static void DictionaryDataUpdate(object data)
		{
			if (data == null)
			{
				return;
			}
			// Any other runtime type makes this cast throw InvalidCastException.
			var value = (List<Dictionary<string, object>>)data;
			if (value.Count() == 0)
			{
				return;
			}
			foreach (Dictionary<string, object> record in value)
			{
				// The Id argument 0 is not used for the delete, because a where map is passed;
				// rows are matched by dictionary_id.
				if (Convert.ToInt32(record["is_active"]) == 0 || Convert.ToInt32(record["is_delete"]) == 1)
				{
					record.Remove("is_delete");
					record.Remove("is_active");
					var wheres = new Dictionary<string, string>();
					wheres["dictionary_id"] = record["dictionary_id"].ToString();
					ORMapper.DeleterRecord("dictionary_data", 0, wheres);
				}
				else {
					// The two flag keys are dropped so that they do not become column names in the
					// upsert below.
					record.Remove("is_delete");
					record.Remove("is_active");
					// Every remaining key becomes a column, so each record must carry
					// dictionary_id and only keys that exist as table columns.
					ORMapper.InsertAndUpdate("dictionary_data", record, record.Keys.ToList(), "dictionary_id");
				}
			}
			// The timestamp is written only after the whole loop succeeds; an exception part way
			// through keeps the older time.
			Properties.Settings.Default.DictionaryDataUpdatedAt = System.DateTime.Now.ToString();
			Properties.Settings.Default.Save();

			var insertValue = new Dictionary<string, object>();
			var columns = new List<string>();
			// The same moment is mirrored into the single scan_conf row, id 1.
			insertValue["dictionary_data_updated_at"] = System.DateTime.Now.ToString();
			columns.Add("dictionary_data_updated_at");
			insertValue["id"] = 1;
			ORMapper.InsertAndUpdate("scan_conf", insertValue, columns, "id");
		}

		/// <summary>
		/// 辞書データを取得する
		/// </summary>
		/// <returns>辞書データ</returns>
		public static Dictionary<string , Dictionary<string , List<string>>> GetDictionaryDatas()
		{
			Dictionary<string , Dictionary<string , List<string>>> insertData = new Dictionary<string , Dictionary<string , List<string>>>();
			var dictionaryDatas = ORMapper.Select("dictionary_data", columns.ToList());
			// Every known category is seeded first, so callers get empty lists rather than missing
			// keys.
			foreach (string category in categories)
			{
				insertData[category] = new Dictionary<string, List<string>>();
				insertData[category]["search_not_target"] = new List<string>();
				insertData[category]["search_target"] = new List<string>();
			}
			foreach (Dictionary<string, object> dictionaryData in dictionaryDatas)
			{
				// Only "0" counts as not a search target; any other value lands in search_target.
				if (dictionaryData["is_search_target"].ToString() == "0")
				{
					// A category that is not in the categories array throws KeyNotFoundException
					// here.
					insertData[(string)dictionaryData["category"]]["search_not_target"].Add((string)dictionaryData["search_word"]);
				}
				else {
					insertData[(string)dictionaryData["category"]]["search_target"].Add((string)dictionaryData["search_word"]);
				}
			}
			return insertData;
		}
	}
}
