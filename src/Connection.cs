/*
 * Two independent helpers with no shared state. Connection.Get fetches a URL's body as a string
 * through WebClient and reports success as a bool. PinvokeWindowsNetworking connects to and
 * cancels a remote disk share through the WNet functions of mpr.dll, and turns each Win32 result
 * code into null on success or the system's message text on failure.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Runtime.InteropServices;

namespace valvalio
{
    public static class Connection
    {
        /// <summary>
        /// GETs the address into output; on failure output is "" and the result false.
        /// </summary>
        public static bool Get(string url, ref string output)
        {
            // Only WebException is caught. Any other exception propagates, and because the
            // assignment never ran, output keeps the caller's value.
            try
            {
                using (WebClient client = new WebClient())
                {
                    output = client.DownloadString(url);
                }
                return true;
            }
            catch (WebException)
            {
                output = "";
                return false;
            }
        }
    }

    public class PinvokeWindowsNetworking
    {
        #region Consts

        private const int RESOURCETYPE_DISK = 0x00000001;
        private const int NO_ERROR = 0;

        #endregion

        #region Native

        /// <summary>
        /// This is a class rather than a struct, so passing it by value marshals a pointer, as
        /// WNetAddConnection2 expects. Its field order and Unicode strings must match the native
        /// NETRESOURCEW.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private class NETRESOURCE
        {
            public int dwScope;
            public int dwType;
            public int dwDisplayType;
            public int dwUsage;
            public string lpLocalName;
            public string lpRemoteName;
            public string lpComment;
            public string lpProvider;
        }

        [DllImport("mpr.dll", CharSet = CharSet.Unicode, EntryPoint = "WNetAddConnection2W")]
        private static extern int WNetAddConnection2(NETRESOURCE netResource, string password, string username, int flags);

        [DllImport("mpr.dll", CharSet = CharSet.Unicode, EntryPoint = "WNetCancelConnection2W")]
        private static extern int WNetCancelConnection2(string name, int flags, bool force);

        #endregion

        #region Methods

        /// <summary>
        /// Returns null when connected, else the error's text.
        /// </summary>
        public static string connectToRemote(string remoteUNC, string username, string password)
        {
            NETRESOURCE nr = new NETRESOURCE();
            // lpLocalName stays null, so the share is connected without a local drive letter.
            nr.dwType = RESOURCETYPE_DISK;
            nr.lpRemoteName = remoteUNC;
            return ErrorText(WNetAddConnection2(nr, password, username, 0));
        }

        public static string disconnectRemote(string remoteUNC)
        {
            // force true cancels the connection even if files or jobs are still open on it.
            return ErrorText(WNetCancelConnection2(remoteUNC, 0, true));
        }

        private static string ErrorText(int result)
        {
            // A result of 0 gives null, and any other code gives Win32Exception's system text for
            // that code, so callers test for null rather than an empty string.
            return result == NO_ERROR ? null : new Win32Exception(result).Message;
        }

        #endregion
    }
}
