using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Reflection;
using System.Windows.Forms;

namespace ObmeLio
{
    /// <summary>
    /// Panel that draws one month as a 7-column grid below a day-name strip and opens a day's
    /// appointment list on click. Every paint draws the grid again, since it has erased the panel.
    /// </summary>
    public class BigCalendar : Panel
    {
        /// <summary>
        /// Created once in the constructor with CreateGraphics; every drawing method uses this
        /// object rather than the Graphics passed to the paint event.
        /// </summary>
        private Graphics g;
        public List<Day> dayList = new List<Day>();
        /// <summary>
        /// While true, Draw returns at once. PaintEvent, combo box changes and ResetAlreadyDrawn
        /// clear it.
        /// </summary>
        private bool bAlreadyDrawn = false;
        private ComboBox monthComboBox;
        private ComboBox yearComboBox;
        private long activePatientId;
        /// <summary>
        /// Zero-based indices into monthComboBox, not calendar month numbers.
        /// </summary>
        private const int JANUARY = 0;
        private const int DECEMBER = 11;
        /// <summary>
        /// These limit strings must equal the first and last items added in MakeYearComboBox,
        /// because paging compares them to the selected item's text.
        /// </summary>
        private const string UPPER_YEAR_LIMIT = "2065";
        private const string LOWER_YEAR_LIMIT = "2020";

        public BigCalendar(long patientId)
        {
            this.activePatientId = patientId;
            this.Size = new Size(650, 600);
            this.Paint += new PaintEventHandler(PaintEvent);
            g = this.CreateGraphics();
            this.MouseClick += new MouseEventHandler(Mouse_Clicked_Event);
            this.BuildLayout();
        }



        private void BuildLayout()
        {
            this.MakeMonthComboBox();
            this.MakeYearComboBox();
            this.MakeButtons();
        }

        /// <summary>
        /// Reads and writes this patient's appointments from now on, and redraws the grid.
        /// </summary>
        public void SetActivePatientId(long patientId)
        {
            this.activePatientId = patientId;
            this.bAlreadyDrawn = false;
            this.Invalidate();
        }

        /// <summary>
        /// Does not invalidate, so the new grid appears only on the next paint.
        /// </summary>
        public void ResetAlreadyDrawn()
        {
            this.bAlreadyDrawn = false;
        }

        private void MakeButtons()
        {
            Button buttonPrevious = new Button();
            buttonPrevious.Text = "<<";
            buttonPrevious.Location = new Point(20, 545);
            buttonPrevious.Click += PreviousButtonClicked;
            this.Controls.Add(buttonPrevious);

            Button buttonNext = new Button();
            buttonNext.Text = ">>";
            buttonNext.Location = new Point(100, 545);
            buttonNext.Click += NextButtonClicked;
            this.Controls.Add(buttonNext);
        }

        /// <summary>
        /// Moving from January steps back to December of the previous year, unless the selected
        /// year is the lowest in the list.
        /// </summary>
        private void PreviousButtonClicked(object sender, EventArgs evt)
        {
            int iSelectedMonthIndex = this.monthComboBox.SelectedIndex;
            int iSelectedYearIndex = this.yearComboBox.SelectedIndex;

            // If the month is anything but janary, decrement the month.
            if (iSelectedMonthIndex != JANUARY)
            {
                this.monthComboBox.SelectedIndex = iSelectedMonthIndex - 1;
            }
            else  // If we are at january, then we have to drop back to december, but decrement the year.
            {
                // Get the currently selected year.
                string strSelectedYear = (string)this.yearComboBox.SelectedItem;

                // If selected year is the lower limit, show a message instead.
                if (!LOWER_YEAR_LIMIT.Equals(strSelectedYear))
                {
                    // Each assignment raises SelectedIndexChanged, but Invalidate only queues a
                    // paint, so the grid is drawn once with both new values.
                    this.monthComboBox.SelectedIndex = DECEMBER;
                    this.yearComboBox.SelectedIndex = iSelectedYearIndex - 1;
                }
                else
                {
                    MessageBox.Show("You have reached the Calendar limit");
                }
            }
        }

