/*
 * Checks that running installutil on pptx2pdf.exe under Mono installs PDFCreator 1.2.2 when none
 * is registered, and that when an older version is registered, its uninstall command runs before
 * the setup. The second test puts shell scripts into Dir that append a line to a shared log, so
 * the log's content shows which steps ran and in what order.
 */
using System.Diagnostics;
using System.IO;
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
            // Removes any uninstall entry and printer value left by the base constructor or
            // earlier tests, so nothing is registered when the install starts. With false, neither
            // delete throws if the entry is already gone.
            using (RegistryKey uninstall = Registry.LocalMachine.CreateSubKey(Uninstall))
                uninstall.DeleteSubKeyTree("PDFCreator", false);
            using (RegistryKey devices = Registry.CurrentUser.CreateSubKey(Devices))
                devices.DeleteValue("PDFCreator", false);
            Assert.Equal(0, Mono(Bin, "/usr/lib/mono/4.5/installutil.exe", "pptx2pdf.exe").Item1);
            // After the install, both the 1.2.2 uninstall entry and the printer value must exist.
            using (RegistryKey product = Registry.LocalMachine.OpenSubKey(Uninstall + @"\PDFCreator"))
                Assert.Equal("1.2.2", product.GetValue("DisplayVersion"));
            using (RegistryKey devices = Registry.CurrentUser.OpenSubKey(Devices))
                Assert.Contains("PDFCreator", devices.GetValueNames());
        }

        [Fact]
        public void AnOlderPDFCreatorIsUninstalledBeforeTheSetupRunsOnce()
        {
            // Copies the program next to the scripts below, so the installer run from Dir finds a
            // setup of that name beside it.
            foreach (string file in new[] { "pptx2pdf.exe", "Transform.dll", "stubs.dll" })
                File.Copy(Path.Combine(Bin, file), Path.Combine(Dir, file));
            string runs = Path.Combine(Dir, "runs");
            // The one-second sleep makes the uninstall slow. If the installer did not wait for it,
            // "setup" would reach the log first and the check at the end would fail.
            Script("uninstall", "sleep 1; echo uninstalled >> '" + runs + "'");
            // Logs the call, then replaces itself with the setup in Bin, so registration still
            // happens.
            Script("PDFCreator-1_2_2_setup.exe", "echo setup >> '" + runs + "'; exec mono '" + Path.Combine(Bin, "PDFCreator-1_2_2_setup.exe") + "'");
            using (RegistryKey product = Registry.LocalMachine.CreateSubKey(Uninstall + @"\PDFCreator"))
            {
                product.SetValue("DisplayName", "PDFCreator");
                product.SetValue("DisplayVersion", "1.0.0");
                product.SetValue("UninstallString", Path.Combine(Dir, "uninstall"));
            }
            Assert.Equal(0, Mono(Dir, "/usr/lib/mono/4.5/installutil.exe", "pptx2pdf.exe").Item1);
            // This exact text proves the uninstall ran once, and then the setup ran once.
            Assert.Equal("uninstalled\nsetup\n", File.ReadAllText(runs));
        }

        private void Script(string name, string body)
        {
            File.WriteAllText(Path.Combine(Dir, name), "#!/bin/sh\n" + body + "\n");
            // Waits for chmod so the script is executable before the installer tries to start it.
            Process.Start("chmod", "+x \"" + Path.Combine(Dir, name) + "\"").WaitForExit();
        }
    }
}
