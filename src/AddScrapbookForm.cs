/*
 * Collects a scrapbook's title, category, description and notes and writes them through
 * Scrapbook.Insert or Scrapbook.Update. The constructor builds the controls and loads the
 * patient's scrapbook categories into a drop-down once. For a nonzero id, it copies the stored
 * scrapbook in, including its entry date. Save refuses an empty title, keeps the original entry
 * date on an edit, refreshes ScrapbookTabPage and closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ObmeLio
{
    /// <summary>
    /// Dialog for creating a scrapbook (scrapbookId 0) or editing the stored scrapbook with that
    /// id. Saving refreshes the scrapbook list and closes the form.
    /// </summary>
    public class AddScrapbookForm : Form
    {
        private long activePatientId;
        /// <summary>
        /// Zero for a new scrapbook; otherwise it is the stored id that LoadDataForEditing reads
        /// and Save updates.
        /// </summary>
        private long editId;

        /// <summary>
        /// Ticks of the creation time: set now for a new scrapbook, replaced by the stored value
        /// when editing.
        /// </summary>
        private string entryDate = DateTime.Now.Ticks.ToString();

        private Button saveButton;
        private Button cancelButton;
        private TextBox titleTextBox;
        private ComboBox categoryComboBox;
        private TextBox descriptionTextBox;
        private TextBox notesTextBox;
        private IContainer components = null;

        public AddScrapbookForm(long patientId, long scrapbookId)
        {
            activePatientId = patientId;
            editId = scrapbookId;

            this.InitializeComponent();
            // The controls must exist, and the category list must be loaded, before
            // LoadDataForEditing fills them and selects the stored category.
            this.BuildLayout();

            if (editId != 0)
            {
                LoadDataForEditing(editId);
            }

            this.Name = "AddScrapbookForm";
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
            // Rows start at y 40 in 40-pixel steps. The 150-pixel description box at 120 takes a
            // 180 step, which puts notes at 300, ending at 400, above the buttons at 430.
            int top = 40;
            int labelLeft = 50;

            Label titleLabel = new Label();
            titleLabel.Text = "Title";
            titleLabel.Location = new Point(labelLeft, top);
            Controls.Add(titleLabel);

            titleTextBox = new TextBox();
            titleTextBox.Location = new Point(200, top);
            // Grows the default text box width by 140 pixels.
            titleTextBox.Size = new Size(titleTextBox.Width + 140, titleTextBox.Height);
            Controls.Add(titleTextBox);

            top += 40;

            Label categoryLabel = new Label();
            categoryLabel.Text = "Category";
            categoryLabel.Location = new Point(labelLeft, top);
            Controls.Add(categoryLabel);

            categoryComboBox = new ComboBox();
            categoryComboBox.Location = new Point(200, top);
            categoryComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            // Categories are read only once, at construction, and this form never reloads them.
            List<ScrapbookCategory> categories = ScrapbookCategory.GetCategoriesByPatientId(ObmeLio.conn, activePatientId);
            foreach (ScrapbookCategory category in categories)
            {
                categoryComboBox.Items.Add(category.Name);
            }
            // With no NO CATEGORY entry nothing is selected, and a save stores an empty category.
            categoryComboBox.SelectedIndex = categoryComboBox.FindString("NO CATEGORY");
            Controls.Add(categoryComboBox);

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
            saveButton.Location = new Point(420, 430);
            saveButton.Click += SaveButtonClicked;
            Controls.Add(saveButton);

            cancelButton = new Button();
            cancelButton.Text = "Cancel";
            cancelButton.Location = new Point(50, 430);
            cancelButton.Click += CancelButtonClicked;
            Controls.Add(cancelButton);
        }

        private void LoadDataForEditing(long scrapbookId)
        {
            Scrapbook scrapbook = Scrapbook.GetById(ObmeLio.conn, scrapbookId);
            titleTextBox.Text = scrapbook.Title;
            // A category not in the list leaves the NO CATEGORY default selected.
            categoryComboBox.SelectedItem = scrapbook.Category;
            descriptionTextBox.Text = scrapbook.Description;
            notesTextBox.Text = scrapbook.Notes;
            // Replaces the construction-time default, so an edit keeps the scrapbook's original
            // creation time.
            entryDate = scrapbook.EntryDate;
        }

        private void SaveButtonClicked(object sender, EventArgs e)
        {
            // Only an exactly empty title is refused, so a title of spaces passes; the form stays
            // open after the message.
            if (titleTextBox.Text.Equals(""))
            {
                MessageBox.Show("Title is required");
                return;
            }

            Scrapbook scrapbook = new Scrapbook();
            scrapbook.PatientId = activePatientId;
            scrapbook.Title = titleTextBox.Text;
            scrapbook.Category = (string)categoryComboBox.SelectedItem;
            scrapbook.Description = descriptionTextBox.Text;
            scrapbook.Notes = notesTextBox.Text;
            // A new scrapbook gets the time the form was constructed, not the time of saving.
            scrapbook.EntryDate = entryDate;

            if (editId == 0)
            {
                Scrapbook.Insert(ObmeLio.conn, scrapbook);
            }
            else
            {
                scrapbook.Id = editId;
                Scrapbook.Update(ObmeLio.conn, scrapbook);
            }

            // Reloads the tab's list before closing, so it shows the change.
            ScrapbookTabPage.LoadScrapbookList();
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

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(550, 480);
            this.Text = "Add/Edit Scrapbook";
            StartPosition = FormStartPosition.Manual;
            Location = new Point(350, 40);
        }
    }
}
