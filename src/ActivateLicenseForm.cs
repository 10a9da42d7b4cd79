/*
 * Runs the activation dialog that collects a computer GUID, process name, name, company and email,
 * and trades them for a license key. The constructor stores the command-line option and token, and
 * InitForm fills the GUID box. When Activate is clicked, the handler checks each field in turn. It
 * then asks LicenseForm for a SOAP client and for the encrypted app-info string, and calls the
 * server. A returned key is shown in a read-only box that the Copy button sends to the clipboard.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;
using System.Security.Principal;
using System.ServiceModel;

namespace BrimeRo.License
{
    public class ActivateLicenseForm : Form
    {
        private IContainer components = null;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Button button_ApplyTrialLicense;
        private System.Windows.Forms.TextBox textBox_Email;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label_ProcessName;
        private System.Windows.Forms.TextBox textBox_ProcessName;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.TextBox textBox_Name;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.TextBox textBox_ComputerGUID;
        private System.Windows.Forms.TextBox textBox_Company;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Button button_Copy;
        private System.Windows.Forms.TextBox textBox_ActivatedLicense;
        /// <summary>
        /// Token passed in by the caller and forwarded unchanged as the verification value inside
        /// the encrypted app info. It stays empty when the parameterless constructor is used.
        /// </summary>
        string licenseToken = string.Empty;
        /// <summary>
        /// Remembers the command chosen on the command line. Only "dev" changes validation, where
        /// it makes the process name optional.
        /// </summary>
        string _option = string.Empty;
        public ActivateLicenseForm(string option,string _licenseToken)
        {
            InitForm();
            _option = option;
            // Only three options retitle the window. "house" and "inhouse", which Program also
            // routes here, match none of them and keep the designer title.
            if (option == "trial")
            {
                this.Text = "Activate trial license key";
            }
            else if (option == "dev")
            {
                this.Text = "Activate development license key";
                // Makes the label say the process name is optional, which matches the relaxed
                // check in the click handler.
                label_ProcessName.Text += ",optional";
            }
            else if (option == "user")
            {
                this.Text = "Activate In House License Key";
            }

            licenseToken = _licenseToken;
        }

        /// <summary>
        /// Leaves the option and token empty, so the process name is required and an empty token is
        /// sent to the server.
        /// </summary>
        public ActivateLicenseForm()
        {
            InitForm();
        }

        /// <summary>
        /// Shared by both constructors. The GUID is written in "N" format (32 hex digits, no
        /// hyphens). The box is editable, so whatever text it holds at click time is what gets
        /// sent.
        /// </summary>
        private void InitForm()
        {
            InitializeComponent();

            Guid guid = Utils.GetComputerGuid();
            textBox_ComputerGUID.Text = guid.ToString("N");
            this.StartPosition = FormStartPosition.CenterScreen;
        }

        /// <summary>
        /// Checks the fields in screen order and stops at the first failure with an error box. Only
        /// when all checks pass does it build the app info and contact the server.
        /// </summary>
        private void button_ApplyLicense_Click(object sender, EventArgs e)
        {
            string computerGuid = textBox_ComputerGUID.Text;
            if (string.IsNullOrEmpty(computerGuid.Trim()))
            {
                MessageBox.Show("The computer Id cannot be empty.", "Apply license key", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            string processName = textBox_ProcessName.Text;
            if (_option != "dev" && string.IsNullOrEmpty(processName.Trim()))
            {
                MessageBox.Show("The process name cannot be empty.", "Apply license key", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // Applies to every option. A dev user may leave the name blank, but any name given
            // must end in ".exe" in any case: "Monitor.EXE" passes, "Monitor" fails.
            if (processName.Trim().Length > 0 && !processName.ToLower().EndsWith(".exe"))
            {
                MessageBox.Show("The ProcessName must end with .exe.", "Apply license key", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }


            string fullName = textBox_Name.Text;
            if (string.IsNullOrEmpty(fullName.Trim()))
            {
                MessageBox.Show("The name field cannot be empty.", "Apply license key", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // IsValidEmail also rejects listed free-mail domains, which is why one message covers
            // both failures.
            string emailAccount = textBox_Email.Text.Trim();
            if (string.IsNullOrEmpty(emailAccount) || !LicenseForm.IsValidEmail(emailAccount))
            {
                MessageBox.Show("The email address is invalid or is a free email provider.", "Apply license key", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            string lastError = string.Empty;

            // Null means building the client threw. The reason placed in lastError is not shown in
            // this message.
            BrimeRo.License.ServiceReference1.ServiceSoapClient soapClient = LicenseForm.GetServiceClient(ref lastError);
            if (soapClient == null)
            {
                MessageBox.Show("Unable to contact the server.", "Apply license key", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // Company name is optional and is sent as an empty string when blank.
            string companyName = textBox_Company.Text.Trim();
            string appInfo = LicenseForm.GetAppInfo(fullName, companyName, emailAccount, licenseToken, computerGuid, processName);

            string license = string.Empty;
            // Every option uses this same service call. On success the key is placed where the
            // Copy button reads it.
            if (soapClient.ActivateTrialLicense(appInfo, out license, out lastError))
            {
                MessageBox.Show("Activate license key succeeded. A copy has been sent to the email address: " + emailAccount, "License Key", MessageBoxButtons.OK, MessageBoxIcon.Information);
                textBox_ActivatedLicense.Text = license;
            }
            else
            {
                MessageBox.Show("Activate license key failed:" + lastError, "Apply license key", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
        }

        /// <summary>
        /// Copies the current text of the activated-license box, which is filled only by a
        /// successful activation.
        /// </summary>
        private void button_Copy_Click(object sender, EventArgs e)
        {
            Clipboard.SetText(textBox_ActivatedLicense.Text);
            MessageBox.Show("The activated license key has been copied to the clipboard.", "License Key", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Disposes the designer container only on explicit disposal, not from the finalizer
            // path.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ActivateLicenseForm));
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.button_Copy = new System.Windows.Forms.Button();
            this.textBox_ActivatedLicense = new System.Windows.Forms.TextBox();
            this.textBox_Company = new System.Windows.Forms.TextBox();
            this.label8 = new System.Windows.Forms.Label();
            this.textBox_Name = new System.Windows.Forms.TextBox();
            this.label7 = new System.Windows.Forms.Label();
            this.textBox_ComputerGUID = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.textBox_ProcessName = new System.Windows.Forms.TextBox();
            this.label_ProcessName = new System.Windows.Forms.Label();
            this.textBox_Email = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.button_ApplyTrialLicense = new System.Windows.Forms.Button();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.groupBox2);
            this.groupBox1.Controls.Add(this.textBox_Company);
            this.groupBox1.Controls.Add(this.label8);
            this.groupBox1.Controls.Add(this.textBox_Name);
            this.groupBox1.Controls.Add(this.label7);
            this.groupBox1.Controls.Add(this.textBox_ComputerGUID);
            this.groupBox1.Controls.Add(this.label4);
            this.groupBox1.Controls.Add(this.textBox_ProcessName);
            this.groupBox1.Controls.Add(this.label_ProcessName);
            this.groupBox1.Controls.Add(this.textBox_Email);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBox1.Location = new System.Drawing.Point(0, 0);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(303, 300);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.button_Copy);
            this.groupBox2.Controls.Add(this.textBox_ActivatedLicense);
            this.groupBox2.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.groupBox2.Location = new System.Drawing.Point(3, 244);
            this.groupBox2.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Padding = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.groupBox2.Size = new System.Drawing.Size(297, 53);
            this.groupBox2.TabIndex = 22;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Activated license";
            // 
            // button_Copy
            // 
            this.button_Copy.Font = new System.Drawing.Font("Microsoft Sans Serif", 5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.button_Copy.Location = new System.Drawing.Point(261, 21);
            this.button_Copy.Name = "button_Copy";
            this.button_Copy.Size = new System.Drawing.Size(34, 17);
            this.button_Copy.TabIndex = 5;
            this.button_Copy.Text = "copy";
            this.button_Copy.UseVisualStyleBackColor = true;
            this.button_Copy.Click += new System.EventHandler(this.button_Copy_Click);
            // 
            // textBox_ActivatedLicense
            // 
            this.textBox_ActivatedLicense.Location = new System.Drawing.Point(25, 21);
            this.textBox_ActivatedLicense.Name = "textBox_ActivatedLicense";
            this.textBox_ActivatedLicense.ReadOnly = true;
            this.textBox_ActivatedLicense.Size = new System.Drawing.Size(235, 20);
            this.textBox_ActivatedLicense.TabIndex = 23;
            // 
            // textBox_Company
            // 
            this.textBox_Company.Location = new System.Drawing.Point(28, 165);
            this.textBox_Company.Name = "textBox_Company";
            this.textBox_Company.Size = new System.Drawing.Size(235, 20);
            this.textBox_Company.TabIndex = 5;
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(27, 106);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(124, 13);
            this.label8.TabIndex = 19;
            this.label8.Text = "First name and last name";
            // 
            // textBox_Name
            // 
            this.textBox_Name.Location = new System.Drawing.Point(30, 122);
            this.textBox_Name.Name = "textBox_Name";
            this.textBox_Name.Size = new System.Drawing.Size(233, 20);
            this.textBox_Name.TabIndex = 4;
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(27, 17);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(77, 13);
            this.label7.TabIndex = 17;
            this.label7.Text = "Computer Guid";
            // 
            // textBox_ComputerGUID
            // 
            this.textBox_ComputerGUID.Location = new System.Drawing.Point(28, 34);
            this.textBox_ComputerGUID.Name = "textBox_ComputerGUID";
            this.textBox_ComputerGUID.Size = new System.Drawing.Size(235, 20);
            this.textBox_ComputerGUID.TabIndex = 2;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(27, 149);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(80, 13);
            this.label4.TabIndex = 13;
            this.label4.Text = "Company name";
            // 
            // textBox_ProcessName
            // 
            this.textBox_ProcessName.Location = new System.Drawing.Point(28, 78);
            this.textBox_ProcessName.Name = "textBox_ProcessName";
            this.textBox_ProcessName.Size = new System.Drawing.Size(235, 20);
            this.textBox_ProcessName.TabIndex = 3;
            // 
            // label_ProcessName
            // 
            this.label_ProcessName.AutoSize = true;
            this.label_ProcessName.Location = new System.Drawing.Point(27, 62);
            this.label_ProcessName.Name = "label_ProcessName";
            this.label_ProcessName.Size = new System.Drawing.Size(172, 13);
            this.label_ProcessName.TabIndex = 11;
            this.label_ProcessName.Text = "Process name( e.g., FileMnitor.exe)";
            // 
            // textBox_Email
            // 
            this.textBox_Email.Location = new System.Drawing.Point(30, 212);
            this.textBox_Email.Name = "textBox_Email";
            this.textBox_Email.Size = new System.Drawing.Size(233, 20);
            this.textBox_Email.TabIndex = 6;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(27, 196);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(118, 13);
            this.label3.TabIndex = 12;
            this.label3.Text = "Company email address";
            // 
            // button_ApplyTrialLicense
            // 
            this.button_ApplyTrialLicense.Location = new System.Drawing.Point(162, 307);
            this.button_ApplyTrialLicense.Name = "button_ApplyTrialLicense";
            this.button_ApplyTrialLicense.Size = new System.Drawing.Size(100, 23);
            this.button_ApplyTrialLicense.TabIndex = 4;
            this.button_ApplyTrialLicense.Text = "Activate";
            this.button_ApplyTrialLicense.UseVisualStyleBackColor = true;
            this.button_ApplyTrialLicense.Click += new System.EventHandler(this.button_ApplyLicense_Click);
            // 
            // ActivateLicenseForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(303, 344);
            this.Controls.Add(this.button_ApplyTrialLicense);
            this.Controls.Add(this.groupBox1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ActivateLicenseForm";
            this.Text = "Activate license key";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion
    }
}
