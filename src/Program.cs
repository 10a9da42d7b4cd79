/*
 * Entry point that picks an activation mode from the first command-line argument. It first calls
 * Utils.CopyOSPlatformDependentFiles and sets up visual styles. It then splits the argument into a
 * command and a license token and opens the matching form, or prints the computer GUID. With no
 * argument, or an unknown command, it shows a usage warning. Any exception ends in a fatal-error
 * box that includes lastError.
 */
using System;
using System.Windows.Forms;

namespace BrimeRo.License
{
    static class Program
    {
        /// <summary>
        /// An empty or whitespace-only message is replaced by the built-in usage text.
        /// </summary>
        private static void PrintUsage(string errorMessage)
        {
            string text = errorMessage;
            if (text.Trim().Length==0)
            {
                text = "To obtain a license for building your own application, you first need to get a license token, then run the following command in the DOS prompt:\r\n\r\n";
                text += "ActivateLicense licenseToken\r\n\r\n";
                text += "Please contact info@vendor.example using your company email address to request a trial license.";
            }
            MessageBox.Show(text, "ActivateLicense", MessageBoxButtons.OK, MessageBoxIcon.Warning);

        }

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            string lastError = string.Empty;

            try
            {
                // Runs before any argument handling. If it throws, the catch below shows lastError
                // next to the exception.
                Utils.CopyOSPlatformDependentFiles(ref lastError);

                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                if (args.Length > 0)
                {
                    // The whole argument is lowercased, so the token is lowercased too.
                    // "Trial-AB12" gives splitIndex 5, token "ab12" and command "trial". With no
                    // hyphen, both token and command are the whole argument. A leading hyphen
                    // makes index 0, which is replaced by the length, so the command keeps the
                    // hyphen and falls to default.
                    string opt = args[0].ToLower();
                    int splitIndex = opt.IndexOf('-');
                    string licenseToken = opt.Substring(splitIndex + 1);
                    if (splitIndex <= 0)
                    {
                        splitIndex = opt.Length;
                    }
                    string command = opt.Substring(0, splitIndex);

                    switch (command) 
                    {
                        case "oem":
                            Application.Run(new ActivateOEMLicenseForm(licenseToken));
                            break;
                        case "guid":
                            // Prints the same "N"-format GUID that the activation form displays.
                            string guid = Utils.GetComputerGuid().ToString("N");
                            Console.WriteLine("The Computer GUID:" + guid);
                            break;
                        case "trial":
                        case "dev":
                        case "user":
                        case "house":
                        case "inhouse":

                            Application.Run(new ActivateLicenseForm(command, licenseToken));
                            break;

                        default:
                            PrintUsage("Invalid license token. Please contact support@vendor.example for assistance.");
                            break;

                    }

                    // Returns after any command. Only a missing argument reaches the usage text in
                    // the else branch.
                    return;


                }
                else
                {
                    PrintUsage(String.Empty);

                }
            }
            catch (Exception ex)
            {
                // Shows the exception message, lastError and stack trace, then exits.
                MessageBox.Show("Application failed to start.\n\nMessage: " + ex.Message + "," + lastError + "\n\nTrace: " + ex.StackTrace, "Fatal Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;

            }
        }

    }
}
