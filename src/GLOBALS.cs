/*
 * Gathers the constants and a few static settings that the rest of the program shares. These cover
 * the domain names used to build host names and to test the logon domain, printer group labels,
 * status and print-queue messages, help texts, web service paths and command templates. Other
 * classes read the values directly. The three static fields are set once when the type is first
 * used, so LOCAL_DOMAIN and VERSION reflect the environment at that moment.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace valvalio
{
    class GLOBALS
    {
        //System checking
        public const String DOMAIN_DC = ".campus.example";
        public const String DOMAIN = "campus.example";
        public const String DOMAIN_NAME = "SELVILIA";

        public const String PRINTERS_ALL = "All";
        public const String PRINTERS_BARN = "Barn";
        public const String PRINTERS_SATELLITE = "Satellite";
        public const String PRINTERS_OCTOPUS = "Octopus";
        public const String PRINTERS_HELP = "Help";

        public static bool CHECK_UPDATE = true;
        /// <summary>
        /// The comparison is ordinal and case-sensitive. When it is false,
        /// PrinterManager.StartPrinterQueue checks the user's credentials against DOMAIN and opens
        /// its own server session before adding a printer.
        /// </summary>
        public static bool LOCAL_DOMAIN = Environment.UserDomainName == DOMAIN_NAME;
        public static String VERSION = Application.ProductVersion.Replace(".", "");

        public const String CRED_DIALOG_ADD_CRED = "Please enter your BELNOVIK login and password";

        //Status Label text
        public const String STATUS_NOT_COMPATIBLE = "This Version is not compatible to your operating system.";
        public const String STATUS_CHECKING_VERSION = "Checking Application Version..";
        public const String STATUS_NO_NETWORK_CONNECTION = "No network connection!!";
        public const String STATUS_NEW_VERSION_RELEASED = "New version has been released.";
        public const String STATUS_INIT_APPLICATION = "Initializing Application...";
        public const String STATUS_LOADING_PRINTER = "Retrieving Print Queue List..";
        public const String STATUS_NO_PRINT_QUEUE_AVAILABLE = "No Print Queue List Available..";
        public const String CHECKING_PRINTER_CONNECTION = "Checking Printer Connection...";
        public const String STATUS_READY = "Ready !";

        /// <summary>
        /// Format templates in which {0} takes the print queue being acted on.
        /// </summary>
        public const String STATUS_CONNECTING_PRINT_QUEUE = "Connecting Print Queue {0}, please wait...";
        public const String STATUS_DISCONNECTING_PRINT_QUEUE = "Disconnecting Print Queue {0}";
        public const String STATUS_DISCONNECTED_PRINT_QUEUE = "Disconnected Print Queue {0}";

        //Print Queue
        public const String PQ_CONNECT_SUCCESS = "Print Queue {0} Connected.";
        public const String PQ_CONNECT_FAIL = "Print Queue {0} Connection Failed.";
        /// <summary>
        /// Paired with the error codes 53 and 1223 that PrinterManager.StartPrinterQueue puts into
        /// PrinterConnectedEventArgs.
        /// </summary>
        public const String PQ_CONNECT_ERROR_53 = "Print Queue {0} Not Found.";
        public const String PQ_CONNECT_ERROR_1223 = "User credential is not correct.";

        //Help
        public const String OCTOPUS_LABEL = "Please refer to the following installation guide to connect the Octopus printer";
        public const String OCTOPUS_LINKLABEL = "http://kb.campus.example/kb/article-381.html";
        public const String HELP_LABEL = "You can seek assistance by mail to HELPDESK.";
        public const String HELP_LINKLABEL_DISPLAY = "helpdesk@campus.example";
        public const String HELP_LINKLABEL_LINK = "mailto:helpdesk@campus.example";

        //Link
        public const String LINK_PRINT_QUEUE_ROOT = "https://apps.campus.example/pqueue/printers/api/";
        public const String LINK_PRINT_QUEUE_SATELLITE = "satellite";
        public const String LINK_PRINT_QUEUE_BARN = "barn";
        public const String LINK_VERSION = "version";

        //Command
        public const String COMMAND_CONNECT_NETWORK = "/c explorer {0}";
        public const String COMMAND_CHECK_PRINT_QUEUE = "/c net use \"{0}\"";

    }
}
