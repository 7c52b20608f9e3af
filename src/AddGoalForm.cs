/*
 * Runs a Windows Forms dialog that creates a new goal for a patient or edits an existing one. The
 * constructor stores the patient and goal ids and builds the buttons and then the fields. When the
 * goal id is nonzero, it then fills the fields from the stored goal and finally applies the theme.
 * The patient id and the category dropdown are static, so the static LoadCategories can refill the
 * dropdown without an instance, but it only ever reaches the most recently built form. Save checks
 * the title and copies the fields into a Goal, with dates as tick strings. It then inserts or
 * updates by id, refreshes the goal tab's list and closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ObmeLio
{
    public class AddGoalForm : Form
    {
        /// <summary>
        /// Static, so every instance shares it and each constructor overwrites it. MakeFields,
        /// ManageCategoriesButtonClicked, SaveButtonClicked and LoadCategories all read whichever
        /// patient was set last.
        /// </summary>
        private static long activePatientId;

        /// <summary>
        /// Zero means a new goal. Any other value is the id of the goal being edited, and it makes
        /// SaveButtonClicked call Update instead of Insert.
        /// </summary>
        private long editId;

        private Button saveButton;
        private Button cancelButton;
        private TextBox titleTextBox;
        private DateTimePicker targetDatePicker;
        private TextBox descriptionTextBox;
        private ComboBox achievedComboBox;
        private DateTimePicker dateAchievedDatePicker;
        private Label dateAchievedLabel;
        /// <summary>
        /// Static so LoadCategories can reach it without an instance. Each MakeFields call replaces
        /// it, so a refresh only affects the newest form's dropdown.
        /// </summary>
        private static ComboBox categoryComboBox;
        private TextBox notesTextBox;
        private IContainer components = null;

        public AddGoalForm(long patientId, long editId)
        {
            // This must be assigned before BuildLayout, because MakeFields queries the categories
            // for this patient id.
            activePatientId = patientId;
            this.editId = editId;

            this.InitializeComponent();

            this.Name = "AddGoalForm";
            this.BuildLayout();

            // Loading runs after BuildLayout because it writes into the controls that MakeFields
            // creates.
            if (editId != 0)
            {
                LoadDataForEditing(editId);
            }

            // Called last, once every control has been added to Controls.
            ObmeLio.SetTheme(this);
        }

        private void BuildLayout()
        {
            this.Font = new Font("Microsoft Sans Serif", 10.0F,
            FontStyle.Regular);

            // Buttons are added before fields. Both use fixed pixel positions, so the order does
            // not change the layout.
            MakeButtons();
            MakeFields();
        }

        private void MakeFields()
        {
            // top is the running y coordinate. It steps 40 after single-line rows, 180 after the
            // 150-high description and 110 after the 100-high notes. Traced rows: title 40, target
            // date 80, description 120, notes 300, category 410, date achieved 450, achieved 490.
            int top = 40;
            int labelLeft = 50;
            Label label = new Label();
            label.Text = "Title";
            label.Location = new Point(labelLeft, top);
            Controls.Add(label);

            titleTextBox = new TextBox();
            titleTextBox.Location = new Point(200, top);
            // Widens the box by 140 pixels from its default width.
            titleTextBox.Size = new Size(titleTextBox.Width + 140, titleTextBox.Height);
            Controls.Add(titleTextBox);

            top += 40;

            Label dateLabel = new Label();
            dateLabel.Text = "Target Date";
            dateLabel.Location = new Point(labelLeft, top);
            Controls.Add(dateLabel);

            targetDatePicker = new DateTimePicker();
            targetDatePicker.Location = new Point(200, top);
            targetDatePicker.Size = new Size(targetDatePicker.Width + 40, targetDatePicker.Height);
            targetDatePicker.Value = DateTime.Now;
            Controls.Add(targetDatePicker);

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

            var notesLabel = new Label();
            notesLabel.Location = new Point(labelLeft, top);
            notesLabel.Text = "Notes";
            Controls.Add(notesLabel);

            notesTextBox = new TextBox();
            notesTextBox.Size = new Size(300, 100);
            notesTextBox.Location = new Point(200, top);
            notesTextBox.Multiline = true;
            notesTextBox.WordWrap = true;
            notesTextBox.ScrollBars = ScrollBars.Vertical;
            Controls.Add(notesTextBox);

            top += 110;

            Label categoryLabel = new Label();
            categoryLabel.Text = "Category";
            categoryLabel.Location = new Point(labelLeft, top);
            Controls.Add(categoryLabel);

            // Assigns a fresh combo to the static field, replacing the one held for any earlier
            // instance.
            categoryComboBox = new ComboBox();
            categoryComboBox.Location = new Point(200, top);
            categoryComboBox.DropDownStyle = ComboBoxStyle.DropDownList;

            Button manageButton = new Button();
            manageButton.Text = "Manage...";
            manageButton.Location = new Point(350, top);
            manageButton.Click += ManageCategoriesButtonClicked;
            Controls.Add(manageButton);

            //
            // Add the categories that are used by the active patient
            //
            List<GoalCategory> categories = GoalCategory.GetCategoriesByPatientId(ObmeLio.conn, activePatientId);
            // Only category names are stored as items. The selected name string is what
            // SaveButtonClicked writes to goal.Category.
            foreach (GoalCategory category in categories)
            {
                categoryComboBox.Items.Add(category.Name);
            }

            // FindString returns the index of the first item beginning with the text, or -1. With
            // -1 the combo is left with no selection, and a save then stores a null category.
            categoryComboBox.SelectedIndex = categoryComboBox.FindString("NO CATEGORY");

            Controls.Add(categoryComboBox);

            top += 40;

            // The date achieved row starts hidden. AchievedSelectedIndexChanged and
            // LoadDataForEditing show it only when achieved is YES.
            dateAchievedLabel = new Label();
            dateAchievedLabel.Text = "Date Achieved";
            dateAchievedLabel.Location = new Point(labelLeft, top);
            dateAchievedLabel.Visible = false;
            Controls.Add(dateAchievedLabel);

            dateAchievedDatePicker = new DateTimePicker();
            dateAchievedDatePicker.Location = new Point(200, top);
            dateAchievedDatePicker.Size = new Size(dateAchievedDatePicker.Width + 40, dateAchievedDatePicker.Height);
            dateAchievedDatePicker.Value = DateTime.Now;
            dateAchievedDatePicker.Visible = false;
            Controls.Add(dateAchievedDatePicker);

            top += 40;

            Label achievedLabel = new Label();
            achievedLabel.Text = "Achieved";
            achievedLabel.Location = new Point(labelLeft, top);
            Controls.Add(achievedLabel);

            achievedComboBox = new ComboBox();
            achievedComboBox.Location = new Point(200, top);
            achievedComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            // The handler is attached before the items are added. Setting SelectedItem to NO
            // therefore fires it once and keeps the date achieved row hidden.
            achievedComboBox.SelectedIndexChanged += AchievedSelectedIndexChanged;
            string[] yesNoList = { "NO", "YES" };
            achievedComboBox.Items.AddRange(yesNoList);
            achievedComboBox.SelectedItem = "NO";
            Controls.Add(achievedComboBox);
        }

        /// <summary>
        /// Mirrors the achieved choice onto the visibility of the date achieved label and picker.
        /// YES shows them; anything else, including no selection, hides them.
        /// </summary>
        private void AchievedSelectedIndexChanged(object sender, EventArgs evt)
        {
            string selected = (string)achievedComboBox.SelectedItem;
            if (selected == "YES")
            {
                dateAchievedLabel.Visible = true;
                dateAchievedDatePicker.Visible = true;
            }
            else
            {
                dateAchievedDatePicker.Visible = false;
                dateAchievedLabel.Visible = false;
            }
        }

        private void ManageCategoriesButtonClicked(object sender, EventArgs evt)
        {
            // Show is non-modal and returns at once. This form neither waits for the categories
            // form nor reloads its own dropdown here; refreshing is left to the static
            // LoadCategories.
            GoalManageCategoriesForm form = new GoalManageCategoriesForm(activePatientId);
            form.Show();
        }

        private void MakeButtons()
        {
            saveButton = new Button();
            saveButton.Text = "Save";
            // Buttons sit at the fixed y of 550, with Save at the right and Cancel at the left.
            saveButton.Location = new Point(420, 550);
            saveButton.Click += SaveButtonClicked;
            Controls.Add(saveButton);

            cancelButton = new Button();
            cancelButton.Text = "Cancel";
            cancelButton.Location = new Point(50, 550);
            cancelButton.Click += CancelButtonClicked;
            Controls.Add(cancelButton);
        }

        private void LoadDataForEditing(long goalId)
        {
            // When no goal is returned, every field keeps the defaults set in MakeFields.
            Goal goal = Goal.GetById(ObmeLio.conn, goalId);
            if (goal != null)
            {
                // Changing the selection also fires AchievedSelectedIndexChanged. The branch below
                // sets the same visibility straight from the stored text.
                achievedComboBox.SelectedItem = goal.Achieved;
                if (goal.Achieved.Equals("YES"))
                {
                    dateAchievedLabel.Visible = true;
                    dateAchievedDatePicker.Visible = true;
                }
                else
                {
                    dateAchievedDatePicker.Visible = false;
                    dateAchievedLabel.Visible = false;
                }

                titleTextBox.Text = goal.Title;
                descriptionTextBox.Text = goal.Description;
                // Dates are stored as DateTime.Ticks in decimal text, the form SaveButtonClicked
                // writes. An empty value leaves the picker at DateTime.Now.
                if (!String.IsNullOrEmpty(goal.TargetDate))
                {
                    targetDatePicker.Value = new DateTime(long.Parse(goal.TargetDate));
                }

                if (!String.IsNullOrEmpty(goal.AchievedDate))
                {
                    dateAchievedDatePicker.Value = new DateTime(long.Parse(goal.AchievedDate));
                }
                
                // Selects by category name. A name missing from this patient's list does not
                // become the selection.
                categoryComboBox.SelectedItem = goal.Category;
                notesTextBox.Text = goal.Notes;
            }
        }

        private void SaveButtonClicked(object sender, EventArgs e)
        {
            // Only an exactly empty title is rejected. A title of spaces passes, and the form
            // stays open after the message.
            if (titleTextBox.Text.Equals(""))
            {
                MessageBox.Show("Title is required");
            }
            else
            {
                Goal goal = new Goal();
                goal.PatientId = activePatientId;
                goal.Title = titleTextBox.Text;
                // Ticks round-trip with the long.Parse in LoadDataForEditing.
                goal.TargetDate = targetDatePicker.Value.Ticks.ToString() ?? "";
                goal.Description = descriptionTextBox.Text;
                goal.Achieved = (string)achievedComboBox.SelectedItem;
                // The picker value is read even while hidden. The NO check below then replaces it
                // with an empty string.
                goal.AchievedDate = dateAchievedDatePicker.Value.Ticks.ToString() ?? "";
                goal.Category = (string)categoryComboBox.SelectedItem;
                goal.Notes = notesTextBox.Text;

                //
                // If achieved is set to NO then blank out the dateAchieved field
                //
                if (goal.Achieved == "NO")
                {
                    goal.AchievedDate = "";
                }

                // The same Goal object serves both paths. Only an update needs the Id, so it is
                // set in that branch alone.
                if (editId == 0)
                {
                    Goal.Insert(ObmeLio.conn, goal);
                }
                else
                {
                    goal.Id = editId;
                    Goal.Update(ObmeLio.conn, goal);
                }

                // The list refresh happens before the form closes.
                GoalTabPage.LoadGoalList();
                // Closing happens only after the save and the list refresh, so a failure in either
                // leaves the form open.
                Close();
            }
        }

        private void CancelButtonClicked(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Clears and refills the static dropdown for the static patient id. It needs at least one
        /// AddGoalForm to have been built, because categoryComboBox is only created in MakeFields.
        /// </summary>
        public static void LoadCategories()
        {
            categoryComboBox.Items.Clear();
            List<GoalCategory> categories = GoalCategory.GetCategoriesByPatientId(ObmeLio.conn, activePatientId);
            foreach (GoalCategory category in categories)
            {
                categoryComboBox.Items.Add(category.Name);
            }

            //
            // Make NO CATEGORY the default, if there is one
            //
            categoryComboBox.SelectedIndex = categoryComboBox.FindString("NO CATEGORY");
        }

        /// <summary>
        /// Disposes the components container when disposing is true, then lets the base Form
        /// release its own resources.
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
        /// StartPosition is Manual so that the fixed Location of (350, 40) is honoured instead of
        /// the system default placement.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(400, 500);
            this.Text = "Add/Edit Goal";
            StartPosition = FormStartPosition.Manual;
            Location = new Point(350, 40);
        }
    }
}
