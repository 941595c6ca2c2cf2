/*
 * Exercises the connect menu item through Harness. Each test starts Form1, waits for "Ready !",
 * invokes the handler on a row, and answers or cancels the credential dialog. It then checks the
 * status line, the row colour and the files collected in STUBS_STATE: printers.txt,
 * credentials.txt and connections.txt. The last test calls Cred directly.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using Xunit;

namespace valvalio.Tests
{
    public class ConnectTests : Harness
    {
        /// <summary>
        /// AddPrinterConnection splits this name after its leading backslashes into server and
        /// share. These become the ServerName and ShareName fields expected in printers.txt below.
        /// </summary>
        private const string B101 = @"\\prn-barn.corp.example\b101-colour";

        [Fact]
        public void ConnectWithAListedUserInstallsTheQueue()
        {
            // OFFICE is installed first, so the new queue must be appended after an existing line
            // rather than replace it.
            Installed(OFFICE);
            Start();
            WaitForStatus("Ready !");

            Menu("cms_printermenu_connectprinter_Click", "B101-Colour");
            Answer("jdoe", "Printer-2026", "btn_ok");
            WaitForStatus("Print Queue " + B101 + " Connected.");

            Assert.Equal(Color.Green, StatusColor);
            Assert.Equal(Color.LightCyan, Row("B101-Colour").BackColor);
            Assert.Equal(OFFICE + "\n" + B101 + "\t\\\\prn-barn.corp.example\tb101-colour\tFalse\t0\n", StateFile("printers.txt"));
            // Only the start of the line is compared: the target, type 2
            // (CRED_TYPE_DOMAIN_PASSWORD) and the domain-qualified user.
            Assert.StartsWith("prn-barn.corp.example\t2\tSELVILIA\\jdoe\t", StateFile("credentials.txt"));
            Assert.Equal("\\\\prn-barn.corp.example\tSELVILIA\\jdoe\n", StateFile("connections.txt"));
        }

        [Fact]
        public void WrongPasswordRemovesTheCredentialAndAsksAgain()
        {
            Start();
            WaitForStatus("Ready !");

            Menu("cms_printermenu_connectprinter_Click", "B101-Colour");
            Answer("jdoe", "wrong", "btn_ok");
            WaitForStatus("User credential is not correct.");

            Assert.Equal("", StateFile("credentials.txt"));
            Assert.Equal("", StateFile("printers.txt"));
            Menu("cms_printermenu_connectprinter_Click", "B101-Colour");
            Answer("", "", "btn_cancel");
        }

        [Fact]
        public void QueueThatTheSpoolerRefusesIsReportedNotFound()
        {
            // The expected status shows a queue name without leading backslashes, which
            // AddPrinterConnection rejects, so nothing is installed.
            Serve("barn", "[{\"Caption\": \"prn-barn\\\\B101-Colour\", \"Location\": \"Barn, room 101\", \"ServerName\": \"prn-barn.corp.example\", \"ShareName\": \"B101-Colour\"}]");
            Start();
            WaitForStatus("Ready !");

            Menu("cms_printermenu_connectprinter_Click", "B101-Colour");
            Answer("jdoe", "Printer-2026", "btn_ok");
            WaitForStatus(@"Print Queue prn-barn.corp.example\b101-colour Not Found.");

            Assert.Equal("", StateFile("printers.txt"));
        }

        [Fact]
        public void CancelOrEmptyUserNameSavesAndConnectsNothing()
        {
            Start();
            WaitForStatus("Ready !");

            // Both buttons are pressed with an empty user name. Each must keep the status and
            // leave all three files absent or empty, since StateFile reads both cases as empty.
            foreach (string button in new[] { "btn_cancel", "btn_ok" })
            {
                Menu("cms_printermenu_connectprinter_Click", "B101-Colour");
                Answer("", "Printer-2026", button);

                Assert.Equal("Ready !", Status);
                Assert.Equal("", StateFile("credentials.txt") + StateFile("connections.txt") + StateFile("printers.txt"));
            }
        }

        [Fact]
        public void SavedCredentialIsUsedUnlessPersistedForTheLocalMachine()
        {
            Start();
            WaitForStatus("Ready !");
            // Gives Form1 a cached credential through its private field, so with a
            // session-persisted entry the connect completes without any dialog.
            typeof(Form1).GetField("credential", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(form, new UserCredential("jdoe", Secure("Printer-2026")));

            Cred.AddDomainUserCredential("prn-barn.corp.example", "jdoe", Secure("Printer-2026"));
            Menu("cms_printermenu_connectprinter_Click", "B101-Colour");
            WaitForStatus("Print Queue " + B101 + " Connected.");

            // Rewrites the entry with its last field set to 2, equal to
            // CRED_PERSIST_LOCAL_MACHINE, so the next connect must show the dialog again.
            File.WriteAllText(Path.Combine(Environment.GetEnvironmentVariable("STUBS_STATE"), "credentials.txt"), "prn-barn.corp.example\t2\tSELVILIA\\jdoe\t\t2\n");
            Menu("cms_printermenu_connectprinter_Click", "B204-Mono");
            Answer("", "", "btn_cancel");
        }

        [Fact]
        public void UnknownTargetReadsAsMissing()
        {
            IntPtr credential;

            Assert.False(Cred.ReadDomainUserCredential("unknown.corp.example", out credential));
            Assert.False(Cred.RemoveDomainUserCredential("unknown.corp.example"));
        }
    }
}
