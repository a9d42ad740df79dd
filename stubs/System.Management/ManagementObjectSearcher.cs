// Stand-in for System.Management's WMI classes (Mono leaves them unimplemented), answering only the
// two Win32_Printer queries that src/Transform/Util.cs sends, from the printer list in Stubs.Spooler.
using System.Collections.Generic;
using Stubs;

namespace System.Management
{
    public class ManagementObjectSearcher
    {
        private readonly string _query;

        public ManagementObjectSearcher(string query)
        {
            _query = query;
        }

        public ManagementObjectCollection Get()
        {
            ManagementObjectCollection printers = new ManagementObjectCollection();
            bool defaultOnly = _query.IndexOf("Where Default = True", StringComparison.OrdinalIgnoreCase) >= 0;
            foreach (string name in Spooler.Printers())
            {
                if (!defaultOnly || name == Spooler.DefaultPrinter)
                    printers.Add(new ManagementObject(name));
            }
            return printers;
        }
    }

    public class ManagementObjectCollection : List<ManagementObject>
    {
    }

    public class ManagementObject
    {
        private readonly string _name;

        public ManagementObject(string name)
        {
            _name = name;
        }

        public object this[string propertyName]
        {
            // Every property except Name gives null here; a real Win32_Printer object also answers
            // others such as Default and PortName.
            get { return propertyName == "Name" ? _name : null; }
        }

        public object InvokeMethod(string methodName, object[] args)
        {
            if (methodName == "SetDefaultPrinter")
                Spooler.DefaultPrinter = _name;
            return 0;
        }
    }
}
