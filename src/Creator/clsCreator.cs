/*
 * Wraps one PDFCreator COM object so that a caller can arm autosave for the next print job and
 * then let the printer take it. printFile starts PDFCreator with its printer held and turns
 * autosave on in the format FormatWnum; when TargetFile is set, it also sets the folder and the
 * name without extension. The caller then prints and calls releasePrinter, after which PDFCreator
 * converts the job. eReady and eError are forwarded to the COM object, so handlers attach there.
 */
using System.IO;
using PDFCreator;

namespace Creator
{
    /// <summary>
    /// 透過PDFCreator的COM類別轉置送至PDFCreator印表機的列印工作
    /// </summary>
    public class clsCreator
    {
        public string SourceFile = "";
        /// <summary>
        /// 目標檔為空，則使用PDFCreator的預設存檔路徑與檔名
        /// </summary>
        public string TargetFile = "";
        /// <summary>
        /// PDFCreator 輸出格式：PDF 0、PDFA 9、JPG 2、TIF 1
        /// </summary>
        public int FormatWnum = 0;

        private clsPDFCreator _PDFCreator = new clsPDFCreator();

        public event clsPDFCreatorEventHandler eReady
        {
            add { _PDFCreator.eReady += value; }
            remove { _PDFCreator.eReady -= value; }
        }

        public event clsPDFCreatorEventHandler eError
        {
            add { _PDFCreator.eError += value; }
            remove { _PDFCreator.eError -= value; }
        }

        /// <summary>
        /// 啟動PDFCreator(已執行則沿用，印表機先停止)，並設定下一個列印工作的自動存檔
        /// </summary>
        public void printFile()
        {
            _PDFCreator.cStart("/NoProcessingAtStartup");
            _PDFCreator.set_cOption("UseAutosave", 1);
            _PDFCreator.set_cOption("UseAutosaveDirectory", 1);
            _PDFCreator.set_cOption("AutosaveFormat", FormatWnum);
            if (TargetFile != "")
            {
                _PDFCreator.set_cOption("AutosaveDirectory", Path.GetDirectoryName(TargetFile));
                // The extension is dropped because the chosen format decides it; for example,
                // C:\out\deck.pdf gives the folder C:\out and the name deck.
                _PDFCreator.set_cOption("AutosaveFilename", Path.GetFileNameWithoutExtension(TargetFile));
            }
        }

        /// <summary>
        /// 釋放PDFCreator印表機，讓它接收列印工作
        /// </summary>
        public void releasePrinter()
        {
            _PDFCreator.cPrinterStop = false;
        }
    }
}
