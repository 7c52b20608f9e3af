using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

namespace ObmeLio
{
    /// <summary>
    /// Represents the Exercise tab page and all UI components that are related to this functionality, including form inputs, buttons and labels
    /// </summary>
    class ExerciseTabPage : System.Windows.Forms.TabPage
    {
        /// <summary>
        /// object containing properties that enable us to list out the Exercise entries in the UI.  The System.Windows.Forms.ListBox is used
        /// </summary>
        private static System.Windows.Forms.ListBox exerciseListBox;
        /// <summary>
        /// The active patient ID is what is used to draw out Exercise entries from the database
        /// </summary>
        private static long activePatientId;
        /// <summary>
        /// The date textbox for an Exercise item
        /// </summary>
        private TextBox dateTextBox;
        /// <summary>
        /// The type of exercise textbox for an Exercise item
        /// </summary>
        private TextBox typeTextBox;
        /// <summary>
        /// The description textbox for an Exercise item
        /// </summary>
        private TextBox descriptionTextBox;
        /// <summary>
        /// The reps textbox for an Exercise item
        /// </summary>
        private TextBox repsTextBox;
        /// <summary>
        /// The distance textbox for an Exercise item
        /// </summary>
        private TextBox distanceTextBox;
        /// <summary>
        /// The weight textbox for an Exercise item
        /// </summary>
        private TextBox weightTextBox;
        /// <summary>
        /// The duration textbox for an Exercise item
        /// </summary>
        private TextBox durationTextBox;
        /// <summary>
        /// The notes textbox for an Exercise item
        /// </summary>
        private TextBox notesTextBox;
        /// <summary>
        /// Add new Exercise item button
        /// </summary>
        private Button addNewButton;
        /// <summary>
        /// Remove Exercise item button
        /// </summary>
        private static Button removeButton;
        /// <summary>
        /// Edit Exercise item button
        /// </summary>
        private static Button editButton;
        /// <summary>
        /// ExerciseTabPage constructor simply sets a font, sets a Text property then builds the layout for the page
        /// </summary>
        public ExerciseTabPage()
        {
            this.Text = "Excercise";
            this.Font = new Font("Microsoft Sans Serif", 10, FontStyle.Regular);
            BuildLayout();
        }

        /// <summary>
        /// Sets the active patient ID and clears out the form fields as well as loads all the exercises for this patient into the listbox
        /// </summary>
        /// <param name="id">The unique ID of the patient will be used</param>
        public void SetActivePatientId(long id)
        {
            // activePatientId is static and shared by every ExerciseTabPage. It must be set before
            // LoadExerciseList, whose query reads it. The static LoadExerciseList reaches only
            // static fields, which hold the list box and buttons of the page built last.
            activePatientId = id;
            ClearFields();
            // The list is emptied first, so LoadExerciseList finds nothing to remember. After a
            // patient switch no entry is reselected, and Edit and Delete start disabled.
            exerciseListBox.Items.Clear();
            LoadExerciseList();
        }

        /// <summary>
        /// Simply calls the functions that build the listbox on the left and the form layout on the right
        /// </summary>
        private void BuildLayout()
        {
            // All three must run before SetActivePatientId or LoadExerciseList is called, since
            // those use the list box, the buttons and the fields.
            MakeListBox();
            MakeButtons();
            MakeFields();
        }

        /// <summary>
        /// Simply clears out the listbox and rebuilds it using values that are taken from the Exercise SQL table for the active patient
        /// </summary>
        public static void LoadExerciseList()
        {
            // If the listbox already has items it was 
            // implying it was alread in the process of
            // being loaded.  That being the case we
            // just simply clear it out and reset its values
            int idx = -1;
            // The selection is remembered by position, not by Id. If entries were added or
            // reordered since, the same index can land on a different entry.
            if (exerciseListBox.Items.Count > 0)
            {
                idx = exerciseListBox.SelectedIndex;
                exerciseListBox.Items.Clear();
            }
            List<Exercise> list = Exercise.GetByPatientId(ObmeLio.conn, activePatientId);
            foreach (Exercise e in list)
            {
                exerciseListBox.Items.Add(e);
            }
            // Setting SelectedIndex raises SelectedIndexChanged, which reloads the fields and
            // turns Edit and Delete back on. Without a remembered index nothing is selected, so
            // both are turned off.
            if (idx > -1) {
                exerciseListBox.SelectedIndex = idx;
            } else 
            {
                editButton.Enabled = false;
                removeButton.Enabled = false;
            }
        }

