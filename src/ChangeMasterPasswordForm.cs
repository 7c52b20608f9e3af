/*
 * Dialog that replaces a patient's master password and re-encrypts that patient's stored password
 * entries under the new one. The old master is checked against the hash held in the master
 * Password record, and the new master is stored only as a SecurePasswordHasher hash. Each entry's
 * Pwd is decrypted with the old master text and encrypted again with the new text through
 * StringCipher. All database work uses the shared ObmeLio.conn inside one transaction, with a
 * progress window stepping through the entries. Failed checks leave the form open with a message;
 * once they pass, Save closes the form whether or not the commit happened.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SQLite;
using System.Drawing;
using System.Windows.Forms;

namespace ObmeLio
{
    public class ChangeMasterPasswordForm : Form
    {

        private long activePatientId;

        private TextBox oldMasterPasswordTextBox;
        private TextBox newMasterPasswordTextBox;
        private TextBox reEnterNewMasterPasswordTextBox;


        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// InitializeComponent sets the window size and position first, BuildLayout then adds the
        /// controls, and SetTheme runs last, after all of them exist.
        /// </summary>
        public ChangeMasterPasswordForm(long patientId)
        {
            InitializeComponent();
            activePatientId = patientId;
            BuildLayout();
            ObmeLio.SetTheme(this);

        }

        private void BuildLayout()
        {
            // Rows are 40 pixels apart starting at y = 40, so the three label and box pairs sit at
            // 40, 80 and 120, and the buttons at 160 fit inside the 200-pixel-high client area.
            // Labels start at x 20 and boxes at x 170.
            int y = 40;

            Label oldMasterPasswordLabel = new Label();
            oldMasterPasswordLabel.Text = "Old Master Password";
            oldMasterPasswordLabel.Location = new Point(20, y);
            oldMasterPasswordLabel.Width += 50;
            Controls.Add(oldMasterPasswordLabel);
            oldMasterPasswordTextBox = new TextBox();
            oldMasterPasswordTextBox.Location = new Point(170, y);
            oldMasterPasswordTextBox.UseSystemPasswordChar = true;
            Controls.Add(oldMasterPasswordTextBox);
            y += 40;

            Label newMasterPasswordLabel = new Label();
            newMasterPasswordLabel.Text = "New Master Password";
            newMasterPasswordLabel.Location = new Point(20, y);
            newMasterPasswordLabel.Width += 50;
            Controls.Add(newMasterPasswordLabel);
            newMasterPasswordTextBox = new TextBox();
            newMasterPasswordTextBox.Location = new Point(170, y);
            newMasterPasswordTextBox.UseSystemPasswordChar = true;
            Controls.Add(newMasterPasswordTextBox);
            y += 40;

            Label reEnterNewMasterPasswordLabel = new Label();
            reEnterNewMasterPasswordLabel.Text = "Re-enter New Master";
            reEnterNewMasterPasswordLabel.Location = new Point(20, y);
            reEnterNewMasterPasswordLabel.Width += 50;
            Controls.Add(reEnterNewMasterPasswordLabel);
            reEnterNewMasterPasswordTextBox = new TextBox();
            reEnterNewMasterPasswordTextBox.Location = new Point(170, y);
            reEnterNewMasterPasswordTextBox.UseSystemPasswordChar = true;
            Controls.Add(reEnterNewMasterPasswordTextBox);


            Button saveButton = new Button();
            saveButton.Text = "Save";
            saveButton.Click += new EventHandler(SaveButtonClicked);
            saveButton.Location = new Point(220, 160);
            Controls.Add(saveButton);

            Button cancelButton = new Button();
            cancelButton.Text = "Cancel";
            cancelButton.Location = new Point(20, 160);
            cancelButton.Click += new EventHandler(CancelButtonClicked);
            Controls.Add(cancelButton);

        }

        /// <summary>
        /// The checks run in order, and each failure shows a message and returns with the form
        /// still open: first the old master, then both new fields filled, then the two new entries
        /// equal.
        /// </summary>
        private void SaveButtonClicked(object sender, EventArgs evt)
        {
            if (VerifyOldMaster() == false)
            {
                MessageBox.Show("The Old Master Password is incorrect, please try again");
                return;
            }

            if (String.IsNullOrEmpty(newMasterPasswordTextBox.Text) || String.IsNullOrEmpty(reEnterNewMasterPasswordTextBox.Text))
            {
                MessageBox.Show("Both the New Master field and Re-Enter Master fields are required");
                return;
            }

            if (newMasterPasswordTextBox.Text.Equals(reEnterNewMasterPasswordTextBox.Text) == false)
            {
                MessageBox.Show("The New Master passwords do not match, please try again");
                return;
            }

            // The master and every entry change together or not at all: a failure below rolls
            // all of it back, so no entry is left under a master that is gone.
            using SQLiteTransaction transaction = ObmeLio.conn.BeginTransaction();
            // remove old master record
            Password masterRecord = Password.GetMasterByPatientId(ObmeLio.conn, activePatientId);
            if (masterRecord != null)
            {
                Password.DeleteById(ObmeLio.conn, masterRecord.Id);
            }


            string sNewPassword = newMasterPasswordTextBox.Text;

            // Only the hash of the new master goes into the record. The plain text in sNewPassword
            // is kept to re-encrypt the entries below.
            String pwdhash = SecurePasswordHasher.Hash(sNewPassword);

            // New Master now is created
            masterRecord = new Password();
            masterRecord.Type = 1;
            masterRecord.Pwd = pwdhash;
            masterRecord.PatientId = activePatientId;
            masterRecord.Url = "";
            Password.Insert(ObmeLio.conn, masterRecord);

            // Re-encrypt all password records
            string sOldPassword = oldMasterPasswordTextBox.Text;

            // sOldPassword was read just above, so clearing the boxes here does not lose the key
            // that Decrypt needs.
            newMasterPasswordTextBox.Text = string.Empty;
            oldMasterPasswordTextBox.Text = string.Empty;

            ProgressForm pf = new ProgressForm();

            List<Password> passwords = Password.GetAllByPasswordSearch(ObmeLio.conn, activePatientId, "");
            pf.Show();
            // One step for the heading below plus one per entry, so three entries give
            // SetMaxSteps(4).
            pf.SetMaxSteps(passwords.Count + 1);
            pf.Step("Updating existing passwords");
            try
            {
                foreach (Password item in passwords)
                {
                    pf.Step("Updating " + item.Title);
                    // Decrypt needs the same text each entry was encrypted with. If any entry
                    // fails here, the loop stops before Commit.
                    string unencrypted = StringCipher.Decrypt(item.Pwd, sOldPassword);
                    string newEncryptedPassword = StringCipher.Encrypt(unencrypted, sNewPassword);
                    item.Pwd = newEncryptedPassword;
                    Password.Update(ObmeLio.conn, item);
                }
                transaction.Commit();
            }
            catch (Exception ex)
            {
                Util.Error(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
            // The progress window is disposed on both the success path and the error path, since
            // the catch does not return.
            pf.Dispose();



            this.Close();
        }

        private void CancelButtonClicked(object sender, EventArgs evt)
        {
            this.Close();
        }

        /// <summary>
        /// Returns whether the typed old master matches the stored hash. With no master record for
        /// the patient, it reports an error through Util.Error and returns false, which Save shows
        /// as an incorrect password.
        /// </summary>
        private bool VerifyOldMaster()
        {

            string sOldPassword = oldMasterPasswordTextBox.Text;

            Password masterRecord = Password.GetMasterByPatientId(ObmeLio.conn, activePatientId);

            if (masterRecord != null)
            {
                string sMasterHashedPwd = masterRecord.Pwd;
                bool bVerified = SecurePasswordHasher.Verify(sOldPassword, sMasterHashedPwd);
                return bVerified;
            }
            else
            {
                Exception e = new Exception("Verifying old Master Password failed.");
                Util.Error(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, e);
                return false;
            }
        }

        /// <summary>
        /// Releases the components container created in InitializeComponent, then lets Form release
        /// the rest.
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
        /// A fixed 320 by 200 client area, placed at screen point (350, 40) because StartPosition
        /// is Manual. The Text set here is the window title.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(320, 200);
            this.Text = "Change Master Password";
            this.Name = "ChangeMasterPasswordForm";
            this.StartPosition = FormStartPosition.Manual;
            this.Location = new Point(350, 40);
        }
    }
}
