/*
 * Converts a PowerPoint file by printing it, running printToPDF on the manager's worker thread. It
 * sets up a creator object for the requested format and copies the source to the temp path the
 * manager chose. It then opens that copy in PowerPoint and stamps a small label on every slide.
 * Finally it prints to the default printer, which the manager has switched to the PDF printer.
 * exeName supplies the process name the manager kills on timeout.
 */
using System;
using NetOffice.PowerPointApi;
using NetOffice.PowerPointApi.Enums;
using NetOffice.OfficeApi.Enums;
using LateBindingApi.Core;
using Transform;

namespace pptx2pdf
{
    public class PPTTransformer : Transformer
    {
        public PPTTransformer()
        {

        }
        private Creator.clsCreator c;

        public override void printToPDF()
        {

            c = new Creator.clsCreator();
            c.SourceFile = sourceFile;
            c.TargetFile = outputFile; //目標檔為空，則使用PDFCreator的預設存檔路徑與檔名
            int formatNumber = 0;

            // Same mapping as the manager: tif gives 1, and an unknown or empty value gives the
            // PDF number.
            switch(option.ToUpper())
            {
                case "PDF":
                    formatNumber = (int)Format.PDF;
                    break;
                case "PDFA":
                    formatNumber = (int)Format.PDFA;
                    break;
                case "JPG":
                    formatNumber = (int)Format.JPEG;
                    break;
                case "TIF":
                    formatNumber = 1;
                    break;
                default:
                    formatNumber = (int)Format.PDF;
                    break;
            };
            c.FormatWnum =formatNumber;
            c.printFile();
            c.releasePrinter();
            // The copy, not the source, is opened and changed, so the slide labels never reach the
            // original file. The manager deletes the copy afterwards.
            System.IO.File.Copy(sourceFile, _tempSourceFile);
            Util.log("=============================================");
            Util.log("開始轉置：" + sourceFile + " => " + outputFile);
            // load library
            LateBindingApi.Core.Factory.Initialize();

            NetOffice.PowerPointApi.Application pptApp = new NetOffice.PowerPointApi.Application();

            pptApp.DisplayAlerts = PpAlertLevel.ppAlertsNone;
            pptApp.Activate();

            // Opens the copy with alerts off, not read-only, and without a window.
            NetOffice.PowerPointApi.Presentation ppt = pptApp.Presentations.Open(_tempSourceFile, MsoTriState.msoFalse, MsoTriState.msoFalse, MsoTriState.msoFalse);

            ppt.PageSetup.SlideOrientation = MsoOrientation.msoOrientationHorizontal;
            ppt.PrintOptions.PrintInBackground = MsoTriState.msoFalse;

            // Slides are indexed from 1; a slide where adding the label fails is printed without
            // it.
            for (int i = 1; i <= ppt.Slides.Count; i++)
            {
                Slide s = ppt.Slides[i];
                try
                {
                    // Places a zero-size label at the left edge, 20 points above the bottom of the
                    // slide.
                    NetOffice.PowerPointApi.TextRange tr = s.Shapes.AddLabel(MsoTextOrientation.msoTextOrientationHorizontal,
                        0, ppt.PageSetup.SlideHeight - 20, 0, 0).TextFrame.TextRange;
                    tr.Text = "由PPXT轉置";
                    tr.Font.Name = "Comic Sans MS";
                    tr.Font.Size = 10;
                }
                catch {

                }
            }
            // The printout goes to the current default printer.
            ppt.PrintOut();

            ppt.Close();
            pptApp.Quit();
            pptApp.Dispose();
        }

        public override string exeName()
        {
            return "powerpnt";
        }
    }
}