        /// <summary>
        /// Creates a System.Windows.Forms.ListBox with proper properties and places it where it needs to go within the Exercise tab page
        /// </summary>
        private void MakeListBox()
        {
            exerciseListBox = new System.Windows.Forms.ListBox();
            exerciseListBox.Size = new Size(280, 450);
            exerciseListBox.Location = new Point(10, 40);
            exerciseListBox.Font = new Font("Courier New", 12, FontStyle.Regular);
            exerciseListBox.MouseDoubleClick += new MouseEventHandler(MouseDoubleClicked);
            exerciseListBox.SelectedIndexChanged += new EventHandler(SelectedIndexChanged);
            // The list box shows each Exercise's ListDisplayMember property. If that property is
            // renamed, the list falls back to the item's ToString.
            exerciseListBox.DisplayMember = "ListDisplayMember";
            exerciseListBox.ScrollAlwaysVisible = true;
            this.Controls.Add(exerciseListBox);
        }

        /// <summary>
        /// Mouse double clicking an exercise entry will immediately launch the edit form
        /// </summary>
        private void MouseDoubleClicked(object sender, EventArgs e)
        {
            // SelectedItem is null when the list is empty or nothing is selected, and the
            // double-click then does nothing.
            Exercise ex = (Exercise)exerciseListBox.SelectedItem;
            if (ex != null)
            {
                // The read-only fields are filled before the form opens, so they show the entry
                // being edited.
                LoadData(ex);
                // Show is not modal, so this page stays usable while the form is open.
                AddExerciseForm addExerciseForm = new AddExerciseForm(activePatientId, ex.Id);
                addExerciseForm.Show();
            }
        }

        /// <summary>
        /// Simply loads the data from the Exercise item into the selected form fields
        /// </summary>
        /// <param name="ex">An Exercise item</param>
        private void LoadData(Exercise ex)
        {
            this.dateTextBox.Text = Database.FormatDate(ex.Date);
            this.typeTextBox.Text = ex.Type;
            this.descriptionTextBox.Text = ex.Description;
            this.repsTextBox.Text = ex.Reps;
            this.distanceTextBox.Text = ex.Distance;
            this.weightTextBox.Text = ex.Weight;
            this.durationTextBox.Text = ex.Duration;
            this.notesTextBox.Text = ex.Notes;
        }

        /// <summary>
        /// Selecting an Exercise item from the listbox will cause its information to load into the Exercise page form
        /// </summary>
        private void SelectedIndexChanged(object sender, EventArgs e)
        {
            // Ignore if nothing is selected
            int idx = exerciseListBox.SelectedIndex;
            // SelectedIndex is -1 when the selection is cleared, for example by Items.Clear. The
            // buttons are then left as they are; LoadExerciseList is what disables them.
            if (idx != -1)
            {
                Exercise ex = (Exercise)exerciseListBox.SelectedItem;
                LoadData(ex);
                editButton.Enabled = true;
                removeButton.Enabled = true;
            }
        }

