using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text;
using ACheckerClientScan;
using DocumentFormat.OpenXml.Packaging;
using ICSharpCode.SharpZipLib.GZip;
using ICSharpCode.SharpZipLib.Tar;
using NPOI.XSSF.UserModel;
using NPOI.XWPF.UserModel;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;
using Xunit;
using A = DocumentFormat.OpenXml.Drawing;
using P = DocumentFormat.OpenXml.Presentation;

namespace Tests
{
    public class ScannerTests
    {
        /// <summary>
        /// Keys match the count names the scanner returns; Count and UnreadableFileIsSkipped seed
        /// each one with 0, and the first test's expected strings list them in this order.
        /// </summary>
        static readonly string[] Categories = { "place_name", "credit_card", "mail_address", "my_number", "other", "person_name", "postal_code", "telphone" };

        // The scanner's static initializers read the database, so it is created before any test.
        static ScannerTests()
        {
            ACheckerClient.AUtil.databaseInitialization();
            var values = new Dictionary<string, object>
            {
                { "id", 1 },
                { "active_format", "[\"txt\",\"csv\",\"xlsx\",\"docx\",\"pptx\",\"pdf\",\"zip\",\"tar\",\"tar.gz\"]" },
                { "add_target_files", "[\"Docs\"]" },
            };
            // Upserts row id 1 keyed on "id". The tests below rewrite other columns of the same
            // row, and add_target_files is put back to this value afterwards.
            ACheckerClient.ORMapper.InsertAndUpdate("scan_conf", values, values.Keys.ToList(), "id");
        }

