/*
 * Base class for the end-to-end tests. xUnit builds one instance per test, so each test gets its
 * own Dir, created in the constructor and deleted in Dispose. The PDFCreator setup runs only once
 * per test process, but the default printer is reset before every test. Mono, Deck and Pdf run the
 * programs, build input decks and read the output. Parallel runs are turned off because the tests
 * share the registry and the static setup flag.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace pptx2pdf.Tests
{
    /// <summary>
    /// Runs the built programs under Mono as a user would, in a fresh folder, with PDFCreator's
    /// setup stand-in run once and a printer "Office" as the default before each run. The printers
    /// live in this user's Mono registry, which the programs share with the tests.
    /// </summary>
    public abstract class Run : IDisposable
    {
        protected static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// The "N" format gives 32 hex digits with no hyphens, so every test instance gets a unique
        /// folder.
        /// </summary>
        protected readonly string Dir = Path.Combine(Path.GetTempPath(), "pptx2pdf-" + Guid.NewGuid().ToString("N"));
        protected const string Devices = @"Software\Microsoft\Windows NT\CurrentVersion\Devices";
        private static bool setupRun;

        protected Run()
        {
            Directory.CreateDirectory(Dir);
            // A failing Assert throws before setupRun is set, so the next test tries the setup
            // again.
            if (!setupRun)
                Assert.Equal(0, Mono(Bin, "PDFCreator-1_2_2_setup.exe").Item1);
            setupRun = true;
            using (RegistryKey devices = Registry.CurrentUser.CreateSubKey(Devices))
                devices.SetValue("Office", "winspool,Ne01:");
            // The Device value has the form name,driver,port. DefaultPrinter reads its first
            // field.
            using (RegistryKey windows = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows NT\CurrentVersion\Windows"))
                windows.SetValue("Device", "Office,winspool,Ne01:");
        }

        public void Dispose()
        {
            Directory.Delete(Dir, true);
        }

        protected static string DefaultPrinter()
        {
            using (RegistryKey windows = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows NT\CurrentVersion\Windows"))
                return windows.GetValue("Device").ToString().Split(',')[0];
        }

        /// <summary>
        /// Runs pptx2pdf.exe in Dir; returns its exit code and all it printed.
        /// </summary>
        protected Tuple<int, string> Pptx2pdf(params string[] args)
        {
            // The path is absolute because the working directory is Dir, not Bin.
            return Mono(Dir, Path.Combine(Bin, "pptx2pdf.exe"), args);
        }

        protected static Tuple<int, string> Mono(string workDir, string program, params string[] args)
        {
            // Each argument is wrapped in double quotes so that spaces stay inside one argument.
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + program + "\" " + string.Join(" ", args.Select(a => "\"" + a + "\"")))
            {
                WorkingDirectory = workDir,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                StandardOutputEncoding = Encoding.UTF8,
                StandardErrorEncoding = Encoding.UTF8,
            };
            // Fixes the locale so the program writes UTF-8, which matches the decoding set above.
            start.EnvironmentVariables["LC_ALL"] = "C.UTF-8";
            using (Process process = Process.Start(start))
            {
                // With stdin closed, any read by the program gets end of input instead of waiting.
                process.StandardInput.Close();
                // Stderr is read in the background while stdout is read here, so neither pipe can
                // fill up and block the child process.
                var error = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd();
                Assert.True(process.WaitForExit(90000), "the program did not end by itself");
                // Stdout comes first, then stderr, so the order in which they were written is not
                // kept.
                return Tuple.Create(process.ExitCode, output + error.Result);
            }
        }

        /// <summary>
        /// Writes a .pptx of 720 x 540 points with one text shape a slide.
        /// </summary>
        protected string Deck(string name, params string[] slides)
        {
            const string p = "http://schemas.openxmlformats.org/presentationml/2006/main";
            string path = Path.Combine(Dir, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (ZipArchive zip = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                // 9144000 by 6858000 EMU, at 12700 EMU per point, is 720 by 540 points. For three
                // slides, the ids are 256 to 258 and the relationships are rId0 to rId2. Slide
                // text goes into the XML unescaped, so it must already be valid XML text.
                Entry(zip, "ppt/presentation.xml", "<p:presentation xmlns:p='" + p + "' xmlns:r='http://schemas.openxmlformats.org/officeDocument/2006/relationships'><p:sldIdLst>"
                    + string.Concat(slides.Select((s, i) => "<p:sldId id='" + (256 + i) + "' r:id='rId" + i + "'/>")) + "</p:sldIdLst><p:sldSz cx='9144000' cy='6858000'/></p:presentation>");
                Entry(zip, "ppt/_rels/presentation.xml.rels", "<Relationships xmlns='http://schemas.openxmlformats.org/package/2006/relationships'>"
                    + string.Concat(slides.Select((s, i) => "<Relationship Id='rId" + i + "' Target='slides/slide" + i + ".xml'/>")) + "</Relationships>");
                // Each file name, slide{i}.xml, matches the Target written in the relationships.
                for (int i = 0; i < slides.Length; i++)
                    Entry(zip, "ppt/slides/slide" + i + ".xml", "<p:sld xmlns:p='" + p + "' xmlns:a='http://schemas.openxmlformats.org/drawingml/2006/main'><p:cSld><p:spTree><p:sp><p:txBody><a:p><a:r><a:t>"
                        + slides[i] + "</a:t></a:r></a:p></p:txBody></p:sp></p:spTree></p:cSld></p:sld>");
            }
            return path;
        }

        private static void Entry(ZipArchive zip, string name, string xml)
        {
            // Disposing the writer flushes the text and closes the entry's stream before the next
            // entry is created.
            using (StreamWriter writer = new StreamWriter(zip.CreateEntry(name).Open()))
                writer.Write(xml);
        }

        /// <summary>
        /// The PDF's page count and its text, as Ghostscript reads it.
        /// </summary>
        protected static Tuple<int, string> Pdf(string path)
        {
            // The txtwrite device sends the extracted text to stdout, which is read here.
            Process gs = Process.Start(new ProcessStartInfo("gs", "-q -dSAFER -dBATCH -dNOPAUSE -sDEVICE=txtwrite -sOutputFile=- \"" + path + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            string text = gs.StandardOutput.ReadToEnd();
            gs.WaitForExit();
            // The page count comes from the raw PDF bytes: the lookahead skips "/Type /Pages" so
            // the page-tree node is not counted as a page.
            return Tuple.Create(Regex.Matches(File.ReadAllText(path), @"/Type\s*/Page(?!s)").Count, text);
        }
    }
}
