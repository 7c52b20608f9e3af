/*
 * Runs a dialog that adds or edits one progress entry belonging to a goal. The constructor keeps
 * the patient, goal and progress ids, builds the buttons and then the fields, and loads the stored
 * entry when the progress id is nonzero. Save requires non-empty text and stores the date as a
 * ticks string. It updates when editing and inserts otherwise, then refreshes the goal tab's
 * progress list and closes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ObmeLio
{
    public class AddGoalProgressForm : Form
    {
        private TextBox progressTextBox;
        private long activePatientId;
        private DateTimePicker dateTimePicker;

        /// <summary>
        /// Links every saved entry to this goal.
        /// </summary>
        private long activeGoalId = 0;
        /// <summary>
        /// Zero means a new entry. Any other value is the id being edited and selects Update in
        /// SaveButtonClicked.
        /// </summary>
        private long activeGoalProgressId = 0;

        private IContainer components = null;

        public AddGoalProgressForm(long patientId, long goalId, long goalProgressId)
        {
            this.InitializeComponent();

            this.Name = "AddGoalProgressForm";

            activePatientId = patientId;
            activeGoalId = goalId;
            activeGoalProgressId = goalProgressId;

            BuildLayout();
            // MakeFields must run before LoadData, which writes into progressTextBox and
            // dateTimePicker.
            MakeFields();

            if (activeGoalProgressId != 0)
            {
                LoadData(activeGoalProgressId);
            }

            ObmeLio.SetTheme(this);
        }

        private void BuildLayout()
        {
            this.Font = new Font("Microsoft Sans Serif", 10.0F,
            FontStyle.Regular);

            Button saveButton = new Button();
            saveButton.Text = "Save";
            saveButton.Location = new Point(440, 350);
            saveButton.Click += SaveButtonClicked;
            Controls.Add(saveButton);

            Button cancelButton = new Button();
            cancelButton.Text = "Cancel";
            cancelButton.Location = new Point(50, 350);
            cancelButton.Click += CancelButtonClicked;
            Controls.Add(cancelButton);
        }

        private void LoadData(long goalProgressId)
        {
            GoalProgress progress = GoalProgress.GetById(ObmeLio.conn, goalProgressId);
            // The text is copied as stored. The date is applied only when present, otherwise the
            // picker keeps DateTime.Now.
            progressTextBox.Text = progress.Progress;
            if (!String.IsNullOrEmpty(progress.Date))
            {
                // Parses the DateTime.Ticks text that SaveButtonClicked writes.
                dateTimePicker.Value = new DateTime(long.Parse(progress.Date));
            }
        }

        private void SaveButtonClicked(object sender, EventArgs evt)
        {
            // Null or empty text is rejected, but whitespace-only text is saved.
            if (String.IsNullOrEmpty(progressTextBox.Text))
            {
                MessageBox.Show("Progress must be populated");
            }
            else
            {
                GoalProgress goalProgress = new GoalProgress();
                goalProgress.PatientId = activePatientId;
                goalProgress.Progress = progressTextBox.Text;
                // The ticks string round-trips with the long.Parse in LoadData.
                goalProgress.Date = dateTimePicker.Value.Ticks.ToString() ?? "";
                goalProgress.GoalId = activeGoalId;

                // Editing sets the Id so Update targets the existing row. A new entry goes through
                // Insert without an Id.
                if (activeGoalProgressId != 0)
                {
                    goalProgress.Id = activeGoalProgressId;
                    GoalProgress.Update(ObmeLio.conn, goalProgress);
                }
                else
                {
                    GoalProgress.Insert(ObmeLio.conn, goalProgress);
                }

                // Refreshes the progress list before the form closes.
                GoalTabPage.LoadGoalProgressList();
                // Reached only after the save and the list refresh succeed.
                Close();
            }
        }

        private void CancelButtonClicked(object sender, EventArgs evt)
        {
            Close();
        }

        private void MakeFields()
        {
            Label dateLabel = new Label();
            dateLabel.Text = "Date";
            dateLabel.Location = new Point(40, 50);
            Controls.Add(dateLabel);

            dateTimePicker = new DateTimePicker();
            dateTimePicker.Value = DateTime.Now;
            dateTimePicker.Location = new Point(150, 50);
            // Widens the picker by 40 pixels from its default width.
            dateTimePicker.Width = dateTimePicker.Width + 40;
            Controls.Add(dateTimePicker);

            Label progressLabel = new Label();
            progressLabel.Text = "Progress";
            progressLabel.Location = new Point(40, 100);
            Controls.Add(progressLabel);

            progressTextBox = new TextBox();
            progressTextBox.Location = new Point(150, 100);
            progressTextBox.Size = new Size(350, 200);
            progressTextBox.Multiline = true;
            progressTextBox.WordWrap = true;
            progressTextBox.ScrollBars = ScrollBars.Vertical;
            Controls.Add(progressTextBox);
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
        /// Manual start position makes the fixed Location apply.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(540, 390);
            this.Text = "Add/Edit Goal Progress";
            StartPosition = FormStartPosition.Manual;
            Location = new Point(350, 40);
        }
    }
}
