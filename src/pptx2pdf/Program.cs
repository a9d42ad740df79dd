/*
 * Entry point for the PowerPoint converter. It parses the options, starts the manager and polls
 * Finalized every 250 ms, because conversion continues on timer and worker threads after
 * performTransform returns.
 */
using System;
using Transform;

namespace pptx2pdf
{
    class Program
    {
        static void Main(string[] args)
        {
            CommandLineOptions opt = Util.handleOption(args,
                  @"  pptx2pdf -將PPTX格式文件轉置為PDF或PDF/A格式文件,版本:1.0.0.1", "ppt", "pptx2pdf");
            // These replace the values given to handleOption for the usage text, so directories
            // are searched for *.pptx* files.
            opt.headingInfo = @"  pptx2pdf - 將PPTX格式檔案轉置為PDF格式檔案,版本:1.0.0.1";
            opt.formatExtension = "pptx";
            opt.toolName = "pptx2pdf";

            if (opt.verbose)
            {
                Console.WriteLine("記錄檔：" + opt.logFile);
            }

            TransformManager manager = new TransformManager(opt, new PPTTransformer());
            manager.performTransform();

            while (!manager.Finalized)
            {
                System.Threading.Thread.Sleep(250);
            }
        }
    }
}
