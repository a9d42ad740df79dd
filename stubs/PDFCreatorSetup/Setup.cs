// Stand-in for PDFCreator 1.2.2's setup program, built as PDFCreator-1_2_2_setup.exe next to
// pptx2pdf.exe: it registers PDFCreator 1.2.2 in the Uninstall list (making that key when it is
// missing) and adds the printer "PDFCreator" to the printer list that Stubs.Spooler reads.
using Microsoft.Win32;

namespace PDFCreatorSetup
{
    class Setup
    {
        static void Main()
        {
            using (RegistryKey product = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\PDFCreator"))
            {
                product.SetValue("DisplayName", "PDFCreator");
                product.SetValue("DisplayVersion", "1.2.2");
                product.SetValue("UninstallString", "/bin/true");
            }
            using (RegistryKey devices = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows NT\CurrentVersion\Devices"))
                devices.SetValue("PDFCreator", "winspool,Ne00:");
        }
    }
}
