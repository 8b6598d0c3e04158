// A small replacement for the Toxy library, written for this project (Toxy is not served here).
// It has only the members the scanner calls: .xls is read with NPOI's HSSF, .xlsx with NPOI's
// XSSF and .pdf with PdfPig. Other types (.doc ...) throw NotSupportedException, so the file is
// skipped.
using System;
using System.IO;
using System.Text;
using NPOI.HSSF.Extractor;
using NPOI.HSSF.UserModel;
using NPOI.XSSF.Extractor;
using NPOI.XSSF.UserModel;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Content;

namespace Toxy
{
    public class ParserContext
    {
        public ParserContext(string path)
        {
            Path = path;
        }

        public string Path { get; private set; }
    }

    public interface ITextParser
    {
        string Parse();
    }

    public class ParserFactory
    {
        public static ITextParser CreateText(ParserContext context)
        {
            switch (Path.GetExtension(context.Path).ToLowerInvariant())
            {
                case ".xls":
                    return new TextParser(() => ReadStream(context.Path, s => new ExcelExtractor(new HSSFWorkbook(s)).Text));
                case ".xlsx":
                    return new TextParser(() => ReadStream(context.Path, s => new XSSFExcelExtractor(new XSSFWorkbook(s)).Text));
                case ".pdf":
                    return new TextParser(() => ReadPdf(context.Path));
                default:
                    throw new NotSupportedException(context.Path);
            }
        }

        private static string ReadStream(string path, Func<Stream, string> read)
        {
            using (FileStream stream = File.OpenRead(path))
            {
                return read(stream);
            }
        }

        private static string ReadPdf(string path)
        {
            StringBuilder text = new StringBuilder();
            using (PdfDocument document = PdfDocument.Open(path))
            {
                foreach (Page page in document.GetPages())
                {
                    text.AppendLine(page.Text);
                }
            }
            return text.ToString();
        }

        private class TextParser : ITextParser
        {
            private readonly Func<string> parse;

            public TextParser(Func<string> parse)
            {
                this.parse = parse;
            }

            public string Parse()
            {
                return parse();
            }
        }
    }
}
