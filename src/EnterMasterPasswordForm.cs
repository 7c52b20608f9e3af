/*
 * Asks for one patient's master password and, when Util.VerifyMasterPassword accepts it, opens
 * ShowAllPasswordsForm as a modal dialog for the same patient with the typed password. The patient
 * id from the constructor is kept in activePatientId and used for both calls. A wrong password
 * shows a message and leaves this form open for another try. Any exception in that path goes to
 * Util.Error, labelled with the class and method name.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;

namespace ObmeLio
{
    public class EnterMasterPasswordForm : Form
    {
        TextBox masterPasswordTextBox;
        long activePatientId;
        private System.ComponentModel.IContainer components = null;

        public EnterMasterPasswordForm(long patientId)
        {
            InitializeComponent();
            BuildLayout();
            activePatientId = patientId;
            // Called after BuildLayout, so every control is already on the form when the theme is
            // applied.
            ObmeLio.SetTheme(this);
        }

        private void BuildLayout()
        {
            MakeFields();
            MakeButtons();
        }

        private void MakeFields()
        {
            Label masterPasswordLabel = new System.Windows.Forms.Label();
            masterPasswordLabel.Location = new System.Drawing.Point(30, 50);
            masterPasswordLabel.Text = "Master Password";
            this.Controls.Add(masterPasswordLabel);

            masterPasswordTextBox = new TextBox();
            masterPasswordTextBox.UseSystemPasswordChar = true;
            masterPasswordTextBox.Width = masterPasswordTextBox.Width + 50;
            masterPasswordTextBox.Location = new System.Drawing.Point(140, 50);
            this.Controls.Add(masterPasswordTextBox);
        }

        private void MakeButtons()
        {
            Button enterButton = new Button();
            enterButton.Text = "Enter";
            enterButton.Location = new System.Drawing.Point(200, 100);
            enterButton.Click += new System.EventHandler(EnterButtonClicked);
            // Making Enter the AcceptButton lets the Enter key submit the password from the text
            // box.
            this.AcceptButton = enterButton;

            this.Controls.Add(enterButton);

            Button cancelButton = new Button();
            cancelButton.Text = "Cancel";
            cancelButton.Location = new System.Drawing.Point(30, 100);
            cancelButton.Click += new System.EventHandler(CancelButtonClicked);
            this.Controls.Add(cancelButton);
        }

        private void CancelButtonClicked(Object sender, System.EventArgs evt)
        {
            Close();
        }

        private void EnterButtonClicked(Object sender, System.EventArgs evt)
        {
            try
            {
                bool verified = Util.VerifyMasterPassword(masterPasswordTextBox.Text, activePatientId);
                if (verified)
                {
                    // The typed password is handed on as plain text together with the patient id.
                    // This form waits inside ShowDialog until the child closes, then disposes it
                    // and closes itself.
                    ShowAllPasswordsForm sform = new ShowAllPasswordsForm(activePatientId, masterPasswordTextBox.Text);
                    sform.ShowDialog();
                    sform.Dispose();
                    Close();
                }
                else
                {
                    // The form stays open and the typed text is kept, so the user can correct it
                    // and press Enter again.
                    System.Windows.Forms.MessageBox.Show("The Master password is incorrect, please try again");
                }
            }
            catch (Exception e)
            {
                // Reflection builds a label such as "EnterMasterPasswordForm.EnterButtonClicked"
                // for the error report.
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(300, 140);
            this.Name = "EnterMasterPasswordForm";
            this.Text = "Enter Master Password";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Location = new System.Drawing.Point(350, 40);
        }
    }
}