        /// <summary>
        /// Sets up buttons that can be used within the Exercise page
        /// </summary>
        private void MakeButtons()
        {
            addNewButton = UserInterface.GetIconizedButton(Constants.IMAGE_TYPE.CREATE_NEW, "Add Exercise item");
            // The list box spans y 40 to 490 (40 + 450), so the button row sits just below it,
            // with buttons 80 px apart at x 50, 130 and 210.
            addNewButton.Location = new Point(50, 490);
            addNewButton.Click += new EventHandler(AddNewButtonClicked);
            this.Controls.Add(addNewButton);
            editButton = UserInterface.GetIconizedButton(Constants.IMAGE_TYPE.EDIT, "Edit");
            editButton.Location = new Point(130, 490);
            editButton.Click += new EventHandler(EditButtonClicked);
            this.Controls.Add(editButton);
            removeButton = UserInterface.GetIconizedButton(Constants.IMAGE_TYPE.TRASH_CAN, "Delete");
            removeButton.Location = new Point(210, 490);
            removeButton.Click += new EventHandler(RemoveButtonClicked);
            this.Controls.Add(removeButton);
        }

        /// <summary>
        /// This button click will immediately launch the add Exercise form
        /// </summary>
        private void AddNewButtonClicked(object sender, EventArgs e)
        {
            // Passes 0 as the entry id, where double-click and Edit pass the selected entry's Id.
            AddExerciseForm addExerciseForm = new AddExerciseForm(activePatientId, 0);
            addExerciseForm.Show();
        }

        /// <summary>
        /// Immediately deletes the selected Exercise entry and removes it from the listbox
        /// </summary>
        private void RemoveButtonClicked(object sender, EventArgs e)
        {
            // The && short-circuits, so the confirmation is only asked for when an entry is
            // selected.
            if (exerciseListBox.SelectedItem != null && Util.AreYouSure()) 
            {
                // The item and index are read before RemoveAt, since removing the row can change
                // the selection.
                Exercise exercise = (Exercise) exerciseListBox.SelectedItem;
                int idx = exerciseListBox.SelectedIndex;
                // The list row is removed first and the database row second. ClearFields then
                // empties the fields, which still show the deleted entry.
                exerciseListBox.Items.RemoveAt(idx);
                Exercise.DeleteById(ObmeLio.conn, exercise.Id);
                ClearFields();
            }    
        }

        /// <summary>
        /// This button opens up the edit Exercise form and populates form fields with the contents of the selected Exercise entry
        /// </summary>
        private void EditButtonClicked(object sender, EventArgs e)
        {
            Exercise ex = (Exercise)exerciseListBox.SelectedItem;
            if (ex != null)
            {
                AddExerciseForm addExerciseForm = new AddExerciseForm(activePatientId, ex.Id);
                addExerciseForm.Show();
            }
        }

        /// <summary>
        /// Clears out all the Exercise form fields
        /// </summary>
        private void ClearFields()
        {
            this.dateTextBox.Text = String.Empty;
            this.typeTextBox.Text = String.Empty;
            this.descriptionTextBox.Text = String.Empty;
            this.repsTextBox.Text = String.Empty;
            this.distanceTextBox.Text = String.Empty;
            this.weightTextBox.Text = String.Empty;
            this.durationTextBox.Text = String.Empty;
            this.notesTextBox.Text = String.Empty;
        }

