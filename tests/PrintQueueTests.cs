/*
 * Tests what Form1 shows at startup and on tab changes, the version check, removing an installed
 * printer, and PrinterManager's load. The last two tests use PrinterManager without a window and
 * wait for its PrinterLoaded event through Load.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace valvalio.Tests
{
    public class PrintQueueTests : Harness
    {
        [Fact]
        public void StartListsThePrintersAndMarksTheInstalledOnes()
        {
            Installed(B204);
            Start();
            WaitForStatus("Ready !");

            // Expects five rows on the first tab from the lists the service answers by default,
            // each showing caption and location.
            Assert.Equal(5, OnUi(() => Field<ListView>(form, "lv_printers").Items.Count));
            Assert.Equal(new[] { @"prn-barn\B204-Mono", "Barn, room 204" }, Row("B204-Mono").SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text));
            // Installed queues are marked LightCyan, and the rest White.
            Assert.Equal(Color.LightCyan, Row("B204-Mono").BackColor);
            Assert.Equal(Color.White, Row("B101-Colour").BackColor);
        }

        [Fact]
        public void TabsShowTheirLocationsPrintersOrText()
        {
            Start();
            WaitForStatus("Ready !");
            var tabs = Field<TabControl>(form, "tc_locations");
            var list = Field<ListView>(form, "lv_printers");

            // Tabs 1 and 2 filter rows by location. Tab 4 hides the list and shows a single
            // LinkLabel.
            OnUi(() => tabs.SelectedIndex = 1);
            Assert.Equal(new[] { "Barn, room 101", "Barn, room 204", "Barn, library" }, OnUi(() => list.Items.Cast<ListViewItem>().Select(i => i.SubItems[1].Text).ToArray()));
            OnUi(() => tabs.SelectedIndex = 2);
            Assert.Equal(new[] { "Satellite, room 12", "Satellite, lobby" }, OnUi(() => list.Items.Cast<ListViewItem>().Select(i => i.SubItems[1].Text).ToArray()));
            OnUi(() => tabs.SelectedIndex = 4);
            Assert.False(OnUi(() => list.Visible));
            Assert.Equal("helpdesk@support.example", OnUi(() => tabs.TabPages[4].Controls.OfType<LinkLabel>().Single().Text));
        }

        [Fact]
        public void OtherVersionOffersTheDownload()
        {
            // A served version that differs from GLOBALS.VERSION must give the green release
            // status and a window titled "Message".
            Serve("version", "0");
            Start();
            WaitForStatus("New version has been released.");

            Assert.Equal(Color.Green, StatusColor);
            Form box = null;
            WaitFor(() => (box = OnUi(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == "Message"))) != null);
            // Closed on the UI thread. The 0 only gives OnUi a Func to run.
            OnUi(() => { box.Close(); return 0; });
        }

        [Fact]
        public void UnansweredVersionCheckReportsNoNetwork()
        {
            // With the version file removed, the check gets no answer and must show red.
            Serve("version", null);
            Start();
            WaitForStatus("No network connection!!");

            Assert.Equal(Color.Red, StatusColor);
        }

        [Fact]
        public void RemoveDisconnectsTheInstalledPrinter()
        {
            Installed(B204, OFFICE);
            Start();
            WaitForStatus("Ready !");

            Menu("cms_printermenu_removeprinter_Click", "B204-Mono");
            WaitForStatus(@"Disconnected Print Queue \\prn-barn.corp.example\b204-mono");

            // The removed printer's line goes and OFFICE stays, followed by the trailing newline
            // that WriteAllLines adds.
            Assert.Equal(OFFICE + "\n", StateFile("printers.txt"));
            Assert.Equal(Color.White, Row("B204-Mono").BackColor);
        }

        [Fact]
        public void UnansweredListFailsTheLoad()
        {
            // Without the barn list, the load must report failure.
            Serve("barn", null);

            Assert.False(Load(new PrinterManager()).Success);
        }

        [Fact]
        public void EmptyListsLoadNoPrinters()
        {
            Serve("barn", "[]");
            Serve("satellite", "[]");
            var manager = new PrinterManager();

            Assert.True(Load(manager).Success);
            Assert.Empty(manager.GetAllPrinters());
        }

        private static PrinterLoadedEventArgs Load(PrinterManager manager)
        {
            PrinterLoadedEventArgs loaded = null;
            var done = new ManualResetEventSlim();
            // The handler is attached before Initialize, so an event raised before Initialize
            // returns is still caught.
            manager.PrinterLoaded += (s, e) => { loaded = e; done.Set(); };
            manager.Initialize();
            Assert.True(done.Wait(20000));
            return loaded;
        }
    }
}
