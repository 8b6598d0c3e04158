/*
 * Extracts the text of one file according to its extension and passes it to ScanDataCount together
 * with a zeroed result. Text comes from the Word, Excel and PowerPoint objects inherited from
 * SearchPersonalInfo, from the Toxy parser, or from plain decoding after CharCodeDetector. Any
 * exception, including an Office application that is not running or an undetectable encoding,
 * makes ReadBook log the file and return all-zero counts with is_skip 1.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Microsoft.Office.Core;
using Toxy;
using XL = Microsoft.Office.Interop.Excel;
using PP = Microsoft.Office.Interop.PowerPoint;

namespace ACheckerClientScan
{
    /**
     * パーソナル情報の取得クラス
     */
    public class TextLoader : SearchPersonalInfo
    {
        #region Public Methods
        /**
         * ファイルのテキストから個人情報を取得
         * 読めないファイル（例外、オフィスが起動していない）は is_skip = 1、件数は0
         */
        public static Dictionary<string, int> ReadBook(string FileName)
        {
            try
            {
                return ScanDataCount(ReadText(FileName), NewResults(0));
            }
            catch (Exception e)
            {
                AUtil.Log(FileName + "\r\n" + e.ToString(), false);
                return NewResults(1);
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// The keys are the eight categories of DictionaryData plus is_skip; ZipLoader indexes each
        /// of them in the result, so all must be present.
        /// </summary>
        private static Dictionary<string, int> NewResults(int isSkip)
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
            Results["is_skip"] = isSkip;
            return Results;
        }

        /**
         * 拡張子ごとにテキストを取り出す（Scan.FileByType と同じく拡張子はそのまま比較）
         */
        private static string ReadText(string FileName)
        {
            // Path.GetExtension keeps the dot and the case, so ".DOCX" matches no list and is read
            // as plain text. ".doc", ".xls", ".xlsx" and ".pdf" go to Toxy because the Office
            // lists do not contain them.
            string ext = Path.GetExtension(FileName);
            StringBuilder text = new StringBuilder();
            if (Array.IndexOf(AUtil.doList, ext) != -1)
            {
                if (Word == null) throw new InvalidOperationException("Word is not running");
                var doc = Word.Documents.Open(FileName);
                // The finally blocks close each opened document even when reading its text throws,
                // so the Office application does not keep the file open.
                try
                {
                    text.Append(doc.Content.Text);
                }
                finally
                {
                    doc.Close();
                }
            }
            else if (Array.IndexOf(AUtil.xlList, ext) != -1)
            {
                if (Excel == null) throw new InvalidOperationException("Excel is not running");
                var book = Excel.Workbooks.Open(FileName);
                try
                {
                    foreach (XL.Worksheet sheet in book.Worksheets)
                    {
                        // 複数セルは object[,]、単一セルは値そのものが返る
                        object value = sheet.UsedRange.Value2;
                        // Value2 is an object[,] for a multi-cell range, walked row by row, and a
                        // single value otherwise. An empty sheet gives null, which appends nothing
                        // but the line break.
                        foreach (object cell in (value as Array) ?? new object[] { value })
                        {
                            text.Append(cell).Append("\n");
                        }
                    }
                }
                finally
                {
                    book.Close();
                }
            }
            else if (Array.IndexOf(AUtil.ppList, ext) != -1)
            {
                if (PowerPoint == null) throw new InvalidOperationException("PowerPoint is not running");
                // The presentation is opened read-only, not as untitled, and without a window.
                var pres = PowerPoint.Presentations.Open(FileName, MsoTriState.msoTrue, MsoTriState.msoFalse, MsoTriState.msoFalse);
                try
                {
                    foreach (PP.Slide slide in pres.Slides)
                    {
                        foreach (PP.Shape shape in slide.Shapes)
                        {
                            // Only shapes that have a text frame are read.
                            if (shape.HasTextFrame == MsoTriState.msoTrue)
                            {
                                text.Append(shape.TextFrame.TextRange.Text).Append("\n");
                            }
                        }
                    }
                }
                finally
                {
                    pres.Close();
                }
            }
            else if (Array.IndexOf(AUtil.toxyActiveType, ext) != -1)
            {
                ParserContext context = new ParserContext(FileName);
                ITextParser parser = ParserFactory.CreateText(context);
                text.Append(parser.Parse());
            }
            else
            {
                // プレーンテキスト、文字コードが判定できないものはテキストではない
                byte[] bytes = File.ReadAllBytes(FileName);
                // The whole file is read into memory. A null encoding throws, and ReadBook turns
                // that into is_skip 1.
                string code = CharCodeDetector.DetectCharCode(bytes, bytes.Length);
                if (code == null) throw new InvalidDataException("not a text file");
                text.Append(Encoding.GetEncoding(code).GetString(bytes));
            }
            return text.ToString();
        }
        #endregion
    }
}
