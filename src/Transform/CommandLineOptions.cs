/*
 * Holds the parsed command-line settings for one conversion run. The CommandLine library fills the
 * flagged options, and the one or two positional values land in Items. Util.handleOption then
 * copies those values into source and output. The source setter marks directory input and the
 * output setter reads that mark, so source must be assigned before output. GetUsage builds the
 * help text and also records that help was requested.
 */
using System;
using System.Collections.Generic;

using CommandLine;
using CommandLine.Text;
using System.IO;

namespace Transform
{
    public class CommandLineOptions
    {
        [Option("v", "verbose", HelpText = "轉置過程顯示於命令列視窗")]
        public bool verbose;

        /// <summary>
        /// Positional arguments: the first is the source file or directory, and the optional second
        /// is the output path. At most two are accepted.
        /// </summary>
        [ValueList(typeof(List<string>), MaximumElements = 2)]
        public IList<string> Items;

        //組態設定：來源與目的
        public string source{ get{return _source;}
            //當來源是目錄時會自動設定isDirectory = true; 
            set{
                // This only ever sets isDirectory to true, never back to false, so assigning a
                // file path after a directory path keeps directory mode.
                if (Directory.Exists(value))
                {
                    _source = value;
                    isDirectory = true;
                }
                else
                {
                    _source = value;
                }
            }
        }
        public string output { get{ return _output;} 
            //當來源是目錄時，如果未指定目錄則使用原始目錄
            set {                
                // For a directory source, an empty value is replaced by the source directory, so
                // converted files are written into the source tree. A non-empty value is created
                // as a directory, and a failure to create it is ignored here. For a single file
                // the value is stored unchanged and completed later by TransformManager.
                if (isDirectory) {
                    if (value == "")
                        _output = source;
                    else {
                        try
                        {
                            Directory.CreateDirectory(value);//確認其存在
                        }
                        catch { };
                        _output = value;
                    }
                    
                } else {
                    _output = value;
                }
            }
        
        }
        public string format {
            get
            {
                return _format;
            }
            set
            {
                _format = value;
            }
        }

        public bool showHelp = false;

        public bool isDirectory = false;

        [Option("p", "printer", HelpText = "PDFCreator 印表機名稱")]
        public String pdfCreatorPrinterName = "PDFCreator";

        [Option("l", "log", HelpText = "記錄檔路徑")]
        public String logFile = "";

        [Option("t", "timeout", HelpText = "逾時(單位：秒，default：15秒)")]
        public int timeout = 20;
        /// <summary>
        /// Bound to -f and read through the format property. The values recognised elsewhere are
        /// pdf, pdfa, jpg and tif, in any case. Anything else, including empty, is treated as PDF.
        /// </summary>
        [Option("f", "format", HelpText = "指定PDF格式,PDF/PDFA")]
        public String _format = "";

        [HelpOption("h", "help", HelpText = "顯示說明")]
        public string GetUsage()
        {
            // Marks help as requested so that handleOption exits with code 0 instead of printing
            // the usage a second time.
            showHelp = true;
            HelpText help = new HelpText(headingInfo)
            {
                AdditionalNewLineAfterOption = true,
               
            };

            help.AddPreOptionsLine(" ");
            help.AddPreOptionsLine(string.Format("  使用方式: {0} -l C:\\{0}.log -t 120 C:\\{1}file.{1} C:\\pdffile.pdf", toolName,formatExtension));
             help.AddPreOptionsLine(string.Format("            {0} -lC:\\{0}.log -t120 C:\\{1}file.{1}", toolName, formatExtension));
            help.AddPreOptionsLine(string.Format("            {0} -l C:\\{0}.log -v -f pdf -t 120 C:\\{1}file.{1}", toolName, formatExtension));
            help.AddPreOptionsLine(string.Format("            {0} -l C:\\{0}.log -v -f pdfa -t 120 C:\\{1}file.{1}", toolName, formatExtension));
            help.AddOptions(this);
            return help;
        }

        public string headingInfo = "";
        public string toolName = "";
        public string formatExtension = "";
        
        private string _source="";
        private string _output="";
    }
  
}
