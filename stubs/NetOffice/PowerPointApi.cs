// Stand-in for PowerPoint, under the NetOffice API names that src/pptx2pdf/PPTTransformer.cs calls.
// Open reads the .pptx (a zip): its slides in order, the slide size and each text shape with its
// position. PrintOut sends the presentation to the default printer (Stubs.Spooler) as a PostScript
// job, one page a slide, in the standard font Helvetica: characters it cannot show print as '?'.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using NetOffice.OfficeApi.Enums;
using NetOffice.PowerPointApi.Enums;
using Stubs;

namespace LateBindingApi.Core
{
    public static class Factory
    {
        public static void Initialize()
        {
        }
    }
}

namespace NetOffice.OfficeApi.Enums
{
    public enum MsoTriState { msoTrue = -1, msoFalse = 0 }
    public enum MsoOrientation { msoOrientationHorizontal = 1, msoOrientationVertical = 2 }
    public enum MsoTextOrientation { msoTextOrientationHorizontal = 1 }
}

namespace NetOffice.PowerPointApi.Enums
{
    public enum PpAlertLevel { ppAlertsNone = 1, ppAlertsAll = 2 }
}

namespace NetOffice.PowerPointApi
{
    public class Application : IDisposable
    {
        public Application()
        {
            Presentations = new Presentations();
        }
        /// <summary>
        /// This is stored but never read, whereas PowerPoint uses it to hide its alert dialogs.
        /// </summary>
        public PpAlertLevel DisplayAlerts { get; set; }
        public Presentations Presentations { get; private set; }
        public void Activate() { }
        /// <summary>
        /// This does nothing here, whereas PowerPoint's Quit closes the application.
        /// </summary>
        public void Quit() { }
        public void Dispose() { }
    }

    public class Presentations
    {
        private static readonly XNamespace p = "http://schemas.openxmlformats.org/presentationml/2006/main";
        private static readonly XNamespace a = "http://schemas.openxmlformats.org/drawingml/2006/main";
        private static readonly XNamespace r = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
        private static readonly XNamespace rel = "http://schemas.openxmlformats.org/package/2006/relationships";

        public Presentation Open(string FileName, MsoTriState ReadOnly, MsoTriState Untitled, MsoTriState WithWindow)
        {
            Presentation presentation = new Presentation(Path.GetFileName(FileName));
            using (ZipArchive zip = ZipFile.OpenRead(FileName))
            {
                XElement root = Load(zip, "ppt/presentation.xml");
                XElement size = root.Element(p + "sldSz");
                presentation.PageSetup.SlideWidth = (float)size.Attribute("cx") / 12700;
                presentation.PageSetup.SlideHeight = (float)size.Attribute("cy") / 12700;
                Dictionary<string, string> targets = Load(zip, "ppt/_rels/presentation.xml.rels").Elements(rel + "Relationship")
                    .ToDictionary(e => (string)e.Attribute("Id"), e => (string)e.Attribute("Target"));
                foreach (XElement id in root.Element(p + "sldIdLst").Elements(p + "sldId"))
                {
                    Slide slide = new Slide();
                    foreach (XElement sp in Load(zip, "ppt/" + targets[(string)id.Attribute(r + "id")]).Descendants(p + "sp"))
                    {
                        // Only shapes with a text body are read; pictures, tables and other
                        // content of the slide are left out, unlike PowerPoint.
                        XElement body = sp.Element(p + "txBody");
                        if (body == null)
                            continue;
                        XElement offset = sp.Descendants(a + "off").FirstOrDefault();
                        XAttribute fontSize = body.Descendants(a + "rPr").Select(e => e.Attribute("sz")).FirstOrDefault(e => e != null);
                        Shape shape = slide.Shapes.AddLabel(MsoTextOrientation.msoTextOrientationHorizontal,
                            offset == null ? 36 : (float)offset.Attribute("x") / 12700,
                            offset == null ? 36 + 48 * slide.Shapes.Count : (float)offset.Attribute("y") / 12700, 0, 0);
                        shape.TextFrame.TextRange.Text = string.Join("\n", body.Elements(a + "p").Select(e => string.Concat(e.Descendants(a + "t").Select(t => t.Value))));
                        shape.TextFrame.TextRange.Font.Size = fontSize == null ? 18 : (float)fontSize / 100;
                    }
                    presentation.Slides.Add(slide);
                }
            }
            return presentation;
        }

