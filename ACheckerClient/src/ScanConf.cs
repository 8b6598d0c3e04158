/*
 * Applies server-sent scan and client settings to application settings and to scan_conf row 1, and
 * schedules scans from them. GetScanConfUpdatedAt builds the request body, while ScanConfUpdate
 * and ClientConfUpdate write the response fields they find. SetNextScanDate computes NextScanDate
 * from the frequency type, number and HHmm time. ScanStartFlg later compares that date with the
 * current time, after checking the running, stop and forced flags. All of these share state
 * through Properties.Settings.Default. GetDateTime clamps days that a month lacks, and
 * DateTime.MinValue stands for no scheduled scan.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data.SQLite;
using System.IO;

namespace ACheckerClient
{
	/// <summary>
	/// ScanConf
	/// </summary>
	public class ScanConf
	{
		/// <summary>
		/// 最大日数
		/// </summary>
		private static Dictionary<string, int> maxDate = new Dictionary<string, int>()
		{
			{"month_one" , 15},       //1か月
			{"weekly" , 3},         //週
			{"daily" , 12}        //日
		};

		/// <summary>
		/// スキャン設定の更新日時
		/// </summary>
		/// <returns>json</returns>
		public static  string GetScanConfUpdatedAt()
		{
			var value = Properties.Settings.Default.ScanConfUpdatedAt;
			if (value == null || value == "")
			{
				// The fallback carries no seconds, unlike the dictionary request.
				value = "0001/01/01 00:00";
			}
			return "{\"updated_at\":\"" + value + "\",\"api_key\":\"" + AUtil.GetApiKey() + "\"}";
		}

		/// <summary>
		/// スキャン設定を更新する
		/// </summary>
		/// <param name="data">server response</param>
		public static void ScanConfUpdate(object data)
		{
			if (data == null || data.ToString() == "{}")
			{
				return ;
			}
			// The indexer throws KeyNotFoundException for an absent key, so the response must
			// carry all eight keys read below. A null value means that setting is left unchanged.
			var value = (Dictionary<string ,object>)data;

			if (value["active_add_file_format"] != null)
			{
				Properties.Settings.Default.ActiveAddFileFormat = value["active_add_file_format"].ToString();
			}

			if (value["is_task_tray_display"] != null)
			{
				Properties.Settings.Default.IsTaskTrayDisplay = value["is_task_tray_display"].ToString();
			}

			if (value["scan_frequency_type"] != null)
			{
				Properties.Settings.Default.ScanFrequencyType = value["scan_frequency_type"].ToString();
			}
			if (value["scan_frequency_num"] != null)
			{
				Properties.Settings.Default.ScanFrequencyNum = value["scan_frequency_num"].ToString();
			}
			if (value["scan_frequency_time"] != null)
			{
				Properties.Settings.Default.ScanFrequencyTime = value["scan_frequency_time"].ToString();
			}
			// Only the non-null file fields are written, as columns of the single scan_conf row
			// with id 1.
			if (value["no_target_files"] != null || value["add_target_files"] != null || value["active_format"] != null)
			{
				var insertValue = new Dictionary<string, object>();
				var columns = new List<string>();
				if (value["no_target_files"] != null)
				{
					insertValue["no_target_files"] = value["no_target_files"];
					columns.Add("no_target_files");
				}
				if (value["active_format"] != null)
				{
					insertValue["active_format"] = value["active_format"];
					columns.Add("active_format");
				}
				if (value["add_target_files"] != null)
				{
					insertValue["add_target_files"] = value["add_target_files"];
					columns.Add("add_target_files");
				}
				insertValue["id"] = 1;
				ORMapper.InsertAndUpdate("scan_conf", insertValue, columns, "id");
			}

			// The update time is stamped and saved even when every field was null.
			Properties.Settings.Default.ScanConfUpdatedAt = System.DateTime.Now.ToString();
			Properties.Settings.Default.Save();
			return;
		}

		/// <summary>
		/// スキャン前に動作モードを適用する
		/// </summary>
		public static void ScanModeUpdate()
		{
			// Copies the current Mode into scan_conf row 1 so that the scan reads it from the
			// database.
			if (Properties.Settings.Default.Mode != null)
			{
				var insertValue = new Dictionary<string, object>();
				var columns = new List<string>();
				insertValue["mode"] = Properties.Settings.Default.Mode;
				columns.Add("mode");
				insertValue["id"] = 1;
				ORMapper.InsertAndUpdate("scan_conf", insertValue, columns, "id");
			}
			return;
		}



		/// <summary>
		/// クライアント設定を更新する
		/// </summary>
		/// <param name="data">server response</param>
		public static void ClientConfUpdate(object data)
		{
			if (data == null || data.ToString() == "{}")
			{
				return ;
			}
			// The values must be strings, because a dictionary with any other value type fails
			// this cast.
			var value = (Dictionary<string, string>)data;
			var isChanged = false;
			// A forced scan is accepted only while ScanPostMiss is false and IsTaskTrayDisplay is
			// not "3"; otherwise the flag is ignored without logging.
			if (value.ContainsKey("forcibly_scan") && value["forcibly_scan"].ToString() == "1" && Properties.Settings.Default.ScanPostMiss == false && Properties.Settings.Default.IsTaskTrayDisplay != "3")
			{
				AUtil.Log("強制スキャンフラグレスポンス : " + value["forcibly_scan"]);
				Properties.Settings.Default.ForciblyScan = true;
				isChanged = true;
			}
			if (value.ContainsKey("stop_scan") && value["stop_scan"].ToString() == "1")
			{
				AUtil.Log("スキャン停止フラグレスポンス : " + value["stop_scan"]);
				Properties.Settings.Default.StopScan = true;
				isChanged = true;
			}
			if (value.ContainsKey("auto_update"))
			{
				// Any value other than "1" turns auto update off.
				if (value["auto_update"].ToString() == "1")
				{
					Properties.Settings.Default.IsAutoUpdate = true;
				}
				else
				{
					Properties.Settings.Default.IsAutoUpdate = false;
				}
				isChanged = true;
			}
			if (value.ContainsKey("client_id"))
			{
				Properties.Settings.Default.ClientId = value["client_id"];
				isChanged = true;
			}
			if (value.ContainsKey("created_at"))
			{
				Properties.Settings.Default.CreatedAt = value["created_at"];
				isChanged = true;
			}
			if (value.ContainsKey("is_active"))
			{
				if (value["is_active"].ToString() == "1")
				{
					Properties.Settings.Default.IsClientActive = true;
				}
				else
				{
					Properties.Settings.Default.IsClientActive = false;
				}
				isChanged = true;
			}

			// Settings are saved only when at least one field was applied.
			if (isChanged)
			{
				Properties.Settings.Default.Save();
			}
			return;
		}

		/// <summary>
		/// スキャン有効フラグ
		/// </summary>
		/// <returns>false/true</returns>
		public static bool ScanStartFlg(string now = null)
		{
			// Checks run in order: a running scan or StopScan returns false, a pending forced scan
			// returns true, and otherwise the result depends on whether the scheduled time has
			// passed. Any exception, such as an unparsable now, is logged and gives false.
			try
			{
				AUtil.Log("スキャン実行中フラグ　: " + Scan.IsNowScan().ToString());
				if (Scan.IsNowScan())
				{
					return false;
				}
				if (Properties.Settings.Default.StopScan == true)
				{
					return false;
				}
				if (now == null)
				{
					now = System.DateTime.Now.ToString();
				}
				// now is parsed with the current culture, the same one DateTime.Now.ToString uses
				// when no value is passed.
				var ServerDT = System.DateTime.Parse(now);
				var DT = Properties.Settings.Default.NextScanDate;
				AUtil.Log("強制スキャン: " + Properties.Settings.Default.ForciblyScan.ToString());
				if (Properties.Settings.Default.ForciblyScan == true)
				{
					// The flag is cleared and saved before returning, so one forced request starts
					// a single scan.
					Properties.Settings.Default.ForciblyScan = false;
					Properties.Settings.Default.Save();
					return true;
				}
				AUtil.Log("次のスキャン時間: "+DT);
				// The minimum DateTime marks that no scan is scheduled and never triggers a start.
				if (DT != ScanConf.GetDateTime(1, 1, 1, 0, 0, 0) && DT < ServerDT)
				{
					return true;
				}

			}catch(System.Exception e)
			{
				AUtil.Log(e.ToString());
			}
			return false;
		}

		/// <summary>
		/// 次回スキャン日時登録
		/// </summary>
		public static void SetNextScanDate(string now = null)
		{
			Console.WriteLine("@@@@@次回スキャン日時登録");
			AUtil.Log("次回スキャン日時登録");
			// new DateTime() equals the no-schedule marker, so an unknown frequency type stores
			// that marker.
			System.DateTime nextDT = new System.DateTime();
			try
			{
				if (now == null)
				{
					now = DateTime.Now.ToString();
				}
				var nowDT = System.DateTime.Parse(now);
				if (Properties.Settings.Default.ScanFrequencyType == null || Properties.Settings.Default.ScanFrequencyType == "" || Properties.Settings.Default.ScanFrequencyType == "manual" || Properties.Settings.Default.ScanFrequencyTime == null || Properties.Settings.Default.ScanFrequencyTime == "")
				{
					AUtil.Log(Properties.Settings.Default.ScanFrequencyType);
					AUtil.Log(Properties.Settings.Default.ScanFrequencyTime);
					// Returning here also skips the save below, so the previously stored
					// NextScanDate is kept.
					return;
				}
				var frequencyType = Properties.Settings.Default.ScanFrequencyType;
				var num = 0;
				var time = Properties.Settings.Default.ScanFrequencyTime;
				// The time must be at least four digits in HHmm form, so "0930" gives 9 and 30. A
				// shorter string throws and is caught, which stores the no-schedule marker.
				var hour = int.Parse(time[0] + "" + time[1]);
				var minute = int.Parse(time[2] + "" + time[3]);
				switch (frequencyType)
				{
					case "month_one":
						num = int.Parse(Properties.Settings.Default.ScanFrequencyNum);
						// num is the day of the month. Year and month come from the local clock,
						// while the comparison below uses the parsed now.
						nextDT = ScanConf.GetDateTime(DateTime.Now.Year, DateTime.Now.Month, num, hour, minute, 0);
						if(nowDT > nextDT)
						{
							// The configured day is applied again in the next month, so a day
							// clamped in a shorter month (Feb 28 for 31) does not carry over.
							var nextMonth = nextDT.AddMonths(1);
							nextDT = ScanConf.GetDateTime(nextMonth.Year, nextMonth.Month, num, hour, minute, 0);
						}
					break;
					case "weekly":
						num = int.Parse(Properties.Settings.Default.ScanFrequencyNum);
						int wantDayOfWeek = num;
						// num follows DayOfWeek numbering with Sunday as 0. For example, with
						// Monday (1) wanted on a Wednesday (3), d is -2, which becomes 5 days
						// ahead.
						int d = wantDayOfWeek - (int)DateTime.Now.DayOfWeek;
						if(d == 0){
							nextDT = ScanConf.GetDateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, hour, minute, 0);
							if(nowDT > nextDT)
							{
								nextDT = nextDT.AddDays(7);
							}
						}else if (d > 0){
							var today = ScanConf.GetDateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, hour, minute, 0);
							nextDT = today.AddDays(d);
						}
						else if (d < 0)
						{
							d = d + 7;
							var today = ScanConf.GetDateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, hour, minute, 0);
							nextDT = today.AddDays(d);
						}
					break;
					case "daily":
						nextDT = ScanConf.GetDateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, hour, minute, 0);
						// For example, with time "0930" and now at 10:00, the result is 9:30
						// tomorrow.
						if (nowDT > nextDT)
						{
							nextDT = nextDT.AddDays(1);
						}
					break;
				}
			}
			catch (System.Exception e)
			{
				AUtil.Log(e.ToString());
				// Any failure stores the no-schedule marker, which ScanStartFlg treats as never
				// due.
				nextDT = ScanConf.GetDateTime(1, 1, 1, 0, 0, 0);
			}
			Properties.Settings.Default.NextScanDate = nextDT;
			Properties.Settings.Default.Save();
			Console.WriteLine("@@@@@次回スキャン日時登録終了");
			AUtil.Log("次回スキャン日時登録終了");
		}

		/// <summary>
		/// 存在しない日付の場合の作成
		/// </summary>
		/// <param name="Year">年</param>
		/// <param name="Month">月</param>
		/// <param name="Day">日</param>
		/// <param name="Hour">時</param>
		/// <param name="Minute">分</param>
		/// <param name="Sec">秒</param>
		/// <returns></returns>
		private static System.DateTime GetDateTime(int Year, int Month, int Day, int Hour, int Minute, int Sec)
		{
			// A day of 29 or more in February becomes 29 in Gregorian leap years and 28 otherwise,
			// and 31 in April, June, September or November becomes 30. Other out-of-range days,
			// such as 0 or 32, still make the constructor throw ArgumentOutOfRangeException.
			if (Day >= 29 && Month == 2)
			{
				if (Year % 4 == 0)
				{
					if (Year % 100 != 0 || Year % 400 == 0)
					{
						return new DateTime(Year, Month, 29, Hour, Minute, Sec);
					}
				}
				return new DateTime(Year, Month, 28, Hour, Minute, Sec);
			}
			else if (Day == 31)
			{
				switch (Month)
				{
					case 4:
					case 6:
					case 9:
					case 11:
						return new DateTime(Year, Month, 30, Hour, Minute, Sec);
				}
			}
			return new DateTime(Year, Month, Day, Hour, Minute, Sec);
		}
		private static System.DateTime GetNearestDayOfWeek(System.DateTime day, int wantDayOfWeek)
		{
			if ((int)day.DayOfWeek == wantDayOfWeek)
			{
				return day;
			}

			// Moves ahead between 1 and 7 days, keeping the time of day. For example, Wednesday
			// (3) with Monday (1) wanted gives (6 - 3 + 1) % 7 + 1 = 5.
			return (day.AddDays((6 - (int)day.DayOfWeek + wantDayOfWeek) % 7 + 1));
		}
	}
}
