/*
 * Scans a gzip-compressed tar archive for personal information by unpacking it into a numbered
 * temporary folder and running the text scanner over each extracted file. ReadBook decompresses
 * the file through a SharpZipLib GZip stream, creates TmpPath and TmpPath+num, and hands the
 * stream to ExtractTar. It then adds the per-category counts from TextLoader.ReadBook for each
 * extracted file into one result. The folder is deleted before returning, whether or not
 * extraction worked.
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
    public class TarGzLoader:SearchPersonalInfo
    {

        /// <summary>
        /// num selects the temporary subfolder, so calls with different num values unpack into
        /// different folders. A result with is_skip set to 1 may still hold counts from files
        /// scanned before the failure.
        /// </summary>
        public static Dictionary<string, int> ReadBook(string FileName,int num)
        {

            // All nine keys are set up front, so callers can read any of them even when the
            // archive never opens.
            Dictionary<string, int>Results = new Dictionary<string,int>();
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
                Stream gzipStream = new ICSharpCode.SharpZipLib.GZip.GZipInputStream(fileStream);
                if (!Directory.Exists(TmpPath))
                {
                    Directory.CreateDirectory(TmpPath);
                }
                // Plain string concatenation: a TmpPath of "C:\tmp\" with num 3 gives "C:\tmp\3".
                if (!Directory.Exists(TmpPath + num))
                {
                    Directory.CreateDirectory(TmpPath + num);
                }
                ExtractTar(gzipStream, TmpPath + num);
                gzipStream.Close();
                fileStream.Close();
                string[] allFiles = Scan.GetAllFiles(TmpPath+num).ToArray();

                foreach (var aFile in allFiles)
                {
                    // Each extracted file is read as text, whatever its format. A key missing from
                    // ret throws, reaches the general catch and marks the archive skipped.
                    Dictionary<string, int> ret = TextLoader.ReadBook(aFile);
                    Results["place_name"]  += ret["place_name"];
                    Results["credit_card"] += ret["credit_card"];
                    Results["mail_address"] += ret["mail_address"];
                    Results["my_number"] += ret["my_number"];
                    Results["other"] += ret["other"];
                    Results["person_name"] += ret["person_name"];
                    Results["postal_code"] += ret["postal_code"];
                    Results["telphone"] += ret["telphone"];
                    AUtil.WaitForScan(Scan.scanSpeed);
                }
            }catch (System.AccessViolationException ex)
            {
                // Access violations are logged to the console; any other exception only sets the
                // skip flag.
                Console.WriteLine("tarGzエラー");
                Console.WriteLine(ex.ToString());
                Results["is_skip"] = 1;
            }
            catch
            {
                Results["is_skip"] = 1;
            }

            try
            {
                // Cleanup runs after both success and failure. A failed delete is only logged and
                // does not change the returned counts.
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

        private static void ExtractTar(Stream stream, string destDir)
        {
            // The full path gets exactly one trailing separator, so the prefix test below cannot
            // accept a sibling folder: with base C:\tmp\3\, a target in C:\tmp\30 fails.
            string basePath = System.IO.Path.GetFullPath(destDir).TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
            using (ICSharpCode.SharpZipLib.Tar.TarInputStream tarIn = new ICSharpCode.SharpZipLib.Tar.TarInputStream(stream))
            {
                ICSharpCode.SharpZipLib.Tar.TarEntry entry;
                while ((entry = tarIn.GetNextEntry()) != null)
                {
                    // Tar names use '/'. Leading separators are trimmed so Path.Combine does not
                    // treat the name as rooted and drop basePath.
                    string name = entry.Name.Replace('/', System.IO.Path.DirectorySeparatorChar).TrimStart(System.IO.Path.DirectorySeparatorChar);
                    string target = System.IO.Path.GetFullPath(System.IO.Path.Combine(basePath, name));
                    // Names such as ../x resolve outside basePath and are skipped; the comparison
                    // ignores case.
                    if (!target.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                    if (entry.IsDirectory)
                    {
                        Directory.CreateDirectory(target);
                        continue;
                    }
                    Directory.CreateDirectory(System.IO.Path.GetDirectoryName(target));
                    using (System.IO.FileStream outStream = System.IO.File.Create(target))
                    {
                        tarIn.CopyEntryContents(outStream);
                    }
                }
            }
        }
    }
}
