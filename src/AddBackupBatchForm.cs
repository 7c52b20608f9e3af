/*
 * Collects the title, description and notes of a backup batch, writes them with BackupBatch.Insert
 * or BackupBatch.Update, and then asks BackupTabPage to reload its batch list. Every read and
 * write uses the connection passed to the constructor, not ObmeLio.conn. When editing, the
 * constructor builds the controls first and then loads the stored batch into them. It also
 * remembers the batch's date, so the save carries that date unchanged.
 */
using System;
using System.ComponentModel;
using System.Data.SQLite;
using System.Drawing;
using System.Windows.Forms;

namespace ObmeLio
{
    /// <summary>
    /// Dialog for creating a backup batch (batchId 0) or editing the stored batch with that id, on
    /// the connection the backup tab gives it. Saving refreshes the batch list and closes the
    /// form.
    /// </summary>
    public class AddBackupBatchForm : Form
    {
        /// <summary>
        /// Supplied by the caller and used by both LoadDataForEditing and SaveButtonClicked.
        /// </summary>
        private SQLiteConnection conn;
        private long activePatientId;
        private long editId;

        /// <summary>
        /// The stored date, kept on edit. Insert sets its own date.
        /// </summary>
        private string date;

        private Button saveButton;
        private Button cancelButton;
        private TextBox titleTextBox;
        private TextBox descriptionTextBox;
        private TextBox notesTextBox;
        private IContainer components = null;

        public AddBackupBatchForm(SQLiteConnection conn, long patientId, long batchId)
        {
            this.conn = conn;
            activePatientId = patientId;
            editId = batchId;

            this.InitializeComponent();
            // Built before the edit load below, which fills these text boxes.
            this.BuildLayout();

            if (editId != 0)
            {
                LoadDataForEditing(editId);
            }

            this.Name = "AddBackupBatchForm";
            ObmeLio.SetTheme(this);
        }

        private void BuildLayout()
        {
            this.Font = new Font("Microsoft Sans Serif", 10.0F, FontStyle.Regular);

            MakeButtons();
            MakeFields();
        }

        private void MakeFields()
        {
            // Title sits at 40 and Description at 80, with a height of 150 that ends at 230. The
            // 180 step puts Notes at 260, ending at 360, above the buttons at 390.
            int top = 40;
            int labelLeft = 50;

            Label titleLabel = new Label();
            titleLabel.Text = "Title";
            titleLabel.Location = new Point(labelLeft, top);
            Controls.Add(titleLabel);

            titleTextBox = new TextBox();
            titleTextBox.Location = new Point(200, top);
            titleTextBox.Size = new Size(titleTextBox.Width + 140, titleTextBox.Height);
            Controls.Add(titleTextBox);

            top += 40;

            Label descriptionLabel = new Label();
            descriptionLabel.Text = "Description";
            descriptionLabel.Location = new Point(labelLeft, top);
            Controls.Add(descriptionLabel);

            descriptionTextBox = new TextBox();
            descriptionTextBox.Location = new Point(200, top);
            descriptionTextBox.Size = new Size(300, 150);
            descriptionTextBox.Multiline = true;
            descriptionTextBox.WordWrap = true;
            descriptionTextBox.ScrollBars = ScrollBars.Vertical;
            Controls.Add(descriptionTextBox);

            top += 180;

            Label notesLabel = new Label();
            notesLabel.Text = "Notes";
            notesLabel.Location = new Point(labelLeft, top);
            Controls.Add(notesLabel);

            notesTextBox = new TextBox();
            notesTextBox.Location = new Point(200, top);
            notesTextBox.Size = new Size(300, 100);
            notesTextBox.Multiline = true;
            notesTextBox.WordWrap = true;
            notesTextBox.ScrollBars = ScrollBars.Vertical;
            Controls.Add(notesTextBox);
        }

        private void MakeButtons()
        {
            saveButton = new Button();
            saveButton.Text = "Save";
            saveButton.Location = new Point(420, 390);
            saveButton.Click += SaveButtonClicked;
            Controls.Add(saveButton);

            cancelButton = new Button();
            cancelButton.Text = "Cancel";
            cancelButton.Location = new Point(50, 390);
            cancelButton.Click += CancelButtonClicked;
            Controls.Add(cancelButton);
        }

        private void LoadDataForEditing(long batchId)
        {
            BackupBatch batch = BackupBatch.GetById(conn, batchId);
            titleTextBox.Text = batch.Title;
            descriptionTextBox.Text = batch.Description;
            notesTextBox.Text = batch.Notes;
            // Kept so that SaveButtonClicked can put the loaded date back on the rebuilt batch.
            date = batch.Date;
        }

        private void SaveButtonClicked(object sender, EventArgs e)
        {
            // Only an exactly empty title is blocked; a title of spaces passes.
            if (titleTextBox.Text.Equals(""))
            {
                MessageBox.Show("Title is required");
                return;
            }

            // Built anew on both paths. On edit, Id is the only extra field, so all other values
            // come from the text boxes and the date field.
            BackupBatch batch = new BackupBatch();
            batch.PatientId = activePatientId;
            batch.Title = titleTextBox.Text;
            batch.Description = descriptionTextBox.Text;
            batch.Notes = notesTextBox.Text;
            // Null on a new batch, because date is set only by LoadDataForEditing; on edit it is
            // the loaded value.
            batch.Date = date;

            if (editId == 0)
            {
                BackupBatch.Insert(conn, batch);
            }
            else
            {
                batch.Id = editId;
                BackupBatch.Update(conn, batch);
            }

            // Reloads after the write, so the list shows the saved batch.
            BackupTabPage.LoadBatchList();
            Close();
        }

        private void CancelButtonClicked(object sender, EventArgs e)
        {
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// A client area of 550 by 440 fits the buttons at y 390. The Manual start position applies
        /// the Location of (350, 40).
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(550, 440);
            this.Text = "Add/Edit Backup Batch";
            StartPosition = FormStartPosition.Manual;
            Location = new Point(350, 40);
        }
    }
}
