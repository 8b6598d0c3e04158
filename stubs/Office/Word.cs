// A stand-in for Microsoft Word's interop (Microsoft.Office.Interop.Word), for this project:
// Word itself is not rebuilt. It has only the members the scanner calls, and reads the text of
// .docx-family files with NPOI's XWPF. Other formats (.doc, .dot) throw, so the file is skipped.
using System.IO;
using NPOI.XWPF.Extractor;
using NPOI.XWPF.UserModel;

namespace Microsoft.Office.Interop.Word
{
    public class Application
    {
        public Documents Documents { get; } = new Documents();

        public void Quit(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument)
        {
        }
    }

    public class Documents
    {
        public Document Open(string FileName)
        {
            using (FileStream stream = File.OpenRead(FileName))
            {
                return new Document { Content = new Range { Text = new XWPFWordExtractor(new XWPFDocument(stream)).Text } };
            }
        }
    }

    public class Document
    {
        public Range Content { get; set; }

        public void Close()
        {
        }
    }

    public class Range
    {
        public string Text { get; set; }
    }
}
