/*
 * Dialog that lets the user choose which of twenty tabs to track for one patient, stored as
 * CUSTOM_USE_TAB rows. On construction it lays out a grid of check boxes, then ticks those whose
 * tab IDs already have rows for the patient, so the form opens showing the saved choice. Two radio
 * buttons tick or clear every box at once. Save replaces the patient's rows: it deletes them all,
 * inserts one row per ticked box while a progress form advances, asks ObmeLio to redisplay the
 * custom tabs and closes; Cancel closes without writing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
#pragma warning disable 414
#pragma warning disable IDE1006

namespace ObmeLio
{
    /// <summary>
    /// All database work goes through ObmeLio.conn for the patient given to the constructor.
    /// </summary>
    public class CustomUseTabSelectionForm : Form
    {
        private Button saveButton;

        /// <summary>
        /// One box per tab, so a new tab needs a field here, a box in BuildLayout, lines in
        /// SelectAllCheckboxes and ClearAllCheckboxes, a case in SetCurrentCheckBoxes and a block
        /// in SaveButtonClicked.
        /// </summary>
        private CheckBox journalCheckBox;
        private CheckBox healthCheckBox;
        private CheckBox healthGraphCheckBox;
        private CheckBox medicationCheckBox;
        private CheckBox mealCheckBox;
        private CheckBox todoCheckBox;
        private CheckBox exerciseCheckBox;
        private CheckBox expensesCheckBox;
        private CheckBox shoppingListCheckBox;
        private CheckBox contactCheckBox;
        private CheckBox goalCheckBox;
        private CheckBox passwordCheckBox;
        private CheckBox activitiesCheckBox;
        private CheckBox sleepCheckBox;
        private CheckBox bookmarksCheckBox;
        private CheckBox scrapBookCheckBox;
        private CheckBox backupCheckBox;
        private CheckBox calendarCheckBox;
        private CheckBox interactionCheckBox;
        private CheckBox timeTrackerCheckBox;

        /// <summary>
        /// Bulk-action toggles placed in one group box, which makes WinForms treat them as a
        /// mutually exclusive pair.
        /// </summary>
        private RadioButton selectAllRadioButton;
        private RadioButton clearAllRadioButton;

        /// <summary>
        /// Patient whose CUSTOM_USE_TAB rows are loaded and replaced; set once in the constructor.
        /// </summary>
        private long activePatientId;

        /// <summary>
        /// Container created in InitializeComponent and released in Dispose.
        /// </summary>
        private IContainer components = null;

        /// <summary>
        /// The order matters: the check boxes exist only after BuildLayout, and
        /// SetCurrentCheckBoxes writes to them, so calling it any earlier would throw a
        /// NullReferenceException.
        /// </summary>
        public CustomUseTabSelectionForm(long patientId)
        {
            this.InitializeComponent();

            this.activePatientId = patientId;

            this.BuildLayout();
            this.MakeButtons();
            this.SetCurrentCheckBoxes();

            // Applied last, once every control has been created and added.
            ObmeLio.SetTheme(this);
        }

        /// <summary>
        /// Only changes the screen; nothing is written to the database until Save is clicked.
        /// </summary>
        private void SelectAllCheckboxes()
        {
            journalCheckBox.Checked = true;
            healthCheckBox.Checked = true;
            healthGraphCheckBox.Checked = true;
            medicationCheckBox.Checked = true;
            mealCheckBox.Checked = true;
            todoCheckBox.Checked = true;
            exerciseCheckBox.Checked = true;
            expensesCheckBox.Checked = true;
            shoppingListCheckBox.Checked = true;
            contactCheckBox.Checked = true;
            goalCheckBox.Checked = true;
            passwordCheckBox.Checked = true;
            activitiesCheckBox.Checked = true;
            sleepCheckBox.Checked = true;
            bookmarksCheckBox.Checked = true;
            scrapBookCheckBox.Checked = true;
            backupCheckBox.Checked = true;
            calendarCheckBox.Checked = true;
            interactionCheckBox.Checked = true;
            timeTrackerCheckBox.Checked = true;
        }

        private void ClearAllCheckboxes()
        {
            journalCheckBox.Checked = false;
            healthCheckBox.Checked = false;
            healthGraphCheckBox.Checked = false;
            medicationCheckBox.Checked = false;
            mealCheckBox.Checked = false;
            todoCheckBox.Checked = false;
            exerciseCheckBox.Checked = false;
            expensesCheckBox.Checked = false;
            shoppingListCheckBox.Checked = false;
            contactCheckBox.Checked = false;
            goalCheckBox.Checked = false;
            passwordCheckBox.Checked = false;
            activitiesCheckBox.Checked = false;
            sleepCheckBox.Checked = false;
            bookmarksCheckBox.Checked = false;
            scrapBookCheckBox.Checked = false;
            backupCheckBox.Checked = false;
            calendarCheckBox.Checked = false;
            interactionCheckBox.Checked = false;
            timeTrackerCheckBox.Checked = false;

        }

        /// <summary>
        /// Shared CheckedChanged handler of both radio buttons. Switching from one to the other
        /// raises the event on both, so this can run twice per switch; since the branch depends
        /// only on clearAllRadioButton, the last run sees the final selection and the boxes end up
        /// matching it. Clicking the button that is already selected raises no event, so it does
        /// not re-apply after the user has changed boxes by hand.
        /// </summary>
        private void RadioButtonChanged(object sender, EventArgs evt)
        {
            if (clearAllRadioButton.Checked)
            {
                ClearAllCheckboxes();
            }
            else
            {
                SelectAllCheckboxes();
            }
        }

        private void BuildLayout()
        {
            // Form-wide 10-point font; child controls that set no Font of their own inherit it, so
            // only the instruction label overrides it.
            this.Font = new Font("Microsoft Sans Serif", 10, FontStyle.Regular);

            Label instructionLabel = new Label();
            instructionLabel.Font = new Font("Microsoft Sans Serif", 12, FontStyle.Regular);
            // A Label starts 100 pixels wide, so this makes it 350.
            instructionLabel.Width = instructionLabel.Width + 250;  // lenghth of this instruction must be fully shown
            instructionLabel.Text = "Select all of the categories you wish to track";
            instructionLabel.Location = new Point(30, 10);
            Controls.Add(instructionLabel);

            // Holds the two radio buttons in the top-right corner; starting at x 370 and 260 wide,
            // it ends at 630, inside the 650-pixel client width.
            GroupBox selectionGroupBox = new GroupBox();
            selectionGroupBox.Size = new Size(260, 40);
            selectionGroupBox.Location = new Point(370, 0);
            Controls.Add(selectionGroupBox);

            selectAllRadioButton = new RadioButton();
            selectAllRadioButton.Text = "Select All";
            // Neither starts selected, so opening the form never triggers a bulk tick or clear,
            // and the saved choice loaded afterwards stays as loaded.
            selectAllRadioButton.Checked = false;
            selectAllRadioButton.Location = new Point(20, 10);
            selectAllRadioButton.CheckedChanged += new EventHandler(this.RadioButtonChanged);
            selectionGroupBox.Controls.Add(selectAllRadioButton);

            clearAllRadioButton = new RadioButton();
            clearAllRadioButton.Text = "Clear All";
            clearAllRadioButton.Checked = false;
            clearAllRadioButton.Location = new Point(140, 10);
            clearAllRadioButton.CheckedChanged += new EventHandler(this.RadioButtonChanged);
            selectionGroupBox.Controls.Add(clearAllRadioButton);

            Controls.Add(selectionGroupBox);

            // The boxes form a grid of four columns at x 50, 200, 350 and 500 and five rows from y
            // 50 to 250, 50 pixels apart; this on-screen order differs from the order Save walks
            // them, which does not affect what is stored.
            medicationCheckBox = new CheckBox();
            medicationCheckBox.Text = "Medication";
            medicationCheckBox.Location = new Point(50, 50);
            Controls.Add(medicationCheckBox);

            healthGraphCheckBox = new CheckBox();
            healthGraphCheckBox.Text = "Health Graph";
            // A CheckBox starts 104 pixels wide; adding 40 gives 144 so the two-word label fits.
            healthGraphCheckBox.Width = healthGraphCheckBox.Width + 40;
            healthGraphCheckBox.Location = new Point(50, 100);
            Controls.Add(healthGraphCheckBox);

            healthCheckBox = new CheckBox();
            healthCheckBox.Text = "Health";
            healthCheckBox.Location = new Point(50, 150);
            Controls.Add(healthCheckBox);

            activitiesCheckBox = new CheckBox();
            activitiesCheckBox.Text = "Activities";
            activitiesCheckBox.Location = new Point(50, 200);
            Controls.Add(activitiesCheckBox);

            backupCheckBox = new CheckBox();
            backupCheckBox.Text = "Backup";
            backupCheckBox.Location = new Point(50, 250);
            Controls.Add(backupCheckBox);

            journalCheckBox = new CheckBox();
            journalCheckBox.Text = "Journal";
            journalCheckBox.Location = new Point(200, 50);
            Controls.Add(journalCheckBox);

            mealCheckBox = new CheckBox();
            mealCheckBox.Text = "Meals";
            mealCheckBox.Location = new Point(200, 100);
            Controls.Add(mealCheckBox);

            todoCheckBox = new CheckBox();
            todoCheckBox.Text = "ToDo";
            todoCheckBox.Location = new Point(200, 150);
            Controls.Add(todoCheckBox);

            sleepCheckBox = new CheckBox();
            sleepCheckBox.Text = "Sleep";
            sleepCheckBox.Location = new Point(200, 200);
            Controls.Add(sleepCheckBox);

            interactionCheckBox = new CheckBox();
            interactionCheckBox.Text = "Interaction";
            interactionCheckBox.Location = new Point(200, 250);
            Controls.Add(interactionCheckBox);

            exerciseCheckBox = new CheckBox();
            exerciseCheckBox.Text = "Exercise";
            exerciseCheckBox.Location = new Point(350, 50);
            Controls.Add(exerciseCheckBox);

            expensesCheckBox = new CheckBox();
            expensesCheckBox.Text = "Expenses";
            expensesCheckBox.Location = new Point(350, 100);
            Controls.Add(expensesCheckBox);

            shoppingListCheckBox = new CheckBox();
            shoppingListCheckBox.Text = "Shopping List";
            shoppingListCheckBox.Width = shoppingListCheckBox.Width + 40;
            shoppingListCheckBox.Location = new Point(350, 150);
            Controls.Add(shoppingListCheckBox);

            bookmarksCheckBox = new CheckBox();
            bookmarksCheckBox.Text = "Bookmarks";
            bookmarksCheckBox.Location = new Point(350, 200);
            Controls.Add(bookmarksCheckBox);

            timeTrackerCheckBox = new CheckBox();
            timeTrackerCheckBox.Text = "Time Tracker";
            timeTrackerCheckBox.Width = timeTrackerCheckBox.Width + 40;
            timeTrackerCheckBox.Location = new Point(350, 250);
            Controls.Add(timeTrackerCheckBox);

            contactCheckBox = new CheckBox();
            contactCheckBox.Text = "Contacts";
            contactCheckBox.Location = new Point(500, 50);
            Controls.Add(contactCheckBox);

            goalCheckBox = new CheckBox();
            goalCheckBox.Text = "Goals";
            goalCheckBox.Location = new Point(500, 100);
            Controls.Add(goalCheckBox);

            passwordCheckBox = new CheckBox();
            passwordCheckBox.Text = "Passwords";
            passwordCheckBox.Location = new Point(500, 150);
            Controls.Add(passwordCheckBox);

            scrapBookCheckBox = new CheckBox();
            scrapBookCheckBox.Text = "Scrapbook";
            scrapBookCheckBox.Location = new Point(500, 200);
            Controls.Add(scrapBookCheckBox);

            calendarCheckBox = new CheckBox();
            calendarCheckBox.Text = "Calendar";
            calendarCheckBox.Location = new Point(500, 250);
            Controls.Add(calendarCheckBox);

        }

        /// <summary>
        /// Save sits at the right and Cancel at the left, both at y 320 below the last row of boxes
        /// at y 250; only Save is kept in a field.
        /// </summary>
        private void MakeButtons()
        {
            saveButton = new Button();
            saveButton.Text = "Save";
            saveButton.Location = new Point(520, 320);
            saveButton.Click += new EventHandler(this.SaveButtonClicked);
            Controls.Add(saveButton);

            Button cancelButton = new Button();
            cancelButton.Text = "Cancel";
            cancelButton.Location = new Point(20, 320);
            cancelButton.Click += new EventHandler(this.CancelButtonClicked);
            Controls.Add(cancelButton);
        }

        /// <summary>
        /// Ticks the box for each tab the patient already has a row for. It only ever sets boxes to
        /// true, relying on every box starting unticked in a fresh form. Duplicate rows for one tab
        /// tick the same box again, and an error inside GetAllByPatientId yields an empty or
        /// partial list, leaving the affected boxes clear.
        /// </summary>
        private void SetCurrentCheckBoxes()
        {
            List<CustomUseTab> customUseList = CustomUseTab.GetAllByPatientId(ObmeLio.conn, this.activePatientId);

            foreach (CustomUseTab cut in customUseList)
            {
                // C# case labels must be constants, so every ObmeLio tab ID used here has to be a
                // const value.
                switch (cut.TabId)
                {
                    case ObmeLio.HEALTH_TAB:
                        healthCheckBox.Checked = true;
                        break;
                    case ObmeLio.MEDICATION_TAB:
                        medicationCheckBox.Checked = true;
                        break;
                    case ObmeLio.HEALTH_GRAPH_TAB:
                        healthGraphCheckBox.Checked = true;
                        break;
                    case ObmeLio.JOURNAL_TAB:
                        journalCheckBox.Checked = true;
                        break;
                    case ObmeLio.MEAL_TAB:
                        mealCheckBox.Checked = true;
                        break;
                    case ObmeLio.TODO_TAB:
                        todoCheckBox.Checked = true;
                        break;
                    case ObmeLio.EXERCISE_TAB:
                        exerciseCheckBox.Checked = true;
                        break;
                    case ObmeLio.EXPENSES_TAB:
                        expensesCheckBox.Checked = true;
                        break;
                    case ObmeLio.SHOPPING_LIST_TAB:
                        shoppingListCheckBox.Checked = true;
                        break;
                    case ObmeLio.CONTACTS_TAB:
                        contactCheckBox.Checked = true;
                        break;
                    case ObmeLio.GOAL_TAB:
                        goalCheckBox.Checked = true;
                        break;
                    case ObmeLio.PASSWORD_TAB:
                        passwordCheckBox.Checked = true;
                        break;
                    case ObmeLio.ACTIVITY_TAB:
                        activitiesCheckBox.Checked = true;
                        break;
                    case ObmeLio.SLEEP_TAB:
                        sleepCheckBox.Checked = true;
                        break;
                    case ObmeLio.BOOKMARKS_TAB:
                        bookmarksCheckBox.Checked = true;
                        break;
                    case ObmeLio.SCRAPBOOK_TAB:
                        scrapBookCheckBox.Checked = true;
                        break;
                    case ObmeLio.BACKUP_TAB:
                        backupCheckBox.Checked = true;
                        break;
                    case ObmeLio.CALENDAR_TAB:
                        calendarCheckBox.Checked = true;
                        break;
                    case ObmeLio.INTERACTION_TAB:
                        interactionCheckBox.Checked = true;
                        break;
                    case ObmeLio.TIME_TRACKER_TAB:
                        timeTrackerCheckBox.Checked = true;
                        break;
                    // A stored tab ID that matches no box is written to the debug output and
                    // otherwise ignored.
                    default:
                        Debug.WriteLine("CustomUseTabSelectionFOrm.SetCurrentCheckBoxes() invalid switch code.");
                        break;
                }
            }
        }

        /// <summary>
        /// Deleting first means an all-clear form leaves the patient with no rows, and saving the
        /// same choice twice does not create duplicate rows.
        /// </summary>
        private void SaveButtonClicked(object sender, EventArgs evt)
        {
            CustomUseTab.DeleteAllByPatientId(ObmeLio.conn, activePatientId);
            // One object serves every insert: Insert reads PatientId and TabId at call time and
            // sends null for the ID, so each call adds a distinct row and cut.Id is never used.
            CustomUseTab cut = new CustomUseTab();
            cut.PatientId = activePatientId;

            ProgressForm progressForm = new ProgressForm();

            // The progress range is the tab count, and the bar advances after a box is handled
            // whether or not that box was ticked.
            progressForm.SetMaxSteps((int)ObmeLio.NUM_TABS);
            progressForm.Show();

            // Insert catches its own errors, so a failed row does not stop the remaining boxes
            // from being saved.
            if(healthCheckBox.Checked)
            {
                cut.TabId = ObmeLio.HEALTH_TAB;
                CustomUseTab.Insert(ObmeLio.conn, cut);
            }
            progressForm.Step("");

            if (medicationCheckBox.Checked)
            {
                cut.TabId = ObmeLio.MEDICATION_TAB;
                CustomUseTab.Insert(ObmeLio.conn, cut);
            }
            progressForm.Step("");

            if (healthGraphCheckBox.Checked)
            {
                cut.TabId = ObmeLio.HEALTH_GRAPH_TAB;
                CustomUseTab.Insert(ObmeLio.conn, cut);
            }
            progressForm.Step("");

            if (journalCheckBox.Checked)
            {
                cut.TabId = ObmeLio.JOURNAL_TAB;
                CustomUseTab.Insert(ObmeLio.conn, cut);
            }
            progressForm.Step("");

            if (mealCheckBox.Checked)
            {
                cut.TabId = ObmeLio.MEAL_TAB;
                CustomUseTab.Insert(ObmeLio.conn, cut);
            }
            progressForm.Step("");

            if (todoCheckBox.Checked)
            {
                cut.TabId = ObmeLio.TODO_TAB;
                CustomUseTab.Insert(ObmeLio.conn, cut);
            }
            progressForm.Step("");

            if (exerciseCheckBox.Checked)
            {
                cut.TabId = ObmeLio.EXERCISE_TAB;
                CustomUseTab.Insert(ObmeLio.conn, cut);
            }
            progressForm.Step("");

            if (expensesCheckBox.Checked)
            {
                cut.TabId = ObmeLio.EXPENSES_TAB;
                CustomUseTab.Insert(ObmeLio.conn, cut);
            }
            progressForm.Step("");

            if (shoppingListCheckBox.Checked)
            {
                cut.TabId = ObmeLio.SHOPPING_LIST_TAB;
                CustomUseTab.Insert(ObmeLio.conn, cut);
            }
            progressForm.Step("");

            if (contactCheckBox.Checked)
            {
                cut.TabId = ObmeLio.CONTACTS_TAB;
                CustomUseTab.Insert(ObmeLio.conn, cut);
            }
            progressForm.Step("");

            if (goalCheckBox.Checked)
            {
                cut.TabId = ObmeLio.GOAL_TAB;
                CustomUseTab.Insert(ObmeLio.conn, cut);
            }
            progressForm.Step("");

            if (passwordCheckBox.Checked)
            {
                cut.TabId = ObmeLio.PASSWORD_TAB;
                CustomUseTab.Insert(ObmeLio.conn, cut);
            }
            progressForm.Step("");

            if (activitiesCheckBox.Checked)
            {
                cut.TabId = ObmeLio.ACTIVITY_TAB;
                CustomUseTab.Insert(ObmeLio.conn, cut);
            }
            progressForm.Step("");

            if (sleepCheckBox.Checked)
            {
                cut.TabId = ObmeLio.SLEEP_TAB;
                CustomUseTab.Insert(ObmeLio.conn, cut);
            }
            progressForm.Step("");

            if (bookmarksCheckBox.Checked)
            {
                cut.TabId = ObmeLio.BOOKMARKS_TAB;
                CustomUseTab.Insert(ObmeLio.conn, cut);
            }
            progressForm.Step("");

            if (scrapBookCheckBox.Checked)
            {
                cut.TabId = ObmeLio.SCRAPBOOK_TAB;
                CustomUseTab.Insert(ObmeLio.conn, cut);
            }
            progressForm.Step("");

            if (backupCheckBox.Checked)
            {
                cut.TabId = ObmeLio.BACKUP_TAB;
                CustomUseTab.Insert(ObmeLio.conn, cut);
            }
            progressForm.Step("");

            if (calendarCheckBox.Checked)
            {
                cut.TabId = ObmeLio.CALENDAR_TAB;
                CustomUseTab.Insert(ObmeLio.conn, cut);
            }
            progressForm.Step("");

            if (interactionCheckBox.Checked)
            {
                cut.TabId = ObmeLio.INTERACTION_TAB;
                CustomUseTab.Insert(ObmeLio.conn, cut);
            }
            progressForm.Step("");

            if (timeTrackerCheckBox.Checked)
            {
                cut.TabId = ObmeLio.TIME_TRACKER_TAB;
                CustomUseTab.Insert(ObmeLio.conn, cut);
            }
            // The progress form is disposed before the tabs are redrawn and this form closes.
            progressForm.Dispose();

            // Called only after every insert for the ticked boxes has run.
            ObmeLio.ShowCustomTabs();

            this.Close();
        }

        /// <summary>
        /// Leaves the database and the patient's saved selection unchanged.
        /// </summary>
        private void CancelButtonClicked(object sender, EventArgs evt)
        {
            this.Close();
        }

        /// <summary>
        /// Releases the components container on explicit disposal, then lets the Form base class
        /// dispose the rest.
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
        /// Sets the 650 by 360 client area that the hard-coded control positions are laid out for;
        /// with StartPosition set to Manual the window opens at screen position 350, 40.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(650, 360);
            this.Text = "Custom Use Selection";
            this.Name = "CustomUseTabSelectionForm";
            this.StartPosition = FormStartPosition.Manual;
            this.Location = new Point(350, 40);
        }
    }
}
