/*
 * Runs during setup to make sure the bundled PDF printer software is present at the version this
 * tool expects. Install walks softwareList and, for each name, looks under the machine-wide
 * Uninstall registry key. A mismatched version is removed with that entry's own uninstall command,
 * then the setup program shipped beside this assembly is run. installSoftware starts a setup
 * program, waits for it, and turns failures into InstallException. searchProducts is the lookup
 * used to skip a setup when a product is already listed.
 */
using System;
using System.Diagnostics;
using System.ComponentModel;
using System.Configuration.Install;
using System.Reflection;
using System.IO;
using Microsoft.Win32;

namespace pptx2pdf
{
    [RunInstaller(true)]
    public class Installer1 : Installer
    {
        private System.ComponentModel.IContainer components;

        public Installer1()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each entry is handled by its matching case in Install and installSoftware; an entry
        /// matching no case is ignored in Install.
        /// </summary>
        static string[] softwareList = { "PDFCreator" };
        public override void Install(System.Collections.IDictionary stateSaver)
        {

            base.Install(stateSaver);
            for (int softwareIndex = 0; softwareIndex < softwareList.Length; softwareIndex++)
            {
                switch (softwareList[softwareIndex])
                {
                    case "DynaComware":
                        if (searchProducts("DynaDoc Free Reader", false))
                        {
                            continue;
                        }
                        installSoftware(softwareList[softwareIndex]);
                        break;
                    case "PDFCreator":
                        // Opened read-only; each subkey under Uninstall describes one installed
                        // program.
                        RegistryKey applicationRegistryKey = Registry.LocalMachine.OpenSubKey("SOFTWARE")
                            .OpenSubKey("Microsoft")
                            .OpenSubKey("Windows")
                            .OpenSubKey("CurrentVersion")
                            .OpenSubKey("Uninstall");

                        string[] productKeyList = applicationRegistryKey.GetSubKeyNames();
                        bool found = false;

                        string msg = "";
                        string applicationName = "PDFCreator";
                        for (int pkindex = 0; pkindex < productKeyList.Length; pkindex++)
                        {
                            var productRegistryKey = applicationRegistryKey.OpenSubKey(productKeyList[pkindex]);
                            // Only an exact DisplayName match counts; other entries are closed and
                            // skipped.
                            if (productRegistryKey.GetValue("DisplayName") != null && productRegistryKey.GetValue("DisplayName").ToString() == applicationName)
                            {
                                // A different version is removed first: its UninstallString is run
                                // and waited for, errors from that step are ignored, and then the
                                // bundled setup runs.
                                if (productRegistryKey.GetValue("DisplayVersion").ToString() != "1.2.2")
                                {
                                    try
                                    {
                                        string str = productRegistryKey.GetValue("UninstallString").ToString();
                                        Console.WriteLine(msg);
                                        Process p1 = new Process
                                        {
                                            StartInfo = { FileName = str, UseShellExecute = false }
                                        };
                                        p1.Start();

                                        // WaitForExit blocks until the uninstaller ends, so the
                                        // bundled setup starts only after it.
                                        p1.WaitForExit();
                                    }
                                    catch
                                    {
                                    }
                                    installSoftware(softwareList[softwareIndex]);
                                    productRegistryKey.Close();
                                    // Reopens the entry by the same subkey name after the
                                    // uninstall and setup, so the check below reads the key as it
                                    // now stands.
                                    productRegistryKey = applicationRegistryKey.OpenSubKey(productKeyList[pkindex]);
                                }
                                // found becomes true only when the entry shows 1.2.2 at this
                                // point; otherwise the setup below runs again.
                                if (productRegistryKey.GetValue("DisplayVersion").ToString() == "1.2.2")
                                {
                                    found = true;
                                }

                                // Setting the index past the end stops the scan after the first
                                // matching entry.
                                pkindex = productKeyList.Length;//不需要再用for迴圈繼續遍尋
                            }
                            productRegistryKey.Close();
                        }
                        applicationRegistryKey.Close();
                        // Runs the setup when no entry had the expected version, including when
                        // none was listed at all.
                        if (!found)
                        {
                            installSoftware(softwareList[softwareIndex]);
                        }
                        break;
                }
            }

        }
        private static void installSoftware(string softWare)
        {
            // Setup programs are looked up in the folder of the installing assembly.
            string fileUrl = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            switch (softWare)
            {
                case "DynaComware":
                    fileUrl += "\\DynaDoc Free Reader TW_20060524.exe";
                    break;
                case "PDFCreator":
                    fileUrl += "\\PDFCreator-1_2_2_setup.exe";
                    break;
            }
            Process p1 = new Process();
            p1.StartInfo.FileName = fileUrl;
            p1.StartInfo.UseShellExecute = false;
            p1.StartInfo.RedirectStandardInput = true;
            p1.StartInfo.RedirectStandardOutput = true;
            p1.StartInfo.RedirectStandardError = true;
            p1.StartInfo.CreateNoWindow = true;
            try
            {
                p1.Start();
                // Standard error is read asynchronously while waiting for the setup to exit.
                p1.BeginErrorReadLine();
                p1.WaitForExit();
                p1.Close();
                p1.Dispose();
            }
            catch (Exception exex)
            {
                // Throwing InstallException from Install makes the installer framework treat the
                // step as failed and roll back.
                throw new InstallException(exex.Message, exex);
            }

        }
        public override void Rollback(System.Collections.IDictionary savedState)
        {
            base.Rollback(savedState);
        }

