/*
 * Loads the list of network printers from a web service, tracks which of them are installed on
 * this machine, and adds or removes them through WMI, reporting each stage through events.
 * Initialize runs LoadPrinters on a background thread. A successful PrinterLoaded then starts
 * CheckPrinterLocalConnection through a handler the constructor subscribes, and LoadPrinters also
 * starts a ping of the first printer's server. That ping may set default_short_server_name.
 * StartPrinterQueue waits for the ping through server_check before AddPrinter picks full or short
 * queue names.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.DirectoryServices.AccountManagement;
using System.Management;
using System.Net.NetworkInformation;
using System.Threading;
using System.Web.Script.Serialization;

namespace valvalio
{
    public class PrinterManager
    {
        public delegate void PrinterLoadingHandler(object sender, EventArgs e);
        public delegate void PrinterLoadedHandler(object sender, PrinterLoadedEventArgs e);
        public delegate void PrinterConnectingHandler(object sender, PrinterConnectingEventArgs e);
        public delegate void PrinterConnectedHandler(object sender, PrinterConnectedEventArgs e);
        public delegate void PrinterDisconnectingHandler(object sender, PrinterDisconnectingEventArgs e);
        public delegate void PrinterDisconnectedHandler(object sender, PrinterDisconnectedEventArgs e);
        public delegate void PrinterLocalConnectionCheckingHandler(object sender, EventArgs e);
        public delegate void PrinterLocalConnectionCheckedHandler(object sender, EventArgs e);


        public event PrinterLoadingHandler PrinterLoading;
        public event PrinterLoadedHandler PrinterLoaded;
        public event PrinterConnectingHandler PrinterConnecting;
        public event PrinterConnectedHandler PrinterConnected;
        public event PrinterDisconnectingHandler PrinterDisconnecting;
        public event PrinterDisconnectedHandler PrinterDisconnected;
        public event PrinterLocalConnectionCheckingHandler PrinterLocalConnectionChecking;
        public event PrinterLocalConnectionCheckedHandler PrinterLocalConnectionChecked;

        /// <summary>
        /// Filled once by LoadPrinters: printers_all holds the barn printers followed by the
        /// satellite printers, the same Printer objects as the two group lists.
        /// </summary>
        private List<Printer> printers_all = new List<Printer>();
        private List<Printer> printers_barn = new List<Printer>();
        private List<Printer> printers_satellite = new List<Printer>();
        /// <summary>
        /// Name of the Windows default printer captured by CheckPrinterLocalConnection; it stays
        /// empty until that runs, and StartPrinterQueue sets it as default again after a successful
        /// connection.
        /// </summary>
        private String default_printer_name = "";
        /// <summary>
        /// Set to true by CheckServer when the first printer's host cannot be pinged; AddPrinter
        /// then uses ShortQueue and StartPrinterQueue uses ShortServerName. Nothing sets it back to
        /// false.
        /// </summary>
        private bool default_short_server_name = false;
        /// <summary>
        /// Thread running CheckServer; StartPrinterQueue joins it so the short-name flag is settled
        /// before a name is chosen. It stays null when no printers were loaded.
        /// </summary>
        private Thread server_check;

        /// <summary>
        /// Because this handler is subscribed here, every successful load, and only a successful
        /// one, is followed by a background scan of the installed printers.
        /// </summary>
        public PrinterManager() {
            PrinterLoaded += (o, e) => {
                if (e.Success) {
                    new ThreadStart(CheckPrinterLocalConnection).BackgroundThreadStart();
                }
            };
        }

        public void Initialize() {
            new ThreadStart(LoadPrinters).BackgroundThreadStart();
        }

        /// <summary>
        /// Pings the SubDomain of the given Printer plus DOMAIN_DC; the Printer arrives as object
        /// so the method fits a ParameterizedThreadStart. A non-success reply or a PingException
        /// turns short server names on, while a successful reply leaves the flag untouched.
        /// </summary>
        public void CheckServer(Object obj) {
            Printer printer = (Printer)obj;
            using (Ping pingSender = new Ping()) {
                try {
                    PingReply reply = pingSender.Send(printer.SubDomain + GLOBALS.DOMAIN_DC);
                    if (reply.Status != IPStatus.Success) {
                        default_short_server_name = true;
                        return;
                    }
                } catch (PingException ping) {
                    default_short_server_name = true;
                    return;
                }
            } //using Ping
        }
        
        /// <summary>
        /// Raises Checking, then makes two passes over Win32_Printer. The first pass records the
        /// name of the instance whose Default property is true; the second calls Connected on every
        /// loaded Printer that equals an installed one. A ManagementException ends the scan early
        /// without an error, and Checked is raised in finally, so listeners always get the closing
        /// event.
        /// </summary>
        public void CheckPrinterLocalConnection() {
            PrinterLocalConnectionChecking.CrossInvoke(this, new EventArgs());
            try {
                SearchPrinter ((ManagementObject currentObject) => {
                    return (Boolean) currentObject["Default"];
                }, (ManagementObject currentObject) =>  {
                    default_printer_name = currentObject["Name"].ToString();
                });
                
                SearchPrinter ((ManagementObject currentObject) => {
                    return true;
                }, (ManagementObject currentObject) => {
                    Printer printer = printers_all.Find(p => p.Equals(currentObject));
                    if (printer != null)
                        printer.Connected();
 
                });
            } catch (ManagementException e) { }
            finally {
                PrinterLocalConnectionChecked.CrossInvoke(this, new EventArgs());
            }

        }

        /// <summary>
        /// Asks WMI's Win32_Printer.AddPrinterConnection to install the queue, using ShortQueue
        /// when short server names are on. A return value of 0 is success, 1722 is retried after a
        /// one-second pause, and any other value fails at once.
        /// </summary>
        private Boolean AddPrinter(Printer printer) {
            int timeout = 0;
            while (true) {
                using (var inputClass = new ManagementClass("Win32_Printer")) {
                    using (ManagementBaseObject inParams = inputClass.GetMethodParameters("AddPrinterConnection")) {
                        if (default_short_server_name) {
                            inParams.SetPropertyValue("Name", printer.ShortQueue);
                        } else {
                            inParams.SetPropertyValue("Name", printer.Queue);
                        }
                        using (var outParams = inputClass.InvokeMethod("AddPrinterConnection", inParams, null)) {
                            uint returnValue = (uint)outParams.Properties["returnValue"].Value;

                            //"The printer connection was successfully made." hexadecimal = 0x0 
                            if (returnValue == 0) {
                                return true;
                            }
                            else if (returnValue != 1722) {
                                return false;
                            }
                        } //using ManagementBaseObject outParams
                    } //using ManagementBaseObject inParams
                } //using ManagementClass inputClass

                // timeout counts the 1722 replies: the eleventh reply makes it 11 and ends the
                // loop, so there are at most 11 attempts with 10 one-second waits between them.
                if (++timeout > 10) {
                    return false;
                }

                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// Runs a WQL query for every Win32_Printer and calls callback on each instance the
        /// predicate accepts; the searcher and the result collection are disposed when the loop
        /// ends.
        /// </summary>
        private void SearchPrinter(Func<ManagementObject, Boolean> predicate, Action<ManagementObject> callback) {
            using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_Printer"))
            using (ManagementObjectCollection objectCollection = searcher.Get()) {
                foreach (ManagementObject currentObject in objectCollection) {
                    if (predicate.Invoke(currentObject)) {
                        callback.Invoke(currentObject);
                    }
                }
            }
        }

        /// <summary>
        /// Calls the WMI SetDefaultPrinter method on each printer whose name equals the argument
        /// exactly, case included, and returns true if at least one matched.
        /// </summary>
        private Boolean SetDefaultPrinter(String default_printer_name) {
            Boolean result = false;
            SearchPrinter((ManagementObject currentObject) => {
                return (currentObject["name"].ToString() == default_printer_name);
            }, (ManagementObject currentObject) => {
                currentObject.InvokeMethod("SetDefaultPrinter", new object[] { default_printer_name });
                result = true;
            });

            return result;
        }

        /// <summary>
        /// Deletes every installed printer that the Printer equals and marks it disconnected; false
        /// means no installed printer matched.
        /// </summary>
        private bool RemovePrinter(Printer p) {
            Boolean result = false;
            SearchPrinter((ManagementObject currentObject) => {
                return p.Equals(currentObject);
            }, (ManagementObject currentObject) => {
                currentObject.Delete();
                p.Disconnected();
                result = true;
            });
            return result;
        }

        /// <summary>
        /// Looks for installed printers that match p by network and have bit 25 of PrinterState
        /// set; for a state of 0x02000000, shifting right by 25 and masking with 1 gives 1. Each
        /// match is deleted and then added again as the loaded Printer equal to it.
        /// </summary>
        private void ReconnectOfflinePrinter(Printer p) {
            SearchPrinter((ManagementObject currentObject) => {
                return p.EqualsNetwork(currentObject) && ((Convert.ToInt32(currentObject["PrinterState"]) >> 25) & 1) == 1;
            }, (ManagementObject currentObject) => {
                Printer offlinePrinter = printers_all.Find(p2 => p2.Equals(currentObject));
                currentObject.Delete();
                p.Disconnected();
                int timeout = 0;
                // Allows up to 20 AddPrinter calls with 19 one-second pauses between them, and
                // each call also does its own retries for 1722.
                while (!AddPrinter(offlinePrinter) && ++timeout < 20) {
                    Thread.Sleep(1000);
                }
            });
        }

        /// <summary>
        /// args carries the Printer at index 0 and its UserCredential at index 1. errorcode starts
        /// at -1, which PrinterConnectedEventArgs treats as success. Every exit raises
        /// PrinterConnected, with 1223 for a credential or server session failure and 53 when
        /// AddPrinter fails.
        /// </summary>
        public void StartPrinterQueue(ArrayList args) {
            Printer printer = (Printer) args[0];
            UserCredential user = (UserCredential) args[1];
            PrinterConnecting.CrossInvoke(this, new PrinterConnectingEventArgs(printer));
            int errorcode = -1;
            // Waits for CheckServer so that default_short_server_name is final before the server
            // and queue names are chosen.
            if (server_check != null) {
                server_check.Join();
            }

            // Outside the domain, the user's credentials are checked against DOMAIN, and a session
            // to the print server is opened with them before the printer connection is added.
            if (!GLOBALS.LOCAL_DOMAIN)
            {
                try
                {
                    Domain_Authentication domain_auth = new Domain_Authentication(user.Username, user.Password, GLOBALS.DOMAIN);
                    if (!domain_auth.IsValid())
                    {
                        PrinterConnected.CrossInvoke(this, new PrinterConnectedEventArgs(printer, 1223));
                        return;
                    }

                    Boolean connected = false;
                    user.InsecureAction((username, password) =>
                    {
                        if (default_short_server_name)
                        {
                            PinvokeWindowsNetworking.disconnectRemote(printer.ShortServerName);
                            connected = PinvokeWindowsNetworking.connectToRemote(printer.ShortServerName, GLOBALS.DOMAIN_NAME + "\\" + username, password) == null;
                        }
                        else
                        {
                            PinvokeWindowsNetworking.disconnectRemote(printer.ServerName);
                            connected = PinvokeWindowsNetworking.connectToRemote(printer.ServerName, GLOBALS.DOMAIN_NAME + "\\" + username, password) == null;
                        }
                    });
                    if (!connected)
                    {
                        PrinterConnected.CrossInvoke(this, new PrinterConnectedEventArgs(printer, 1223));
                        return;
                    }
                }
                catch (Exception e)
                {
                    // Any exception during authentication or the server session is reported as a
                    // credential failure, code 1223.
                    PrinterConnected.CrossInvoke(this, new PrinterConnectedEventArgs(printer, 1223));
                    return;
                }
            }

            if (!this.AddPrinter(printer)) {
                errorcode = 53;
            }
            var pqevent = new PrinterConnectedEventArgs(printer, errorcode);
            // After a successful add, the default printer recorded by CheckPrinterLocalConnection
            // is set again by name.
            if (pqevent.Success && default_printer_name != null) {
                this.SetDefaultPrinter(default_printer_name);
            }
            PrinterConnected.CrossInvoke(this, pqevent);
        }

        /// <summary>
        /// Raises Disconnected whether or not RemovePrinter found a matching installed printer.
        /// </summary>
        public void EndPrinterQueue(Printer printer) {
            PrinterDisconnecting.CrossInvoke(this, new PrinterDisconnectingEventArgs(printer));
            this.RemovePrinter(printer);
            PrinterDisconnected.CrossInvoke(this, new PrinterDisconnectedEventArgs(printer));
        }

        /// <summary>
        /// The three getters return the live lists, not copies, so callers share the contents that
        /// LoadPrinters filled.
        /// </summary>
        public List<Printer> GetAllPrinters() {
            return printers_all;
        }

        public List<Printer> GetBarnPrinters() {
            return printers_barn;
        }

        public List<Printer> GetSatellitePrinters() {
            return printers_satellite;
        }

        /// <summary>
        /// Rebuilt on each read from printers_all, keeping the Printers whose LocalConnected is
        /// true, in the same order.
        /// </summary>
        private List<Printer> printers_connected {
            get {
                var printers = new List<Printer>();
                foreach (Printer p in printers_all) {
                    if (p.LocalConnected) {
                        printers.Add(p);
                    }
                }
                return printers;
            }
        }

        /// <summary>
        /// Runs the program with a hidden window and redirected streams. It reads standard output
        /// to its end and then standard error, appending Environment.NewLine after each line. It
        /// returns once both streams end, without calling WaitForExit.
        /// </summary>
        private void StartProcess(string program, string args, ref string output, ref string error) {
            output = "";
            error = "";
            var psi = new System.Diagnostics.ProcessStartInfo {
                FileName = program,
                Arguments = args,
                WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden,
                CreateNoWindow = true,
                UseShellExecute = false,
                RedirectStandardError = true,
                RedirectStandardOutput = true
            };
            var p = new System.Diagnostics.Process { StartInfo = psi };
            p.Start();

            while (!p.StandardOutput.EndOfStream) {
                output += p.StandardOutput.ReadLine() + System.Environment.NewLine;
            }
            while (!p.StandardError.EndOfStream) {
                error += p.StandardError.ReadLine() + System.Environment.NewLine;
            }
        }

        /// <summary>
        /// Fetches the barn list and then the satellite list from the web service as JSON arrays of
        /// Printer. An empty response for either list raises PrinterLoaded(false) and stops. In
        /// that case printers_all stays empty, although barn printers may already sit in
        /// printers_barn.
        /// </summary>
        private void LoadPrinters()
        {
            PrinterLoading.CrossInvoke(this, new EventArgs());
            String output = "";

            Connection.Get(GLOBALS.LINK_PRINT_QUEUE_ROOT + GLOBALS.LINK_PRINT_QUEUE_BARN, ref output);
            var printers = new JavaScriptSerializer().Deserialize<List<Printer>>(output);
            if (output == "") {
                PrinterLoaded.CrossInvoke(this, new PrinterLoadedEventArgs(false));
                return;
            }
            printers_barn.AddRange(printers);

            Connection.Get(GLOBALS.LINK_PRINT_QUEUE_ROOT + GLOBALS.LINK_PRINT_QUEUE_SATELLITE, ref output);
            printers = new JavaScriptSerializer().Deserialize<List<Printer>>(output);
            if (output == "") {
                PrinterLoaded.CrossInvoke(this, new PrinterLoadedEventArgs(false));
                return;
            }
            printers_satellite.AddRange(printers);

            printers_all.AddRange(printers_barn);
            printers_all.AddRange(printers_satellite);

            // Only the first printer's server is pinged, and that result decides short naming for
            // all printers.
            if (printers_all.Count > 0)
            {
                server_check = new ParameterizedThreadStart(CheckServer).BackgroundThreadStart(printers_all[0]);
            }

            PrinterLoaded.CrossInvoke(this, new PrinterLoadedEventArgs(true));
        }
    }

    public class PrinterConnectingEventArgs: EventArgs {
        public Printer Printer { get; private set; }
        public PrinterConnectingEventArgs(Printer printer) {
            this.Printer = printer;
        }
    }

    public class PrinterConnectedEventArgs : EventArgs {
        public Printer Printer { get; private set; }
        public int ErrorCode { get; private set; }
        /// <summary>
        /// Any negative code counts as success; StartPrinterQueue uses -1 for success and 53 or
        /// 1223 for failures.
        /// </summary>
        public Boolean Success {
            get {
                return ErrorCode < 0;
            }
        }
        public PrinterConnectedEventArgs(Printer printer, int errorcode) {
            this.Printer = printer;
            this.ErrorCode = errorcode;
        }
    }

    public class PrinterDisconnectingEventArgs : EventArgs {
        public Printer Printer { get; private set; }
        public PrinterDisconnectingEventArgs(Printer printer) {
            this.Printer = printer;
        }
    }

    public class PrinterDisconnectedEventArgs : EventArgs {
        public Printer Printer { get; private set; }
        public PrinterDisconnectedEventArgs(Printer printer) {
            this.Printer = printer;
        }
    }

    /// <summary>
    /// Carries three flags from a version check: whether the network was reached, whether a newer
    /// version was released, and whether the .NET version is compatible.
    /// </summary>
    public class VersionCheckedEventArgs : EventArgs {
        public Boolean NewVersion { get; private set; }
        public Boolean NetworkConnected { get; private set; }
        public Boolean DotNetVersionCompatibility { get; private set; }

        public VersionCheckedEventArgs(Boolean networkConnected, Boolean newVersion, Boolean dotNetVersionCompatibility) {
            this.NetworkConnected = networkConnected;
            this.NewVersion = newVersion;
            this.DotNetVersionCompatibility = dotNetVersionCompatibility;
        }
    }

    /// <summary>
    /// False when either printer list came back empty from the web service.
    /// </summary>
    public class PrinterLoadedEventArgs : EventArgs {
        public Boolean Success {
            get;
            private set;
        }

        public PrinterLoadedEventArgs(Boolean success) {
            this.Success = success;
        }
    }
}
