/*
 * A dialog that adds or edits a stored password entry for a patient. The layout is built in code;
 * when edId is above zero, the stored entry is copied into the fields, with its stored Pwd text
 * placed in both password boxes. Save checks the inputs and the master password through
 * Util.VerifyMasterPassword. It then encrypts the password with StringCipher using the master
 * password, inserts or updates the record, reloads PasswordTabPage and closes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ObmeLio {
	public class AddPasswordForm : Form {
		private System.Windows.Forms.TextBox passwordTextBox;
		private System.Windows.Forms.TextBox reEnterPasswordTextBox;
		private System.Windows.Forms.TextBox titleTextBox;
		private System.Windows.Forms.TextBox webAddressTextBox;
		private System.Windows.Forms.TextBox usernameTextBox;
		private System.Windows.Forms.TextBox masterPasswordTextBox;
		private System.Windows.Forms.TextBox notesTextBox;
		private System.Windows.Forms.Button saveButton;
		long activePatientId;
		/// <summary>
		/// Zero means a new entry; a positive value is the id of the entry being edited.
		/// </summary>
		long editId = 0;

		private System.ComponentModel.IContainer components = null;

		public AddPasswordForm(long patientId,long edId) {
			InitializeComponent();
			Name = "AddPasswordForm";
			activePatientId = patientId;
			editId = edId;
			BuildLayout();
			if(editId > 0) {
				LoadDataForEdit();
			}
			ObmeLio.SetTheme(this);
		}

		private void LoadDataForEdit() {
			Password pwd = Password.GetById(ObmeLio.conn,editId);
			if(pwd != null) {
				// Pwd holds the text that SaveButtonClicked produced with StringCipher.Encrypt, so
				// both boxes start out holding that stored text. The save path compares against it
				// to tell whether the user typed a new password. The master password is left blank
				// so it must be entered again.
				passwordTextBox.Text = pwd.Pwd;
				reEnterPasswordTextBox.Text = pwd.Pwd;
				titleTextBox.Text = pwd.Title;
				webAddressTextBox.Text = pwd.Url;
				usernameTextBox.Text = pwd.Username;
				notesTextBox.Text = pwd.Notes;
				masterPasswordTextBox.Text = string.Empty;
			}
		}

		private void BuildLayout() {
			int yPos = 10;
			Label titleLabel = new Label();
			titleLabel.Text = "Title";
			titleLabel.Location = new Point(20,yPos);
			Controls.Add(titleLabel);

			titleTextBox = new TextBox();
			titleTextBox.Width += 50;
			titleTextBox.Location = new Point(120,yPos);
			Controls.Add(titleTextBox);

			yPos += 30;

			Label linkLabel = new Label();
			linkLabel.Text = "Link";
			linkLabel.Location = new Point(20,yPos);
			Controls.Add(linkLabel);

			webAddressTextBox = new TextBox();
			webAddressTextBox.Location = new Point(120,yPos);
			webAddressTextBox.Width += 50;
			Controls.Add(webAddressTextBox);

			yPos += 30;

			Label usernameLabel = new Label();
			usernameLabel.Text = "Username";
			usernameLabel.Location = new Point(20,yPos);
			Controls.Add(usernameLabel);

			usernameTextBox = new TextBox();
			usernameTextBox.Location = new Point(120,yPos);
			Controls.Add(usernameTextBox);

			yPos += 30;

			Label passwordLabel = new Label();
			passwordLabel.Text = "Password";
			passwordLabel.Location = new Point(20,yPos);
			Controls.Add(passwordLabel);

			passwordTextBox = new TextBox();
			passwordTextBox.Text = string.Empty;
			passwordTextBox.UseSystemPasswordChar = true;
			passwordTextBox.Width += 50;
			passwordTextBox.Location = new Point(120,yPos);
			Controls.Add(passwordTextBox);

			yPos += 30;

			Label reEnterPasswordLabel = new Label();
			reEnterPasswordLabel.Text = "Re-enter Password";
			reEnterPasswordLabel.Location = new Point(20,yPos);
			Controls.Add(reEnterPasswordLabel);

			reEnterPasswordTextBox = new TextBox();
			reEnterPasswordTextBox.Text = string.Empty;
			reEnterPasswordTextBox.Width += 50;
			reEnterPasswordTextBox.UseSystemPasswordChar = true;
			reEnterPasswordTextBox.Location = new Point(120,yPos);
			Controls.Add(reEnterPasswordTextBox);

			// The larger step leaves a visual gap between the password pair and the master
			// password.
			yPos += 60;

			Label masterPasswordLabel = new Label();
			masterPasswordLabel.Text = "Master Password";
			masterPasswordLabel.Location = new Point(20,yPos);
			Controls.Add(masterPasswordLabel);

			masterPasswordTextBox = new TextBox();
			masterPasswordTextBox.UseSystemPasswordChar = true;
			masterPasswordTextBox.Location = new Point(120,yPos);
			Controls.Add(masterPasswordTextBox);

			yPos += 40;

			Label notesLabel = new Label();
			notesLabel.Text = "Notes";
			notesLabel.Location = new Point(20,yPos);
			Controls.Add(notesLabel);

			notesTextBox = new TextBox();
			notesTextBox.Location = new Point(120,yPos);
			notesTextBox.ScrollBars = ScrollBars.Vertical;
			notesTextBox.Multiline = true;
			notesTextBox.WordWrap = true;
			notesTextBox.Size = new Size(notesTextBox.Width + 60,100);
			Controls.Add(notesTextBox);

			yPos += 140;

			saveButton = new Button();
			saveButton.Text = "Save";
			saveButton.Location = new Point(200,yPos);
			saveButton.Click += new EventHandler(SaveButtonClicked);
			Controls.Add(saveButton);
			Button cancelButton = new Button();
			cancelButton.Text = "Cancel";
			cancelButton.Location = new Point(20,yPos);
			cancelButton.Click += new EventHandler(CancelButtonClicked);
			Controls.Add(cancelButton);
			// Pressing Enter anywhere on the form runs SaveButtonClicked.
			AcceptButton = saveButton;
		}

		/// <summary>
		/// The checks run in order, and the first one that fails shows its message and stops the
		/// save without touching storage.
		/// </summary>
		private void SaveButtonClicked(Object sender,EventArgs evt) {
			if(string.IsNullOrEmpty(titleTextBox.Text)) {
				MessageBox.Show("A Title is requried");
				return;
			}
			else if(string.IsNullOrEmpty(passwordTextBox.Text)) {
				MessageBox.Show("You must enter your password in both fields");
				return;
			}
			else if(string.IsNullOrEmpty(reEnterPasswordTextBox.Text)) {
				MessageBox.Show("You must enter your password in both fields");
				return;
			}
			else if(!reEnterPasswordTextBox.Text.Equals(passwordTextBox.Text)) {
				MessageBox.Show("The Passwords do not match");
				return;
			}
			else if(!Util.VerifyMasterPassword(masterPasswordTextBox.Text,activePatientId)) {
				MessageBox.Show("The Master Password is incorrect, please try again.");
				return;
			}
			string passwd = passwordTextBox.Text;
			string masterPasswd = masterPasswordTextBox.Text;


			// When editing, box text equal to the stored value means the user left it alone, so it
			// is still the stored encrypted text. It is decrypted with the entered master password
			// to recover the plain password before being encrypted again. Different text is taken
			// as a newly typed plain password. New entries skip both branches and use the box text
			// as typed.
			bool changed = false;
			if(editId > 0) {
				Password pwd = Password.GetById(ObmeLio.conn,editId);
				string storedPwd = pwd.Pwd;
				if(storedPwd == passwordTextBox.Text) {
					changed = false;
				}
				else {
					changed = true;
				}
			}
			if(changed == true) {
				passwd = passwordTextBox.Text;
			}
			else {
				if(editId>0) {
					passwd = StringCipher.Decrypt(passwordTextBox.Text,masterPasswd);
				}
			}
			// Only the encrypted form goes into the record; the plain copies held in locals are
			// then blanked.
			string encPass = StringCipher.Encrypt(passwd,masterPasswd);
			passwd = string.Empty;
			masterPasswd = string.Empty;

			Password password = new Password();
			password.Title = titleTextBox.Text;
			password.Pwd = encPass;
			password.PatientId = activePatientId;
			password.Url = webAddressTextBox.Text;
			password.Type = 0;
			password.Username = usernameTextBox.Text;
			password.Notes = notesTextBox.Text;
			if(editId == 0) {
				Password.Insert(ObmeLio.conn,password);
			}
			else {
				password.Id = editId;
				Password.Update(ObmeLio.conn,password);
			}
			// Both password boxes are emptied before the form closes.
			passwordTextBox.Text = string.Empty;
			reEnterPasswordTextBox.Text = string.Empty;
			PasswordTabPage.LoadList("");
			Close();
		}

		private void CancelButtonClicked(Object sender,EventArgs evt) {
			Close();
		}

		protected override void Dispose(bool disposing) {
			if(disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Sets a 300x420 client area at a fixed screen position of 350,40.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(300,420);
			this.Text = "Add Password";
			this.Name = "AddPasswordForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Location = new System.Drawing.Point(350,40);
		}
	}
}