        [Fact]
        public void ScannerCountsEveryFileType()
        {
            // A fresh folder per test; RunScanner makes it the working directory, so the relative
            // target "Docs" resolves inside it.
            string work = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            string docs = Path.Combine(work, "Docs");
            Directory.CreateDirectory(docs);
            try
            {
                // No BOM, so the encoding has to be found from the bytes alone.
                File.WriteAllText(Path.Combine(docs, "utf8.txt"), "佐藤様 東京都千代田区 〒100-0001\n電話 03-1234-5678 mail taro@example.com\n北海道へ出張", new UTF8Encoding(false));
                // Written as Shift_JIS so the scanner must detect an encoding other than UTF-8.
                File.WriteAllText(Path.Combine(docs, "sjis.txt"), "鈴木さんの住所は大阪府です。電話 06-1234-5678、メール hanako@example.jp", Encoding.GetEncoding("shift_jis"));
                File.WriteAllText(Path.Combine(docs, "list.csv"), "\"名前\",\"メール\",\"電話\"\n\"田中\",\"tanaka@example.com\",\"090-1234-5678\"\n\"高橋\",\"takahashi@example.com\",\"080-2345-6789\"\n");

                var book = new XSSFWorkbook();
                var sheet = book.CreateSheet("Sheet1");
                sheet.CreateRow(0).CreateCell(0).SetCellValue("山田");
                sheet.GetRow(0).CreateCell(1).SetCellValue("yamada@example.com");
                sheet.CreateRow(1).CreateCell(0).SetCellValue("〒530-0001");
                sheet.GetRow(1).CreateCell(1).SetCellValue("4111111111111111");
                using (var stream = File.Create(Path.Combine(docs, "book.xlsx"))) book.Write(stream);

                var word = new XWPFDocument();
                foreach (string line in new[] { "伊藤 様", "神奈川県横浜市中区", "TEL 045-123-4567" })
                    word.CreateParagraph().CreateRun().SetText(line);
                using (var stream = File.Create(Path.Combine(docs, "letter.docx"))) word.Write(stream);

                using (var pptx = PresentationDocument.Create(Path.Combine(docs, "slides.pptx"), DocumentFormat.OpenXml.PresentationDocumentType.Presentation))
                {
                    var part = pptx.AddPresentationPart();
                    var slide = part.AddNewPart<SlidePart>();
                    slide.Slide = new P.Slide(new P.CommonSlideData(new P.ShapeTree(new P.Shape(new P.TextBody(new A.BodyProperties(),
                        new A.Paragraph(new A.Run(new A.Text("渡辺 watanabe@example.com"))), new A.Paragraph(new A.Run(new A.Text("〒231-0001"))))))));
                    // PresentationML slide ids start at 256, so this is the lowest valid id.
                    part.Presentation = new P.Presentation(new P.SlideIdList(new P.SlideId { Id = 256U, RelationshipId = part.GetIdOfPart(slide) }));
                }

                var pdf = new PdfDocumentBuilder();
                // A standard 14 font needs no embedding; y = 700 lies inside A4's 842-point
                // height.
                pdf.AddPage(PageSize.A4).AddText("Mail: pdf.user@example.com Tel: 03-9876-5432", 12, new PdfPoint(25, 700), pdf.AddStandard14Font(Standard14Font.Helvetica));
                File.WriteAllBytes(Path.Combine(docs, "form.pdf"), pdf.Build());

                using (var zip = new Ionic.Zip.ZipFile())
                {
                    zip.AddEntry("member.txt", Encoding.UTF8.GetBytes("小林 福岡県福岡市 092-123-4567"));
                    zip.Save(Path.Combine(docs, "members.zip"));
                }
                // WriteTar closes the stream it is given, so the file is complete before the
                // scanner reads it.
                WriteTar(File.Create(Path.Combine(docs, "list.tar")), "list.csv", "\"加藤\",\"kato@example.com\"");
                // Closing the tar also closes the GZipOutputStream, which writes the gzip trailer;
                // without that the archive would be truncated.
                WriteTar(new GZipOutputStream(File.Create(Path.Combine(docs, "memo.tar.gz"))), "memo.txt", "木村 愛知県名古屋市 〒460-0001 カード 5500-0000-0000-0004");

                // Hidden files are passed over; files over the size limit are skipped unread.
                File.WriteAllText(Path.Combine(docs, ".hidden.txt"), "hidden@example.com");
                // 16 + 5,000,000 ASCII characters, about 5 MB; the expected table marks it skipped
                // with all counts 0, and the hidden file has no entry at all.
                File.WriteAllText(Path.Combine(docs, "big.txt"), "big@example.com " + new string('x', 5000000));

                // Without this, counts cached by an earlier run could be reused for unchanged
                // files. File.Delete does nothing when the file is absent.
                File.Delete(AUtil.GetCachePath());
                ScanCacheData cache = RunScanner(work);
                // ran_at comes from the /datetime argument in RunScanner, not from the clock.
                Assert.Equal("2026/12/13 10:00:00", cache.ran_at);
                // place, credit_card, mail, my_number, other, person, postal, tel, is_skip
                var expected = new Dictionary<string, string>
                {
                    { "utf8.txt", "2 0 1 0 0 1 1 1 False" },
                    { "sjis.txt", "1 0 1 0 0 1 0 1 False" },
                    { "list.csv", "0 0 2 0 0 2 0 2 False" },
                    { "book.xlsx", "0 1 1 0 0 1 1 0 False" },
                    { "letter.docx", "1 0 0 0 0 1 0 1 False" },
                    { "slides.pptx", "0 0 1 0 0 1 1 0 False" },
                    { "form.pdf", "0 0 1 0 0 0 0 1 False" },
                    { "members.zip", "1 0 0 0 0 1 0 1 False" },
                    { "list.tar", "0 0 1 0 0 1 0 0 False" },
                    { "memo.tar.gz", "1 1 0 0 0 1 1 0 False" },
                    { "big.txt", "0 0 0 0 0 0 0 0 True" },
                };
                // Backslashes are turned into '/' first because on Mono Path.GetFileName splits
                // only on '/'. Archives give one row each, and ToDictionary throws if two rows
                // share a file name.
                Assert.Equal(expected, cache.scan_details.ToDictionary(d => Path.GetFileName(d.file_name.Replace('\\', '/')),
                    d => string.Join(" ", d.place_name_count, d.credit_card_count, d.mail_address_count, d.my_number_count, d.other_count,
                        d.person_name_count, d.postal_code_count, d.telphone_count, d.is_skip)));
            }
            finally
            {
                Directory.Delete(work, true);
            }
        }

