/*
 * Runs a dialog that records or edits one health entry for a patient. The entry holds a date,
 * three level picks from fixed lists, free-text blood pressure, pulse, weight and A1C values, and
 * notes. The constructor builds the fields before the buttons and, when the record id is nonzero,
 * fills them from the stored Health record. Save performs no validation. It copies every field
 * into a Health object, links the id of the patient's latest medication record, updates or inserts
 * by id, refreshes the health tab's mood list and closes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ObmeLio
{
    public class AddHealthForm : Form
    {
        private DateTimePicker moodDateTimePicker;
        private TextBox notesTextBox;
        private TextBox bloodPressureTextBox;
        private TextBox pulseTextBox;
        private TextBox weightTextBox;
        private long activePatientId;
        private ComboBox moodLevelComboBox;
        private ComboBox anxietyLevelComboBox;
        private ComboBox stressLevelComboBox;
        private TextBox a1cTextBox;

        /// <summary>
        /// Zero means a new record. Any other value is the id of the Health record being edited.
        /// </summary>
        private long activeMoodId;
        private IContainer components = null;

        public AddHealthForm(long activePatientID, long moodId)
        {
            activePatientId = activePatientID;
            activeMoodId = moodId;

            InitializeComponent();

            Name = "AddHealthForm";

            // BuildLayout runs before LoadData, which writes into the controls that MakeFields
            // creates.
            BuildLayout();

            if (activeMoodId != 0)
            {
                LoadData();
            }

            ObmeLio.SetTheme(this);
        }

        private void LoadData()
        {
            if (activeMoodId != 0)
            {
                Health health = Health.GetById(ObmeLio.conn, activeMoodId);
                // HealthDate is DateTime.Ticks in decimal text, as SaveButtonClicked writes it.
                // Unlike the notes and text fields it is parsed, not copied.
                moodDateTimePicker.Value = new DateTime(long.Parse(health.HealthDate));
                notesTextBox.Text = health.Notes;
                bloodPressureTextBox.Text = health.BloodPressure;
                pulseTextBox.Text = health.Pulse;
                weightTextBox.Text = health.Weight;
                a1cTextBox.Text = health.A1c;

                // FindString matches the first item beginning with the stored text. For example,
                // "-2" in the mood list gives index 7. A value matching no item gives -1 and
                // clears the selection.
                int index = stressLevelComboBox.FindString(health.StressLevel);
                stressLevelComboBox.SelectedIndex = index;

                index = moodLevelComboBox.FindString(health.MoodLevel);
                moodLevelComboBox.SelectedIndex = index;

                index = anxietyLevelComboBox.FindString(health.AnxietyLevel);
                anxietyLevelComboBox.SelectedIndex = index;
            }
        }

        private void BuildLayout()
        {
            MakeFields();
            MakeButtons();
        }

        private void MakeButtons()
        {
            Button saveButton = new Button();
            saveButton.Text = "Save";
            saveButton.Location = new Point(480, 450);
            saveButton.Click += SaveButtonClicked;
            Controls.Add(saveButton);

            Button cancelButton = new Button();
            cancelButton.Text = "Cancel";
            cancelButton.Location = new Point(80, 450);
            cancelButton.Click += CancelButtonClicked;
            Controls.Add(cancelButton);
        }

        private void CancelButtonClicked(object sender, EventArgs e)
        {
            Close();
        }

        private void SaveButtonClicked(object sender, EventArgs e)
        {
            Health health = new Health();
            // The ticks text round-trips with the long.Parse in LoadData.
            health.HealthDate = moodDateTimePicker.Value.Ticks.ToString() ?? "";
            health.PatientId = activePatientId;
            // The levels are saved as the selected item text, such as "+3" or "0". Null is saved
            // only if nothing is selected.
            health.AnxietyLevel = (string)anxietyLevelComboBox.SelectedItem;
            health.MoodLevel = (string)moodLevelComboBox.SelectedItem;
            health.StressLevel = (string)stressLevelComboBox.SelectedItem;
            health.BloodPressure = bloodPressureTextBox.Text;
            health.Pulse = pulseTextBox.Text;
            health.Weight = weightTextBox.Text;
            health.Notes = notesTextBox.Text;
            health.A1c = a1cTextBox.Text;

            // Get the latest Medication for the associated patient, then assign that Medication's id
            // to this health instance.
            Medications medication = Medications.GetLatestByPatientId(ObmeLio.conn, activePatientId);
            // Each save, including an edit, links the record to whichever medication is latest
            // when saving. That may not be the medication it was linked to before.
            health.MedicationId = medication.Id;

            // An edit sets the Id so Update targets that record. A new entry goes through Insert.
            if (activeMoodId != 0)
            {
                health.Id = activeMoodId;
                Health.Update(ObmeLio.conn, health);
            }
            else
            {
                Health.Insert(ObmeLio.conn, health);
            }

            // The mood list refresh runs before the form closes.
            HealthTabPage.LoadMoodList();
            // Closing follows the save and the mood list refresh.
            Close();
        }

        private void MakeFields()
        {
            // Rows sit 30 pixels apart starting at y 50: date 50, anxiety 80, stress 110, mood
            // 140, blood pressure 170, pulse 200, weight 230, A1C 260, notes 290. Values start at
            // x 200 and labels at x 60.
            int top = 50;
            int labelLeft = 60;
            int valueLeft = 200;
            int increment = 30;
            Label moodDateLabel = new Label();
            moodDateLabel.Text = "Date";
            moodDateLabel.Location = new Point(labelLeft, top);
            Controls.Add(moodDateLabel);

            moodDateTimePicker = new DateTimePicker();
            moodDateTimePicker.Value = DateTime.Now;
            moodDateTimePicker.Location = new Point(valueLeft, top);
            Controls.Add(moodDateTimePicker);

            top += increment;
            Label anxietyLevelLabel = new Label();
            anxietyLevelLabel.Text = "Anxiety Level";
            anxietyLevelLabel.Location = new Point(labelLeft, top);
            Controls.Add(anxietyLevelLabel);

            anxietyLevelComboBox = new ComboBox();
            // Anxiety levels are the text values 0 to 5, and the default "0" is index 0.
            string[] levels = new string[] { "0", "1", "2", "3", "4", "5"};
            anxietyLevelComboBox.Location = new Point(valueLeft, top);
            anxietyLevelComboBox.Items.AddRange(levels);
            // Narrowed to 40 pixels to fit a short level value.
            anxietyLevelComboBox.Size = new Size(40, anxietyLevelComboBox.Height);
            anxietyLevelComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            anxietyLevelComboBox.SelectedIndex = anxietyLevelComboBox.FindString("0");
            Controls.Add(anxietyLevelComboBox);

            top += increment;
            Label stressLevelLabel = new Label();
            stressLevelLabel.Text = "Stress Level";
            stressLevelLabel.Location = new Point(labelLeft, top);
            Controls.Add(stressLevelLabel);

            stressLevelComboBox = new ComboBox();
            string[] stressLevels = new string[] { "0", "1", "2", "3", "4", "5"};
            stressLevelComboBox.Location = new Point(valueLeft, top);
            stressLevelComboBox.Items.AddRange(stressLevels);
            stressLevelComboBox.Size = new Size(40, stressLevelComboBox.Height);
            stressLevelComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            stressLevelComboBox.SelectedIndex = stressLevelComboBox.FindString("0");
            Controls.Add(stressLevelComboBox);

            top += increment;

            Label moodLevelLabel = new Label();
            moodLevelLabel.Text = "Mood Level";
            moodLevelLabel.Location = new Point(labelLeft, top);
            Controls.Add(moodLevelLabel);

            moodLevelComboBox = new ComboBox();
            // Positive values come first, then 0, then negative values. FindString("0") picks
            // index 5, the only item starting with "0".
            string[] moodLevels = new string[] { "+1", "+2", "+3", "+4", "+5", "0", "-1", "-2", "-3", "-4", "-5"};
            moodLevelComboBox.Location = new Point(valueLeft, top);
            moodLevelComboBox.Items.AddRange(moodLevels);
            moodLevelComboBox.Size = new Size(40, moodLevelComboBox.Height);
            moodLevelComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            moodLevelComboBox.SelectedIndex = moodLevelComboBox.FindString("0");
            Controls.Add(moodLevelComboBox);

            top += increment;

            Label bloodPressureLabel = new Label();
            // Widened by 40 pixels from its default size so the longer label text fits.
            bloodPressureLabel.Size = new Size(bloodPressureLabel.Width + 40, bloodPressureLabel.Height);
            bloodPressureLabel.Text = "Blood Pressure";
            bloodPressureLabel.Location = new Point(labelLeft, top);
            Controls.Add(bloodPressureLabel);

            bloodPressureTextBox = new TextBox();
            bloodPressureTextBox.Location = new Point(valueLeft, top);
            Controls.Add(bloodPressureTextBox);

            top += increment;
            Label pulseLabel = new Label();
            pulseLabel.Text = "Pulse";
            pulseLabel.Location = new Point(labelLeft, top);
            Controls.Add(pulseLabel);

            pulseTextBox = new TextBox();
            pulseTextBox.Location = new Point(valueLeft, top);
            Controls.Add(pulseTextBox);

            top += increment;
            Label weightLabel = new Label();
            weightLabel.Text = "Weight";
            weightLabel.Location = new Point(labelLeft, top);
            Controls.Add(weightLabel);

            weightTextBox = new TextBox();
            weightTextBox.Location = new Point(valueLeft, top);
            Controls.Add(weightTextBox);

            top += increment;
            Label a1cLabel = new Label();
            a1cLabel.Text = "A1C";
            a1cLabel.Location = new Point(labelLeft, top);
            Controls.Add(a1cLabel);

            a1cTextBox = new TextBox();
            a1cTextBox.Location = new Point(valueLeft, top);
            Controls.Add(a1cTextBox);

            top += increment;
            Label noteLabel = new Label();
            noteLabel.Text = "Notes";
            noteLabel.Location = new Point(labelLeft, top);
            Controls.Add(noteLabel);

            notesTextBox = new TextBox();
            notesTextBox.Multiline = true;
            notesTextBox.Location = new Point(valueLeft, top);
            notesTextBox.ScrollBars = ScrollBars.Vertical;
            notesTextBox.WordWrap = true;
            // Enlarged by 100 pixels in width and 50 in height from the default single-line box,
            // giving the multiline notes room.
            notesTextBox.Size = new Size(notesTextBox.Width + 100, notesTextBox.Height + 50);
            Controls.Add(notesTextBox);

            // The form font is set at the end. Child controls that have not set their own Font use
            // the form's font.
            Font = new Font("Microsoft Sans Serif", 10.0F,
            FontStyle.Regular);
        }

        /// <summary>
        /// Disposes the components container when disposing is true, then lets the base Form clean
        /// up.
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
        /// Manual start position makes the fixed Location of (300, 80) apply.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Text = "Health";
            this.ClientSize = new Size(450, 400);
            StartPosition = FormStartPosition.Manual;
            Location = new Point(300, 80);
        }
    }
}