        /// <summary>
        /// Sets up the needed display labels as well as the display textboxes that will be used to view Exercise entries
        /// </summary>
        private void MakeFields()
        {
            // Rows are 40 px apart, starting level with the list box top: Date 40, Type 80,
            // Description 120, Reps 160, Distance 200, Weight 240, Duration 280, Notes 320. Labels
            // sit at x 300, just right of the list box edge (10 + 280 = 290), and boxes at x 400.
            int y = 40;
            System.Windows.Forms.Label dateLabel = new System.Windows.Forms.Label();
            dateLabel.Text = "Date";
            dateLabel.Location = new Point(300, y);
            this.Controls.Add(dateLabel);
            this.dateTextBox = new System.Windows.Forms.TextBox();
            this.dateTextBox.Location = new Point(400, y);
            // The fields are read-only and only show the selected entry. Changes go through
            // AddExerciseForm.
            this.dateTextBox.ReadOnly = true;
            // Widened by 100 px beyond the TextBox default width.
            this.dateTextBox.Size = new Size(this.dateTextBox.Width + 100, this.dateTextBox.Height);
            this.Controls.Add(this.dateTextBox);
            y += 40;
            System.Windows.Forms.Label typeLabel = new System.Windows.Forms.Label();
            typeLabel.Text = "Type";
            typeLabel.Location = new Point(300, y);
            this.Controls.Add(typeLabel);
            this.typeTextBox = new System.Windows.Forms.TextBox();
            this.typeTextBox.Location = new Point(400, y);
            this.typeTextBox.ReadOnly = true;
            this.Controls.Add(this.typeTextBox);
            y += 40;
            System.Windows.Forms.Label descriptionLabel = new System.Windows.Forms.Label();
            descriptionLabel.Text = "Description";
            descriptionLabel.Location = new Point(300, y);
            this.Controls.Add(descriptionLabel);
            this.descriptionTextBox = new System.Windows.Forms.TextBox();
            this.descriptionTextBox.Size = new Size(this.descriptionTextBox.Width + 100, this.descriptionTextBox.Height);
            this.descriptionTextBox.ReadOnly = true;
            this.descriptionTextBox.Location = new Point(400, y);
            this.Controls.Add(this.descriptionTextBox);
            y += 40;
            System.Windows.Forms.Label repsLabel = new System.Windows.Forms.Label();
            repsLabel.Text = "Reps";
            repsLabel.Location = new Point(300, y);
            this.Controls.Add(repsLabel);
            this.repsTextBox = new System.Windows.Forms.TextBox();
            this.repsTextBox.Location = new Point(400, y);
            this.repsTextBox.ReadOnly = true;
            this.Controls.Add(this.repsTextBox);
            y += 40;
            System.Windows.Forms.Label distanceLabel = new System.Windows.Forms.Label();
            distanceLabel.Text = "Distance";
            distanceLabel.Location = new Point(300, y);
            this.Controls.Add(distanceLabel);
            this.distanceTextBox = new System.Windows.Forms.TextBox();
            this.distanceTextBox.Location = new Point(400, y);
            this.distanceTextBox.ReadOnly = true;
            this.Controls.Add(this.distanceTextBox);
            y += 40;
            System.Windows.Forms.Label weightLabel = new System.Windows.Forms.Label();
            weightLabel.Text = "Weight";
            weightLabel.Location = new Point(300, y);
            this.Controls.Add(weightLabel);
            this.weightTextBox = new System.Windows.Forms.TextBox();
            this.weightTextBox.Location = new Point(400, y);
            this.weightTextBox.ReadOnly = true;
            this.Controls.Add(this.weightTextBox);
            y += 40;
            System.Windows.Forms.Label durationLabel = new System.Windows.Forms.Label();
            durationLabel.Text = "Duration";
            durationLabel.Location = new Point(300, y);
            this.Controls.Add(durationLabel);
            this.durationTextBox = new System.Windows.Forms.TextBox();
            this.durationTextBox.ReadOnly = true;
            this.durationTextBox.Location = new Point(400, y);
            this.Controls.Add(this.durationTextBox);
            y += 40;
            System.Windows.Forms.Label notesLabel = new System.Windows.Forms.Label();
            notesLabel.Text = "Notes";
            notesLabel.Location = new Point(300, y);
            this.Controls.Add(notesLabel);
            this.notesTextBox = new System.Windows.Forms.TextBox();
            this.notesTextBox.Multiline = true;
            this.notesTextBox.ReadOnly = true;
            this.notesTextBox.WordWrap = true;
            this.notesTextBox.ScrollBars = ScrollBars.Vertical;
            // The notes box spans y 320 to 420, which stays above the buttons at 490.
            this.notesTextBox.Size = new Size(250, 100);
            this.notesTextBox.Location = new Point(400, y);
            this.Controls.Add(this.notesTextBox);
        }
    }
}
