// Stand-in for PDFCreator 1.2.2's COM class PDFCreator.clsPDFCreator: only the members that
// src/Creator/clsCreator.cs calls. One PDFCreator runs a process, whichever object starts it. It
// owns the printer "PDFCreator"; a job printed to it waits while the printer is stopped, then is
// converted with Ghostscript (gs) under the autosave options, and eReady is raised (eError when
// Ghostscript fails).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Stubs;

namespace PDFCreator
{
    public delegate void clsPDFCreatorEventHandler();

    public class clsPDFCreator
    {
        private static readonly Queue<string[]> jobs = new Queue<string[]>();
        private static readonly Dictionary<string, object> options = new Dictionary<string, object>
        {
            { "AutosaveDirectory", Environment.GetFolderPath(Environment.SpecialFolder.Personal) },
            { "AutosaveFilename", "<Title>" },
            { "AutosaveFormat", 0 },
        };
        private static bool running;
        private static bool printerStop;
        private static event clsPDFCreatorEventHandler ready;
        private static event clsPDFCreatorEventHandler error;

        public event clsPDFCreatorEventHandler eReady
        {
            add { ready += value; }
            remove { ready -= value; }
        }

        public event clsPDFCreatorEventHandler eError
        {
            add { error += value; }
            remove { error -= value; }
        }

        /// <summary>
        /// Starts PDFCreator unless it runs; with /NoProcessingAtStartup its printer starts stopped.
        /// </summary>
        public bool cStart(string parameters)
        {
            lock (jobs)
            {
                if (running)
                    return false;
                running = true;
                printerStop = parameters.Contains("/NoProcessingAtStartup");
            }
            Spooler.Own("PDFCreator", (title, file) =>
            {
                lock (jobs)
                {
                    jobs.Enqueue(new[] { title, file });
                    Monitor.PulseAll(jobs);
                }
            });
            new Thread(Work) { IsBackground = true }.Start();
            return true;
        }

        public bool cPrinterStop
        {
            set
            {
                lock (jobs)
                {
                    printerStop = value;
                    Monitor.PulseAll(jobs);
                }
            }
        }

        public void set_cOption(string propertyName, object value)
        {
            lock (jobs)
                options[propertyName] = value;
        }

        private static void Work()
        {
            while (true)
            {
                string[] job;
                string target, device;
                lock (jobs)
                {
                    while (printerStop || jobs.Count == 0)
                        Monitor.Wait(jobs);
                    job = jobs.Dequeue();
                    target = Path.Combine(options["AutosaveDirectory"].ToString(),
                        options["AutosaveFilename"].ToString().Replace("<Title>", job[0]));
                    // Only formats 1, 2 and 9 are told apart here, and any other number gives a
                    // plain PDF. PDFCreator has further formats, such as PNG, BMP and PostScript.
                    switch (Convert.ToInt32(options["AutosaveFormat"]))
                    {
                        case 1:
                            device = "-sDEVICE=tiff24nc -sCompression=lzw -r150 -sOutputFile=\"" + target + ".tif\"";
                            break;
                        case 2:
                            device = "-sDEVICE=jpeg -r150 -sOutputFile=\"" + target + "%d.jpg\"";
                            break;
                        case 9:
                            device = "-dPDFA=2 -dPDFACompatibilityPolicy=1 -sColorConversionStrategy=RGB -sDEVICE=pdfwrite -sOutputFile=\"" + target + ".pdf\"";
                            break;
                        default:
                            device = "-sDEVICE=pdfwrite -sOutputFile=\"" + target + ".pdf\"";
                            break;
                    }
                }
                bool converted;
                try
                {
                    using (Process gs = Process.Start(new ProcessStartInfo("gs", "-q -dSAFER -dBATCH -dNOPAUSE " + device + " \"" + job[1] + "\"") { UseShellExecute = false }))
                    {
                        gs.WaitForExit();
                        converted = gs.ExitCode == 0;
                    }
                }
                catch (Exception)
                {
                    converted = false;
                }
                File.Delete(job[1]);
                clsPDFCreatorEventHandler handler = converted ? ready : error;
                if (handler != null)
                    handler();
            }
        }
    }
}
