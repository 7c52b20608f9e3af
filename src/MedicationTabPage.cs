/*
 * Tab page that shows the active patient's most recent medications list and notes in two text
 * boxes, and saves edits as a new MEDICATIONS row. The constructor builds the controls before any
 * data is loaded, so SetActivePatientId can fill them. Saving never updates an old row, but since
 * the latest row is the one shown, the new entry is what appears on the next load.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace ObmeLio
{
    class MedicationTabPage : TabPage
    {
        TextBox medicationsTextBox;
        TextBox notesTextBox;
        /// <summary>
        /// Stays 0 until SetActivePatientId is called, so a save before that is stored under
        /// patient 0.
        /// </summary>
        long activePatientId;

        public MedicationTabPage() : base()
        {
            this.Name = "MedicationTabPage";
            this.Font = new Font("Microsoft Sans Serif", 10, FontStyle.Regular);
            BuildLayout();
        }

        /// <summary>
        /// Switching patients reloads at once, replacing any unsaved text in both boxes.
        /// </summary>
        public void SetActivePatientId(long id)
        {
            activePatientId = id;
            LoadData();
        }

        void LoadData()
        {
            medicationsTextBox.Text = "";
            notesTextBox.Text = "";

            // get latest medications from db
            Medications m = Medications.GetLatestByPatientId(ObmeLio.conn, activePatientId);

            // display latest medication info
            medicationsTextBox.Text = m.Medication;
            notesTextBox.Text = m.Notes;
        }

        void BuildLayout()
        {
            this.Text = "Medication";

            // medications list
            Label medicationsLabel = new Label();
            medicationsLabel.Text = "List of Medications";
            // Widened by 50 pixels so the longer caption fits.
            medicationsLabel.Width += 50;
            medicationsLabel.Location = new Point(100, 20);
            this.Controls.Add(medicationsLabel);

            medicationsTextBox = new TextBox();
            medicationsTextBox.Name = "MedicationsTextBox";
            medicationsTextBox.ScrollBars = ScrollBars.Vertical;
            medicationsTextBox.Multiline = true;
            medicationsTextBox.Size = new Size(300, 400);
            medicationsTextBox.Location = new Point(100, 50);
            medicationsTextBox.Font = new Font("Microsoft Sans Serif", 12, FontStyle.Regular);
            medicationsTextBox.Enabled = true;
            this.Controls.Add(medicationsTextBox);

            // notes
            Label notesLabel = new Label();
            notesLabel.Text = "Notes";
            notesLabel.Location = new Point(410, 20);
            this.Controls.Add(notesLabel);

            notesTextBox = new TextBox();
            notesTextBox.Name = "MedicationNotesTextBox";
            notesTextBox.ScrollBars = ScrollBars.Vertical;
            notesTextBox.Multiline = true;
            notesTextBox.WordWrap = true;
            notesTextBox.Size = new Size(240, 200);
            notesTextBox.Location = new Point(410, 50);
            this.Controls.Add(notesTextBox);

            // save button
            Button btn = UserInterface.GetIconizedButton(2, "Save");
            btn.Click += new EventHandler(SaveButtonClicked);
            btn.Location = new Point(100, 460);
            this.Controls.Add(btn);
        }

        void SaveButtonClicked(object sender, EventArgs e)
        {
            // A new Medications has Id 0, which Insert ignores, so every click adds a row instead
            // of changing the one shown.
            Medications m = new Medications();
            m.PatientId = activePatientId;
            m.Medication = medicationsTextBox.Text;
            m.Notes = notesTextBox.Text;
            int id = Medications.Insert(ObmeLio.conn, m);
            // Insert returns 0 when it failed and has shown its error.
            if (id != 0)
            {
                MessageBox.Show("Medications saved");
            }
        }
    }
}
