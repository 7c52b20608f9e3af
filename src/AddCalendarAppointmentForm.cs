/*
 * Edits one calendar entry for a given Day: title, APPT or TASK type, a from time, a to time and
 * notes. The Day passed in supplies the heading, along with the day, month, year and weekday
 * stored with the entry. Controls are built first, and an existing entry is then loaded into them
 * when appointmentId is non-zero. Saving writes through CalendarAppointment.Insert or Update on
 * ObmeLio.conn and asks CalendarAppointmentListForm to reload. Times are kept as the combo boxes'
 * text.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace ObmeLio
{
    /// <summary>
    /// Dialog for creating an appointment or task on one day (appointmentId 0) or editing the
    /// stored one with that id. Saving refreshes the day's list and closes the form.
    /// </summary>
    public class AddCalendarAppointmentForm : Form
    {
        private long activePatientId;
        /// <summary>
        /// Supplies the heading text and the date fields written by SaveButtonClicked; the form
        /// never changes it.
        /// </summary>
        private Day day;
        private long appointmentId;

        private TextBox titleTextBox;
        private ComboBox typeComboBox;
        private ComboBox fromTimeComboBox;
        private ComboBox toTimeComboBox;
        private TextBox notesTextBox;
        private Button saveButton;
        private Button cancelButton;
        private IContainer components = null;

        public AddCalendarAppointmentForm(long patientId, Day day, long appointmentId)
        {
            activePatientId = patientId;
            this.day = day;
            this.appointmentId = appointmentId;

            InitializeComponent();

            // The controls must exist before LoadData writes into them.
            BuildLayout();

            if (appointmentId != 0)
            {
                LoadData();
            }

            this.Name = "AddCalendarAppointmentForm";
            ObmeLio.SetTheme(this);
        }

        private void BuildLayout()
        {
            this.Font = new Font("Microsoft Sans Serif", 10.0F, FontStyle.Regular);

            MakeFields();
            MakeButtons();
        }

        /// <summary>
        /// Puts a label at x 50 on the given row; the matching control goes at x 200.
        /// </summary>
        private void AddLabel(string text, int top)
        {
            Label label = new Label();
            label.Text = text;
            label.Location = new Point(50, top);
            Controls.Add(label);
        }

        private void MakeFields()
        {
            Label dateLabel = new Label();
            dateLabel.Font = new Font("Microsoft Sans Serif", 14, FontStyle.Regular);
            dateLabel.Location = new Point(50, 20);
            dateLabel.Width = 400;
            dateLabel.Text = day.DayOfWeekAsString + " " + day.DayNumber + " " + day.MonthAsString + " " + day.Year;
            Controls.Add(dateLabel);

            // Rows start at 70, below the 14-point date heading at 20, and step by 40: Title 70,
            // Type 110, From 150, To 190, Notes 230. The 100-high Notes box ends at 330, above the
            // buttons at 340.
            int top = 70;

            AddLabel("Title", top);
            titleTextBox = new TextBox();
            titleTextBox.Location = new Point(200, top);
            titleTextBox.Width += 140;
            Controls.Add(titleTextBox);
            top += 40;

            // BigCalendar marks APPT with a red dot and TASK with a yellow one.
            AddLabel("Type", top);
            typeComboBox = new ComboBox();
            typeComboBox.Location = new Point(200, top);
            typeComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            typeComboBox.Items.AddRange(new string[] { "APPT", "TASK" });
            typeComboBox.SelectedIndex = 0;
            Controls.Add(typeComboBox);
            top += 40;

            // Times every 15 minutes, "12:00 AM" to "11:45 PM"; a time may also be typed.
            string[] times = new string[96];
            for (int i = 0; i < times.Length; i++)
            {
                // Item i is i quarter hours past midnight: i 36 is 540 minutes, "9:00 AM", and i
                // 95 is 1425 minutes, "11:45 PM". The invariant culture keeps "AM" and "PM" the
                // same on any system.
                times[i] = DateTime.MinValue.AddMinutes(i * 15).ToString("h:mm tt", CultureInfo.InvariantCulture);
            }

            AddLabel("From Time", top);
            fromTimeComboBox = new ComboBox();
            fromTimeComboBox.Location = new Point(200, top);
            fromTimeComboBox.Items.AddRange(times);
            // FindStringExact gives index 36 here and "10:00 AM" below is index 40, so a new entry
            // defaults to one hour.
            fromTimeComboBox.SelectedIndex = fromTimeComboBox.FindStringExact("9:00 AM");
            Controls.Add(fromTimeComboBox);
            top += 40;

            AddLabel("To Time", top);
            toTimeComboBox = new ComboBox();
            toTimeComboBox.Location = new Point(200, top);
            toTimeComboBox.Items.AddRange(times);
            toTimeComboBox.SelectedIndex = toTimeComboBox.FindStringExact("10:00 AM");
            Controls.Add(toTimeComboBox);
            top += 40;

            AddLabel("Notes", top);
            notesTextBox = new TextBox();
            notesTextBox.Location = new Point(200, top);
            notesTextBox.Size = new Size(300, 100);
            notesTextBox.Multiline = true;
            notesTextBox.WordWrap = true;
            notesTextBox.ScrollBars = ScrollBars.Vertical;
            Controls.Add(notesTextBox);
        }

        private void MakeButtons()
        {
            saveButton = new Button();
            saveButton.Text = "Save";
            saveButton.Location = new Point(420, 340);
            saveButton.Click += SaveButtonClicked;
            Controls.Add(saveButton);

            cancelButton = new Button();
            cancelButton.Text = "Cancel";
            cancelButton.Location = new Point(50, 340);
            cancelButton.Click += CancelButtonClicked;
            Controls.Add(cancelButton);
        }

        private void LoadData()
        {
            CalendarAppointment a = CalendarAppointment.GetById(ObmeLio.conn, appointmentId);
            titleTextBox.Text = a.Title;
            // A stored type that is not APPT or TASK leaves the current selection unchanged.
            typeComboBox.SelectedItem = a.Type;
            // Uses Text rather than SelectedItem, so a stored time that is not on the quarter-hour
            // list still shows.
            fromTimeComboBox.Text = a.FromTime;
            toTimeComboBox.Text = a.ToTime;
            notesTextBox.Text = a.Notes;
        }

        private void SaveButtonClicked(object sender, EventArgs e)
        {
            CalendarAppointment a = new CalendarAppointment();
            a.PatientId = activePatientId;
            a.Title = titleTextBox.Text;
            // Read back as the listed string, APPT or TASK, when one is selected.
            a.Type = (string)typeComboBox.SelectedItem;
            // Text also carries a typed time such as "9:10 AM", which SelectedItem would not.
            a.FromTime = fromTimeComboBox.Text;
            a.ToTime = toTimeComboBox.Text;
            a.Notes = notesTextBox.Text;
            // Unpadded text, as GetAllByPatientIdAndDayAndMonthAndYear is called with.
            a.DayNumber = day.DayNumber.ToString();
            a.Month = day.Month;
            a.Year = day.Year;
            a.DayOfWeek = day.DayOfWeekAsString;

            // Zero means a new entry. Any other id overwrites that stored entry.
            if (appointmentId == 0)
            {
                CalendarAppointment.Insert(ObmeLio.conn, a);
            }
            else
            {
                a.Id = appointmentId;
                CalendarAppointment.Update(ObmeLio.conn, a);
            }

            // The reload runs after the write, so the day's list includes the saved entry.
            CalendarAppointmentListForm.LoadList();
            Close();
        }

        private void CancelButtonClicked(object sender, EventArgs e)
        {
            Close();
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
        /// A client area of 550 by 380 fits the buttons at y 340. The Manual start position applies
        /// the Location of (350, 40).
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(550, 380);
            this.Text = "Add/Edit Appointment";
            StartPosition = FormStartPosition.Manual;
            Location = new Point(350, 40);
        }
    }
}
