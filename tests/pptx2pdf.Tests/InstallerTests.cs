using Microsoft.Win32;
using Xunit;

namespace pptx2pdf.Tests
{
    public class InstallerTests : Run
    {
        private const string Uninstall = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

        [Fact]
        public void InstallingRunsTheSetupWhenNoPDFCreatorIsRegistered()
        {
            using (RegistryKey uninstall = Registry.LocalMachine.CreateSubKey(Uninstall))
                uninstall.DeleteSubKeyTree("PDFCreator", false);
            using (RegistryKey devices = Registry.CurrentUser.CreateSubKey(Devices))
                devices.DeleteValue("PDFCreator", false);
            Assert.Equal(0, Mono(Bin, "/usr/lib/mono/4.5/installutil.exe", "pptx2pdf.exe").Item1);
            using (RegistryKey product = Registry.LocalMachine.OpenSubKey(Uninstall + @"\PDFCreator"))
                Assert.Equal("1.2.2", product.GetValue("DisplayVersion"));
            using (RegistryKey devices = Registry.CurrentUser.OpenSubKey(Devices))
                Assert.Contains("PDFCreator", devices.GetValueNames());
        }
    }
}
