/*
 * Holds shared static helpers for license activation and also serves as a small status window.
 * GetServiceClient builds a SOAP client for the configured server with short timeouts.
 * IsValidEmail screens addresses, and GetAppInfo packs user and machine details into one encrypted
 * string for the server. GetCurrentFileInfo builds a separate encrypted description of the running
 * executable. ExitForm closes the status window from any thread.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;
using System.Net;
using System.IO;
using System.Reflection;
using System.Security.Principal;
using System.ServiceModel;
using System.Text.RegularExpressions;

namespace BrimeRo.License
{
    public class LicenseForm : Form
    {
        /// <summary>
        /// Set once when the type loads, and the LICENSE_SERVER_URI environment variable overrides
        /// the built-in endpoint. GetServiceClient reads it on every call.
        /// </summary>
        public static string serverURI = Environment.GetEnvironmentVariable("LICENSE_SERVER_URI") ?? "http://www.license-server.example/WebService.asmx";
        public static string EmailAccount = string.Empty;
        public static string LicenseKey = string.Empty;
        public static long ExpireTime = 0;
        /// <summary>
        /// Starts at zero. GetCurrentFileInfo reports it as "ElapseTime:" followed by the value.
        /// </summary>
        public static long ElapseTime = 0;

        public static bool IsVerificationCodeSent = false;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label label_text;

        public LicenseForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Lets callers reuse the form as a status window with their own caption and message.
        /// </summary>
        public LicenseForm(string caption, string text)
        {
            InitializeComponent();
            this.Text = caption;
            label_text.Text = text;
        }

        /// <summary>
        /// Can be called from any thread. Off the UI thread it re-enters itself through Invoke, so
        /// Close always runs on the thread that owns the form.
        /// </summary>
        public void ExitForm()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new Action(() => ExitForm()));
            }
            else
            {
                this.Close();
            }
        }

        /// <summary>
        /// Builds a new client on each call and never returns a cached one. All four binding
        /// timeouts are set to ten seconds in place of the binding defaults.
        /// </summary>
        public static BrimeRo.License.ServiceReference1.ServiceSoapClient GetServiceClient(ref string lastError)
        {
            BrimeRo.License.ServiceReference1.ServiceSoapClient soapClient = null;

            try
            {
                BasicHttpBinding binding = new BasicHttpBinding();
                binding.OpenTimeout = new TimeSpan(0, 0, 10);
                binding.CloseTimeout = new TimeSpan(0, 0, 10);
                binding.SendTimeout = new TimeSpan(0, 0, 10);
                binding.ReceiveTimeout = new TimeSpan(0, 0, 10);
                // A malformed serverURI makes the Uri constructor throw. The catch below turns
                // this into lastError and a null return.
                EndpointAddress endpoint = new EndpointAddress(new Uri(serverURI));
                soapClient = new BrimeRo.License.ServiceReference1.ServiceSoapClient(binding, endpoint);

            }
            catch (Exception ex)
            {
                lastError = "Connecting to server failed with error " + ex.Message;
            }

            return soapClient;


        }

        /// <summary>
        /// The domain check runs before the pattern. The domain is the text after the first '@',
        /// lowercased; with no '@' the whole address is used. A domain found in the provider string
        /// returns false without trying the regex.
        /// </summary>
        public static bool IsValidEmail(string email)
        {
            // Matching ignores case. The local part is either a quoted string, or characters with
            // no leading or trailing dot and no consecutive dots. The domain must end with a dot
            // followed by at least two letters.
            Regex rx = new Regex(@"^(?!\.)(""([^""\r\\]|\\[""\r\\])*""|([-a-z0-9!#$%&'*+/=?^_`{|}~]|(?<!\.)\.)*)(?<!\.)@[a-z0-9][\w\.-]*[a-z0-9]\.[a-z][a-z\.]*[a-z]$",RegexOptions.IgnoreCase);
            string domain = email.Substring(email.IndexOf('@') + 1).ToLower();
            string freeMailProviders = "gmail.com, yahoo.com, outlook.com, aol.com, hotmail.com, outlook.com, icloud.com, qq.com, 163.com, gmx.com, zoho.com, 126.com";
            if (freeMailProviders.IndexOf(domain) >= 0)
            {
                return false;
            }

            return rx.IsMatch(email);

        }

        /// <summary>
        /// Pads the certificate name and serial with empty strings, so the packed string ends in
        /// two empty fields.
        /// </summary>
        public static string GetAppInfo(string fullName, string companyName, string emailAccount, string verificationNumber, string computerGuid, string inProcessName) 
        {
            return GetAppInfo(fullName, companyName, emailAccount, verificationNumber, computerGuid, inProcessName, "", "");

        }
        public static string GetAppInfo(string fullName, string companyName, string emailAccount, string verificationNumber, string computerId, string processName,string certName,string certSerial)
        {

            // Host-name lookup goes through DNS. A failure here throws out of this method, whereas
            // GetCurrentFileInfo swallows such failures.
            string hostName = System.Net.Dns.GetHostEntry(System.Environment.MachineName).HostName;
            string osName = Utils.GetOsName();

            // The reported version comes from FilterAPI.Dll beside the entry assembly, not from
            // this program. GetVersionInfo throws FileNotFoundException when that file is absent.
            FileVersionInfo myFileVersionInfo = FileVersionInfo.GetVersionInfo(Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "FilterAPI.Dll"));

            string appVersion = myFileVersionInfo.ProductVersion;

            // Eleven ';'-separated fields in fixed order: name, company, email, host, computer id,
            // process, OS, verification value, version, certificate name and certificate serial.
            string appInfo = fullName + ";" + companyName + ";" + emailAccount + ";" + hostName + ";" + computerId + ";" + processName + ";" + osName + ";" + verificationNumber + ";" + appVersion
                            + ";" + certName + ";" + certSerial;
            string encryptAppInfo = Utils.AESEncryptDecryptStr(appInfo, Utils.EncryptType.Encryption);
            return encryptAppInfo;
        }

        /// <summary>
        /// Describes the running executable. Any exception in the outer block leaves the empty
        /// string as the result.
        /// </summary>
        public static string GetCurrentFileInfo()
        {
            string appInfo = string.Empty;
            try
            {
                string procssOwner = WindowsIdentity.GetCurrent().Name;
                string hostName = System.Net.Dns.GetHostEntry(System.Environment.MachineName).HostName;
                string processName = Process.GetCurrentProcess().MainModule.FileName;
                // Uses the executing assembly's version, unlike GetAppInfo, which reads
                // FilterAPI.Dll.
                string appVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();

                string elapseTime = "ElapseTime:" + (LicenseForm.ElapseTime).ToString();
                string datetimeInfo = "CreateDate:" + File.GetCreationTime(processName).ToShortDateString();
                // If uninst.exe sits beside the executable, its write date is reported as
                // InstallDate. Otherwise the executable's own write date is reported as
                // DownloadDate.
                string uninstProcessName = Path.GetDirectoryName(processName) + "\\uninst.exe";
                if (File.Exists(uninstProcessName))
                {
                    datetimeInfo += ",InstallDate:" + File.GetLastWriteTime(uninstProcessName).ToShortDateString();
                }
                else
                {
                    datetimeInfo += ",DownloadDate:" + File.GetLastWriteTime(processName).ToShortDateString();
                }

                // A failure reading the size is swallowed, so the rest of the string is still
                // built.
                try
                {
                    //get file size
                    System.IO.FileInfo fileInfo = new System.IO.FileInfo(processName);
                    long fileSize=fileInfo.Length;
                    datetimeInfo += ";size:" + fileSize.ToString();
                }
                catch
                {

                }

                // Resulting shape before encryption:
                // "OS:<os>;ElapseTime:0;<owner>;<host>;<path>;<version>;CreateDate:<d>,InstallDate:<d>;size:<n>;",
                // ending in a semicolon.
                appInfo = "OS:" + Utils.GetOsName()+";" + elapseTime + ";" +  procssOwner + ";" + hostName + ";" + processName + ";" + appVersion + ";" + datetimeInfo + ";";
                appInfo = Utils.AESEncryptDecryptStr(appInfo, Utils.EncryptType.Encryption);
            }
            catch
            { 
            }

            return appInfo;
        }
        #region Windows Form Designer generated code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LicenseForm));
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.label_text = new System.Windows.Forms.Label();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.label_text);
            this.groupBox1.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBox1.Location = new System.Drawing.Point(0, 0);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(235, 65);
            this.groupBox1.TabIndex = 2;
            this.groupBox1.TabStop = false;
            // 
            // label_text
            // 
            this.label_text.AutoSize = true;
            this.label_text.Location = new System.Drawing.Point(6, 28);
            this.label_text.Name = "label_text";
            this.label_text.Size = new System.Drawing.Size(188, 13);
            this.label_text.TabIndex = 4;
            this.label_text.Text = "Activating the demo license.................";
            // 
            // ActivateForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(235, 66);
            this.Controls.Add(this.groupBox1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ActivateForm";
            this.Text = "Activation";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