        [Fact]
        public void ScannerReusesCountsOfUnchangedFilesUntilTheDictionaryIsNewer()
        {
            string work = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(Path.Combine(work, "Docs"));
            try
            {
                string file = Path.Combine(work, "Docs", "a.txt");
                File.WriteAllText(file, "taro@example.com");
                // Fixed so the file is older than both the cached scan and the dictionary time.
                File.SetLastWriteTime(file, new DateTime(2026, 12, 1));
                var row = new Dictionary<string, object> { { "id", 1 }, { "dictionary_data_updated_at", "2026/12/01 00:00:00" } };

                // An unchanged file keeps the counts that the last scan cached for it.
                File.WriteAllText(AUtil.GetCachePath(), "{\"ran_at\":\"2026/12/13 09:00:00\",\"scan_details\":[{\"file_name\":\"Docs/a.txt\",\"mail_address_count\":5,\"is_skip\":false}]}");
                ACheckerClient.ORMapper.InsertAndUpdate("scan_conf", row, row.Keys.ToList(), "id");
                // The file holds one address; getting 5 proves the cached count was used without
                // reading the file.
                Assert.Equal(5, RunScanner(work).scan_details.Single().mail_address_count);

                // A cache whose time cannot be read is trusted all the same.
                File.WriteAllText(AUtil.GetCachePath(), "{\"ran_at\":\"not a date\",\"scan_details\":[{\"file_name\":\"Docs/a.txt\",\"mail_address_count\":5,\"is_skip\":false}]}");
                Assert.Equal(5, RunScanner(work).scan_details.Single().mail_address_count);

                // A dictionary newer than the last scan makes every file be read again.
                row["dictionary_data_updated_at"] = "2026/12/14 00:00:00";
                ACheckerClient.ORMapper.InsertAndUpdate("scan_conf", row, row.Keys.ToList(), "id");
                // The dictionary time is now later than the cache's ran_at, so the file is read
                // and its real count of 1 replaces the cached 5.
                Assert.Equal(1, RunScanner(work).scan_details.Single().mail_address_count);
            }
            finally
            {
                Directory.Delete(work, true);
            }
        }

        [Fact]
        public void ScannerLeavesOutTheManagersExclusions()
        {
            string work = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(Path.Combine(work, "Docs", "secret"));
            Directory.CreateDirectory(Path.Combine(work, "Docs", "open"));
            // One entry names a whole folder and one names a single file, both relative to the
            // working directory.
            var row = new Dictionary<string, object> { { "id", 1 }, { "no_target_files", "[\"Docs/secret\", \"Docs/open/excluded.txt\"]" } };
            try
            {
                foreach (string file in new[] { "secret/s.txt", "open/excluded.txt", "open/kept.txt" })
                    File.WriteAllText(Path.Combine(work, "Docs", file), "taro@example.com");
                File.Delete(AUtil.GetCachePath());
                ACheckerClient.ORMapper.InsertAndUpdate("scan_conf", row, row.Keys.ToList(), "id");
                Assert.Equal(new[] { "Docs/open/kept.txt" }, RunScanner(work).scan_details.Select(d => d.file_name.Replace('\\', '/')));
            }
            finally
            {
                // Cleared in finally so later tests see no exclusions even if this one fails.
                row["no_target_files"] = "";
                ACheckerClient.ORMapper.InsertAndUpdate("scan_conf", row, row.Keys.ToList(), "id");
                Directory.Delete(work, true);
            }
        }

