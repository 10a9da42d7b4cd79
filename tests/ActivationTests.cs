/*
 * Drives the activation form end to end. A class fixture starts the LicenseServer process on the
 * port taken from LICENSE_SERVER_URI and queues the encrypted app info each request carries. Each
 * test opens the program through ProgramRun, fills the form, clicks buttons and compares the
 * message boxes shown. The fixture is shared by every test in the class, so its queue persists
 * across them; the good-field test takes one request and decrypts it with Utils to check every
 * field in order.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace BrimeRo.License.Tests
{
    /// <summary>
    /// The license server stand-in (stubs/LicenseServer), started on the port of LICENSE_SERVER_URI (test.runsettings).
    /// </summary>
    public sealed class LicenseServerStandIn : IDisposable
    {
        /// <summary>
        /// Prefix of the server's stdout lines that report a request; the remainder of such a line
        /// is the encrypted app info.
        /// </summary>
        const string requestLine = "ActivateTrialLicense appInfo=";
        readonly Process server;
        /// <summary>
        /// Filled on the process output handler's thread; tests take from it with a timeout rather
        /// than assuming an item is there.
        /// </summary>
        public readonly BlockingCollection<string> Requests = new BlockingCollection<string>();

        public LicenseServerStandIn()
        {
            // Only the port is passed to the server; the variable must hold an absolute URI, or
            // the Uri constructor throws and the fixture fails.
            string port = new Uri(Environment.GetEnvironmentVariable("LICENSE_SERVER_URI")).Port.ToString();
            ManualResetEventSlim listening = new ManualResetEventSlim();
            server = new Process { StartInfo = new ProcessStartInfo("mono", "\"" + Path.Combine(ProgramRun.ProgramFolder, "LicenseServer.exe") + "\" " + port) { UseShellExecute = false, RedirectStandardOutput = true } };
            server.OutputDataReceived += (sender, e) =>
            {
                // e.Data is null when the output stream closes, hence the null checks before
                // StartsWith.
                if (e.Data != null && e.Data.StartsWith(requestLine))
                {
                    Requests.Add(e.Data.Substring(requestLine.Length));
                }
                else if (e.Data != null && e.Data.StartsWith("License server stand-in listening"))
                {
                    listening.Set();
                }
            };
            server.Start();
            // Reading has to start before the wait below, otherwise the ready line is never
            // received and the wait times out.
            server.BeginOutputReadLine();
            // Construction blocks up to 30 seconds for the ready line; a failed assert here fails
            // every test in the class.
            Assert.True(listening.Wait(TimeSpan.FromSeconds(30)), "The license server stand-in did not start.");
        }

        public void Dispose()
        {
            server.Kill();
        }
    }

    public class ActivationTests : IClassFixture<LicenseServerStandIn>
    {
        const string emailError = "Apply license key: The email address is invalid or is a free email provider.";
        readonly LicenseServerStandIn server;

        public ActivationTests(LicenseServerStandIn server)
        {
            this.server = server;
        }

        /// <summary>
        /// Puts passing values into each field the validation checks, except the computer GUID the
        /// form fills itself; tests then overwrite one field to make it wrong.
        /// </summary>
        static void Fill(Form form, string processName)
        {
            ProgramRun.Find<TextBox>(form, "textBox_ProcessName").Text = processName;
            ProgramRun.Find<TextBox>(form, "textBox_Name").Text = "Ann Lee";
            ProgramRun.Find<TextBox>(form, "textBox_Company").Text = "Acme";
            ProgramRun.Find<TextBox>(form, "textBox_Email").Text = "ann.lee@acme-corp.com";
        }

        /// <summary>
        /// For each option, one click must send exactly one request whose decrypted app info has
        /// eleven ";"-separated fields in a fixed order, and must show the server's refusal while
        /// leaving the activated license box empty. The dev case sends an empty process name, which
        /// that option accepts.
        /// </summary>
        [Theory]
        [InlineData("trial-1234", "FileMonitor.exe")]
        [InlineData("dev-1234", "")]
        [InlineData("oem-1234", "FileMonitor.exe")]
        public void Activate_GoodFields_SendsTheAppInfoAndShowsTheServersRefusal(string argument, string processName)
        {
            string computerGuid = null, license = null;

            ProgramRun run = new ProgramRun().Start(new[] { argument }, form =>
            {
                Fill(form, processName);
                // Read before the click so the expected value is the id the form actually sent.
                computerGuid = ProgramRun.Find<TextBox>(form, "textBox_ComputerGUID").Text;
                ProgramRun.Find<Button>(form, "button_ApplyTrialLicense").PerformClick();
                license = ProgramRun.Find<TextBox>(form, "textBox_ActivatedLicense").Text;
                form.Close();
            });

            Assert.Equal("Apply license key: Activate license key failed:The activation was refused by the license server stand-in.", Assert.Single(run.MessageBoxes));
            Assert.Equal("", license);
            // The request arrives asynchronously through the server's stdout, so it is taken with
            // a 10-second wait.
            Assert.True(server.Requests.TryTake(out string request, TimeSpan.FromSeconds(10)), "The request did not reach the stand-in.");
            string appInfo = Utils.AESEncryptDecryptStr(request, Utils.EncryptType.Decryption);
            // The host name comes from DNS rather than MachineName; "1234" in the expected fields
            // is the argument's part after the hyphen.
            string hostName = Dns.GetHostEntry(Environment.MachineName).HostName;
            Assert.Equal(new[] { "Ann Lee", "Acme", "ann.lee@acme-corp.com", hostName, computerGuid, processName, Utils.GetOsName(), "1234", "5.0.0.0", "", "" }, appInfo.Split(';'));
        }

        [Fact]
        public void Activate_WrongField_ShowsItsOwnErrorInsteadOfSending()
        {
            // Each tuple holds a field, a bad value and the expected message; all cases share one
            // program start, and the form is refilled before each so only one field is wrong at a
            // time.
            var cases = new[]
            {
                ("textBox_ProcessName", "", "Apply license key: The process name cannot be empty."),
                ("textBox_ProcessName", "FileMonitor.dll", "Apply license key: The ProcessName must end with .exe."),
                ("textBox_Name", "", "Apply license key: The name field cannot be empty."),
                ("textBox_Email", "", emailError),
                ("textBox_Email", "ann.lee@acme", emailError),
                ("textBox_Email", "ann.lee@gmail.com", emailError),
                ("textBox_ComputerGUID", " ", "Apply license key: The computer Id cannot be empty."),
            };

            ProgramRun run = new ProgramRun().Start(new[] { "trial-1234" }, form =>
            {
                foreach (var (field, value, _) in cases)
                {
                    Fill(form, "FileMonitor.exe");
                    ProgramRun.Find<TextBox>(form, field).Text = value;
                    ProgramRun.Find<Button>(form, "button_ApplyTrialLicense").PerformClick();
                }
                form.Close();
            });

            // The comparison is ordered, so each click must show exactly one message box, in the
            // order of the cases.
            Assert.Equal(cases.Select(c => c.Item3), run.MessageBoxes);
        }

        [Fact]
        public void Copy_PutsTheActivatedLicenseOnTheClipboard()
        {
            string clipboard = null;

            ProgramRun run = new ProgramRun().Start(new[] { "trial-1234" }, form =>
            {
                ProgramRun.Find<TextBox>(form, "textBox_ActivatedLicense").Text = "ACTIVATED-LICENSE-KEY";
                ProgramRun.Find<Button>(form, "button_Copy").PerformClick();
                // The clipboard is read inside the callback because it runs on the program's STA
                // thread.
                clipboard = Clipboard.GetText();
                form.Close();
            });

            Assert.Equal("License Key: The activated license key has been copied to the clipboard.", Assert.Single(run.MessageBoxes));
            Assert.Equal("ACTIVATED-LICENSE-KEY", clipboard);
        }
    }
}
