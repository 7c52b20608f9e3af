/*
 * Collects one activity for the active patient, writes it with Activity.Insert or Activity.Update,
 * and then asks ActivityTabPage to reload its list. The constructor records the patient and id,
 * builds the controls, and fills them from the stored activity only when editing. The Type box is
 * filled from the patient's activity categories by the static LoadCategories. It works on static
 * fields, so the modeless category manager can refresh it, and every new instance overwrites both
 * fields. Dates travel as DateTime tick counts in text: they are written on save and parsed back
 * on edit.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ObmeLio
{
    /// <summary>
    /// Dialog for creating an activity (editId 0) or editing the stored activity with that id.
    /// Saving refreshes the activity list and closes the form.
    /// </summary>
    public class AddActivityForm : Form
    {
        /// <summary>
        /// Static so the static LoadCategories can read them; they belong to the form built last.
        /// </summary>
        private static long activePatientId;
        private static ComboBox typeComboBox;

        /// <summary>
        /// Compared with zero both in the constructor and in SaveButtonClicked, so loading and
        /// saving stay in step about whether this is an edit.
        /// </summary>
        private long editId;

        private Button saveButton;
        private Button cancelButton;
        private DateTimePicker datePicker;
        private TextBox titleTextBox;
        private TextBox descriptionTextBox;
        private TextBox notesTextBox;
        private IContainer components = null;

        public AddActivityForm(long patientId, long activityId)
        {
            // Set before BuildLayout, because MakeFields calls LoadCategories, which reads this
            // static to query the categories.
            activePatientId = patientId;
            this.editId = activityId;

            this.InitializeComponent();

            this.Name = "AddActivityForm";
            // The controls must exist before LoadDataForEditing writes into them.
            this.BuildLayout();

            if (editId != 0)
            {
                LoadDataForEditing(editId);
            }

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
            // Rows step down by 40 from 40: Date 40, Title 80, Type 120, Description 160. The
            // 100-high description box needs the larger 120 step, which puts Notes at 280 with its
            // bottom at 380, above the buttons at 420.
            int top = 40;
            int labelLeft = 50;

            Label dateLabel = new Label();
            dateLabel.Text = "Date";
            dateLabel.Location = new Point(labelLeft, top);
            Controls.Add(dateLabel);

            datePicker = new DateTimePicker();
            datePicker.Location = new Point(200, top);
            // Widens the picker by 40 pixels from its default width and keeps its height.
            datePicker.Size = new Size(datePicker.Width + 40, datePicker.Height);
            datePicker.Value = DateTime.Now;
            Controls.Add(datePicker);

            top += 40;

            Label titleLabel = new Label();
            titleLabel.Text = "Title";
            titleLabel.Location = new Point(labelLeft, top);
            Controls.Add(titleLabel);

            titleTextBox = new TextBox();
            titleTextBox.Location = new Point(200, top);
            titleTextBox.Size = new Size(titleTextBox.Width + 140, titleTextBox.Height);
            Controls.Add(titleTextBox);

            top += 40;

            Label typeLabel = new Label();
            typeLabel.Text = "Type";
            typeLabel.Location = new Point(labelLeft, top);
            Controls.Add(typeLabel);

            typeComboBox = new ComboBox();
            typeComboBox.Location = new Point(200, top);
            // DropDownList allows only the listed category names, so no type can be typed in
            // freely.
            typeComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            Controls.Add(typeComboBox);

            Button manageButton = new Button();
            manageButton.Text = "Manage...";
            manageButton.Location = new Point(350, top);
            manageButton.Click += ManageCategoriesButtonClicked;
            Controls.Add(manageButton);

            // The types offered are the active patient's activity categories.
            LoadCategories();

            top += 40;

            Label descriptionLabel = new Label();
            descriptionLabel.Text = "Description";
            descriptionLabel.Location = new Point(labelLeft, top);
            Controls.Add(descriptionLabel);

            descriptionTextBox = new TextBox();
            descriptionTextBox.Location = new Point(200, top);
            descriptionTextBox.Size = new Size(300, 100);
            descriptionTextBox.Multiline = true;
            descriptionTextBox.WordWrap = true;
            descriptionTextBox.ScrollBars = ScrollBars.Vertical;
            Controls.Add(descriptionTextBox);

            top += 120;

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

        private void ManageCategoriesButtonClicked(object sender, EventArgs evt)
        {
            // Shown modeless. Category changes reach this form through the static LoadCategories.
            ActivityManageCategoriesForm form = new ActivityManageCategoriesForm(activePatientId);
            // Show rather than ShowDialog, so this form stays usable while categories are edited.
            form.Show();
        }

        private void MakeButtons()
        {
            saveButton = new Button();
            saveButton.Text = "Save";
            saveButton.Location = new Point(420, 420);
            saveButton.Click += SaveButtonClicked;
            Controls.Add(saveButton);

            cancelButton = new Button();
            cancelButton.Text = "Cancel";
            cancelButton.Location = new Point(50, 420);
            cancelButton.Click += CancelButtonClicked;
            Controls.Add(cancelButton);
        }

        private void LoadDataForEditing(long activityId)
        {
            Activity activity = Activity.GetById(ObmeLio.conn, activityId);
            // Dates are stored as DateTime tick counts in text. An empty value keeps the picker at
            // the current time.
            if (!String.IsNullOrEmpty(activity.Date))
            {
                datePicker.Value = new DateTime(long.Parse(activity.Date));
            }
            titleTextBox.Text = activity.Title;
            // A type that is no longer a category leaves the NO CATEGORY default selected.
            typeComboBox.SelectedItem = activity.Type;
            descriptionTextBox.Text = activity.Description;
            notesTextBox.Text = activity.Notes;
        }

        private void SaveButtonClicked(object sender, EventArgs e)
        {
            // Only an exactly empty title is rejected; a title made of spaces is accepted and
            // saved.
            if (titleTextBox.Text.Equals(""))
            {
                MessageBox.Show("Title is required");
                return;
            }

            // A fresh Activity is built from the controls on both paths. On edit only Id is added,
            // so every stored field takes the form's values.
            Activity activity = new Activity();
            activity.PatientId = activePatientId;
            // Saved as the picker's tick count in decimal text, the format that LoadDataForEditing
            // hands back to long.Parse.
            activity.Date = datePicker.Value.Ticks.ToString();
            activity.Title = titleTextBox.Text;
            // Null when no item is selected, for example when FindString matched no category and
            // the user chose none.
            activity.Type = (string)typeComboBox.SelectedItem;
            activity.Description = descriptionTextBox.Text;
            activity.Notes = notesTextBox.Text;

            // Zero means the activity is new. Any other editId overwrites that stored activity.
            if (editId == 0)
            {
                Activity.Insert(ObmeLio.conn, activity);
            }
            else
            {
                activity.Id = editId;
                Activity.Update(ObmeLio.conn, activity);
            }

            // Runs after the write, so the refreshed list includes the saved activity.
            ActivityTabPage.LoadList();
            Close();
        }

        private void CancelButtonClicked(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Rebuilds the type list from the patient's categories, with NO CATEGORY selected if
        /// there is one. It acts on the combo box of the most recent form.
        /// </summary>
        public static void LoadCategories()
        {
            // Cleared first, so repeated calls after the category manager changes the categories
            // do not add duplicates.
            typeComboBox.Items.Clear();
            List<ActivityCategory> categories = ActivityCategory.GetCategoriesByPatientId(ObmeLio.conn, activePatientId);
            foreach (ActivityCategory category in categories)
            {
                typeComboBox.Items.Add(category.Name);
            }
            // FindString matches the start of an item, ignoring case, and returns the first hit's
            // index. With no match it returns -1, which leaves no item selected.
            typeComboBox.SelectedIndex = typeComboBox.FindString("NO CATEGORY");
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
        /// Fixes the client area at 550 by 460, which fits the buttons at y 420. The Manual start
        /// position makes the Location of (350, 40) take effect.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(550, 460);
            this.Text = "Add/Edit Activity";
            StartPosition = FormStartPosition.Manual;
            Location = new Point(350, 40);
        }
    }
}
