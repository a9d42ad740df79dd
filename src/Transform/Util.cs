/*
 * Shared helpers for the converters. They cover WMI calls that read and switch the Windows default
 * printer, path helpers for output names, process killing, and logging to the console and a file.
 * handleOption parses and validates the command line and sets the static logFile that every later
 * log call writes to. It ends the process with Environment.Exit for help, parse errors or a
 * missing source.
 */
using System;
using CommandLine;
using CommandLine.Text;
using System.IO;
using System.Management;
using System.Diagnostics;


namespace Transform
{
    public class Util
    {
        static public void setDefaultPrinter(string printerName)
        {
            ManagementObjectSearcher query = new ManagementObjectSearcher("Select * From Win32_Printer");
            // Makes the first printer whose name matches exactly the default; with no match
            // nothing changes.
            foreach (ManagementObject mo in query.Get())
            {
                if (mo["Name"].ToString() == printerName)
                {
                    mo.InvokeMethod("SetDefaultPrinter", null);
                    break;
                }
            }
        }
        static public string getDefaultPrinter()
        {
            string printerName = "";
            ManagementObjectSearcher query = new ManagementObjectSearcher("Select * From Win32_Printer Where Default = True");
            // Returns the name of the last printer reported as default, or an empty string when
            // none is.
            foreach (ManagementObject mo in query.Get())
            {
                printerName = mo["Name"].ToString();
            }
            return printerName;
        }
        static public string getSourceFileDir(string fileName)
        {
            int end = fileName.LastIndexOf(Path.DirectorySeparatorChar);
            return fileName.Substring(0, end);
        }
        static public string getOutputFileName(string fileName, CommandLineOptions opt)
        {          
            string extension;
            // Both branches pick .pdf, so the result is the input's folder and base name with a
            // .pdf extension: C:\in\a.pptx gives C:\in\a.pdf.
            if (opt.format.ToLower().IndexOf("pdf") != -1 || opt.format =="")
            {
                extension = ".pdf";
            }
            else
            {
                extension = ".pdf";
            }
            return Path.GetDirectoryName(fileName)+Path.DirectorySeparatorChar + Path.GetFileNameWithoutExtension(fileName) + extension;
        }

        public static String logFile = "";

        /// <summary>
        /// A process that can't be killed is skipped, and the ones after it are still killed.
        /// </summary>
        public static void KillAllProcesses(string name)
        {
            foreach (Process p in Process.GetProcessesByName(name))
            {
                try
                {
                    p.Kill();
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// Each call writes to the console and, when logFile is set, opens that file in append mode
        /// and closes it again. A write failure is reported on the console only.
        /// </summary>
        static public void log(string str)
        {          
            Console.WriteLine(str);
            if (Util.logFile != "")
            {
                
                try
                {
                    StreamWriter sw = new StreamWriter(Util.logFile, true);
                    sw.WriteLine(str);
                    sw.Close();
                }
                catch
                {
                    Console.WriteLine("無法寫入記錄檔，請檢查路徑或是否有程式已開啟該檔");

                }
            }
        }

        static public string CleanInput(string strIn)
        {
            // Replace invalid characters with empty strings.
            return System.Text.RegularExpressions.Regex.Replace(strIn, @"[^\w\:.@\-\\()\-_ {}\[\]$#@!~%]", "");
        }

        static public CommandLineOptions handleOption(string[] args,
            String headingInfo, String formatExtension, String toolName) {

            CommandLineOptions inputOptions = new CommandLineOptions();
            CommandLineParser parser = new CommandLineParser(new CommandLineParserSettings(Console.Error));

            inputOptions.headingInfo = headingInfo;
            inputOptions.formatExtension = formatExtension;
            inputOptions.toolName = toolName;

            // A parse failure prints the usage, unless the library already printed help, and exits
            // with code 1. Help alone exits with code 0.
            if (!parser.ParseArguments(args, inputOptions))
            {
                if(!inputOptions.showHelp)
                {
                    Console.Write(inputOptions.GetUsage());
                }
                Environment.Exit(1);
            }
    
            if (inputOptions.showHelp)
            {
                Environment.Exit(0);
            }


            // Raises any timeout below 15 seconds to 15.
            if (inputOptions.timeout < 15)
            {
                inputOptions.timeout = 15;
                Console.Write("逾時秒數不得低於15，使用預設值15");
            }
            logFile= inputOptions.logFile;
            if (logFile != "")
            {
                //先測試是否允許寫入
                try
                {
                    // Checks that the log file can be written. File.Create also empties an
                    // existing file, so each run starts a fresh log. On failure, logging falls
                    // back to the console only.
                    File.Create(logFile).Close();

                }
                catch
                {
                    Console.Write("無法寫入記錄檔" + logFile);
                    logFile=inputOptions.logFile ="";
                }
            }

            if (inputOptions.Items.Count < 1)
            {
                log("未指定來源檔案");
                Console.Write(inputOptions.GetUsage());
                Environment.Exit(0);
            }
            else
            {
               // The first value decides the source, and a directory path goes through the source
               // setter, which switches on directory mode. If the value names neither a file nor a
               // directory, source stays empty and the program exits.
               if (File.Exists(inputOptions.Items[0]))
                {
                    inputOptions.source = new FileInfo(inputOptions.Items[0]).FullName;
                }
               if (Directory.Exists(inputOptions.Items[0]))
               {
                   inputOptions.source = new DirectoryInfo(inputOptions.Items[0]).FullName;
               }

                if (inputOptions.source == "")
                {
                    log("指定來源檔案或目錄不存在");
                    Console.Write(inputOptions.GetUsage());
                    Environment.Exit(0);
                }
                // Output is assigned only after source, because its setter depends on isDirectory.
                if (inputOptions.Items.Count > 1)
                    inputOptions.output = inputOptions.Items[1];
                else
                    inputOptions.output = "";

            }
            return inputOptions;
        }
    }

}
