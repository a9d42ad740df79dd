/*
 * Base class for a file-type converter. The manager fills sourceFile, outputFile, option and
 * _tempSourceFile, runs printToPDF on a worker thread, and uses exeName to kill a converter that
 * times out. Both of those are empty defaults here, for subclasses to override. The thumbnail
 * methods render an output file into JPEG pages by running Ghostscript's console program.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;

namespace Transform
{
    public class Transformer
    {
        public Process p;
        public TransformManager transformManager;
        public string _tempSourceFile = "";
        public string sourceFile = "";
        public string outputFile = "";
        public string option = "";
        /// <summary>
        /// Numbers passed to the creator's FormatWnum.
        /// </summary>
        public enum Format
        {
            PDF = 0,
            JPEG = 2,
            PDFA = 9
        }

        public Transformer()
        {
            
        }
        public virtual void printToPDF()
        {
        
        }

        public virtual string exeName()
        {
            return "";
        }

        public IList<string> GenerateThumbnailImage()
        {
            return GenerateImage(outputFile, false, outputFile,
                "-dSAFER -dBATCH -dNOPAUSE -r300 -sDEVICE=jpeg -dGraphicsAlphaBits=4"
                );

        }

        //產生PDF檔縮圖
        public IList<string> GenerateThumbnailImage(string InputFile, bool deletePDF, string filename)
        {
            return GenerateImage(InputFile, deletePDF, filename,
                "-dSAFER -dBATCH -dNOPAUSE -r300 -sDEVICE=jpeg -dGraphicsAlphaBits=4"
                );
        }

        //產生JPG檔
        private IList<string> GenerateImage(string InputFile, bool deletePDF, string filename, string Arguments)
        {
            List<String> retVal = new List<string>();


            //刪除原來檔名之副檔名，再加上副檔名副檔名
            string outputFile = filename;
            // Builds the output pattern from the file name. For C:\o\a.pdf, the name without
            // extension is C:\o\a and the extension without its dot is pdf, giving
            // C:\o\apdf%d.jpg. Ghostscript replaces %d with the page number.
            string file = getFileNameNoExtension(outputFile) ;
            FileInfo fi = new FileInfo(outputFile);
            outputFile = file + fi.Extension.Replace(".", "");

            outputFile += "%d.jpg";

            ProcessJob(InputFile, false, outputFile, Arguments);
            return retVal;

        }

        private IList<string> ProcessJob(string InputFile, bool deletePDF, string filename, string Arguments)
        {
            string GsPath = @"C:\Program Files (x86)\gs\gs9.00\bin";
            IList<string> results = new List<string>();

            ProcessStartInfo startInfo = new ProcessStartInfo();

            startInfo.CreateNoWindow = true;

            startInfo.WindowStyle = ProcessWindowStyle.Hidden;
            startInfo.WorkingDirectory = GsPath;

            // Both paths are quoted so that spaces in them survive.
            startInfo.Arguments = Arguments + " -sOutputFile=\"" + filename + "\"  \"" + InputFile + "\"";
            startInfo.FileName = "gswin32c.exe";

            Process proc = new Process { StartInfo = startInfo };
            proc.Start();
            // Blocks the calling thread until Ghostscript exits or Int32.MaxValue milliseconds
            // pass.
            proc.WaitForExit(System.Int32.MaxValue);

            proc.Close();
            return results;
        }

        //刪除副檔名如TIF縮圖(1:GIF縮圖檔名)->TIF縮圖檔名
        public string getFileNameNoExtension(string fileName)
        {
            // Cuts at the last dot: a.b.pdf gives a.b.
            int end = fileName.LastIndexOf(@".");
            return fileName.Substring(0, end);
        }
    }
}
