/*
 * Runs pptx2pdf on folders. A tree under in must come out as the same tree under out, with
 * progress and printer lines in the log. A folder with no decks must end at once, and files sent
 * to a printer that nothing takes must each be given up after the timeout. The last two tests also
 * read the default printer back as Office.
 */
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace pptx2pdf.Tests
{
    public class FolderTests : Run
    {
        [Fact]
        public void AFolderTreeIsConvertedIntoTheSameTreeUnderOut()
        {
            Deck("in/a.pptx", "Alpha");
            Deck("in/sub/b.pptx", "Beta");
            Pptx2pdf("-v", "-l", "run.log", "in", "out");
            Assert.Contains("Alpha", Pdf(Path.Combine(Dir, "out/a.pdf")).Item2);
            Assert.Contains("Beta", Pdf(Path.Combine(Dir, "out/sub/b.pdf")).Item2);
            // The source tree must still hold only its two decks, with no output or temporary file
            // written into it.
            Assert.Equal(2, Directory.GetFiles(Path.Combine(Dir, "in"), "*", SearchOption.AllDirectories).Length);
            string log = File.ReadAllText(Path.Combine(Dir, "run.log"));
            foreach (string line in new[] { "將預設印表機由【Office】改為【PDFCreator】", "轉置完成，進度： 1/2", "準備下一個檔案", "轉置完成，進度： 2/2", "已刪除暫存檔案", "還原預設印表機：Office" })
                Assert.Contains(line, log);
        }

        [Fact]
        public void AFolderWithoutPresentationsEndsAtOnce()
        {
            Directory.CreateDirectory(Path.Combine(Dir, "empty"));
            var run = Pptx2pdf("-v", "empty");
            Assert.Equal(0, run.Item1);
            Assert.Contains("無檔案", run.Item2);
            Assert.Equal("Office", DefaultPrinter());
        }

        [Fact]
        public void AStuckFileIsGivenUpAfterTheTimeoutAndTheNextOneTried()
        {
            // Fax is listed as a printer, but no program takes its jobs, so nothing ever converts
            // them and each file must time out.
            using (RegistryKey devices = Registry.CurrentUser.CreateSubKey(Devices))
                devices.SetValue("Fax", "winspool,Ne02:");
            string a = Deck("in/a.pptx", "Alpha");
            string b = Deck("in/sub/b.pptx", "Beta");
            var run = Pptx2pdf("-v", "-p", "Fax", "-t", "15", "in");
            // totalIdleTime is 15000, which is 15 seconds in milliseconds. The order a fails, b
            // starts, then b fails shows that the run moves on after a stuck file.
            Assert.Matches("totalIdleTime【15000】\n檔案【" + a + "】轉置失敗(.|\n)*開始轉置：" + b + "(.|\n)*檔案【" + b + "】轉置失敗", run.Item2);
            Assert.Equal(2, Directory.GetFiles(Path.Combine(Dir, "in"), "*", SearchOption.AllDirectories).Length);
            Assert.Equal("Office", DefaultPrinter());
        }
    }
}