        /// <summary>
        /// When searchType is true, this searches the machine-wide MSI product data under
        /// InstallProperties; when false, it searches the Uninstall list. A match is any
        /// DisplayName that starts with ApplicationName.
        /// </summary>
        private static bool searchProducts(string ApplicationName, bool searchType)
        {
            RegistryKey searchRegistry = null;
            string[] productKeyList;
            if (searchType)
                searchRegistry = Registry.LocalMachine.OpenSubKey("SOFTWARE").OpenSubKey("Microsoft").OpenSubKey("Windows").OpenSubKey("CurrentVersion").OpenSubKey("Installer").OpenSubKey("UserData").OpenSubKey("S-1-5-18").OpenSubKey("Products");
            else
                searchRegistry = Registry.LocalMachine.OpenSubKey("SOFTWARE").OpenSubKey("Microsoft").OpenSubKey("Windows").OpenSubKey("CurrentVersion").OpenSubKey("Uninstall");


            productKeyList = searchRegistry.GetSubKeyNames();
            bool found = false;
            for (int pkindex = 0; pkindex < productKeyList.Length; pkindex++)
            {
                // A subkey that cannot be opened, or that lacks InstallProperties, throws and is
                // skipped.
                try
                {
                    RegistryKey productRegistryKey = null;
                    if (searchType)
                        productRegistryKey = searchRegistry.OpenSubKey(productKeyList[pkindex]).OpenSubKey("InstallProperties");
                    else
                        productRegistryKey = searchRegistry.OpenSubKey(productKeyList[pkindex]);

                    if (productRegistryKey.GetValue("DisplayName") != null && productRegistryKey.GetValue("DisplayName").ToString().StartsWith(ApplicationName))
                    {
                        found = true;
                        pkindex = productKeyList.Length;//不需要再用for迴圈繼續遍尋
                    }
                }
                catch
                {

                }
            }
            return found;
        }
        protected override void Dispose(bool disposing)
        {
            // Disposes the designer container together with the installer when disposing
            // explicitly.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #region 元件設計工具產生的程式碼

        /// <summary>
        ///  此為設計工具所需的方法  - 請勿使用程式碼編輯器來修改
        ///  這個方法的內容。
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }
        #endregion

    }
}
