/*
 * Shows a fixed dialog whose OK button writes one fixed string value into a registry key, while
 * Cancel just closes it. OK first refuses if a process of the checked name is running or if the
 * key is missing under the local machine hive. It writes under the local machine hive for
 * administrators and under the current user hive otherwise. Success reports and closes the form;
 * any exception is reported with its message and the form stays open.
 */
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Security.Principal;
using System.Windows.Forms;
using Zalritra.NewEraSetting.Properties;

namespace NewEra
{
    public class NewEraForm : Form
    {
        private const string REGISTRY_NAME = "NEXT_HEISEI";
        private const string REGISTRY_PATH = @"SOFTWARE\Zalritra\Kouteizu";
        private const string REGISTRY_DATA = "令和_令_Reiwa_R";

        private IContainer components;
        private Panel basePanel;
        private Button cancelButton;
        private Button okButton;
        private Label messageLabel;

        public NewEraForm() => this.InitializeComponent();

        private void CancelButton_Click(object sender, EventArgs e) => this.Close();

        private void OKButton_Click(object sender, EventArgs e)
        {
            try
            {
                // The running check comes first, so a running process is reported even when the
                // key is also missing.
                if (this.IsKouteizuRunning())
                {
                    this.ShowMessage(Resources.LANG_MSG_SYSTEMERROR, Resources.LANG_MSG_DURINGSTARTUP);
                    return;
                }
                else if (!this.IsKouteizuInstall())
                {
                    this.ShowMessage(Resources.LANG_MSG_SYSTEMERROR, Resources.LANG_MSG_NOTINSTALL);
                    return;
                }
                // Presence was checked only under the local machine hive, but a
                // non-administrator's value goes under the current user hive instead.
                RegistryKey key = this.IsAdministrator() ?
                    Registry.LocalMachine.CreateSubKey(REGISTRY_PATH) :
                    Registry.CurrentUser.CreateSubKey(REGISTRY_PATH);

                key.SetValue(REGISTRY_NAME, REGISTRY_DATA, RegistryValueKind.String);
                key.Close();
                this.ShowMessage(Resources.LANG_MSGTITLE_INFO, Resources.LANG_MSG_COMPLETE);
                this.Close();
            }
            catch (Exception ex)
            {
                this.ShowMessage(Resources.LANG_MSG_SYSTEMERROR,
                     Resources.LANG_MSG_REGISTRYERROR + Environment.NewLine + ex.Message);
            }
        }

        private bool IsAdministrator()
        {
            return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
        }

        private bool IsKouteizuRunning()
        {
            // The name is matched without an extension, so any process with this name counts.
            return Process.GetProcessesByName("KOUTEIZU").Length != 0;
        }

        private bool IsKouteizuInstall()
        {
            // The key is opened read-only; a null result means it is absent, and an opened key is
            // closed at once.
            var key = Registry.LocalMachine.OpenSubKey(REGISTRY_PATH, false);
            key?.Close();
            return key != null;
        }

        /// <summary>
        /// MessageBox takes the text before the caption, so the arguments are swapped relative to
        /// this method's order.
        /// </summary>
        private void ShowMessage(string title, string message)
            => MessageBox.Show(message, title, MessageBoxButtons.OK, MessageBoxIcon.None);

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            var resources = new ComponentResourceManager(typeof(NewEraForm));
            this.basePanel = new Panel();
            this.cancelButton = new Button();
            this.okButton = new Button();
            this.messageLabel = new Label();
            this.basePanel.SuspendLayout();
            this.SuspendLayout();

            resources.ApplyResources(this.basePanel, "basePanel");
            this.basePanel.Controls.Add(this.cancelButton);
            this.basePanel.Controls.Add(this.okButton);
            this.basePanel.Controls.Add(this.messageLabel);
            this.basePanel.Name = "basePanel";

            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new EventHandler(this.CancelButton_Click);

            resources.ApplyResources(this.okButton, "okButton");
            this.okButton.Name = "okButton";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new EventHandler(this.OKButton_Click);

            resources.ApplyResources(this.messageLabel, "messageLabel");
            this.messageLabel.Name = "messageLabel";

            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.basePanel);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "NewEraForm";
            this.basePanel.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