        private static XElement Load(ZipArchive zip, string name)
        {
            using (Stream stream = zip.GetEntry(name).Open())
                return XDocument.Load(stream).Root;
        }
    }

    public class Presentation
    {
        public Presentation(string name)
        {
            Name = name;
            PageSetup = new PageSetup();
            PrintOptions = new PrintOptions();
            Slides = new Slides();
        }
        public string Name { get; private set; }
        public PageSetup PageSetup { get; private set; }
        public PrintOptions PrintOptions { get; private set; }
        public Slides Slides { get; private set; }

        /// <summary>
        /// Prints every slide as one PostScript page of the slide's size to the default printer.
        /// </summary>
        public void PrintOut()
        {
            CultureInfo invariant = CultureInfo.InvariantCulture;
            StringBuilder ps = new StringBuilder("%!PS-Adobe-3.0\n");
            foreach (Slide slide in Slides)
            {
                // PrintOptions, Font.Name and shape sizes are ignored, and only text is drawn.
                // PowerPoint prints the full slide to its active printer, not always to the
                // default printer.
                ps.AppendFormat(invariant, "<< /PageSize [{0} {1}] >> setpagedevice\n", PageSetup.SlideWidth, PageSetup.SlideHeight);
                foreach (Shape shape in slide.Shapes)
                {
                    TextRange text = shape.TextFrame.TextRange;
                    string[] lines = (text.Text ?? "").Split('\n');
                    for (int i = 0; i < lines.Length; i++)
                    {
                        string shown = string.Concat(lines[i].Select(c => c < ' ' || c > '~' ? "?" : "()\\".IndexOf(c) >= 0 ? "\\" + c : c.ToString()));
                        ps.AppendFormat(invariant, "/Helvetica findfont {0} scalefont setfont {1} {2} moveto ({3}) show\n",
                            text.Font.Size, shape.Left, PageSetup.SlideHeight - shape.Top - text.Font.Size * 1.2f * (i + 1), shown);
                    }
                }
                ps.Append("showpage\n");
            }
            string job = Path.GetTempFileName();
            File.WriteAllText(job, ps.ToString());
            Spooler.Print(Spooler.DefaultPrinter, Path.GetFileNameWithoutExtension(Name), job);
        }

        /// <summary>
        /// This does nothing here, whereas PowerPoint closes the presentation.
        /// </summary>
        public void Close() { }
    }

    public class PageSetup
    {
        public MsoOrientation SlideOrientation { get; set; }
        public float SlideWidth { get; set; }
        public float SlideHeight { get; set; }
    }

    public class PrintOptions
    {
        public MsoTriState PrintInBackground { get; set; }
    }

    /// <summary>
    /// PowerPoint's collections start at 1.
    /// </summary>
    public class Slides : List<Slide>
    {
        public new Slide this[int index]
        {
            get { return base[index - 1]; }
        }
    }

    public class Slide
    {
        public Slide()
        {
            Shapes = new Shapes();
        }
        public Shapes Shapes { get; private set; }
    }

    /// <summary>
    /// This keeps List's zero-based indexer, whereas PowerPoint's Shapes, like Slides above, counts
    /// from 1.
    /// </summary>
    public class Shapes : List<Shape>
    {
        /// <summary>
        /// Orientation, Width and Height are ignored here, whereas PowerPoint sizes the label by
        /// them.
        /// </summary>
        public Shape AddLabel(MsoTextOrientation Orientation, float Left, float Top, float Width, float Height)
        {
            Shape shape = new Shape { Left = Left, Top = Top };
            Add(shape);
            return shape;
        }
    }

    public class Shape
    {
        public Shape()
        {
            TextFrame = new TextFrame();
        }
        public float Left { get; set; }
        public float Top { get; set; }
        public TextFrame TextFrame { get; private set; }
    }

    public class TextFrame
    {
        public TextFrame()
        {
            TextRange = new TextRange();
        }
        public TextRange TextRange { get; private set; }
    }

    public class TextRange
    {
        public TextRange()
        {
            Font = new Font { Size = 18 };
        }
        public string Text { get; set; }
        public Font Font { get; private set; }
    }

    public class Font
    {
        public string Name { get; set; }
        public float Size { get; set; }
    }
}
