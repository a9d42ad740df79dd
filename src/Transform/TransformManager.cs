/*
 * Converts one file or a whole directory tree through the system printer. It swaps the Windows
 * default printer to the configured PDF printer, hands each file to a Transformer on its own
 * thread, and restores the printer at the end. performTransform runs init, builds the file list
 * and starts the first file through executeThread. Each later file is started either by the
 * creator's ready event or by the one-second timer once a file has stayed idle past the timeout.
 * _currentFileIndex, Done and totalIdleTime are shared by those callbacks. After Done is set, the
 * next tick calls finalize, which sets Finalized for the caller to poll.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Creator;
using System.Timers;
using System.Threading;

namespace Transform
{
    public class TransformManager
    {
        private clsCreator c;
        private CommandLineOptions _opt;
        /// <summary>
        /// Index into _allFiles of the file being converted. It only moves forward, by one for each
        /// finished or timed-out file.
        /// </summary>
        private int _currentFileIndex;
        /// <summary>
        /// Set after the last file finishes or times out; the next timer tick then runs finalize.
        /// </summary>
        private bool _done;
        public bool Done
        {
            get { return _done; }
            set { _done = value; }

        }
        private Transformer _transformer;

        private System.Timers.Timer timer;
        /// <summary>
        /// Index recorded when the timer was last started; idle time only grows while the current
        /// index still equals it.
        /// </summary>
        private int _timerStartIndex;
        private Thread t;

        private bool _finalized;
        public bool Finalized
        {
            get { return _finalized; }
            set { _finalized = value; }
        }

        /// <summary>
        /// Milliseconds counted by timer ticks since the current file started, compared against
        /// timeout × 1000.
        /// </summary>
        private int totalIdleTime;

        private string _defaultPrinterName="";

        private string[] _allFiles = new string[0];
        private string _tempSourceFile="";
        /// <summary>
        /// 處理檔案清單
        /// </summary>
        private List<string> fileDeleteErrorList=new List<string>();
        /// <summary>
        /// Kills any running process named PDFCreator and remembers the current default printer. It
        /// then makes the configured PDF printer the default, so everything printed until finalize
        /// goes to that printer. It also gives the transformer a back-reference to this manager.
        /// </summary>
        public TransformManager(CommandLineOptions opt, Transformer transformer)
        {
            //開始前先關閉PDFCreator
            Util.KillAllProcesses("PDFCreator");

            //儲存原來預設的印表機
            _defaultPrinterName = Util.getDefaultPrinter();
            _opt = opt;
            if (_opt.verbose)
            {
                Util.log("將預設印表機由【" + _defaultPrinterName + "】改為【" + opt.pdfCreatorPrinterName + "】");
            }
            //將預設印表機改為PDFCreator
            Util.setDefaultPrinter(opt.pdfCreatorPrinterName);
            transformer.transformManager = this;
            _transformer = transformer;
        }


        /// <summary>
        /// Restarts the idle count. It is called when a file starts and when the last file ends.
        /// </summary>
        public void resetTimeOut()
        {
            totalIdleTime = 0;
        }
        /// <summary>
        /// Transform 進行轉檔，根據CommandLineOption來
        /// </summary>
        public void performTransform()
        {
            //初始化 timer (為求在轉檔的cycle一段時間內沒有變化進行轉檔失敗處理
            init();

            //是否有指定檔案，如果沒有(程式用法)，則直接使用source建立陣列
            if (_allFiles.Length == 0)
            {
                //如果指定目錄：則進行目錄下所有、XX檔案的列舉
                if (_opt.isDirectory)
                {
                    // Fills _allFiles recursively; the list stays empty if the tree holds no
                    // matching files.
                    processDirectory(_opt.source);
                }
                else
                {
                    _allFiles = new string[] { _opt.source };
                }
            }

            Console.Write(_allFiles.Length.ToString());

            if (_allFiles.Length != 0)
            {
                executeThread();
            }
            else
            {
                if (_opt.verbose)
                    Util.log("無檔案");
                // With no files nothing is started, so finalize is called directly to restore the
                // printer and set Finalized.
                finalize();
            }
        }

        /// <summary>
        /// 檢查目錄
        /// </summary>
        private void executeThread()
        {
            //重設 timeout
            resetTimeOut();
            // Stops the ticks while the next file is being set up.
            timer.Enabled = false;

            //設定轉檔工具的來源檔案
            _transformer.sourceFile = _allFiles[_currentFileIndex];
            _transformer.option = _opt.format;

            if (_opt.isDirectory)
            {
                if (_opt.output == "")
                {
                    _transformer.outputFile = Util.getOutputFileName(_transformer.sourceFile,_opt);
                }
                else
                {
                    // Mirrors the file's folder below the source root under the output root.
                    // Example: with source C:\in, file C:\in\a\b.pptx and output D:\out, the part
                    // after the root is \a. The file therefore goes to a folder a under D:\out,
                    // which is created if it is absent.
                    string outputDir = _opt.output + Path.DirectorySeparatorChar + Util.getSourceFileDir(_transformer.sourceFile).Replace(_opt.source.TrimEnd(Path.DirectorySeparatorChar), "");

                    if (!Directory.Exists(outputDir))
                    {
                        Directory.CreateDirectory(outputDir);
                    }
                    _transformer.outputFile = Util.getOutputFileName(outputDir + Path.DirectorySeparatorChar + Path.GetFileName(_transformer.sourceFile), _opt);
                }
            }
            else
            {
                if (_opt.output == "")
                {
                    // For a single file, an empty output becomes the source path with a .pdf
                    // extension. A bare name such as x.pdf is then placed in the source file's
                    // folder. The result is written back into _opt.output.
                    _opt.output = Util.getOutputFileName(_transformer.sourceFile, _opt);
                }
                if (Path.GetDirectoryName(_opt.output) == "")
                {
                    _opt.output = Path.GetDirectoryName(_transformer.sourceFile)+Path.DirectorySeparatorChar+ _opt.output;
                }
                _transformer.outputFile = _opt.output;
            }

            do {

                // Builds a temp path beside the source, named by the current tick count. It keeps
                // the source extension, except that .eml becomes .htm. The loop repeats until the
                // name is unused, because the transformer copies the source to this path and
                // File.Copy fails on an existing file.
                _tempSourceFile = Path.GetDirectoryName(_transformer.sourceFile)+ Path.DirectorySeparatorChar + (System.DateTime.Now.Ticks.ToString()) + (Path.GetExtension(_transformer.sourceFile).ToLower() == ".eml" ? ".htm" : Path.GetExtension(_transformer.sourceFile));

            }
            while (File.Exists(_tempSourceFile));

            _transformer._tempSourceFile = _tempSourceFile;    
            c.SourceFile = _transformer.sourceFile;
            c.TargetFile = _transformer.outputFile; //目標檔為空，則使用PDFCreator的預設存檔路徑與檔名

            int formatNumber = 0;
            // Maps the -f value to the number passed to FormatWnum. With -f pdfa, ToUpper gives
            // PDFA and the number is 9; an empty or unknown value gives the PDF number 0.
            switch (_opt.format.ToUpper())
            {
                case "PDF":
                    formatNumber = (int)Transformer.Format.PDF;
                    break;
                case "PDFA":
                    formatNumber = (int)Transformer.Format.PDFA;
                    break;
                case "JPG":
                    formatNumber = (int)Transformer.Format.JPEG;
                    break;
                case "TIF":
                    formatNumber = 1;
                    break;
                default:
                    formatNumber = (int)Transformer.Format.PDF;
                    break;
            };
            c.FormatWnum = formatNumber;
            c.printFile();
            c.releasePrinter();
            // The conversion runs on a new thread, so this method returns at once. Its end is
            // detected through eReady or through the idle timer.
            t = new Thread(_transformer.printToPDF);
            t.Start();
            try
            {
                timer.Enabled = true;
            }
            catch { }
            if(_opt.verbose) Util.log("timer_Enabled " + System.DateTime.Now.ToString("mm:ss") +" _tempSourceFile "+ _tempSourceFile);
            // Recording the index here lets timer_Elapsed count idle time for this file.
            _timerStartIndex = _currentFileIndex;
        }

        /// <summary>
        /// 初始化轉檔工具
        /// </summary>
        private void init()
        {
            // Each run gets a fresh creator object with the ready and error handlers attached. Any
            // previous timer is closed and replaced by a one-second repeating timer.
            c = new clsCreator();
            c.eReady += _pdfCreator_eReady;
            c.eError += _pdfCreator_eError;
            Util.log("建立PDFCreator處理類別");
            //建立timer 物件檢查是否有轉檔遺失
            if (timer != null)
            {
                timer.Close();
                timer.Dispose();
            }

            timer = new System.Timers.Timer(1000);
            timer.AutoReset = true;
            timer.Elapsed += new System.Timers.ElapsedEventHandler(timer_Elapsed);
        }
      
        /// <summary>
        /// 轉置逾時處理
        /// </summary>
        private void timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if(_opt.verbose)
                Util.log("timer_Elapsed "+ System.DateTime.Now.ToString("mm:ss") +" _tempSourceFile "+ _tempSourceFile);
            // After the last file, the next tick closes the run instead of counting further.
            if (Done)
            {

                totalIdleTime += (int)timer.Interval;
                this.finalize();
                return;
            }
           
            if (_currentFileIndex == _timerStartIndex)
            {
                totalIdleTime += (int)timer.Interval;
                Util.log("totalIdleTime" + totalIdleTime.ToString());
            }
            // With the minimum timeout of 15 seconds, the fifteenth tick brings the count to 15000
            // and the file is abandoned. Its program is killed by process name, the worker thread
            // is aborted and the temp copy is removed. Then the next file starts, or Done is set
            // after the last one.
            if (totalIdleTime >= _opt.timeout * 1000)
            {
                Util.log("totalIdleTime【" + totalIdleTime.ToString() + "】");
                if (_transformer.exeName() != "")
                {
                    Util.KillAllProcesses(_transformer.exeName());           
                }
                t.Abort();
                Util.log("檔案【" + _allFiles[_currentFileIndex] + "】轉置失敗");
                deleteTempFile();
                if (_currentFileIndex < _allFiles.Length - 1)
                {
                    _currentFileIndex++;
                    executeThread();
                }
                else
                {
                    Done = true;
                    resetTimeOut();
                }
            }            
        }
        /// <summary>
        /// 轉檔程式完成工作
        /// </summary>
        private void finalize()
        {
            // Stops and disposes the timer before restoring the saved default printer. Finalized
            // is set only after the queued temp files have been retried, so a caller polling it
            // sees all cleanup done.
            timer.Enabled = false;
            timer.Close();
            timer.Dispose();

            //最後還原預設印表機
            Util.setDefaultPrinter(_defaultPrinterName);
            if (_opt.verbose)
            {
                Util.log("還原預設印表機：" + _defaultPrinterName);
            }
            Util.log(" ");
            Util.log("所有轉置工作完成");
            GC.Collect();
            GC.WaitForPendingFinalizers();
            this.fileDeleteError();
            _finalized = true;
        }

        /// <summary>
        /// 印表機完成工作事件
        /// </summary>
        private void _pdfCreator_eReady()
        {
            // Waits in 250 ms steps for the transformer's process to exit, if one is set, before
            // moving on.
            while (_transformer.p!=null && !_transformer.p.HasExited)
            {
                System.Threading.Thread.Sleep(250);
            }
            if (_opt.verbose)
            {
                Util.log("檔案【" + _allFiles[_currentFileIndex] + "】轉置完成，進度： " + (_currentFileIndex + 1) + "/" + _allFiles.Length);
                Util.log(" ");
            }
            // For jpg output, page images are also rendered from the output file.
            if (_opt.format.ToLower() == "jpg")
            {
                 _transformer.GenerateThumbnailImage();
            }
          
            deleteTempFile();
            // Starting the next file here chains the whole list through ready events. After the
            // last file only Done is set, and the timer's next tick finalizes.
            if (_currentFileIndex < _allFiles.Length - 1)
            {
                if (_opt.verbose)
                {
                    Util.log("準備下一個檔案");
                }
                _currentFileIndex++;
                executeThread();
            }
            else
            {
                Done = true;
                resetTimeOut();
            }
        }
        private void deleteTempFile()
        {
            // A failed delete is logged and queued for another attempt in finalize rather than
            // stopping the run.
            if (File.Exists(_tempSourceFile))
            {
                if (_opt.verbose)
                {
                    Util.log("準備刪除暫存檔案" + _tempSourceFile);
                }
                try
                {
                    if (File.Exists(_tempSourceFile))
                    {
                        File.Delete(_tempSourceFile);

                    if (_opt.verbose)
                    {
                        Util.log("已刪除暫存檔案" + _tempSourceFile);
                    }
                  }
                }
                catch (Exception e)
                {
                    Util.log(e.Message);
                    fileDeleteErrorList.Add(_tempSourceFile);
                }
            }
        }

        private void _pdfCreator_eError()
        {
            //PDFCreator 無錯誤事件轉出
            deleteTempFile();
        }
        /// <summary>
        /// 處理目錄
        /// </summary>
        /// <param name="srcDir"></param>
        private void processDirectory(string srcDir)
        {
            string[] fileNames = new string[0];

            // Collects the files in this folder whose names match *.ext* for the configured
            // extension, then recurses into each subfolder. A folder's files therefore come before
            // those of its subfolders.
            string[] temp = Directory.GetFiles(srcDir, "*." + _opt.formatExtension + "*");

            _allFiles = _allFiles.Concat(temp).ToArray();

            foreach (string d in Directory.GetDirectories(srcDir))
            {
                processDirectory(d);
            }
        }
        /// <summary>
        /// Tries each queued path once more; errors are only logged, and the list is not cleared.
        /// </summary>
        public void fileDeleteError()
        {
            if (fileDeleteErrorList.Count > 0)
            {
                for (int i = 0; i < fileDeleteErrorList.Count; i++)
                {
                    if (_opt.verbose)
                    {
                        Util.log("準備刪除暫存檔案" + fileDeleteErrorList[i]);
                    }
                    if(File.Exists(fileDeleteErrorList[i]))
                    {
                        try
                        {
                            if (File.Exists(fileDeleteErrorList[i]))
                            {
                                File.Delete(fileDeleteErrorList[i]);
                                if (_opt.verbose)
                                {
                                    Util.log("已刪除暫存檔案" + fileDeleteErrorList[i]);
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            Util.log(e.Message);
                        }
                    }
                }
                Util.log("結束暫存檔案刪除程序");
            }
        }
    }

}
