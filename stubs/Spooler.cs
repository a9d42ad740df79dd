// Stand-in for the Windows print spooler. The printers are kept where Windows keeps them, in the
// registry: the value names of HKCU\Software\Microsoft\Windows NT\CurrentVersion\Devices, and the
// default printer in the value Device ("name,winspool,Ne00:") of ...\CurrentVersion\Windows.
// A job printed to a printer goes to the program that owns it in this process (PDFCreator's
// stand-in owns "PDFCreator"); a job for any other printer goes nowhere.
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;

namespace Stubs
{
    public static class Spooler
    {
        private const string DevicesKey = @"Software\Microsoft\Windows NT\CurrentVersion\Devices";
        private const string WindowsKey = @"Software\Microsoft\Windows NT\CurrentVersion\Windows";
        private static readonly Dictionary<string, Action<string, string>> owners = new Dictionary<string, Action<string, string>>();

        public static string[] Printers()
        {
            using (RegistryKey devices = Registry.CurrentUser.OpenSubKey(DevicesKey))
                return devices == null ? new string[0] : devices.GetValueNames();
        }

        public static string DefaultPrinter
        {
            get
            {
                using (RegistryKey windows = Registry.CurrentUser.OpenSubKey(WindowsKey))
                {
                    string device = windows == null ? null : windows.GetValue("Device") as string;
                    return string.IsNullOrEmpty(device) ? "" : device.Split(',')[0];
                }
            }
            set
            {
                using (RegistryKey windows = Registry.CurrentUser.CreateSubKey(WindowsKey))
                    windows.SetValue("Device", value + ",winspool,Ne00:");
            }
        }

        /// <summary>
        /// The program that owns printerName takes each PostScript job printed to it, with the
        /// job's title.
        /// </summary>
        public static void Own(string printerName, Action<string, string> takeJob)
        {
            lock (owners)
                owners[printerName] = takeJob;
        }

        public static void Print(string printerName, string title, string postScriptFile)
        {
            Action<string, string> takeJob;
            lock (owners)
                owners.TryGetValue(printerName, out takeJob);
            if (takeJob != null && Array.IndexOf(Printers(), printerName) >= 0)
                takeJob(title, postScriptFile);
            else
                File.Delete(postScriptFile);
        }
    }
}
