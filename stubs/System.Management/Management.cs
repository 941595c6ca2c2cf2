// Stand-in for WMI's Win32_Printer (System.Management): Mono implements no WMI and this machine has
// no print spooler. The installed printers are the lines of printers.txt in the folder that the
// STUBS_STATE environment variable names: Name, ServerName, ShareName, Default, PrinterState.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace System.Management
{
    public class ManagementException : Exception
    {
    }

    public class InvokeMethodOptions
    {
    }

    public class PropertyData
    {
        public object Value { get; internal set; }
    }

    public class PropertyDataCollection
    {
        private readonly ManagementBaseObject owner;

        internal PropertyDataCollection(ManagementBaseObject owner)
        {
            this.owner = owner;
        }

        public PropertyData this[string name]
        {
            get { return new PropertyData { Value = owner[name] }; }
        }
    }

    public class ManagementBaseObject : IDisposable
    {
        // WMI's property names ignore case.
        private readonly Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// A name that was never set throws KeyNotFoundException here, whereas WMI's
        /// ManagementBaseObject throws ManagementException.
        /// </summary>
        public object this[string name]
        {
            get { return values[name]; }
        }

        public PropertyDataCollection Properties
        {
            get { return new PropertyDataCollection(this); }
        }

        public void SetPropertyValue(string name, object value)
        {
            values[name] = value;
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
        /// <summary>Removes this printer.</summary>
        public void Delete()
        {
            Win32Printer.Save(Win32Printer.Load().Where(p => !Win32Printer.SameName(p, this)));
        }

        /// <summary>SetDefaultPrinter: this printer becomes the only default.</summary>
        public object InvokeMethod(string methodName, object[] args)
        {
            // methodName and args are ignored. Any call makes this printer the only default and
            // returns 0, unlike WMI, which runs the named method.
            var printers = Win32Printer.Load();
            foreach (var p in printers)
            {
                p.SetPropertyValue("Default", Win32Printer.SameName(p, this));
            }
            Win32Printer.Save(printers);
            return 0u;
        }
    }

    public class ManagementClass : ManagementObject
    {
        public ManagementClass(string path)
        {
        }

        /// <summary>
        /// Ignores methodName and always gives just a Name parameter, unlike WMI, which gives the
        /// named method's own parameters.
        /// </summary>
        public ManagementBaseObject GetMethodParameters(string methodName)
        {
            var inParams = new ManagementBaseObject();
            inParams.SetPropertyValue("Name", null);
            return inParams;
        }

        /// <summary>AddPrinterConnection: adds the printer that inParams names as \\server\share.</summary>
        public ManagementBaseObject InvokeMethod(string methodName, ManagementBaseObject inParams, InvokeMethodOptions options)
        {
            // methodName and options are ignored, so every call adds a printer connection.
            var outParams = new ManagementBaseObject();
            outParams.SetPropertyValue("returnValue", Win32Printer.AddPrinterConnection((string)inParams["Name"]));
            return outParams;
        }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly List<ManagementObject> objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            this.objects = objects;
        }

        public IEnumerator GetEnumerator()
        {
            return objects.GetEnumerator();
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        /// <summary>
        /// The query is ignored. Get always lists every printer in printers.txt, unlike WMI, which
        /// runs the query.
        /// </summary>
        public ManagementObjectSearcher(string queryString)
        {
        }

        /// <summary>SELECT * FROM Win32_Printer</summary>
        public ManagementObjectCollection Get()
        {
            return new ManagementObjectCollection(Win32Printer.Load());
        }

        public void Dispose()
        {
        }
    }

    static class Win32Printer
    {
        private const uint ERROR_INVALID_PRINTER_NAME = 1801;

        private static string Folder
        {
            get { return Environment.GetEnvironmentVariable("STUBS_STATE") ?? "/tmp/stubs-state"; }
        }

        private static string FilePath
        {
            get { return Path.Combine(Folder, "printers.txt"); }
        }

        internal static bool SameName(ManagementBaseObject a, ManagementBaseObject b)
        {
            return string.Equals((string)a["Name"], (string)b["Name"], StringComparison.OrdinalIgnoreCase);
        }

        internal static List<ManagementObject> Load()
        {
            var printers = new List<ManagementObject>();
            if (!File.Exists(FilePath))
            {
                return printers;
            }
            foreach (string line in File.ReadAllLines(FilePath).Where(l => l != ""))
            {
                string[] fields = line.Split('\t');
                var printer = new ManagementObject();
                printer.SetPropertyValue("Name", fields[0]);
                printer.SetPropertyValue("ServerName", fields[1]);
                printer.SetPropertyValue("ShareName", fields[2]);
                printer.SetPropertyValue("Default", bool.Parse(fields[3]));
                printer.SetPropertyValue("PrinterState", uint.Parse(fields[4]));
                printers.Add(printer);
            }
            return printers;
        }

        internal static void Save(IEnumerable<ManagementObject> printers)
        {
            Directory.CreateDirectory(Folder);
            File.WriteAllLines(FilePath, printers.Select(p => string.Join("\t",
                p["Name"], p["ServerName"], p["ShareName"], p["Default"], p["PrinterState"])));
        }

        internal static uint AddPrinterConnection(string name)
        {
            string[] parts = name != null && name.StartsWith(@"\\") ? name.Substring(2).Split('\\') : new string[0];
            if (parts.Length != 2 || parts[0] == "" || parts[1] == "")
            {
                return ERROR_INVALID_PRINTER_NAME;
            }
            var printers = Load();
            var printer = new ManagementObject();
            printer.SetPropertyValue("Name", name);
            if (!printers.Any(p => SameName(p, printer)))
            {
                printer.SetPropertyValue("ServerName", @"\\" + parts[0]);
                printer.SetPropertyValue("ShareName", parts[1]);
                printer.SetPropertyValue("Default", false);
                printer.SetPropertyValue("PrinterState", 0u);
                printers.Add(printer);
                Save(printers);
            }
            return 0;
        }
    }
}
