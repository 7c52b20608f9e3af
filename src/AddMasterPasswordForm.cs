/*
 * Runs a dialog that creates a patient's master password. The password is typed twice into masked
 * boxes. Save first refuses if the patient already has a master password, then refuses if the two
 * entries differ. Otherwise it stores a Password with the hashed value, Type 1 and an empty Url,
 * refreshes the password tab's master password buttons and closes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ObmeLio
{
    public class AddMasterPasswordForm : Form
    {
        private TextBox masterPasswordTextBox;
        private TextBox reEnterMasterPasswordTextBox;
        private long activePatientId;

        private IContainer components = null;
        public AddMasterPasswordForm(long patientId)
        {
            this.InitializeComponent();

            activePatientId = patientId;

            BuildLayout();
            ObmeLio.SetTheme(this);
        }

        private void BuildLayout()
        {
            MakeFields();
        }

        private void MakeFields()
        {
            // top starts at 40 and jumps 100 past the message box, placing the first password row
            // at 140, the second at 180 and the buttons at 210. The message box itself sits at the
            // fixed y of 20.
            int top = 40;
            TextBox messageTextBox = new TextBox();
            const string message = "Create a Master Password for use when creating new passwords and viewing existing passwords." +
                                   " Do not forget this password.";
            messageTextBox.Text = message;
            messageTextBox.Size = new Size(350, 100);
            // A read-only multiline text box shows the wrapped message, so the user cannot edit
            // it.
            messageTextBox.ReadOnly = true;
            messageTextBox.Multiline = true;
            messageTextBox.Location = new Point(20, 20);
            Controls.Add(messageTextBox);

            top += 100;

            Label masterPasswordLabel = new Label();
            masterPasswordLabel.Text = "Enter Master password";
            // Widened by 50 pixels so the longer label text fits.
            masterPasswordLabel.Width = masterPasswordLabel.Width + 50;
            masterPasswordLabel.Location = new Point(20, top);

            Controls.Add(masterPasswordLabel);

            masterPasswordTextBox = new TextBox();
            // Masks typed characters with the system password character.
            masterPasswordTextBox.UseSystemPasswordChar = true;
            masterPasswordTextBox.Location = new Point(200, top);
            Controls.Add(masterPasswordTextBox);

            top += 40;

            Label reEnterMasterPasswordLabel = new Label();
            reEnterMasterPasswordLabel.Text = "Re-enter Master password";
            reEnterMasterPasswordLabel.Width = reEnterMasterPasswordLabel.Width + 50;
            reEnterMasterPasswordLabel.Location = new Point(20, top);

            Controls.Add(reEnterMasterPasswordLabel);

            reEnterMasterPasswordTextBox = new TextBox();
            reEnterMasterPasswordTextBox.UseSystemPasswordChar = true;
            reEnterMasterPasswordTextBox.Location = new Point(200, top);
            Controls.Add(reEnterMasterPasswordTextBox);

            // Buttons sit 30 pixels below the second password row, with Save at the right and
            // Cancel at the left.
            top += 30;

            Button saveButton = new Button();
            saveButton.Text = "Save";
            saveButton.Click += SaveButtonClicked;
            saveButton.Location = new Point(300, top);
            Controls.Add(saveButton);

            Button cancelButton = new Button();
            cancelButton.Text = "Cancel";
            cancelButton.Click += CancelButtonClicked;
            cancelButton.Location = new Point(20, top);
            Controls.Add(cancelButton);
        }

        private void SaveButtonClicked(object sender, EventArgs evt)
        {
            // Checked before comparing the entries, so an existing master password blocks saving
            // whatever was typed.
            Password master = Password.GetMasterByPatientId(ObmeLio.conn, activePatientId);
            if (master != null)
            {
                MessageBox.Show("A master password already exists ");
            }
            else if (masterPasswordTextBox.Text != reEnterMasterPasswordTextBox.Text)
            {
                MessageBox.Show("The passwords do not match");
            }
            else
            {
                string masterPassword = masterPasswordTextBox.Text;
                // Only the result of SecurePasswordHasher.Hash goes into the Password record, not
                // the typed text.
                string hashString = SecurePasswordHasher.Hash(masterPassword);

                Password passwd = new Password();
                passwd.Type = 1;
                passwd.Pwd = hashString;
                passwd.PatientId = activePatientId;
                passwd.Url = "";
                masterPasswordTextBox.Text = String.Empty;
                // The record is inserted before the password tab buttons are refreshed, so the
                // refresh runs after the master password exists.
                Password.Insert(ObmeLio.conn, passwd);
                PasswordTabPage.UpdateMasterPasswordButtons();
                Close();
            }
        }

        private void CancelButtonClicked(object sender, EventArgs evt)
        {
            Close();
        }

        /// <summary>
        /// Disposes the components container when disposing is true, then lets the base Form clean
        /// up.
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
        /// Manual start position makes the fixed Location of (350, 40) apply.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(400, 260);
            this.Text = "Add Master Password";
            this.Name = "AddMasterPasswordForm";
            StartPosition = FormStartPosition.Manual;
            Location = new Point(350, 40);
        }
    }
}