        [Fact]
        public void LongestMatchAtAPositionWins()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt");
            File.WriteAllText(path, "カード 4111 1111 1111 1111 です");
            try
            {
                Dictionary<string, int> counts = TextLoader.ReadBook(path);
                // The card's digits also hold shorter digit runs; only the longer card match
                // counts at that position, so my_number stays 0.
                Assert.Equal(1, counts["credit_card"]);
                Assert.Equal(0, counts["my_number"]);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void SiblingTargetsAreBothKept()
        {
            // The JSON text holds Data\\sub, which reads as Data\sub. Data2 only shares a prefix
            // with Data and is a sibling, while Data\sub lies inside Data and is dropped.
            var row = new Dictionary<string, object> { { "id", 1 }, { "add_target_files", "[\"Data\", \"Data2\", \"Data\\\\sub\"]" } };
            ACheckerClient.ORMapper.InsertAndUpdate("scan_conf", row, row.Keys.ToList(), "id");
            try
            {
                List<string> targets = AUtil.GetTargetFiles();
                Assert.Contains("Data", targets);
                Assert.Contains("Data2", targets);
                Assert.DoesNotContain("Data\\sub", targets);
            }
            finally
            {
                // Puts back the value from the static constructor.
                row["add_target_files"] = "[\"Docs\"]";
                ACheckerClient.ORMapper.InsertAndUpdate("scan_conf", row, row.Keys.ToList(), "id");
            }
        }

        [Fact]
        public void CardNumbersAreFoundInEachWrittenForm()
        {
            Assert.Equal(1, Count("カード 30112345678901 です")["credit_card"]);
            // Full-width digits count like ASCII ones.
            Assert.Equal(1, Count("カード ６０１１１１１１１１１１１１１１ です")["credit_card"]);
        }

        [Fact]
        public void TextThatReadsAlikeAsUtf8AndShiftJisIsUtf8()
        {
            // The UTF-8 bytes of é also decode as Shift_JIS, so both encodings fit and the
            // detector has to prefer "utf-8".
            byte[] bytes = Encoding.UTF8.GetBytes("café");
            Assert.Equal("utf-8", CharCodeDetector.DetectCharCode(bytes, bytes.Length));
        }

        [Fact]
        public void MyNumberIsCheckedOnItsDigitsAlone()
        {
            Assert.Equal(1, Count("番号 123456789018 です")["my_number"]);
            // The two numbers differ only in their last digit.
            Assert.Equal(0, Count("番号 123456789017 です")["my_number"]);
        }

        [Theory]
        [InlineData("image.bin")]
        [InlineData("old.doc")]
        public void UnreadableFileIsSkipped(string name)
        {
            // The name is appended without a separator, so only its extension matters here.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + name);
            File.WriteAllBytes(path, new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0x00, 0x00, 0x00, 0x0D });
            try
            {
                // Assert.Equal on dictionaries compares keys too, so ReadBook must return every
                // category plus is_skip and nothing else.
                var expected = Categories.ToDictionary(c => c, c => 0);
                expected["is_skip"] = 1;
                Assert.Equal(expected, TextLoader.ReadBook(path));
            }
            finally
            {
                File.Delete(path);
            }
        }

        // Runs the scanner from its command line in the given folder and reads the cache it writes.
        static ScanCacheData RunScanner(string work)
        {
            // The executable path is quoted in case it contains spaces. The scanner writes the
            // cache to the same AUtil.GetCachePath() read below, so both processes must share one
            // data folder.
            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "A-Checker-Client-Scan.exe") + "\" /datetime \"2026/12/13 10:00:00\"")
            {
                WorkingDirectory = work,
                UseShellExecute = false,
            };
            using (var scanner = Process.Start(start))
            {
                // Kills a scanner that runs longer than 120,000 ms (2 minutes), so the test fails
                // instead of hanging.
                if (!scanner.WaitForExit(120000)) scanner.Kill();
                Assert.True(scanner.HasExited, "the scanner did not finish in 2 minutes");
            }
            // The scanner writes the JSON with a BOM, which ReadAllText drops.
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(File.ReadAllText(AUtil.GetCachePath()))))
                return (ScanCacheData)new DataContractJsonSerializer(typeof(ScanCacheData)).ReadObject(stream);
        }

        /// <summary>
        /// ScanDataCount adds to the counts it is given, so each call starts from a fresh set of
        /// zeros.
        /// </summary>
        static Dictionary<string, int> Count(string text) =>
            SearchPersonalInfo.ScanDataCount(text, Categories.ToDictionary(c => c, c => 0));

        static void WriteTar(Stream output, string name, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            using (var tar = new TarOutputStream(output, Encoding.UTF8))
            {
                var entry = TarEntry.CreateTarEntry(name);
                // The tar header records the size before the data, so it must equal the exact byte
                // count written.
                entry.Size = bytes.Length;
                tar.PutNextEntry(entry);
                tar.Write(bytes, 0, bytes.Length);
                tar.CloseEntry();
            }
        }
    }
}
