/*
 * Shared base for the UI tests. The constructor empties a fixed temp folder, points STUBS_STATE at
 * it and serves the current version. Serve edits files of the print-queue service in place, and
 * Dispose writes their first contents back. Start runs Form1 with its own message loop on an STA
 * thread. Every later read of a control goes through OnUi and reflection on private fields, and
 * WaitFor polls until a condition holds. Tests call Serve and Installed before Start.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace valvalio.Tests
{
    /// <summary>
    /// Runs the window as Program does, against the print-queue service that stubs/serve.sh serves
    /// and an empty STUBS_STATE folder for each test.
    /// </summary>
    public abstract class Harness : IDisposable
    {
        /// <summary>
        /// Tab-separated printers.txt lines in the field order that Win32Printer.Load reads: Name,
        /// ServerName, ShareName, Default, PrinterState.
        /// </summary>
        protected const string B204 = "\\\\prn-barn.corp.example\\b204-mono\t\\\\prn-barn.corp.example\tb204-mono\tFalse\t0";
        protected const string OFFICE = "\\\\local\\office\t\\\\local\toffice\tTrue\t0";

        private static readonly string State = Path.Combine(Path.GetTempPath(), "valvalio-tests");
        /// <summary>
        /// Resolved four folders above the test assembly's folder. Files under it are rewritten in
        /// place, not copied.
        /// </summary>
        private static readonly string Service = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/service/pqueue/printers/api");
        private readonly Dictionary<string, string> served = new Dictionary<string, string>();
        protected Form1 form;

        protected Harness()
        {
            if (Directory.Exists(State))
            {
                Directory.Delete(State, true);
            }
            Directory.CreateDirectory(State);
            Environment.SetEnvironmentVariable("STUBS_STATE", State);
            Serve("version", GLOBALS.VERSION);
        }

        /// <summary>What the service answers for name during this test; null: it answers no list.</summary>
        protected void Serve(string name, string content)
        {
            string path = Path.Combine(Service, name);
            // Only the first original is kept, so several Serve calls on one name still restore
            // the content from before the test. The file must exist at the first call, or
            // ReadAllText throws.
            if (!served.ContainsKey(name))
            {
                served[name] = File.ReadAllText(path);
            }
            if (content == null)
            {
                File.Delete(path);
            }
            else
            {
                File.WriteAllText(path, content);
            }
        }

        protected static void Installed(params string[] lines)
        {
            File.WriteAllLines(Path.Combine(State, "printers.txt"), lines);
        }

        protected static string StateFile(string name)
        {
            string path = Path.Combine(State, name);
            return File.Exists(path) ? File.ReadAllText(path) : "";
        }

        protected static System.Security.SecureString Secure(string text)
        {
            var secure = new System.Security.SecureString();
            foreach (char c in text)
            {
                secure.AppendChar(c);
            }
            return secure;
        }

        protected void Start()
        {
            var shown = new ManualResetEventSlim();
            var thread = new Thread(() =>
            {
                form = new Form1();
                form.Shown += (s, e) => shown.Set();
                Application.Run(form);
            });
            // WinForms needs an STA thread, and a background thread does not keep the test process
            // alive if a form is left open.
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            Assert.True(shown.Wait(20000));
        }

        protected T OnUi<T>(Func<T> f)
        {
            return (T)form.Invoke(f);
        }

        protected static T Field<T>(object owner, string name)
        {
            // GetField with these flags does not return private fields of a base class. So a Form1
            // is looked up through typeof(Form1), even if its runtime type derives from it.
            Type type = owner is Form1 ? typeof(Form1) : owner.GetType();
            return (T)type.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        protected string Status
        {
            get { return OnUi(() => Field<ToolStripStatusLabel>(form, "lbx_status").Text); }
        }

        protected Color StatusColor
        {
            get { return OnUi(() => Field<ToolStripStatusLabel>(form, "lbx_status").ForeColor); }
        }

        protected ListViewItem Row(string share)
        {
            return OnUi(() => Field<ListView>(form, "lv_printers").Items.Cast<ListViewItem>().First(i => ((Printer)i.Tag).ShareName == share));
        }

        protected void WaitFor(Func<bool> condition)
        {
            DateTime until = DateTime.Now.AddSeconds(20);
            while (!condition())
            {
                // Fails the test after 20 seconds and shows the status at that moment. The
                // condition is polled every 100 ms.
                Assert.True(DateTime.Now < until, "timed out at status: " + Status);
                Thread.Sleep(100);
            }
        }

        protected void WaitForStatus(string status)
        {
            WaitFor(() => Status == status);
        }

        /// <summary>Clicks a context-menu item on the printer, as after a right-click on its row.</summary>
        protected void Menu(string item, string share)
        {
            Printer printer = (Printer)Row(share).Tag;
            // BeginInvoke, not Invoke: the handler may show the modal credential dialog. Invoke
            // would block the test thread until that dialog closed, so Answer could never run.
            form.BeginInvoke((MethodInvoker)delegate
            {
                typeof(Form1).GetField("_markedPrinter", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(form, printer);
                typeof(Form1).GetMethod(item, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { null, EventArgs.Empty });
            });
        }

        protected CredentialDialog Dialog()
        {
            CredentialDialog dialog = null;
            WaitFor(() => (dialog = OnUi(() => Application.OpenForms.OfType<CredentialDialog>().FirstOrDefault())) != null);
            return dialog;
        }

        /// <summary>Fills the credential dialog and presses btn_ok or btn_cancel.</summary>
        protected void Answer(string username, string password, string button)
        {
            CredentialDialog dialog = Dialog();
            dialog.Invoke((MethodInvoker)delegate
            {
                Field<TextBox>(dialog, "tb_username").Text = username;
                Field<TextBox>(dialog, "tb_password").Text = password;
                Field<Button>(dialog, button).PerformClick();
            });
            // Waits for the dialog to close, so the next step sees what the answer caused.
            WaitFor(() => OnUi(() => !Application.OpenForms.OfType<CredentialDialog>().Any()));
        }

        public void Dispose()
        {
            if (form != null)
            {
                form.Invoke((MethodInvoker)form.Close);
            }
            // Restores every edited service file, including ones Serve deleted, even when the test
            // failed.
            foreach (var file in served)
            {
                File.WriteAllText(Path.Combine(Service, file.Key), file.Value);
            }
        }
    }
}