        /// <summary>
        /// Moving from December steps to January of the next year, unless the selected year is the
        /// highest in the list.
        /// </summary>
        private void NextButtonClicked(object sender, EventArgs evt)
        {
            int iSelectedMonthIndex = this.monthComboBox.SelectedIndex;
            int iSelectedYearIndex = this.yearComboBox.SelectedIndex;

            // If the index is anything but december, then we only need to increment the month index.
            if (iSelectedMonthIndex != DECEMBER)
            {
                this.monthComboBox.SelectedIndex = iSelectedMonthIndex + 1;
            }
            else // Increment the year and set to January.
            {
                // Get the currently selected year.
                string strSelectedYear = (string)this.yearComboBox.SelectedItem;

                // If selected year is the upper limit, show a message instead.
                if (!UPPER_YEAR_LIMIT.Equals(strSelectedYear))
                {
                    this.monthComboBox.SelectedIndex = JANUARY;
                    this.yearComboBox.SelectedIndex = iSelectedYearIndex + 1;
                }
                else
                {
                    MessageBox.Show("You have reached the Calendar limit");
                }
            }
        }

        private void MakeYearComboBox()
        {
            yearComboBox = new ComboBox();
            Point comboLoc = new Point(520, 545);
            yearComboBox.Location = comboLoc;
            // Range must match LOWER_YEAR_LIMIT and UPPER_YEAR_LIMIT. Index 0 is 2020 and index 45
            // is 2065.
            for (int i = 2020; i <= 2065; i++)
            {
                string year = i.ToString() ?? "";
                yearComboBox.Items.Add(year);
            }
            yearComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            // The invariant culture gives the Gregorian year that the list holds.
            var currYear = DateTime.Now.ToString("yyyy", CultureInfo.InvariantCulture);
            // FindString returns -1 when the current year is not in the list, which leaves no year
            // selected.
            yearComboBox.SelectedIndex = yearComboBox.FindString(currYear);
            // Attached after the initial selection, so setting the starting year does not trigger
            // a redraw.
            yearComboBox.SelectedIndexChanged += new EventHandler(DateComboBoxSelectedIndexChanged);

            Controls.Add(yearComboBox);
        }

        private void MakeMonthComboBox()
        {
            string[] monthArr = { "January", "February", "March", "April", "May", "June", "July", "August", "September", "October", "November", "December" };
            Point comboLoc = new Point(370, 545);
            this.monthComboBox = new ComboBox();
            this.monthComboBox.Location = comboLoc;
            this.monthComboBox.Items.AddRange(monthArr);
            this.monthComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            // The month name is taken in the invariant culture, so it matches the English names
            // above whatever the current culture.
            var currMonth = DateTime.Now.ToString("MMMM", CultureInfo.InvariantCulture);
            this.monthComboBox.SelectedIndex = monthComboBox.FindString(currMonth);
            // Attached after the initial selection, as with the year box.
            this.monthComboBox.SelectedIndexChanged += new EventHandler(DateComboBoxSelectedIndexChanged);

            Controls.Add(monthComboBox);
        }

        private void DateComboBoxSelectedIndexChanged(object sender, EventArgs e)
        {
            // The paint that Invalidate queues draws the newly selected month.
            this.bAlreadyDrawn = false;
            this.Invalidate();
        }

