/*
 * A dialog that creates or edits one sleep record for a patient. The constructor lays out date,
 * from/to time, awakenings and notes controls, and when given a positive edit id it fills them
 * from the stored record. Saving copies the controls into a new Sleep object and either updates
 * the stored row or inserts a new one through the shared ObmeLio.conn connection. It then asks
 * SleepTabPage to reload its list and closes. The date travels as a tick-count string in both
 * directions, and the time boxes round-trip through their list text.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

namespace ObmeLio
{
    public class AddSleepForm: Form
    {
        private DateTimePicker fromDatePicker = null;
        private ComboBox fromTimeComboBox = null;
        private ComboBox toTimeComboBox = null;
        private TextBox awakeningsTextBox = null;
        private TextBox notesTextBox = null;
        /// <summary>
        /// Patient the saved record belongs to; it is copied onto every Sleep this form saves.
        /// </summary>
        private long activePatientId;
        /// <summary>
        /// Zero or below means a new record; a positive value is the Sleep id that LoadData reads
        /// and SaveButtonClicked updates.
        /// </summary>
        private long editId = 0;
        /// <summary>
        /// Container released by Dispose; it is created in InitializeComponent.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        #region CONSTRUCTOR
        /// <summary>
        /// InitializeComponent runs first so the window's size and position exist, then the ids are
        /// stored and the controls are built and themed. LoadData runs last because it writes into
        /// controls that BuildLayout creates.
        /// </summary>
        public AddSleepForm(long patientId, long edId)
        {
            this.InitializeComponent();
            activePatientId = patientId;
            editId = edId;
            this.BuildLayout();
            ObmeLio.SetTheme(this);
            if (editId > 0)
            {
                this.LoadData();
            }
        }
        #endregion
        #region LAYOUT
        private void BuildLayout() 
        {
            // Labels and fields set no font of their own, so they show this one.
            this.Font = new Font("Microsoft Sans Serif", 10f, FontStyle.Regular);
            this.MakeFields();
            this.MakeButtons();
        }
        private void LoadData() 
        {
            // GetById returns null when no row matches editId; the form then keeps its defaults,
            // and a save still sends an update for editId.
            Sleep sleep = Sleep.GetById(ObmeLio.conn, editId);
            if (sleep != null) 
            {
                // Date holds DateTime ticks as text, as written by SaveButtonClicked; long.Parse
                // throws if it is not a whole number.
                fromDatePicker.Value = new DateTime(long.Parse(sleep.Date));
                // FindString picks the first entry that starts with the stored text, so a saved
                // "12:00 pm (noon)" returns to its own entry. Text that matches no entry yields
                // -1, which leaves the box unselected.
                fromTimeComboBox.SelectedIndex = fromTimeComboBox.FindString(sleep.FromTime);
                toTimeComboBox.SelectedIndex = toTimeComboBox.FindString(sleep.ToTime);
                awakeningsTextBox.Text = sleep.Awakenings;
                notesTextBox.Text = sleep.Notes;
            }
        }
        private void MakeFields() 
        {
            // Ninety-six quarter-hour labels run from noon through midnight to 11:45 am, so a
            // typical overnight span reads forward down the list. Both time boxes share this
            // array, and an entry's text is what gets stored.
            string[] TimeData = new string[] {
                "12:00 pm (noon)",
                "12:15 pm",
                "12:30 pm",
                "12:45 pm", 
                "1:00 pm",
                "1:15 pm",
                "1:30 pm",
                "1:45 pm",
                "2:00 pm",
                "2:15 pm",
                "2:30 pm",
                "2:45 pm",
                "3:00 pm",
                "3:15 pm",
                "3:30 pm",
                "3:45 pm",
                "4:00 pm",
                "4:15 pm",
                "4:30 pm",
                "4:45 pm",
                "5:00 pm",
                "5:15 pm",
                "5:30 pm",
                "5:45 pm",
                "6:00 pm",
                "6:15 pm",
                "6:30 pm",
                "6:45 pm",
                "7:00 pm",
                "7:15 pm",
                "7:30 pm",
                "7:45 pm",
                "8:00 pm",
                "8:15 pm",
                "8:30 pm",
                "8:45 pm",
                "9:00 pm",
                "9:15 pm",
                "9:30 pm",
                "9:45 pm",
                "10:00 pm",
                "10:15 pm",
                "10:30 pm",
                "10:45 pm",
                "11:00 pm",
                "11:15 pm",
                "11:30 pm",
                "11:45 pm",
                "12:00 am (midnight)",
                "12:15 am",
                "12:30 am",
                "12:45 am",
                "1:00 am",
                "1:15 am",
                "1:30 am",
                "1:45 am",
                "2:00 am",
                "2:15 am",
                "2:30 am",
                "2:45 am",
                "3:00 am",
                "3:15 am",
                "3:30 am",
                "3:45 am",
                "4:00 am",
                "4:15 am",
                "4:30 am",
                "4:45 am",
                "5:00 am",
                "5:15 am",
                "5:30 am",
                "5:45 am",
                "6:00 am",
                "6:15 am",
                "6:30 am",
                "6:45 am",
                "7:00 am",
                "7:15 am",
                "7:30 am",
                "7:45 am",
                "8:00 am",
                "8:15 am",
                "8:30 am",
                "8:45 am",
                "9:00 am",
                "9:15 am",
                "9:30 am",
                "9:45 am",
                "10:00 am",
                "10:15 am",
                "10:30 am",
                "10:45 am",
                "11:00 am",
                "11:15 am",
                "11:30 am",
                "11:45 am",
            };

            // Each block puts a label at x=65 and its control at x=170, then moves down 40 px:
            // date 40, from time 80, to time 120, awakenings 160, notes 200. The 100 px notes box
            // ends at 300, just above the buttons at 320.
            int yOffset = 40;
            {   // Date Time From
                Label label = new Label();
                label.Text = "From Date";
                label.Width -= 10;
                label.Location = new Point(65, yOffset);
                this.Controls.Add(label);
                fromDatePicker = new DateTimePicker();
                fromDatePicker.Location = new Point(170, yOffset);
                // A new record starts on today's date; the value also carries the current time of
                // day, and those ticks are what gets saved.
                fromDatePicker.Value = DateTime.Now;
                fromDatePicker.Width += 30;
                this.Controls.Add(fromDatePicker);
                yOffset += 40;

                label = new Label();
                label.Text = "From Time";
                label.Location = new Point(65, yOffset);
                this.Controls.Add(label);
                fromTimeComboBox = new ComboBox();
                fromTimeComboBox.Items.AddRange(TimeData);
                fromTimeComboBox.Location = new Point(170, yOffset);
                // Defaults for a new entry run from 8:30 pm to 7:30 am; LoadData replaces them
                // when editing.
                fromTimeComboBox.SelectedIndex = fromTimeComboBox.FindString("8:30 pm");
                this.Controls.Add(fromTimeComboBox);
                yOffset += 40;
            }
            {   // Date Time To
                Label label = new Label();
                label.Text = "To Time";
                label.Location = new Point(65, yOffset);
                this.Controls.Add(label);
                toTimeComboBox = new ComboBox();
                toTimeComboBox.Items.AddRange(TimeData);
                toTimeComboBox.Location = new Point(170, yOffset);
                toTimeComboBox.SelectedIndex = toTimeComboBox.FindString("7:30 am");
                this.Controls.Add(toTimeComboBox);
                yOffset += 40;
            }
            {   // Awakenings
                Label label = new Label();
                label.Text = "Awakenings";
                label.Location = new Point(65, yOffset);
                this.Controls.Add(label);
                // Free text, stored exactly as typed with no check that it is a number.
                awakeningsTextBox = new TextBox();
                awakeningsTextBox.Location = new Point(170, yOffset);
                this.Controls.Add(awakeningsTextBox);
                yOffset += 40;
            }
            {   // Notes
                Label label = new Label();
                label.Text = "Notes";
                label.Location = new Point(65, yOffset);
                this.Controls.Add(label);
                notesTextBox = new TextBox();
                notesTextBox.Location = new Point(170, yOffset);
                notesTextBox.WordWrap = true;
                notesTextBox.Multiline = true;
                notesTextBox.ScrollBars = ScrollBars.Vertical;
                notesTextBox.Size = new Size(300, 100);
                this.Controls.Add(notesTextBox);
            }
        }
        /// <summary>
        /// Save sits on the right and Cancel on the left of one row below the notes box, inside the
        /// 510 x 360 client area.
        /// </summary>
        private void MakeButtons()
        {
            Button saveButton = new Button();
            saveButton.Text = "Save";
            saveButton.Click += new System.EventHandler(this.SaveButtonClicked);
            saveButton.Location = new Point(410, 320);
            this.Controls.Add(saveButton);

            Button cancelButton = new Button();
            cancelButton.Text = "Cancel";
            cancelButton.Click += new System.EventHandler(this.CancelButtonClicked);
            cancelButton.Location = new Point(30, 320);
            this.Controls.Add(cancelButton);
        }
        private void CancelButtonClicked(object sender, System.EventArgs evt) 
        {
            // Closing discards any edits without saving.
            Close();
        }
        /// <summary>
        /// Builds a fresh Sleep from the controls rather than changing the loaded one, so every
        /// field is rewritten on update.
        /// </summary>
        private void SaveButtonClicked(object sender, System.EventArgs evt)
        {
            Sleep sleep = new Sleep();
            // Stores the picker's DateTime as a tick string, the form that LoadData parses back.
            sleep.Date = fromDatePicker.Value.Ticks.ToString() != null ? fromDatePicker.Value.Ticks.ToString() : "";
            sleep.PatientId = activePatientId;
            // SelectedItem gives the entry's full text, or null when nothing is selected.
            sleep.FromTime = (string)fromTimeComboBox.SelectedItem;
            sleep.ToTime = (string)toTimeComboBox.SelectedItem;
            sleep.Awakenings = awakeningsTextBox.Text;
            sleep.Notes = notesTextBox.Text;
            // Mirrors the constructor's test: a positive editId updates that row, and any other
            // value inserts.
            if (editId > 0)
            {
                sleep.Id = editId;
                Sleep.Update(ObmeLio.conn, sleep);
            }
            else 
            {
                Sleep.Insert(ObmeLio.conn, sleep);
            }
            // Refreshes the sleep list through a static call before closing, so the new or changed
            // row appears.
            SleepTabPage.LoadList();
            Close();
        }
        #endregion
        #region DISPOSAL
        /// <summary>
        /// Releases the component container when disposing, then lets Form release its controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion
        /// <summary>
        /// Sets the size, the title and a fixed screen position at (350, 40); this runs before any
        /// control is added.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(510, 360);
            this.Text = "Add Sleep Form";
            this.Name = "AddSleepForm";
            this.StartPosition = FormStartPosition.Manual;
            this.Location = new Point(350, 40);
        }
    }
}
