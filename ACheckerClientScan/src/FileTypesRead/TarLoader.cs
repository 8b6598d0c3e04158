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
    /// <summary>
    /// Extracts an uncompressed tar into its own temporary directory, reads every file with
    /// TextLoader and sums the counts.
    /// </summary>
    public class TarLoader : SearchPersonalInfo
    {
        /// <summary>
        /// Always returns the eight category counts plus "is_skip". Any exception sets is_skip to 1
        /// and keeps counts already added. num names this archive's subdirectory, appended to
        /// TmpPath without a separator.
        /// </summary>
        public static Dictionary<string, int> ReadBook(string FileName,int num)
        {
            Dictionary<string, int> regex_list = new Dictionary<string, int>();
            regex_list["place_name"] = 0;
            regex_list["credit_card"] = 0;
            regex_list["mail_address"] = 0;
            regex_list["my_number"] = 0;
            regex_list["other"] = 0;
            regex_list["person_name"] = 0;
            regex_list["postal_code"] = 0;
            regex_list["telphone"] = 0;
            regex_list["is_skip"] = 0;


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
                // Everything is extracted before scanning starts, so the directory must hold the
                // full contents.
                ExtractTar(fileStream, TmpPath + num);
                fileStream.Close();

                string[] allFiles =  Scan.GetAllFiles(TmpPath+num).ToArray();
                foreach (var aFile in allFiles)
                {
                    // A missing key in TextLoader's result throws and marks the whole archive
                    // skipped.
                    Dictionary<string,int> ret = TextLoader.ReadBook(aFile);
                    regex_list["place_name"]   += ret["place_name"];
                    regex_list["credit_card"]  += ret["credit_card"];
                    regex_list["mail_address"] += ret["mail_address"];
                    regex_list["my_number"]    += ret["my_number"];
                    regex_list["other"]        += ret["other"];
                    regex_list["person_name"]  += ret["person_name"];
                    regex_list["postal_code"]  += ret["postal_code"];
                    regex_list["telphone"]     += ret["telphone"];
                    AUtil.WaitForScan(Scan.scanSpeed);
                }
            }catch (System.AccessViolationException ex)
            {
                Console.WriteLine("tarエラー");
                Console.WriteLine(ex.ToString());
                regex_list["is_skip"] = 1;
            }
            catch (System.Exception)
            {
                regex_list["is_skip"] = 1;
            }

            // Cleanup runs even after a failure. A delete error is only logged.
            try
            {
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


            return regex_list;
        }

        private static void ExtractTar(Stream stream, string destDir)
        {
            // The single trailing separator stops StartsWith from matching a sibling directory
            // whose name merely begins with destDir's.
            string basePath = System.IO.Path.GetFullPath(destDir).TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
            using (ICSharpCode.SharpZipLib.Tar.TarInputStream tarIn = new ICSharpCode.SharpZipLib.Tar.TarInputStream(stream))
            {
                ICSharpCode.SharpZipLib.Tar.TarEntry entry;
                while ((entry = tarIn.GetNextEntry()) != null)
                {
                    // Trimming leading separators keeps Path.Combine from discarding basePath for
                    // a rooted entry name.
                    string name = entry.Name.Replace('/', System.IO.Path.DirectorySeparatorChar).TrimStart(System.IO.Path.DirectorySeparatorChar);
                    string target = System.IO.Path.GetFullPath(System.IO.Path.Combine(basePath, name));
                    // Entries that resolve outside basePath, such as "..\x", are skipped without
                    // error. Case is ignored, as in Windows paths.
                    if (!target.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                    if (entry.IsDirectory)
                    {
                        Directory.CreateDirectory(target);
                        continue;
                    }
                    // Parents are created because a file entry may precede, or lack, its directory
                    // entry. A repeated name keeps the last copy.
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
