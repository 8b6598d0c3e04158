// A stand-in for Microsoft PowerPoint's interop (Microsoft.Office.Interop.PowerPoint, with
// MsoTriState from Microsoft.Office.Core), for this project: PowerPoint itself is not rebuilt.
// It has only the members the scanner calls, and reads the text of each slide's shapes in
// .pptx-family files with DocumentFormat.OpenXml. Other formats (.ppt, .pps, .pot) throw, so the
// file is skipped.
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using Microsoft.Office.Core;
using A = DocumentFormat.OpenXml.Drawing;
using P = DocumentFormat.OpenXml.Presentation;

namespace Microsoft.Office.Core
{
    public enum MsoTriState
    {
        msoTrue = -1,
        msoFalse = 0
    }
}

namespace Microsoft.Office.Interop.PowerPoint
{
    public class Application
    {
        public Presentations Presentations { get; } = new Presentations();

        public void Quit()
        {
        }
    }

    public class Presentations
    {
        public Presentation Open(string FileName, MsoTriState ReadOnly, MsoTriState Untitled, MsoTriState WithWindow)
        {
            Presentation pres = new Presentation();
            using (PresentationDocument document = PresentationDocument.Open(FileName, false))
            {
                PresentationPart part = document.PresentationPart;
                foreach (P.SlideId id in part.Presentation.SlideIdList.Elements<P.SlideId>())
                {
                    Slide slide = new Slide();
                    foreach (P.Shape sp in ((SlidePart)part.GetPartById(id.RelationshipId)).Slide.Descendants<P.Shape>())
                    {
                        Shape shape = new Shape { HasTextFrame = sp.TextBody == null ? MsoTriState.msoFalse : MsoTriState.msoTrue };
                        if (sp.TextBody != null)
                        {
                            // 段落の区切りは PowerPoint と同じく "\r"
                            shape.TextFrame = new TextFrame { TextRange = new TextRange { Text = string.Join("\r", sp.TextBody.Elements<A.Paragraph>().Select(p => p.InnerText)) } };
                        }
                        slide.Shapes.Add(shape);
                    }
                    pres.Slides.Add(slide);
                }
            }
            return pres;
        }
    }

    public class Presentation
    {
        public List<Slide> Slides { get; } = new List<Slide>();

        public void Close()
        {
        }
    }

    public class Slide
    {
        public List<Shape> Shapes { get; } = new List<Shape>();
    }

    public class Shape
    {
        public MsoTriState HasTextFrame { get; set; }
        public TextFrame TextFrame { get; set; }
    }

    public class TextFrame
    {
        public TextRange TextRange { get; set; }
    }

    public class TextRange
    {
        public string Text { get; set; }
    }
}
