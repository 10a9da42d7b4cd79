/*
 * Checks each command-line argument and two parts of LicenseForm, running the program through
 * ProgramRun. No argument or an unknown one shows a single warning box, while guid prints a stable
 * id without any box. Every start refreshes the platform DLL beside the exe, and each license
 * option opens the activation form with its own title. LicenseForm is also run directly on its own
 * thread, and GetCurrentFileInfo's encrypted result is decrypted with Utils and matched field by
 * field.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace BrimeRo.License.Tests
{
    public class ProgramTests
    {
        [Fact]
        public void NoArgument_WarnsHowToObtainALicense()
        {
            ProgramRun run = new ProgramRun().Start(new string[0]);

            Assert.StartsWith("ActivateLicense: To obtain a license", Assert.Single(run.MessageBoxes));
        }

        [Fact]
        public void UnknownCommand_WarnsOfAnInvalidToken()
        {
            ProgramRun run = new ProgramRun().Start(new[] { "abc-1234" });

            Assert.StartsWith("ActivateLicense: Invalid license token. Please contact", Assert.Single(run.MessageBoxes));
        }

        [Fact]
        public void Guid_PrintsTheSameComputerGuidOnEveryRun()
        {
            ProgramRun first = new ProgramRun().Start(new[] { "guid" });
            // The second run uses upper case, so the command must be accepted regardless of case,
            // and both runs must print identical text.
            ProgramRun second = new ProgramRun().Start(new[] { "GUID" });

            // This matches Guid.ToString("N"): 32 lowercase hex digits with no hyphens.
            Assert.Matches("^The Computer GUID:[0-9a-f]{32}\r?\n$", first.Output);
            Assert.Equal(first.Output, second.Output);
            Assert.Empty(first.MessageBoxes);
        }

        [Fact]
        public void EveryStart_CopiesThePlatformFilesBesideTheExe()
        {
            string programFilterApi = Path.Combine(ProgramRun.ProgramFolder, "FilterAPI.Dll");
            string platformFilterApi = Path.Combine(ProgramRun.ProgramFolder, Environment.Is64BitProcess ? "x64" : "win32", "FilterAPI.Dll");
            // Deleting the file first makes the comparison prove that the start copied it, rather
            // than finding a leftover copy.
            File.Delete(programFilterApi);

            new ProgramRun().Start(new[] { "guid" });

            Assert.Equal(File.ReadAllBytes(platformFilterApi), File.ReadAllBytes(programFilterApi));
        }

        [Theory]
        [InlineData("trial-1234", "Activate trial license key")]
        [InlineData("dev-1234", "Activate development license key")]
        [InlineData("user-1234", "Activate In House License Key")]
        [InlineData("house-1234", "Activate license key")]
        [InlineData("inhouse-1234", "Activate license key")]
        [InlineData("oem-1234", "Activate license key")]
        public void Command_OpensTheActivationFormForItsOption(string argument, string title)
        {
            string shownTitle = null, computerGuid = null, processLabel = null;
            bool hasIcon = false;

            ProgramRun run = new ProgramRun().Start(new[] { argument }, form =>
            {
                shownTitle = form.Text;
                hasIcon = form.Icon != null;
                computerGuid = ProgramRun.Find<TextBox>(form, "textBox_ComputerGUID").Text;
                processLabel = ProgramRun.Find<Label>(form, "label_ProcessName").Text;
                form.Close();
            });

            Assert.Empty(run.MessageBoxes);
            Assert.Equal(title, shownTitle);
            Assert.True(hasIcon);
            Assert.Equal(Utils.GetComputerGuid().ToString("N"), computerGuid);
            // Only the dev option marks the process name as optional, consistent with the
            // activation test that sends an empty process name for dev.
            Assert.Equal(argument.StartsWith("dev"), processLabel.EndsWith(",optional"));
        }

        [Fact]
        public void LicenseForm_ShowsCaptionAndText_AndExitFormClosesItFromAnotherThread()
        {
            string caption = null, text = null;
            LicenseForm form = null;
            // Run with Application.Run on its own thread rather than through ProgramRun, so Join
            // returns only once this form closes.
            Thread ui = new Thread(() =>
            {
                form = new LicenseForm("Activation", "Activating the license key...");
                form.Shown += (sender, e) =>
                {
                    caption = form.Text;
                    text = ProgramRun.Find<Label>(form, "label_text").Text;
                    // ExitForm is called from a new thread to check it can close the form across
                    // threads; if it cannot, the loop never ends and Join times out.
                    new Thread(form.ExitForm).Start();
                };
                Application.Run(form);
            });
            ui.Start();

            Assert.True(ui.Join(TimeSpan.FromSeconds(30)), "ExitForm did not close the form.");
            Assert.Equal("Activation", caption);
            Assert.Equal("Activating the license key...", text);
            // Application.Run disposes its main form on close, so disposal shows the loop ended
            // through this form.
            Assert.True(form.IsDisposed);
        }

        [Fact]
        public void GetCurrentFileInfo_DescribesTheRunningProgram()
        {
            string info = Utils.AESEncryptDecryptStr(LicenseForm.GetCurrentFileInfo(), Utils.EncryptType.Decryption);

            // The info must start with the OS string and an ElapseTime of 0, contain the test
            // process's executable path as a whole field, and end with the date and size fields.
            Assert.StartsWith("OS:" + Utils.GetOsName() + ";ElapseTime:0;", info);
            Assert.Contains(";" + Process.GetCurrentProcess().MainModule.FileName + ";", info);
            Assert.Matches(";CreateDate:[^;]+,(InstallDate|DownloadDate):[^;]+;size:[0-9]+;$", info);
        }
    }
}
