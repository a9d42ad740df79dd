/*
 * Converts generated decks end to end and checks the result. It looks at the page count and text
 * read through Pdf, the page boxes in the raw PDF, the default printer being back to Office, and
 * that no extra file is left beside the source. A second test checks that -f pdfa yields a PDF/A
 * file under an explicit target name.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace pptx2pdf.Tests
{
    public class ConversionTests : Run
    {
        [Fact]
        public void EachSlideBecomesAPageOfThePdfBesideTheSource()
        {
            Deck("deck.pptx", "First slide", "Second slide");
            var run = Pptx2pdf("deck.pptx");
            Assert.Equal(0, run.Item1);
            Assert.Contains("所有轉置工作完成", run.Item2);
            string pdf = Path.Combine(Dir, "deck.pdf");
            var read = Pdf(pdf);
            Assert.Equal(2, read.Item1);
            Assert.Matches(@"First slide\s+\?PPXT\?\?\s+Second slide\s+\?PPXT\?\?", read.Item2);
            // Each of the two pages must carry one MediaBox of 720 by 540 points.
            Assert.Equal(2, Regex.Matches(File.ReadAllText(pdf), @"/MediaBox \[0 0 720 540\]").Count);
            Assert.Equal("Office", DefaultPrinter());
            // Only the source and the PDF may remain, so temporary job files must be gone.
            Assert.Equal(new[] { "deck.pdf", "deck.pptx" }, Directory.GetFiles(Dir).Select(Path.GetFileName).OrderBy(n => n));
        }

        [Fact]
        public void PdfaFormatWritesAPdfaFileUnderTheGivenName()
        {
            Deck("deck.pptx", "First slide");
            Pptx2pdf("-f", "pdfa", "deck.pptx", "out.pdf");
            // pdfaid:part is the XMP property that marks a file as PDF/A.
            Assert.Contains("pdfaid:part", File.ReadAllText(Path.Combine(Dir, "out.pdf")));
        }
    }
}
