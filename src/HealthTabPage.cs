/*
 * Shows a patient's health records as a list and the chosen record's values in read-only fields,
 * with buttons to add, edit or delete records. The list box and buttons are static so that the
 * static LoadMoodList can rebuild the list. LoadMoodList queries the HEALTH table for the active
 * patient ordered by date, wraps each row in a Health object and displays its MoodLevelAndDate.
 * Selecting an item copies its values into the fields and enables Edit and Delete. Adding and
 * editing open an AddHealthForm, while deleting removes the row after confirmation and reloads.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace ObmeLio
{
    class HealthTabPage : TabPage
    {
        /// <summary>
        /// Static like the controls below so that LoadMoodList can use it; every instance shares
        /// one value.
        /// </summary>
        private static long activePatientId;
        private TextBox anxietyLevelTextBox;
        private TextBox moodLevelTextBox;
        private TextBox stressLevelTextBox;
        private TextBox a1cTextBox;
        private TextBox healthDateTextBox;
        private TextBox notesTextBox;
        private TextBox bloodPressureTextBox;
        private TextBox pulseTextBox;
        private TextBox weightTextBox;
        /// <summary>
        /// Static so the static LoadMoodList can reach them; creating a second HealthTabPage
        /// replaces these references.
        /// </summary>
        private static ListBox healthListBox;
        private static Button removeButton;
        private static Button editButton;
        private static Button addNewMoodButton;

        /// <summary>
        /// The fields and list are emptied before loading, so LoadMoodList finds nothing to
        /// reselect and the new patient starts with no selection.
        /// </summary>
        public void SetActivePatientId(long id)
        {
            activePatientId = id;
            ClearAllFields();
            LoadMoodList();
        }
        public HealthTabPage()
        {
            BuildLayout();
        }
        private void BuildLayout()
        {
            Text = "Health";
            CreateMoodListBox();
            MakeFields();
            MakeAddNewMoodButton();
            MakeEditButton();
            MakeRemoveButton();
        }
        private void ClearAllFields()
        {
            anxietyLevelTextBox.Text = string.Empty;
            healthDateTextBox.Text = string.Empty;
            moodLevelTextBox.Text = string.Empty;
            bloodPressureTextBox.Text = string.Empty;
            pulseTextBox.Text = string.Empty;
            weightTextBox.Text = string.Empty;
            notesTextBox.Text = string.Empty;
            stressLevelTextBox.Text = string.Empty;
            a1cTextBox.Text = string.Empty;

            if (healthListBox.Items.Count > 0)
            {
                healthListBox.Items.Clear();
            }
        }
        public static void LoadMoodList()
        {
            // Index to restore after the reload; it stays -1 if the list was empty.
            int recentlySelectedIndex = -1;

            if (healthListBox.Items.Count > 0)
            {
                recentlySelectedIndex = healthListBox.SelectedIndex;
                healthListBox.Items.Clear();
            }

            try
            {
                // Parameterized by patient id; rows come back sorted by the stored HEALTH_DATE
                // text.
                string sql = "SELECT * FROM HEALTH WHERE PATIENT_ID = @patientId ORDER BY HEALTH_DATE ";
                using SQLiteCommand cmd = new SQLiteCommand(sql, ObmeLio.conn);
                cmd.Parameters.AddWithValue("@patientId", activePatientId);
                using SQLiteDataReader r = cmd.ExecuteReader();
                while (r.Read())
                {
                    Health m = new Health();
                    // Each cast expects a non-null value of that type. A NULL column arrives as
                    // DBNull, so the cast throws and the catch ends the load, keeping the rows
                    // already added.
                    m.Id = (long)r["ID"];
                    m.PatientId = (long)r["PATIENT_ID"];
                    m.MedicationId = (long)r["MEDICATION_ID"];
                    m.A1c = (string)r["A1C"];
                    string moodLevel = (string)r["MOOD_LEVEL"];
                    // A lone "0" is padded to " 0" so that it takes two characters, like "-3", in
                    // the monospaced list; MoodLevel stores the padded value too.
                    if (moodLevel.Equals("0"))
                        moodLevel = " 0";
                    m.MoodLevel = moodLevel;
                    m.AnxietyLevel = (string)r["ANXIETY_LEVEL"];
                    m.StressLevel = (string)r["STRESS_LEVEL"];
                    m.HealthDate = (string)r["HEALTH_DATE"];
                    m.Notes = (string)r["NOTES"];
                    m.MedicationId = (long)r["MEDICATION_ID"];
                    m.BloodPressure = (string)r["BLOOD_PRESSURE"];
                    m.Pulse = (string)r["PULSE"];
                    m.Weight = (string)r["WEIGHT"];
                    // List text, e.g. mood "-2" gives "-2", two spaces, then the formatted date.
                    m.MoodLevelAndDate = moodLevel + "  " +
                                         Database.FormatDate((string)r["HEALTH_DATE"]);
                    healthListBox.Items.Add(m);
                }
            }
            catch (Exception e)
            {
                // Errors are reported through Util.Error with the class and method name instead of
                // being thrown, so the tab stays usable with a partial list.
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                           MethodBase.GetCurrentMethod().Name, e);
            }

            healthListBox.DisplayMember = "MoodLevelAndDate";

            // Restores the earlier selection only if that index still exists, e.g. after deleting
            // the last of five items, index 4 is out of range for the four that remain.
            if (recentlySelectedIndex > -1 && recentlySelectedIndex < healthListBox.Items.Count)
            {
                healthListBox.SelectedIndex = recentlySelectedIndex;
            }
            // These run after the restore, so both buttons end disabled even when a selection was
            // restored, until the selection changes again.
            editButton.Enabled = false;
            removeButton.Enabled = false;
        }
        /// <summary>
        /// Double-clicking opens the same editor as the Edit button for the selected record; a
        /// click with nothing selected does nothing.
        /// </summary>
        private void ListDoubleClicked(object sender, EventArgs e)
        {
            Health m = (Health)healthListBox.SelectedItem;
            if (m != null)
            {
                AddHealthForm f = new AddHealthForm(activePatientId, m.Id);
                // Show is modeless and returns at once; this method does not reload the list.
                f.Show();
            }
        }
        private void CreateMoodListBox()
        {
            healthListBox = new ListBox();
            healthListBox.Size = new Size(310, 450);
            healthListBox.Location = new Point(10, 40);
            healthListBox.SelectionMode = SelectionMode.One;
            healthListBox.DisplayMember = "MoodLevelAndDate";
            // A monospaced font keeps the mood column aligned across items.
            healthListBox.Font = new Font("Courier New", 12, FontStyle.Regular);
            healthListBox.ScrollAlwaysVisible = true;
            healthListBox.SelectedIndexChanged +=
                    new EventHandler(MoodList_SelectedIndexChanged);
            healthListBox.MouseDoubleClick += new MouseEventHandler(ListDoubleClicked);
            Controls.Add(healthListBox);
        }
        /// <summary>
        /// Copies the selected record into the read-only fields. With no selection (-1) it leaves
        /// the fields as they are and only disables Edit and Delete.
        /// </summary>
        private void MoodList_SelectedIndexChanged(object sender, EventArgs e)
        {
            int idx = healthListBox.SelectedIndex;
            if (idx != -1)
            {
                Health m = (Health)healthListBox.SelectedItem;
                anxietyLevelTextBox.Text = m.AnxietyLevel;
                moodLevelTextBox.Text = m.MoodLevel;
                stressLevelTextBox.Text = m.StressLevel;
                healthDateTextBox.Text = Database.FormatDate(m.HealthDate);
                bloodPressureTextBox.Text = m.BloodPressure;
                pulseTextBox.Text = m.Pulse;
                weightTextBox.Text = m.Weight;
                notesTextBox.Text = m.Notes;
                a1cTextBox.Text = m.A1c;
                editButton.Enabled = true;
                removeButton.Enabled = true;
            }
            else
            {
                editButton.Enabled = false;
                removeButton.Enabled = false;
            }
        }
        private void AddNewMoodButtonClicked(object sender, EventArgs e)
        {
            // Passes record id 0, where Edit passes the selected record's Id.
            AddHealthForm f = new AddHealthForm(activePatientId, 0);
            f.Show();
        }
        private void MakeAddNewMoodButton()
        {
            addNewMoodButton = UserInterface.GetIconizedButton(Constants.IMAGE_TYPE.CREATE_NEW,
                                                         "Add Mood");
            addNewMoodButton.Location = new Point(40, 490);
            addNewMoodButton.Click +=
                    new EventHandler(AddNewMoodButtonClicked);
            Controls.Add(addNewMoodButton);
        }
        private void MakeEditButton()
        {
            editButton = UserInterface.GetIconizedButton(Constants.IMAGE_TYPE.EDIT,
                                                             "Edit");
            editButton.Location = new Point(120, 490);
            editButton.Click +=
                    new EventHandler(EditButtonClicked);
            Controls.Add(editButton);
        }
        private void MakeRemoveButton()
        {
            removeButton = UserInterface.GetIconizedButton(Constants.IMAGE_TYPE.TRASH_CAN,
                                                             "Delete");
            removeButton.Location = new Point(200, 490);
            removeButton.Click +=
                    new EventHandler(RemoveButtonClicked);
            Controls.Add(removeButton);
        }
        private void RemoveButtonClicked(object sender, EventArgs e)
        {
            Health m = (Health)healthListBox.SelectedItem;
            if (m != null)
            {
                // Nothing is deleted unless the user confirms.
                if (Util.AreYouSure() == true)
                {
                    Health.DeleteById(ObmeLio.conn, m.Id);
                    // Clears the deleted entry's details along with the list.
                    ClearAllFields();
                    LoadMoodList();
                }
            }
        }
        private void EditButtonClicked(object sender, EventArgs e)
        {
            Health m = (Health)healthListBox.SelectedItem;
            if (m != null)
            {
                AddHealthForm f = new AddHealthForm(activePatientId, m.Id);
                f.Show();
            }
        }
        /// <summary>
        /// Lays out nine label and field rows 50 pixels apart from y = 50 (Date at 50 down to Notes
        /// at 450), with labels at x = 330 and fields at x = 470. Every field is read-only, so none
        /// can be typed into on this tab.
        /// </summary>
        private void MakeFields()
        {
            int y = 50;
            Label dateLabel = new Label();
            dateLabel.Text = "Date";
            dateLabel.Location = new Point(330, y);
            Controls.Add(dateLabel);
            healthDateTextBox = new TextBox();
            healthDateTextBox.Location = new Point(470, y);
            healthDateTextBox.Size =
                    new Size(healthDateTextBox.Width + 100, healthDateTextBox.Height);
            healthDateTextBox.ReadOnly = true;
            Controls.Add(healthDateTextBox);

            y += 50;
            Label anxietyLevelLabel = new Label();
            anxietyLevelLabel.Text = "Anxiety Level";
            anxietyLevelLabel.Location = new Point(330, y);
            Controls.Add(anxietyLevelLabel);
            anxietyLevelTextBox = new TextBox();
            anxietyLevelTextBox.Location = new Point(470, y);
            anxietyLevelTextBox.ReadOnly = true;
            Controls.Add(anxietyLevelTextBox);

            y += 50;
            Label moodLevelLabel = new Label();
            moodLevelLabel.Text = "Mood Level";
            moodLevelLabel.Location = new Point(330, y);
            Controls.Add(moodLevelLabel);
            moodLevelTextBox = new TextBox();
            moodLevelTextBox.Location = new Point(470, y);
            moodLevelTextBox.ReadOnly = true;
            Controls.Add(moodLevelTextBox);

            y += 50;
            Label stressLevelLabel = new Label();
            stressLevelLabel.Text = "Stress Level";
            stressLevelLabel.Location = new Point(330, y);
            Controls.Add(stressLevelLabel);
            stressLevelTextBox = new TextBox();
            stressLevelTextBox.Location = new Point(470, y);
            stressLevelTextBox.ReadOnly = true;
            Controls.Add(stressLevelTextBox);

            y += 50;
            Label bloodPressureLabel = new Label();
            bloodPressureLabel.Size =
                    new Size(bloodPressureLabel.Width + 40, bloodPressureLabel.Height);
            bloodPressureLabel.Text = "Blood Pressure";
            bloodPressureLabel.Location = new Point(330, y);
            Controls.Add(bloodPressureLabel);
            bloodPressureTextBox = new TextBox();
            bloodPressureTextBox.Location = new Point(470, y);
            bloodPressureTextBox.ReadOnly = true;
            Controls.Add(bloodPressureTextBox);

            y += 50;
            Label pulseLabel = new Label();
            pulseLabel.Text = "Pulse";
            pulseLabel.Location = new Point(330, y);
            Controls.Add(pulseLabel);
            pulseTextBox = new TextBox();
            pulseTextBox.Location = new Point(470, y);
            pulseTextBox.ReadOnly = true;
            Controls.Add(pulseTextBox);

            y += 50;
            Label weightLabel = new Label();
            weightLabel.Text = "Weight";
            weightLabel.Location = new Point(330, y);
            Controls.Add(weightLabel);
            weightTextBox = new TextBox();
            weightTextBox.Location = new Point(470, y);
            weightTextBox.ReadOnly = true;
            Controls.Add(weightTextBox);

            y += 50;
            Label a1cLabel = new Label();
            a1cLabel.Text = "A1C";
            a1cLabel.Location = new Point(330, y);
            Controls.Add(a1cLabel);
            a1cTextBox = new TextBox();
            a1cTextBox.Location = new Point(470, y);
            a1cTextBox.ReadOnly = true;
            Controls.Add(a1cTextBox);

            y += 50;
            Label notesLabel = new Label();
            notesLabel.Text = "Notes";
            notesLabel.Location = new Point(330, y);
            Controls.Add(notesLabel);
            notesTextBox = new TextBox();
            notesTextBox.ReadOnly = true;
            // The notes box is multiline with a vertical scrollbar and is 50 pixels taller and 100
            // wider than a default box.
            notesTextBox.Multiline = true;
            notesTextBox.ScrollBars = ScrollBars.Vertical;
            notesTextBox.WordWrap = true;
            notesTextBox.Location = new Point(470, y);
            notesTextBox.Size =
                    new Size(notesTextBox.Width + 100, notesTextBox.Height + 50);
            Controls.Add(notesTextBox);

            Font = new Font("Microsoft Sans Serif", 10, FontStyle.Regular);

        }
    }
}
