/*
 * Extracts a zip file into a numbered folder under TmpPath, reads every extracted file with
 * TextLoader.ReadBook and adds up their counts, then deletes the folder. Different num values keep
 * calls in separate folders. An exception while extracting or reading stops the loop and sets
 * is_skip 1, keeping the counts gathered so far.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Ionic.Zip;

namespace ACheckerClientScan
{
    /**
     * パーソナル情報の取得クラス
     */
    public class ZipLoader : SearchPersonalInfo
    {
        #region Public Methods
        /**
         * zipから個人情報を取得
         */
        public static Dictionary<string, int> ReadBook(string FileName,int num)
        {
            Dictionary<string, int> Results = new Dictionary<string, int>();
            Results["place_name"] = 0;
            Results["credit_card"] = 0;
            Results["mail_address"] = 0;
            Results["my_number"] = 0;
            Results["other"] = 0;
            Results["person_name"] = 0;
            Results["postal_code"] = 0;
            Results["telphone"] = 0;
            Results["is_skip"] = 0;

            // num is appended directly to TmpPath, so with TmpPath "…\tmp\" and num 3 the folder
            // is "…\tmp\3".
            if (!Directory.Exists(TmpPath))
            {
                Directory.CreateDirectory(TmpPath);
            }

            if (!Directory.Exists(TmpPath + num))
            {
                Directory.CreateDirectory(TmpPath + num);
            }

            try {
                using (ZipFile cur_zip = ZipFile.Read(FileName))
                {
                    string extractDir = Path.GetFullPath(TmpPath + num);
                    // The trailing separator makes the prefix test exact; without it, "C:\tmp\1"
                    // would also accept "C:\tmp\12\a.txt".
                    if (!extractDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    {
                        extractDir += Path.DirectorySeparatorChar;
                    }
                    foreach (ZipEntry zent in cur_zip)
                    {
                        // Entries whose resolved path falls outside the extraction folder, such as
                        // names containing "..", are skipped.
                        string entryPath = Path.GetFullPath(Path.Combine(extractDir, zent.FileName));
                        if (!entryPath.StartsWith(extractDir, StringComparison.OrdinalIgnoreCase))
                        {
                            continue;
                        }
                        // Overwriting silently lets a folder left over from an earlier call with
                        // the same num be reused without an error.
                        zent.ExtractExistingFile = ExtractExistingFileAction.OverwriteSilently;
                        zent.Extract(TmpPath + num);
                    }
                }
                // The is_skip values of the inner files are not added, so a zip whose members
                // could not be read still reports is_skip 0. WaitForScan throttles the loop
                // between files.
                foreach (string workStr in Scan.GetAllFiles(TmpPath + num))
                {
                    Dictionary<string, int> workResult = TextLoader.ReadBook(workStr);
                    Results["place_name"] += workResult["place_name"];
                    Results["credit_card"] += workResult["credit_card"];
                    Results["mail_address"] += workResult["mail_address"];
                    Results["my_number"] += workResult["my_number"];
                    Results["other"] += workResult["other"];
                    Results["person_name"] += workResult["person_name"];
                    Results["postal_code"] += workResult["postal_code"];
                    Results["telphone"] += workResult["telphone"];
                    AUtil.WaitForScan(Scan.scanSpeed);
                }
            }
            catch (AccessViolationException avE)
            {
                Console.WriteLine("zipエラー");
                Console.WriteLine(avE.ToString());
                Results["is_skip"] = 1;
            }
            catch
            {
                Results["is_skip"] = 1;
                Console.WriteLine("zipエラー");
            }
            // Cleanup runs whether or not extraction succeeded. A failed delete is only printed,
            // and the counts are still returned.
            try
            {
                if (Directory.Exists(TmpPath + num))
                {
                    Directory.Delete(TmpPath + num,true);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
                Console.WriteLine("tmp削除エラー");
            }
            return Results;
        }
        #endregion
    }
}
