/*
 * Scans an uncompressed tar archive for personal information. The file stream goes straight to
 * ExtractTar, which unpacks it under TmpPath+num. Each extracted file is then scanned with
 * TextLoader.ReadBook, and its eight category counts are added into one result. Any failure sets
 * is_skip to 1, and the temporary folder is removed afterwards in either case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Microsoft.Office.Interop.Excel;
using System.Windows.Forms;
using Excel = Microsoft.Office.Interop.Excel;
using Toxy;
using ACheckerClientScan.ScanCategories;

namespace ACheckerClientScan.FileTypesRead
{
    public class TarLoader : SearchPersonalInfo
    {
        /// <summary>
        /// Calls that run at the same time need different num values, because each call deletes the
        /// whole TmpPath+num folder when it finishes.
        /// </summary>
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


            try
            {
                System.IO.FileStream fileStream = System.IO.File.OpenRead(FileName);
                if (!Directory.Exists(TmpPath))
                {
                    Directory.CreateDirectory(TmpPath);
                }
                if (!Directory.Exists(TmpPath + num))
                {
                    Directory.CreateDirectory(TmpPath + num);
                }
                // The raw file stream is read as tar directly, with no decompression step.
                ExtractTar(fileStream, TmpPath + num);
                fileStream.Close();

                // Lists the files under the temporary folder only after extraction has finished.
                string[] allFiles =  Scan.GetAllFiles(TmpPath+num).ToArray();
                foreach (var aFile in allFiles)
                {
                    // Counts are summed per category. is_skip from ret is not carried over, so an
                    // inner file's skip flag does not mark the archive skipped.
                    Dictionary<string,int> ret = TextLoader.ReadBook(aFile);
                    Results["place_name"]   += ret["place_name"];
                    Results["credit_card"]  += ret["credit_card"];
                    Results["mail_address"] += ret["mail_address"];
                    Results["my_number"]    += ret["my_number"];
                    Results["other"]        += ret["other"];
                    Results["person_name"]  += ret["person_name"];
                    Results["postal_code"]  += ret["postal_code"];
                    Results["telphone"]     += ret["telphone"];
                    AUtil.WaitForScan(Scan.scanSpeed);
                }
            }catch (System.AccessViolationException ex)
            {
                // This branch logs before flagging; the generic branch below flags silently.
                Console.WriteLine("tarエラー");
                Console.WriteLine(ex.ToString());
                Results["is_skip"] = 1;
            }
            catch (System.Exception)
            {
                Results["is_skip"] = 1;
            }

            try
            {
                // The existence check avoids a throw when opening failed before the folder was
                // created.
                if (Directory.Exists(TmpPath + num))
                {
                    System.IO.Directory.Delete(TmpPath + num, true);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                Console.WriteLine("tmp削除エラー");
            }


            return Results;
        }

        /// <summary>
        /// Walks the tar entries in order. Directory entries become folders, file entries are
        /// copied to disk, and entries that resolve outside destDir are skipped.
        /// </summary>
        private static void ExtractTar(Stream stream, string destDir)
        {
            string basePath = System.IO.Path.GetFullPath(destDir).TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
            using (ICSharpCode.SharpZipLib.Tar.TarInputStream tarIn = new ICSharpCode.SharpZipLib.Tar.TarInputStream(stream))
            {
                ICSharpCode.SharpZipLib.Tar.TarEntry entry;
                while ((entry = tarIn.GetNextEntry()) != null)
                {
                    // After '/' becomes the platform separator and leading separators are trimmed,
                    // an entry named /etc/x becomes etc\x and stays under basePath.
                    string name = entry.Name.Replace('/', System.IO.Path.DirectorySeparatorChar).TrimStart(System.IO.Path.DirectorySeparatorChar);
                    string target = System.IO.Path.GetFullPath(System.IO.Path.Combine(basePath, name));
                    if (!target.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                    if (entry.IsDirectory)
                    {
                        Directory.CreateDirectory(target);
                        continue;
                    }
                    // Parent folders are created because a file entry can appear without a
                    // preceding directory entry.
                    Directory.CreateDirectory(System.IO.Path.GetDirectoryName(target));
                    using (System.IO.FileStream outStream = System.IO.File.Create(target))
                    {
                        // Copies only the current entry's bytes; the next GetNextEntry call moves
                        // past it.
                        tarIn.CopyEntryContents(outStream);
                    }
                }
            }
        }

    }
}
