/*
 * Collects one exercise session for a patient in a fixed-position form and writes it through
 * Exercise.Insert or Exercise.Update. The constructor stores the patient id in a static field and
 * builds the controls. It fills the type list through the static LoadExerciseCategories, and for a
 * nonzero editId it copies the stored session into the controls. The manage-categories form can
 * call LoadExerciseCategories later, so the patient id and the type combo box are static and
 * shared with it. Save reads every control back, refreshes ExerciseTabPage and closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ObmeLio
{
    /// <summary>
    /// Dialog for logging an exercise session (editId 0) or editing the stored one with that id.
    /// Saving refreshes the exercise list and closes the form.
    /// </summary>
    public class AddExerciseForm : Form
    {
        /// <summary>
        /// Static so the static LoadExerciseCategories can read it. Each new form overwrites it, so
        /// this field and typeComboBox belong to the most recently constructed instance.
        /// </summary>
        private static long activePatientId;

        /// <summary>
        /// Fixed at construction. LoadDataForEditing reads it once, and SaveButtonClicked uses it
        /// to choose between insert and update.
        /// </summary>
        private long editId;

        private DateTimePicker datePicker;
        /// <summary>
        /// Shared like activePatientId. MakeFields replaces it for every new form, and
        /// LoadExerciseCategories and SaveButtonClicked both read whichever box it holds at the
        /// time.
        /// </summary>
        private static ComboBox typeComboBox;
        private TextBox descriptionTextBox;
        private TextBox repsTextBox;
        private TextBox distanceTextBox;
        private TextBox weightTextBox;
        private TextBox durationTextBox;
        private TextBox notesTextBox;
        private Button saveButton;
        private Button cancelButton;
        private IContainer components = null;

        public AddExerciseForm(long patientId, long editId)
        {
            // Set before InitializeComponent and BuildLayout, because MakeFields calls
            // LoadExerciseCategories, which queries categories by this id.
            activePatientId = patientId;
            this.editId = editId;

            this.InitializeComponent();

            this.Name = "AddExerciseForm";
            // The controls must exist before LoadDataForEditing writes into them.
            this.BuildLayout();

            // Runs after BuildLayout, so the fields and the category list both exist and the
            // stored type can be selected among the loaded names.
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
            // Rows sit 40 pixels apart starting at y 40, with labels at x 50 and inputs at x 200:
            // date at 40, type at 80, description at 120, and so on through duration at 280, with
            // notes at 320.
            int top = 40;

            Label dateLabel = new Label();
            dateLabel.Text = "Date";
            dateLabel.Location = new Point(50, top);
            Controls.Add(dateLabel);

            datePicker = new DateTimePicker();
            datePicker.Location = new Point(200, top);
            datePicker.Size = new Size(datePicker.Width + 40, datePicker.Height);
            // A new session defaults to now, including the time of day; LoadDataForEditing
            // overwrites this when editing.
            datePicker.Value = DateTime.Now;
            Controls.Add(datePicker);

            top += 40;

            Label typeLabel = new Label();
            typeLabel.Text = "Type";
            typeLabel.Location = new Point(50, top);
            Controls.Add(typeLabel);

            typeComboBox = new ComboBox();
            typeComboBox.Location = new Point(200, top);
            // DropDownList lets the user choose only the loaded category names, so SelectedItem is
            // one of them or null.
            typeComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            Controls.Add(typeComboBox);
            // Needs typeComboBox, assigned just above, and activePatientId, set by the
            // constructor.
            LoadExerciseCategories();

            Button manageButton = new Button();
            manageButton.Text = "Manage...";
            manageButton.Location = new Point(350, top);
            manageButton.Click += ManageCategoriesButtonClicked;
            Controls.Add(manageButton);

            top += 40;
            descriptionTextBox = UserInterface.AddTextRow(this, "Description", top);
            top += 40;
            repsTextBox = UserInterface.AddTextRow(this, "Reps", top);
            top += 40;
            distanceTextBox = UserInterface.AddTextRow(this, "Distance", top);
            top += 40;
            weightTextBox = UserInterface.AddTextRow(this, "Weight", top);
            top += 40;
            durationTextBox = UserInterface.AddTextRow(this, "Duration", top);
            top += 40;

            Label notesLabel = new Label();
            notesLabel.Text = "Notes";
            notesLabel.Location = new Point(50, top);
            Controls.Add(notesLabel);

            notesTextBox = new TextBox();
            // 100 pixels tall from y 320, so the box ends at 420, above the buttons at 450 within
            // the 490-pixel client height.
            notesTextBox.Size = new Size(300, 100);
            notesTextBox.Location = new Point(200, top);
            notesTextBox.Multiline = true;
            notesTextBox.WordWrap = true;
            notesTextBox.ScrollBars = ScrollBars.Vertical;
            Controls.Add(notesTextBox);
        }

        private void ManageCategoriesButtonClicked(object sender, EventArgs evt)
        {
            // Shown modeless. Its Done button refreshes this form through LoadExerciseCategories.
            ExerciseManageCategoriesForm form = new ExerciseManageCategoriesForm(activePatientId);
            // Show rather than ShowDialog, so this form stays open and usable while categories are
            // edited.
            form.Show();
        }

        private void MakeButtons()
        {
            saveButton = new Button();
            saveButton.Text = "Save";
            saveButton.Location = new Point(420, 450);
            saveButton.Click += SaveButtonClicked;
            Controls.Add(saveButton);

            cancelButton = new Button();
            cancelButton.Text = "Cancel";
            cancelButton.Location = new Point(50, 450);
            cancelButton.Click += CancelButtonClicked;
            Controls.Add(cancelButton);
        }

        private void LoadDataForEditing(long exerciseId)
        {
            Exercise exercise = Exercise.GetById(ObmeLio.conn, exerciseId);
            if (!String.IsNullOrEmpty(exercise.Date))
            {
                // Date holds DateTime ticks as text, and long.Parse turns them back; a non-numeric
                // value throws FormatException. An empty Date keeps the picker at now.
                datePicker.Value = new DateTime(long.Parse(exercise.Date));
            }
            // A type no longer in the list leaves the NO CATEGORY default selected.
            typeComboBox.SelectedItem = exercise.Type;
            descriptionTextBox.Text = exercise.Description;
            repsTextBox.Text = exercise.Reps;
            distanceTextBox.Text = exercise.Distance;
            weightTextBox.Text = exercise.Weight;
            durationTextBox.Text = exercise.Duration;
            notesTextBox.Text = exercise.Notes;
        }

        private void SaveButtonClicked(object sender, EventArgs e)
        {
            Exercise exercise = new Exercise();
            exercise.PatientId = activePatientId;
            // Saved as the picker's ticks in 100-nanosecond units, so one day later is
            // 864000000000 more; the time of day is kept too.
            exercise.Date = datePicker.Value.Ticks.ToString();
            // Null when nothing is selected in the list.
            exercise.Type = (string)typeComboBox.SelectedItem;
            exercise.Description = descriptionTextBox.Text;
            exercise.Reps = repsTextBox.Text;
            exercise.Distance = distanceTextBox.Text;
            exercise.Weight = weightTextBox.Text;
            exercise.Duration = durationTextBox.Text;
            exercise.Notes = notesTextBox.Text;

            // Zero means a new session. Any other editId overwrites that stored session.
            if (editId == 0)
            {
                Exercise.Insert(ObmeLio.conn, exercise);
            }
            else
            {
                exercise.Id = editId;
                Exercise.Update(ObmeLio.conn, exercise);
            }

            // The list is reloaded before Close, so the tab shows the change once this form goes
            // away.
            ExerciseTabPage.LoadExerciseList();
            Close();
        }

        private void CancelButtonClicked(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Fills the type list of the most recent form with the patient's exercise categories and
        /// selects NO CATEGORY, if there is one.
        /// </summary>
        public static void LoadExerciseCategories()
        {
            // Cleared first, so a repeat call from the manage form replaces the names instead of
            // appending duplicates.
            typeComboBox.Items.Clear();
            List<ExerciseCategory> categories = ExerciseCategory.GetCategoriesByPatientId(ObmeLio.conn, activePatientId);
            foreach (ExerciseCategory category in categories)
            {
                typeComboBox.Items.Add(category.Name);
            }
            // FindString matches the first item that starts with the text, ignoring case, and
            // returns -1 if none does; an index of -1 leaves nothing selected.
            typeComboBox.SelectedIndex = typeComboBox.FindString("NO CATEGORY");
        }

        protected override void Dispose(bool disposing)
        {
            // components holds only container-owned components. The controls added in BuildLayout
            // are disposed by base.Dispose through the Controls collection.
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Sizes the client area to 520 by 490, which fits the buttons at y 450, and opens the form
        /// at the fixed screen point (350, 40).
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(520, 490);
            this.Text = "Add/Edit Exercise";
            StartPosition = FormStartPosition.Manual;
            Location = new Point(350, 40);
        }
    }
}
