/*
 * Holds one printer queue's server and share names, derives shorter name forms by stripping
 * leading backslashes and the ".corp.example" suffix, and matches itself against WMI printer
 * objects by their ServerName and ShareName values. The local-connection flag changes only through
 * Connected and Disconnected. A credential-saving delegate is declared alongside.
 */
using System;
using System.Management;

namespace valvalio
{
    #region Delegates and EventArgs

    public delegate void saveCredentialDelegate(string target, string username, System.Security.SecureString password);

    #endregion

    /// <summary>
    /// Represent a printer queue.
    /// </summary>
    public class Printer
    {
        #region constructor/destructors

        public Printer()
        {
        }

        /// <summary>
        ///   Construct a printer queue with given information.
        /// </summary>
        public Printer(String caption, String location, String serverName, String shareName)
        {
            Caption = caption;
            Location = location;
            ServerName = serverName;
            ShareName = shareName;
        }
        #endregion

        #region Methods

        /// <summary>
        /// LocalConnected has a private setter, so this pair is the only way to change it from
        /// outside.
        /// </summary>
        public void Connected()
        {
            LocalConnected = true;
        }

        public void Disconnected()
        {
            LocalConnected = false;
        }

        #endregion

        #region Properties

        public String Caption { get; set; }

        public String Location { get; set; }

        /// <summary>
        ///   e.g. \\printserver.corp.example
        /// </summary>
        public String ServerName { get; set; }

        public String ShareName { get; set; }



        /// <summary>
        /// The server part keeps its original case and the share is lowercased, e.g.
        /// "\\printserver.corp.example" and "Lab" give "\\printserver.corp.example\lab".
        /// </summary>
        public String Queue
        {
            get { return ServerName + @"\" + ShareName.ToLower(); }
        }

        public String ShortQueue
        {
            get { return ShortServerName + @"\" + ShareName.ToLower(); }
        }

        public String ShortCaption
        {
            // Every "\\" and every ".corp.example" is removed, wherever it occurs in the caption.
            get { return Caption.Replace(@"\\", "").Replace(".corp.example", ""); }
        }

        public String ShortServerName
        {
            // Leading backslashes remain, so "\\printserver.corp.example" becomes "\\printserver".
            get { return ServerName.Replace(".corp.example", ""); }
        }

        /// <summary>
        /// Both prefix and suffix go, so "\\printserver.corp.example" becomes "printserver", and
        /// Target turns it back into "printserver.corp.example".
        /// </summary>
        public String SubDomain
        {
            get { return ServerName.Replace(@"\\", "").Replace(".corp.example", ""); }
        }

        public String Target
        {
            get { return SubDomain + ".corp.example"; }
        }

        public Boolean LocalConnected { get; private set; }

        #endregion

        /// <summary>
        /// Overload, not an override of object.Equals. The server name may match in full or short
        /// form, with case significant, while the share compares case-insensitively.
        /// </summary>
        public Boolean Equals(ManagementObject currentObject)
        {
            return (ServerName == (String) currentObject["ServerName"] || ShortServerName ==
                                                                                                       (String)
                                                                                                       currentObject[
                                                                                                           "ServerName"
                                                                                                       ])
                   &&
                   ShareName.ToLower() == currentObject["ShareName"].ToString().ToLower();
        }

        /// <summary>
        /// Compares only the server name, in full or short form, ignoring the share.
        /// </summary>
        public Boolean EqualsNetwork(ManagementObject currentObject)
        {
            return ServerName == (String) currentObject["ServerName"] || ShortServerName ==
                                                                                                      (String) currentObject["ServerName"];
        }
    }
}
