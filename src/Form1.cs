/*
 * Runs a printer-queue installer window: it can first fetch a version string on a background
 * thread and compare it with the local version, then it builds a PrinterManager and shows its
 * printers in location tabs. Control passes from the constructor to VersionCheck, then to
 * Form1_VersionChecked on the UI thread, then to InitializePrinterManager, and after PrinterLoaded
 * to InitializeControls, which fills the list. A double-click or the context menu checks for a
 * credential, connects on a background thread, and then a one-shot handler rechecks local
 * connections and recolours the rows. The credential field, the _markedPrinter field and the
 * single lv_printers control, which moves between tab pages, are shared across these steps.
 * CustomExtension supplies the background-thread starters and CrossInvoke, which raises events on
 * the UI thread.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using System.Web.Script.Serialization;
using System.Management;
using System.Drawing;
using System.Threading;
using System.DirectoryServices.AccountManagement;

namespace valvalio
{
    /// <summary>
    /// Window whose status label and printer list are driven by PrinterManager events and by the
    /// version-check events it raises itself.
    /// </summary>
    public class Form1 : Form
    {

        #region Event
        /// <summary>
        /// Raised from the version-check thread before the request starts; CrossInvoke moves it
        /// onto the UI thread.
        /// </summary>
        public delegate void VersionCheckingHandler(object sender, EventArgs e);

        /// <summary>
        /// Raised once per check with a VersionCheckedEventArgs built from three positional flags.
        /// </summary>
        public delegate void VersionCheckedHandler(object sender, VersionCheckedEventArgs e);

        public event VersionCheckingHandler VersionChecking;

        public event VersionCheckedHandler VersionChecked;

        #endregion

        #region Wrapper

        /// <summary>
        /// Created in code rather than the designer; one tab per location, and lv_printers is moved
        /// into whichever tab is selected.
        /// </summary>
        TabControl tc_locations;
        private PrinterManager pmanager;
        /// <summary>
        /// Credential from the last dialog, or a default one built in StartConnectPrintQueue;
        /// HasEnteredCredential prompts again while it is null.
        /// </summary>
        private UserCredential credential;
        /// <summary>
        /// Printer under the last right-click, read by both context-menu items.
        /// </summary>
        private Printer _markedPrinter;

        #endregion

        #region Main

        public Form1()
        {
            InitializeComponent();
            // Creating the handle before the form is shown lets InvokeRequired and Invoke marshal
            // background-thread events onto the UI thread right away.
            CreateHandle();

            // With update checking on, printer loading waits until Form1_VersionChecked decides
            // the version is current; otherwise it starts at once.
            if (GLOBALS.CHECK_UPDATE)
            {
                VersionChecking += Form1_VersionChecking;
                VersionChecked += Form1_VersionChecked;
                CustomExtension.BackgroundThreadStart(VersionCheck);

            }
            else
            {
                InitializePrinterManager();
            }

        }

        /// <summary>
        /// Runs on a background thread and ends by raising VersionChecked exactly once, on
        /// whichever of its three return paths it takes.
        /// </summary>
        public void VersionCheck()
        {
            CustomExtension.CrossInvoke(
                VersionChecking,
                this,
                new EventArgs()
            );

            string version = "";

            // Fills version through ref with the reply text; the return value only says whether
            // the request succeeded.
            bool connected = Connection.Get(
                "https://printsvc.example/pqueue/printers/api/version",
                ref version
            );

            // On a failed request the comparison is skipped and the handler receives the
            // no-connection set of flags.
            if (!connected)
            {
                CustomExtension.CrossInvoke(
                    VersionChecked,
                    this,
                    new VersionCheckedEventArgs(
                        false,
                        false,
                        true
                    )
                );

                return;
            }

            // A substring test: the reply counts as current if it contains the local version
            // string anywhere, and as a new release if it does not.
            if (version.IndexOf(GLOBALS.VERSION) < 0)
            {
                CustomExtension.CrossInvoke(
                    VersionChecked,
                    this,
                    new VersionCheckedEventArgs(
                        true,
                        true,
                        true
                    )
                );

                return;
            }

            CustomExtension.CrossInvoke(
                VersionChecked,
                this,
                new VersionCheckedEventArgs(
                    true,
                    false,
                    true
                )
            );
        }

        private void Form1_VersionChecking(object sender, EventArgs e)
        {
            SetStatus(
                GLOBALS.STATUS_CHECKING_VERSION
            );
        }

        /// <summary>
        /// The checks run in priority order, so incompatibility hides a network failure, and a
        /// network failure hides the new-version result.
        /// </summary>
        private void Form1_VersionChecked(object sender, VersionCheckedEventArgs e)
        {
            if (!e.DotNetVersionCompatibility)
            {
                SetStatus(GLOBALS.STATUS_NOT_COMPATIBLE, Color.Red);

                return;
            }

            if (!e.NetworkConnected)
            {
                SetStatus(GLOBALS.STATUS_NO_NETWORK_CONNECTION, Color.Red);

                return;
            }

            if (e.NewVersion)
            {
                SetStatus(GLOBALS.STATUS_NEW_VERSION_RELEASED, Color.Green);

                // The user can cancel the download, and in the new-version branch the printer
                // manager is never initialised either way.
                DialogResult result = MessageBox.Show(
                    "New version has been released.\nClick OK to download the new version.",
                    "Message",
                    MessageBoxButtons.OKCancel,
                    MessageBoxIcon.Information
                );

                if (result == DialogResult.OK)
                {
                    System.Diagnostics.Process.Start("https://printsvc.example/pqueue/Print%20Queue%20Utility.exe");
                }
            }
            else
            {
                SetStatus(GLOBALS.STATUS_INIT_APPLICATION);
                // Printers load only when the installed version is current.
                InitializePrinterManager();
            }
        }

        /// <summary>
        /// Called from pmanager_PrinterLoaded on success, so the tabs are built only after printers
        /// exist to list.
        /// </summary>
        public void InitializeControls()
        {
            loadLocationsTabControl();

            tc_locations.TabPages[0].Controls.Add(lv_printers);
            // Resized to fit inside a tab page, which is smaller than the designer size of the
            // list.
            lv_printers.Size = new Size(516, 293);
        }

        public void loadLocationsTabControl()
        {
            // The tab order matters: tc_locations_SelectedIndexChanged maps indexes 0, 1 and 2 to
            // all, barn and satellite printers, and any other index hides the list.
            string[] locations = new string[] { GLOBALS.PRINTERS_ALL, GLOBALS.PRINTERS_BARN, GLOBALS.PRINTERS_SATELLITE, GLOBALS.PRINTERS_OCTOPUS, GLOBALS.PRINTERS_HELP };
            tc_locations = new TabControl()
            {
                Location = new Point(0, 0),
                Dock = System.Windows.Forms.DockStyle.Fill
            };

            // Wired before the pages are added, so it also handles changes that happen while the
            // tabs are being built.
            tc_locations.SelectedIndexChanged += tc_locations_SelectedIndexChanged;

            foreach (string location in locations)
            {
                tc_locations.TabPages.Add(new TabPage(location));
            }

            this.Controls.Add(tc_locations);

            // Tabs are found by position in the locations array, so adding or reordering labels
            // keeps these lookups correct.
            TabPage tp = tc_locations.TabPages[Array.IndexOf(locations, GLOBALS.PRINTERS_OCTOPUS)];
            {
                Label lb = new Label()
                {
                    Text = GLOBALS.OCTOPUS_LABEL,
                    AutoSize = true,
                    Location = new Point(0, 15)
                };

                LinkLabel ll = new LinkLabel()
                {
                    Text = "http://support.example/kb/article-381.html",
                    Location = new Point(0, 45),
                    AutoSize = true
                };

                // Clicking the link opens the article through the shell, not through the
                // LinkLabel's own link data.
                ll.LinkClicked += (object o, LinkLabelLinkClickedEventArgs e) => { Process.Start("http://support.example/kb/article-381.html"); };

                tp.Controls.Add(lb);
                tp.Controls.Add(ll);
            }

            tp = tc_locations.TabPages[Array.IndexOf(locations, GLOBALS.PRINTERS_HELP)];

            {
                Label lb = new Label()
                {
                    Text = "You can seek assistance by mail to the help desk.",
                    AutoSize = true,
                    Location = new Point(0, 15)
                };

                LinkLabel ll = new LinkLabel()
                {
                    Text = "helpdesk@support.example",
                    Location = new Point(0, 45),
                    AutoSize = true
                };

                // A mailto target, so the shell opens the default mail client.
                ll.LinkClicked += (object o, LinkLabelLinkClickedEventArgs e) => { Process.Start("mailto:helpdesk@support.example"); };

                tp.Controls.Add(lb);
                tp.Controls.Add(ll);
            }

            tc_locations.SelectTab(0);
            // Selecting the tab that is already selected raises no change event, so the handler is
            // called directly to fill the first tab.
            tc_locations_SelectedIndexChanged(tc_locations, null);

        }

        /// <summary>
        /// Subscribes to every event before Initialize so that none of the loading events is
        /// missed.
        /// </summary>
        public void InitializePrinterManager()
        {
            pmanager = new PrinterManager();

            pmanager.PrinterLoading += pmanager_PrinterLoading;
            pmanager.PrinterLoaded += pmanager_PrinterLoaded;

            pmanager.PrinterConnecting += pmanager_PrinterConnecting;
            pmanager.PrinterConnected += pmanager_PrinterConnected;

            pmanager.PrinterDisconnecting += pmanager_PrinterDisconnecting;
            pmanager.PrinterDisconnected += pmanager_PrinterDisconnected;

            pmanager.PrinterLocalConnectionChecking += pmanager_PrinterLocalConnectionChecking;
            pmanager.PrinterLocalConnectionChecked += pmanager_PrinterLocalConnectionChecked;

            pmanager.Initialize();
        }

        private void pmanager_PrinterLoading(object sender, EventArgs e)
        {
            SetStatus(GLOBALS.STATUS_LOADING_PRINTER);
        }

        private void pmanager_PrinterLoaded(object sender, PrinterLoadedEventArgs e)
        {
            // On failure the tabs are never built and the list stays in the designer position,
            // disabled.
            if (e.Success)
            {
                InitializeControls();
            }
            else
            {
                SetStatus(GLOBALS.STATUS_NO_PRINT_QUEUE_AVAILABLE, Color.Red);
            }
        }

        /// <summary>
        /// The list was disabled in pmanager_PrinterConnecting and is re-enabled at the end,
        /// whether the connection succeeded or failed.
        /// </summary>
        private void pmanager_PrinterConnected(object sender, PrinterConnectedEventArgs e)
        {
            if (e.Success)
            {

                // Declared before being assigned so the anonymous method can refer to itself and
                // unsubscribe after it runs once.
                PrinterManager.PrinterLocalConnectionCheckedHandler handler = null;
                handler = delegate (object _sender, EventArgs _e)
                {

                    // Reads the printer captured from this connect event, so the result shown
                    // belongs to this printer even though the check covers the whole list.
                    if (e.Printer.LocalConnected)
                    {

                        // The check runs on a background thread started below, so status and list
                        // updates go through Invoke.
                        statusbar.Invoke((MethodInvoker)delegate
                        {
                            SetStatus(
                                String.Format(GLOBALS.PQ_CONNECT_SUCCESS, e.Printer.Queue),
                                Color.Green
                            );
                        });
                    }
                    else
                    {

                        statusbar.Invoke((MethodInvoker)delegate
                        {
                            SetStatus(
                                String.Format(GLOBALS.PQ_CONNECT_FAIL, e.Printer.Queue),
                                Color.Red
                            );
                        });
                    }

                    lv_printers.Invoke((MethodInvoker)delegate
                    {

                        ReloadPrinterListViewItemBackColor();

                        lv_printers.Enabled = true;

                    });

                    // Removing itself keeps the next local-connection check from reporting this
                    // printer's result again.
                    pmanager.PrinterLocalConnectionChecked -= handler;

                };

                // Subscribed before the thread starts so the checked event cannot fire before the
                // handler is attached.
                pmanager.PrinterLocalConnectionChecked += handler;

                CustomExtension.BackgroundThreadStart(
                    pmanager.CheckPrinterLocalConnection
                );


            }
            else
            {
                string messageError = "";

                // Maps the numeric error from the connect attempt to a status message; unlisted
                // codes are shown with the raw number.
                switch (e.ErrorCode)
                {
                    case 2:
                        messageError = "The system cannot find the print queue.";
                        break;
                    case 53:
                        messageError = String.Format(GLOBALS.PQ_CONNECT_ERROR_53, e.Printer.Queue);
                        break;
                    case 1223:
                        messageError = GLOBALS.PQ_CONNECT_ERROR_1223;
                        // Deletes the stored credential for this target, so the next
                        // HasEnteredCredential read fails and prompts again.
                        Cred.RemoveDomainUserCredential(e.Printer.Target);
                        break;
                    default:
                        messageError = "Unexpected Error Code: " + e.ErrorCode;
                        break;
                }

                SetStatus(messageError, Color.Red);
            }

            lv_printers.Enabled = true;
        }

        private void pmanager_PrinterConnecting(object sender, PrinterConnectingEventArgs e)
        {
            SetStatus(
                String.Format(GLOBALS.STATUS_CONNECTING_PRINT_QUEUE, e.Printer.Queue)
            );

            // Disabled while a connect is running to block a second connect or disconnect on the
            // list.
            lv_printers.Enabled = false;
        }

        private void pmanager_PrinterDisconnecting(object sender, PrinterDisconnectingEventArgs e)
        {
            SetStatus(
                String.Format(GLOBALS.STATUS_DISCONNECTING_PRINT_QUEUE, e.Printer.Queue)
            );

            lv_printers.Enabled = false;
        }

        private void pmanager_PrinterDisconnected(object sender, PrinterDisconnectedEventArgs e)
        {
            SetStatus(
                String.Format(GLOBALS.STATUS_DISCONNECTED_PRINT_QUEUE, e.Printer.Queue),
                Color.Green
            );

            lv_printers.Enabled = true;

            // Recolours the rows so the disconnected printer loses its connected highlight.
            ReloadPrinterListViewItemBackColor();
        }

        private void pmanager_PrinterLocalConnectionChecking(object sender, EventArgs e)
        {
            SetStatus(GLOBALS.CHECKING_PRINTER_CONNECTION);

            lv_printers.Enabled = false;
        }

        private void pmanager_PrinterLocalConnectionChecked(object sender, EventArgs e)
        {
            SetStatus(GLOBALS.STATUS_READY);
            lv_printers.Enabled = true;
            ReloadPrinterListViewItemBackColor();
        }

        /// <summary>
        /// LightCyan marks printers whose LocalConnected is true; every other row is reset to
        /// white, so stale colours do not survive a reload.
        /// </summary>
        public void ReloadPrinterListViewItemBackColor()
        {
            foreach (ListViewItem lvi in lv_printers.Items)
            {
                // Every item's Tag must hold a Printer, which ListViewUpdatePrinters guarantees.
                if (((Printer)lvi.Tag).LocalConnected)
                {
                    lvi.BackColor = Color.LightCyan;
                }
                else
                {
                    lvi.BackColor = Color.White;
                }
            }
        }

        private void ListViewUpdatePrinters(List<Printer> printers)
        {
            // The list is rebuilt from scratch on each tab change; an empty printer list leaves an
            // empty view.
            lv_printers.Items.Clear();

            ListViewItem lvi;

            foreach (Printer printer in printers)
            {
                lvi = new ListViewItem(new String[]
                {
                    printer.ShortCaption,
                    printer.Location
                });

                // The Printer travels in Tag so click handlers and recolouring can get it back
                // from a row.
                lvi.Tag = printer;

                lv_printers.Items.Add(lvi);
            }
        }

        /// <summary>
        /// Returns true when connecting may go ahead: at once under LOCAL_DOMAIN, otherwise when a
        /// usable stored credential exists or the user fills in the dialog.
        /// </summary>
        private bool HasEnteredCredential(Printer printer)
        {
            
            if (GLOBALS.LOCAL_DOMAIN)
            {
                return true;
            }
            IntPtr outCred;

            bool readCredentialSuccess = Cred.ReadDomainUserCredential(printer.Target, out outCred);

            // Prompts when nothing is stored for the target, when no credential has been entered
            // this session, or when the stored one is tagged as a local-machine credential.
            if (!readCredentialSuccess || credential == null || Cred.IsCredentialLocalMachine(outCred))
            {
                readCredentialSuccess = PromptForCredential(
                printer.Target,
                GLOBALS.CRED_DIALOG_ADD_CRED);
                // Resets the status after the modal dialog closes.
                SetStatus(GLOBALS.STATUS_READY);
            }

            return readCredentialSuccess;
            
        }

        /// <summary>
        /// Deletes the stored credential first, so HasEnteredCredential cannot read it back and
        /// must show the dialog before connecting.
        /// </summary>
        private void ReEnterCredential(Printer printer)
        {
            IntPtr outCred;

            bool readCredentialSuccess = Cred.ReadDomainUserCredential(printer.Target, out outCred);

            if (readCredentialSuccess)
            {
                if (Cred.RemoveDomainUserCredential(printer.Target))
                {
                    if (HasEnteredCredential(printer))
                    {
                        StartConnectPrintQueue(printer);

                    }
                }
            }
        }

        private bool PromptForCredential(string target, string message)
        {
            // The dialog stores what the user enters through Cred.AddDomainUserCredential, the
            // delegate passed in here.
            using (CredentialDialog credentialDialog = new CredentialDialog(
                new saveCredentialDelegate(Cred.AddDomainUserCredential)
            ))
            {
                credentialDialog.TopMost = true;
                credentialDialog.SetTarget(target);
                credentialDialog.SetMessage(message);
                credentialDialog.StartPosition = FormStartPosition.CenterParent;
                credentialDialog.ShowDialog();
                // Kept in the field so StartConnectPrintQueue passes the same credential to the
                // manager.
                credential = credentialDialog.userCredential;
                // The result comes from Isset, not from the dialog result, so closing the dialog
                // counts only if Isset says so.
                return credentialDialog.Isset();
            }
        }

        private void StartConnectPrintQueue(Printer printer)
        {
            // Printers that are already connected are skipped, so a repeated double-click starts
            // no second connection.
            if (!printer.LocalConnected)
            {

                if (credential == null)
                {
                    // Under LOCAL_DOMAIN the default credential carries the current Windows user
                    // name; otherwise the name is empty, and both use an empty secure password.
                    credential = new UserCredential(GLOBALS.LOCAL_DOMAIN?Environment.UserName:"",new System.Security.SecureString());
                }
                // The printer goes first and the credential second, and ConnectPrintQueue hands
                // the list on unchanged to StartPrinterQueue.
                ArrayList paras = new ArrayList();

                paras.Add(printer);
                paras.Add(credential);

                CustomExtension.BackgroundThreadStart(
                    ConnectPrintQueue,
                    paras
                );
            }
        }

        private void StartDisconnectPrintQueue(Printer printer)
        {
            // Only connected printers start a disconnect thread.
            if (printer.LocalConnected)
            {
                CustomExtension.BackgroundThreadStart(
                    DisconnectPrintQueue,
                    printer
                );
            }
        }

        /// <summary>
        /// Runs on a background thread; errors thrown by the manager are shown in a message box
        /// instead of ending the thread.
        /// </summary>
        private void ConnectPrintQueue(object obj)
        {
            ArrayList objs = obj as ArrayList;

            try
            {
                pmanager.StartPrinterQueue(objs);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        private void DisconnectPrintQueue(object obj)
        {

            Printer printer = obj as Printer;

            try
            {
                pmanager.EndPrinterQueue(printer);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
                MessageBox.Show(e.StackTrace);
            }
        }

        /// <summary>
        /// Black is the colour for neutral progress messages; errors use red and successes use
        /// green.
        /// </summary>
        private void SetStatus(string status)
        {
            SetStatus(
                status,
                Color.Black
            );
        }

        /// <summary>
        /// Writes the label directly, so callers off the UI thread have to marshal first, as the
        /// connected handler does.
        /// </summary>
        private void SetStatus(string status, Color color)
        {
            lbx_status.Text = status;
            lbx_status.ForeColor = color;
        }
        #endregion

        #region UI

        /* Controls that added outside Visual Studio */

        private void tc_locations_SelectedIndexChanged(object sender, EventArgs e)
        {
            TabControl selected = sender as TabControl;

            // Adding the list to the new page removes it from its old parent, so this single
            // control appears in only one tab at a time.
            selected.TabPages[selected.SelectedIndex].Controls.Add(lv_printers);
            lv_printers.Visible = true;

            if (selected.SelectedIndex == 0)
            {
                ListViewUpdatePrinters(pmanager.GetAllPrinters());
            }
            else if (selected.SelectedIndex == 1)
            {
                ListViewUpdatePrinters(pmanager.GetBarnPrinters());
            }
            else if (selected.SelectedIndex == 2)
            {
                ListViewUpdatePrinters(pmanager.GetSatellitePrinters());
            }
            else
            {
                // The info and help tabs show labels and links instead of printers, so the list is
                // hidden there.
                lv_printers.Visible = false;
            }

            ReloadPrinterListViewItemBackColor();
        }

        private void lv_printers_MouseClick(object sender, MouseEventArgs e)
        {

            // Only right-clicks landing on the focused row open the menu.
            if (e.Button == MouseButtons.Right)
            {
                if (lv_printers.FocusedItem.Bounds.Contains(e.Location))
                {
                    // The menu opens at the click point inside the first tab page.
                    cms_printermenu.Show(tc_locations.TabPages[0], e.Location);

                    ListViewItem lvi = lv_printers.GetItemAt(e.X, e.Y);

                    Printer printer = (Printer)lvi.Tag;

                    // Kept for the menu item handlers, which run after this method returns.
                    _markedPrinter = printer;

                    // Exactly one item is enabled: remove for connected printers and connect for
                    // the rest.
                    if (printer.LocalConnected)
                    {
                        cms_printermenu_removeprinter.Enabled = true;
                        cms_printermenu_connectprinter.Enabled = false;
                    }
                    else
                    {
                        cms_printermenu_removeprinter.Enabled = false;
                        cms_printermenu_connectprinter.Enabled = true;
                    }
                }
            }
        }

        private void lv_printers_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            // The double-click must land on the focused row before the printer under the cursor is
            // connected.
            if (lv_printers.FocusedItem.Bounds.Contains(e.Location))
            {
                ListViewItem lvi = lv_printers.GetItemAt(e.X, e.Y);

                Printer printer = (Printer)lvi.Tag;

                if (HasEnteredCredential(printer))
                {
                    StartConnectPrintQueue(printer);

                }

            }
        }

        /// <summary>
        /// Uses the printer stored by the last right-click and goes through the same credential
        /// gate as a double-click.
        /// </summary>
        private void cms_printermenu_connectprinter_Click(object sender, EventArgs e)
        {

            if (HasEnteredCredential(_markedPrinter))
            {
                StartConnectPrintQueue(_markedPrinter);

            }
        }

        private void cms_printermenu_removeprinter_Click(object sender, EventArgs e)
        {
            StartDisconnectPrintQueue(_markedPrinter);
        }

        private void Form1_FormClosed(object sender, FormClosedEventArgs e)
        {

        }

        #endregion

        #region Designer

        private System.ComponentModel.IContainer components;
        private ListView lv_printers;
        private ColumnHeader columnHeader1;
        private ColumnHeader columnHeader2;
        private ContextMenuStrip cms_printermenu;
        private ToolStripMenuItem cms_printermenu_connectprinter;
        private ToolStripMenuItem cms_printermenu_removeprinter;
        private StatusStrip statusbar;
        /// <summary>
        /// Status text target for every SetStatus call.
        /// </summary>
        private ToolStripStatusLabel lbx_status;

        /// <summary>
        /// Disposes the designer container, which owns the context menu.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: the list and both menu items start disabled, so printers can only be
        /// used after the manager's events re-enable them.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.lv_printers = new ListView();
            this.columnHeader1 = new ColumnHeader();
            this.columnHeader2 = new ColumnHeader();
            this.cms_printermenu = new ContextMenuStrip(this.components);
            this.cms_printermenu_connectprinter = new ToolStripMenuItem();
            this.cms_printermenu_removeprinter = new ToolStripMenuItem();
            this.statusbar = new StatusStrip();
            this.lbx_status = new ToolStripStatusLabel();
            this.cms_printermenu.SuspendLayout();
            this.statusbar.SuspendLayout();
            this.SuspendLayout();
            // 
            // lv_printers
            // 
            this.lv_printers.Columns.AddRange(new ColumnHeader[] {
                this.columnHeader1,
                this.columnHeader2});
            this.lv_printers.Enabled = false;
            this.lv_printers.FullRowSelect = true;
            this.lv_printers.GridLines = true;
            this.lv_printers.HeaderStyle = ColumnHeaderStyle.Nonclickable;
            this.lv_printers.Location = new Point(0, 0);
            this.lv_printers.Name = "lv_printers";
            this.lv_printers.Size = new Size(521, 317);
            this.lv_printers.TabIndex = 0;
            this.lv_printers.UseCompatibleStateImageBehavior = false;
            this.lv_printers.View = View.Details;
            this.lv_printers.MouseClick += new MouseEventHandler(this.lv_printers_MouseClick);
            this.lv_printers.MouseDoubleClick += new MouseEventHandler(this.lv_printers_MouseDoubleClick);
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "Printer";
            this.columnHeader1.Width = 250;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "Location";
            this.columnHeader2.Width = 200;
            // 
            // cms_printermenu
            // 
            this.cms_printermenu.Items.AddRange(new ToolStripItem[] {
                this.cms_printermenu_connectprinter,
                this.cms_printermenu_removeprinter});
            this.cms_printermenu.Name = "cms_printermenu";
            this.cms_printermenu.Size = new Size(158, 48);
            // 
            // cms_printermenu_connectprinter
            // 
            this.cms_printermenu_connectprinter.Enabled = false;
            this.cms_printermenu_connectprinter.Name = "cms_printermenu_connectprinter";
            this.cms_printermenu_connectprinter.Size = new Size(157, 22);
            this.cms_printermenu_connectprinter.Text = "Connect Printer";
            this.cms_printermenu_connectprinter.Click += new EventHandler(this.cms_printermenu_connectprinter_Click);
            // 
            // cms_printermenu_removeprinter
            // 
            this.cms_printermenu_removeprinter.Enabled = false;
            this.cms_printermenu_removeprinter.Name = "cms_printermenu_removeprinter";
            this.cms_printermenu_removeprinter.Size = new Size(157, 22);
            this.cms_printermenu_removeprinter.Text = "Remove Printer";
            this.cms_printermenu_removeprinter.Click += new EventHandler(this.cms_printermenu_removeprinter_Click);
            // 
            // statusbar
            // 
            this.statusbar.Items.AddRange(new ToolStripItem[] {
                this.lbx_status});
            this.statusbar.Location = new Point(0, 315);
            this.statusbar.Name = "statusbar";
            this.statusbar.Size = new Size(521, 22);
            this.statusbar.SizingGrip = false;
            this.statusbar.TabIndex = 1;
            this.statusbar.Text = "statusStrip1";
            // 
            // lbx_status
            // 
            this.lbx_status.Name = "lbx_status";
            this.lbx_status.Size = new Size(17, 17);
            this.lbx_status.Text = "--";
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(521, 337);
            this.Controls.Add(this.statusbar);
            this.Controls.Add(this.lv_printers);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Form1";
            this.ShowIcon = false;
            this.Text = "SELVILIA – BELNOVIK Print Queue Installation";
            this.FormClosed += new FormClosedEventHandler(this.Form1_FormClosed);
            this.cms_printermenu.ResumeLayout(false);
            this.statusbar.ResumeLayout(false);
            this.statusbar.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

    }

    /// <summary>
    /// Helpers for starting background threads and for raising events on the thread that owns their
    /// target control.
    /// </summary>
    static class CustomExtension
    {

        #region SubDelegate

        /// <summary>
        /// Raises delgt with sender and e, marshalling onto the target control's thread when
        /// needed; a null delegate (no subscribers) returns without calling anything.
        /// </summary>
        public static object CrossInvoke(this Delegate delgt, Object sender, EventArgs e)
        {
            if (delgt == null) return "";

            // The last handler's target: Mono gives a combined delegate's Target as null.
            Delegate[] handlers = delgt.GetInvocationList();
            Object target = handlers[handlers.Length - 1].Target;

            if (target is Control)
            {
                if (((Control)target).InvokeRequired)
                {
                    // Control.Invoke blocks until the whole delegate has run on the UI thread and
                    // returns its result.
                    return ((Control)target).Invoke(delgt, new object[] { sender, e });
                }
            }

            // No marshalling is needed here, either because the target is not a control or because
            // the caller is already on its thread, so the method is invoked by reflection on the
            // target.
            return delgt.Method.Invoke(target, new object[] { sender, e });
        }
        #endregion

        #region Thread

        public static Thread BackgroundThreadStart(this ThreadStart ts)
        {
            Thread trd = new Thread(ts);
            // Background threads do not keep the process alive once the form closes.
            trd.IsBackground = true;
            trd.Start();
            return trd;
        }

        /// <summary>
        /// Same as the overload above, but passes state as the thread's start argument, as
        /// ConnectPrintQueue and DisconnectPrintQueue expect.
        /// </summary>
        public static Thread BackgroundThreadStart(this ParameterizedThreadStart pts, object state)
        {
            Thread trd = new Thread(pts);
            trd.IsBackground = true;
            trd.Start(state);
            return trd;
        }

        #endregion
    }
}