        /// <summary>
        /// Only cells holding a day of the month are in dayList, so clicks on blank cells or the
        /// header strip do nothing. Contains excludes the right and bottom edges, so two adjacent
        /// cells never match the same point.
        /// </summary>
        private void Mouse_Clicked_Event(object sender, MouseEventArgs evt)
        {
            Point p = new Point(evt.X, evt.Y);

            try
            {
                if (dayList.Count > 0)
                {
                    foreach (Day day in dayList)
                    {
                        if (day.DayRect.Contains(p))
                        {
                            CalendarAppointmentListForm calendarAppointmentListForm = new CalendarAppointmentListForm(this.activePatientId, day);
                            calendarAppointmentListForm.SetCalendar(this);
                            calendarAppointmentListForm.ShowDialog();
                            calendarAppointmentListForm.Dispose();
                            // Done redraws the calendar, which refills dayList, so the loop ends here.
                            break;
                        }
                    }
                }

            }catch(Exception ex)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Cells are a seventh of the panel in each direction. At 650x600 a cell is 92x85, and six
        /// rows below the 30 px strip end at y = 540, just above the buttons at 545.
        /// </summary>
        private Rectangle GetDayRect(int horizOffset, int verticalOffset)
        {
            int y = verticalOffset;
            int x = horizOffset;
            int h = this.Height / 7;
            int w = this.Width / 7;

            Rectangle r = new Rectangle(x, y, w, h);
            return r;
        }

        /// <summary>
        /// Column 0 is Sunday. The names match DayOfWeek.ToString(), which returns the enum names
        /// whatever the culture.
        /// </summary>
        private string DayOfWeekFromXcoordinate(int x)
        {

            string strDayOfWeekName = String.Empty;

            switch (x)
            {
                case Day.MONDAY:
                    strDayOfWeekName = "Monday";
                    break;
                case Day.TUESDAY:
                    strDayOfWeekName = "Tuesday";
                    break;
                case Day.WEDNESDAY:
                    strDayOfWeekName = "Wednesday";
                    break;
                case Day.THURSDAY:
                    strDayOfWeekName = "Thursday";
                    break;
                case Day.FRIDAY:
                    strDayOfWeekName = "Friday";
                    break;
                case Day.SATURDAY:
                    strDayOfWeekName = "Saturday";
                    break;
                case Day.SUNDAY:
                    strDayOfWeekName = "Sunday";
                    break;
                default:
                    strDayOfWeekName = "Unknown";
                    break;
            }

            return strDayOfWeekName;
        }

        /// <summary>
        /// The same theme-to-color mapping appears in DrawDayNumber and DrawDayOfWeekHeaders; keep
        /// all three in step.
        /// </summary>
        private void DrawRect(Graphics g, Rectangle dayRect)
        {
            if (ObmeLio.THEME_CURRENT == ObmeLio.THEME_SUBMARINE)
            {
                g.DrawRectangle(Pens.Red, dayRect);

            }else if(ObmeLio.THEME_CURRENT == ObmeLio.THEME_BLACK)
            {
                g.DrawRectangle(Pens.YellowGreen, dayRect);

            }else
            {
                g.DrawRectangle(Pens.Black, dayRect);
            }
        }

        /// <summary>
        /// Rectangle is a struct, so the caller's cell is not changed. A 92x85 cell at (0,30) gets
        /// frames at (3,33,86,79) and (4,34,84,77), forming a 2 px red border inside the grid line.
        /// </summary>
        private void DrawTodaysRect(Graphics g, Rectangle dayRect)
        {
            dayRect.X += 3;
            dayRect.Y += 3;
            dayRect.Width -= 6;
            dayRect.Height -= 6;

            g.DrawRectangle(Pens.Red, dayRect);
            dayRect.X += 1;
            dayRect.Y += 1;
            dayRect.Width -= 2;
            dayRect.Height -= 2;
            g.DrawRectangle(Pens.Red, dayRect);
        }

        public void Draw(DateTime selectedDateTime)
        {
            // Only draw once.
            if (bAlreadyDrawn)
            {
                return;
            }

            // Six rows are enough for any month layout.
            int iTotalRows = 6;

            // Every CALENDAR layout has 7 days in a week.
            int iTotalColumns = 7;

            // Will be used as a starting point for the row. But first set to 0.
            Rectangle dayRect = GetDayRect(0, 0);

            int horizOffset = 0;
            int verticalOffset = 0;

            // Clear the day list itme
            dayList.Clear();

            DateTime dtFirstDay = selectedDateTime.Date;
            // Moves back to the 1st, e.g. the 17th minus 16 days. PaintEvent already passes the
            // 1st, so there this has no effect.
            dtFirstDay = dtFirstDay.AddDays(-(selectedDateTime.Date.Day - 1));
            DayOfWeek dowFirstDay = dtFirstDay.DayOfWeek;

            // Get the total number of days in the month.
            int iNumberOfDaysInMonth = DateTime.DaysInMonth(selectedDateTime.Year, selectedDateTime.Month);

            // Flag to indicate first day of week occurred.
            bool bFirstDayOccurred = false;

            // Day number to print in the UI.
            int iDayNumber = 0;

            // Row loop.
            for (int row = 0; row < iTotalRows; row++)
            {
                horizOffset = 0; // Start at X cordinate 0.
                verticalOffset = row * dayRect.Height; // Set the new vertical coordinate.

                // Column loop.
                for (int col = 0; col < iTotalColumns; col++)
                {
                    // The +30 leaves room for the day-name headers drawn at y = 10.
                    dayRect = GetDayRect(horizOffset, verticalOffset + 30);
                    DrawRect(g, dayRect);


                    horizOffset = horizOffset + dayRect.Width; // Now set the new horizontal coordinate.

                    // If first day not occurred yet.
                    if (!bFirstDayOccurred)
                    {
                        // Numbering starts in the column whose name equals the month's first
                        // weekday. If the month starts on a Wednesday, columns 0 to 2 of the first
                        // row stay blank.
                        if (DayOfWeekFromXcoordinate(col).Equals(dowFirstDay.ToString()))
                        {
                            bFirstDayOccurred = true;
                            iDayNumber = 1;
                        }
                    }

                    // Draw the date number. 
                    if (bFirstDayOccurred)
                    {
                        // After the last day the counter keeps rising; later cells get a border
                        // but no number.
                        if (iDayNumber <= iNumberOfDaysInMonth)
                        {
                            DrawDayNumber(g, dayRect, iDayNumber);
                        }
                    }

                    // Add this Day to the day list
                    if (iDayNumber > 0 && iDayNumber <= iNumberOfDaysInMonth)
                    {
                        Day d = new Day();
                        d.DayOfWeek = col;
                        d.DayRect = dayRect;
                        d.DayNumber = iDayNumber;
                        d.DayOfWeekAsString = DayOfWeekFromXcoordinate(col);
                        d.Month = selectedDateTime.Month.ToString() ?? "";
                        d.Year = selectedDateTime.Year.ToString() ?? "";
                        d.MonthAsString = selectedDateTime.ToString("MMMM");

                        // Draw Appointment or Task indicator for the day.
                        if (this.DayHasAppointments(d))
                        {
                            this.DrawAppointmentIndicator(g, d);
                        }

                        if (this.DayHasTasks(d))
                        {
                            this.DrawTaskIndicator(g, d);
                        }

                        // Create a date out of the dayNumber.
                         DateTime dtDayNumber = new DateTime(Int32.Parse(d.Year), Int32.Parse(d.Month), d.DayNumber);

                        // Get todays date.
                        DateTime dtToday = DateTime.Now;

                        // If the day number is today, draw a square.
                        if (dtDayNumber.Month == dtToday.Month &&
                            dtDayNumber.Year == dtToday.Year &&
                            dtDayNumber.Day == dtToday.Day)
                        {
                            // Draw another square around todays day number.
                            this.DrawTodaysRect(g, d.DayRect);
                        }

                        // Add it.
                        dayList.Add(d);
                    }

                    // Increment the day number once the first day has occurred.
                    if (bFirstDayOccurred)
                    {
                        iDayNumber++;
                    }
                }
            }

            // Must follow the loop, because the headers take their width from dayList[0]. Every
            // month has at least 28 days, so the list is never empty here.
            this.DrawDayOfWeekHeaders(g);

            bAlreadyDrawn = true;
        }

        private void DrawDayNumber(Graphics g, Rectangle dayRect, int dayNumber)
        {
            SolidBrush brush = null;

            if (ObmeLio.THEME_CURRENT == ObmeLio.THEME_SUBMARINE)
            {
                brush = new SolidBrush(Color.Red);

            }
            else if (ObmeLio.THEME_CURRENT == ObmeLio.THEME_BLACK)
            {
                brush = new SolidBrush(Color.YellowGreen);
            }
            else
            {
                brush = new SolidBrush(Color.Black);
            }

            Point p = new Point(dayRect.X + 15, dayRect.Y + 5);
            Font f = new Font("Microsoft Sans Serif", 10, FontStyle.Bold);
            g.DrawString(dayNumber.ToString() ?? "", f, brush, p);
        }

        /// <summary>
        /// The pen is built from the red brush and then recolored, giving a red dot with a black
        /// outline. It sits below the tasks dot at +55.
        /// </summary>
        private void DrawAppointmentIndicator(Graphics g, Day day)
        {
            SolidBrush brush = new SolidBrush(Color.Red);
            Pen pen = new Pen(brush);

            g.FillEllipse(brush, day.DayRect.X + 40, day.DayRect.Y + 35, 15, 15);
            pen.Color = Color.Black;
            g.DrawEllipse(pen, day.DayRect.X + 40, day.DayRect.Y + 35, 15, 15);

            pen.Dispose();
            brush.Dispose();
        }

        private void DrawTaskIndicator(Graphics g, Day day)
        {
            SolidBrush brush = new SolidBrush(Color.Yellow);
            Pen pen = new Pen(brush);

            g.FillEllipse(brush, day.DayRect.X + 40, day.DayRect.Y + 55, 15, 15);
            pen.Color = Color.Black;
            g.DrawEllipse(pen, day.DayRect.X + 40, day.DayRect.Y + 55, 15, 15);

            pen.Dispose();
            brush.Dispose();
        }

        private bool DayHasAppointments(Day day)
        {
            // Day, month and year are passed as unpadded strings, e.g. "5" and "3".
            List<CalendarAppointment> lstAppointments = CalendarAppointment.GetAllByPatientIdAndDayAndMonthAndYear(this.activePatientId, day.DayNumber.ToString() ?? "", day.Month, day.Year);
            if (lstAppointments.Count > 0)
            {
                foreach (CalendarAppointment appt in lstAppointments)
                {
                    // The type is compared case-sensitively to "APPT"; DayHasTasks does the same
                    // with "TASK".
                    if (appt.Type.Equals("APPT"))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        private bool DayHasTasks(Day day)
        {
            List<CalendarAppointment> lstAppointments = CalendarAppointment.GetAllByPatientIdAndDayAndMonthAndYear(this.activePatientId, day.DayNumber.ToString() ?? "", day.Month, day.Year);
            if (lstAppointments.Count > 0)
            {
                foreach (CalendarAppointment appt in lstAppointments)
                {
                    if (appt.Type.Equals("TASK"))
                    {
                        return true;
                    }
                }
            }

            return false;
        }


        private void DrawDayOfWeekHeaders(Graphics g)
        {
            SolidBrush brush = null;

            if (ObmeLio.THEME_CURRENT == ObmeLio.THEME_SUBMARINE)
            {
                brush = new SolidBrush(Color.Red);

            }else if (ObmeLio.THEME_CURRENT == ObmeLio.THEME_BLACK)
            {
                brush = new SolidBrush(Color.YellowGreen);
            }else
            {
                brush = new SolidBrush(Color.Black);
            }

            Font f = new Font("Microsoft Sans Serif", 10, FontStyle.Bold);

            string[] arrDayOfWeekHeaderNames = { "Sunday", "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday" };

            Rectangle d = dayList[0].DayRect;
            int iWidth = d.Width;

            for (int i = 0; i < arrDayOfWeekHeaderNames.Length; i++)
            {
                // Uses the same 15 px inset as the day numbers so each header lines up with its
                // column.
                Point p = new Point((iWidth * i) + 15, 10);
                g.DrawString(arrDayOfWeekHeaderNames[i], f, brush, p);
            }
        }



        public void PaintEvent(object sender, PaintEventArgs evt)
        {
            int iMonthSelectedIndex = this.monthComboBox.SelectedIndex;

            string strYear = (string)this.yearComboBox.SelectedItem;
            int iYearSelected = int.Parse(strYear);

            // SelectedIndex is zero-based while DateTime months run from 1 to 12.
            DateTime firstDayOfMonth = new DateTime(iYearSelected, iMonthSelectedIndex + 1, 1);

            // The paint has erased the panel, so the grid is drawn again.
            this.bAlreadyDrawn = false;
            this.Draw(firstDayOfMonth);
        }

        private int GetNumberOfDaysInMonth()
        {
            int daysInMonth = DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month);

            return daysInMonth;
        }
    }
}
