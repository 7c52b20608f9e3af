/*
 * A dialog that stores a titled text note in a scrapbook as a UTF-8 byte blob. In edit mode it
 * reads the existing blob and decodes it into the note box. Save requires both a title and a note.
 * When editing, it deletes the old blob by id, then inserts a new one whose title doubles as its
 * file name, and reloads the scrapbook tab's list.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Reflection;
using System.Text;
using System.Windows.Forms;

namespace ObmeLio {
	public class AddScrapbookNoteForm : Form {
		long activeScrapbookId;
		private System.Windows.Forms.TextBox noteTextBox;
		private System.Windows.Forms.TextBox titleTextBox;
		long editId = 0;

		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// BuildLayout must run before LoadData, which fills the text boxes it creates, and editId
		/// must be set before LoadData reads it.
		/// </summary>
		public AddScrapbookNoteForm(long scrapbookId,long edId) {
			InitializeComponent();
			BuildLayout();
			activeScrapbookId = scrapbookId;
			editId = edId;
			if(editId > 0) {
				LoadData();
			}
			ObmeLio.SetTheme(this);
		}

		private void LoadData() {
			try {
				ScrapbookBlob note = ScrapbookBlob.GetById(ObmeLio.conn,editId);
				if(note != null) {
					// Title and note are filled only when the blob has bytes, so an empty stored
					// note opens with blank fields.
					if(note.Blob != null && note.Blob.Length > 0) {
						string noteText = System.Text.Encoding.UTF8.GetString(note.Blob,0,note.Blob.Length);
						titleTextBox.Text = note.Title;
						noteTextBox.Text = noteText;
					}
				}
			}
			catch(Exception e) {
				// Any load error is reported to Util.Error with a "ClassName.MethodName" label,
				// and the form still opens.
				Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,e);
			}
		}

		private void BuildLayout() {
			this.Font = new System.Drawing.Font("Microsoft Sans Serif",10,System.Drawing.FontStyle.Regular);
			MakeFields();
			MakeButtons();
		}

		private void MakeFields() {
			Label titleLabel = new Label();
			titleLabel.Text = "Title";
			titleLabel.Location = new Point(20,20);
			Controls.Add(titleLabel);

			titleTextBox = new TextBox();
			titleTextBox.Location = new Point(150,20);
			titleTextBox.Width += 100;
			Controls.Add(titleTextBox);

			noteTextBox = new TextBox();
			noteTextBox.Size = new Size(400,250);
			noteTextBox.Location = new Point(20,100);
			noteTextBox.ScrollBars = ScrollBars.Vertical;
			noteTextBox.WordWrap = true;
			noteTextBox.Multiline = true;
			noteTextBox.Font = new Font("Microsoft Sans Serif",16,FontStyle.Regular);
			Controls.Add(noteTextBox);
		}

		private void MakeButtons() {
			Button saveButton = new Button();
			saveButton.Text = "Save";
			saveButton.Click += new EventHandler(SaveButtonClicked);
			saveButton.Location = new Point(350,400);
			Controls.Add(saveButton);

			Button cancelButton = new Button();
			cancelButton.Text = "Cancel";
			cancelButton.Location = new Point(20,400);
			cancelButton.Click += new EventHandler(CancelButtonClicked);
			Controls.Add(cancelButton);
		}

		private void CancelButtonClicked(Object sender,EventArgs evt) {
			Close();
		}

		private void SaveButtonClicked(Object sender,EventArgs evt) {
			if(string.IsNullOrEmpty(titleTextBox.Text) || string.IsNullOrEmpty(noteTextBox.Text)) {
				MessageBox.Show("Both a Title and Note are required");
				return;
			}
			// Editing is done as delete-then-insert, so a saved edit becomes a new row rather than
			// an update of the old one.
			if(editId > 0) {
				ScrapbookBlob.DeleteById(ObmeLio.conn,editId);
			}
			byte []noteBlob = System.Text.Encoding.UTF8.GetBytes(noteTextBox.Text);
			if(noteBlob != null && noteBlob.Length > 0) {
				ScrapbookBlob note = new ScrapbookBlob();
				note.ScrapbookId = activeScrapbookId;
				note.FileName = titleTextBox.Text;
				note.Title = titleTextBox.Text;
				note.Description = "We did this in the summer, it was awesome.";
				// Every note gets the extension ".obmelio" and the same fixed description text,
				// with the title also used as the file name.
				note.Extension = ".obmelio";
				note.Blob = noteBlob;
				ScrapbookBlob.Insert(ObmeLio.conn,note);
				ScrapbookTabPage.LoadImageList();
			}
			Close();
		}

		/// <summary>
		/// Disposes the designer container when managed resources are released, then lets Form
		/// dispose the rest.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if(disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(450,440);
			this.Text = "Add Scrapbook Note";
			this.Name = "AddScrapbookNoteForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Location = new System.Drawing.Point(350,40);
		}
	}
}
