/*
 * Checks pptx2pdf's command line through the Run base. Each test calls Pptx2pdf and asserts on the
 * exit code in Item1, the console text in Item2, and files under Dir. Help must print the usage
 * block once and exit 0, and a parse failure must print it once and exit 1. A missing source, a
 * timeout under 15 and a log that cannot be written must each print their own message.
 */
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace pptx2pdf.Tests
{
    public class CommandLineTests : Run
    {
        [Fact]
        public void HelpShowsTheUsageOnceAndExitsZero()
        {
            var run = Pptx2pdf("-h");
            Assert.Equal(0, run.Item1);
            Assert.Single(Regex.Matches(run.Item2, "版本:1.0.0.1"));
            // The optional space lets both "-l C:\pptx2pdf.log" and "-lC:\pptx2pdf.log" count, and
            // the usage must hold four such lines in all.
            Assert.Equal(4, Regex.Matches(run.Item2, @"pptx2pdf -l ?C:\\pptx2pdf.log").Count);
            foreach (string option in new[] { "-v, --verbose", "-p, --printer", "-l, --log", "-t, --timeout", "-f, --format", "-h, --help", "記錄檔路徑", "顯示說明" })
                Assert.Contains(option, run.Item2);
        }

        /// <summary>
        /// The cases are an unknown switch, a non-numeric timeout, a timeout with no value, a bool
        /// switch given a value, and three plain values, which are expected to be refused as too
        /// many.
        /// </summary>
        [Theory]
        [InlineData("-x")]
        [InlineData("-t", "abc")]
        [InlineData("-t")]
        [InlineData("-v=yes")]
        [InlineData("a.pptx", "b.pdf", "c")]
        public void AParseFailureShowsTheUsageOnceAndExitsOne(params string[] args)
        {
            var run = Pptx2pdf(args);
            Assert.Equal(1, run.Item1);
            Assert.Single(Regex.Matches(run.Item2, "版本:1.0.0.1"));
        }

        [Fact]
        public void AMissingSourceIsReportedWithTheUsage()
        {
            // (.|\n)* spans lines, so each message must come before the usage text, not after it.
            Assert.Matches("未指定來源檔案(.|\n)*使用方式", Pptx2pdf().Item2);
            Assert.Matches("指定來源檔案或目錄不存在(.|\n)*使用方式", Pptx2pdf("none.pptx").Item2);
        }

        [Fact]
        public void ATimeoutUnder15IsRaisedAndTheLogStartsEmpty()
        {
            Deck("deck.pptx", "Only slide");
            // The log is filled in advance so the test can prove that a run overwrites it rather
            // than appending.
            File.WriteAllText(Path.Combine(Dir, "run.log"), "an earlier run");
            // This covers a value glued to a short switch (-t5) and a long switch with =
            // (--log=run.log), both in one call.
            Assert.Contains("逾時秒數不得低於15，使用預設值15", Pptx2pdf("-t5", "--log=run.log", "deck.pptx").Item2);
            string log = File.ReadAllText(Path.Combine(Dir, "run.log"));
            Assert.DoesNotContain("an earlier run", log);
            Assert.Contains("開始轉置：" + Path.Combine(Dir, "deck.pptx"), log);
            Assert.Contains("所有轉置工作完成", log);
        }

        [Fact]
        public void ALogThatCannotBeWrittenLeavesTheRunOnTheConsole()
        {
            Deck("deck.pptx", "Only slide");
            // The folder "missing" does not exist, so the log cannot be opened, yet the run must
            // still finish on the console and write deck.pdf.
            var run = Pptx2pdf("-l", "missing/run.log", "deck.pptx");
            Assert.Contains("無法寫入記錄檔missing/run.log", run.Item2);
            Assert.Contains("所有轉置工作完成", run.Item2);
            Assert.True(File.Exists(Path.Combine(Dir, "deck.pdf")));
        }
    }
}
