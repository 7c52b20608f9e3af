/*
 * Drives the main window's month calendar through reflection to check the per-day entry list, the
 * appointment and task dots, the redraw flag, painting and culture handling. Each test selects a
 * patient through the shared fixture and then does all form and calendar work inside app.Run, so
 * the controls are touched on the UI thread. ShownCalendar selects the calendar tab and forces a
 * fresh paint before dayList or DayRect are read. OpenDay and SaveEntry build the same forms a
 * click would. Dot calls the calendar's private day checks by name. Replies to question boxes are
 * given with app.Answer before the handler that asks, and TakeDialogs drains the recorded dialogs
 * so each later count starts from empty.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace ObmeLio.Tests
{
    /// <summary>
    /// Shares the single AppFixture with the other classes in the App collection. xUnit runs the
    /// tests of one collection one after another, and the static form fields read here depend on
    /// that.
    /// </summary>
    [Collection("App")]
    public class CalendarTests
    {
        private readonly AppFixture app;

        public CalendarTests(AppFixture app)
        {
            this.app = app;
        }

        /// <summary>
        /// Reads a private field by name. Given an object it reads that instance; given a Type, as
        /// for the main window's tab control, it reads a static field.
        /// </summary>
        private static T F<T>(object target, string name) => AppFixture.Field<T>(target, name);

        /// <summary>The main window's calendar, shown and painted for the current month.</summary>
        private static BigCalendar ShownCalendar()
        {
            TabControl tabs = F<TabControl>(typeof(global::ObmeLio.ObmeLio), "tabControl");
            TabPage page = F<TabPage>(typeof(global::ObmeLio.ObmeLio), "calendarTabPage");
            tabs.SelectedTab = page;
            BigCalendar calendar = F<BigCalendar>(page, "calendar");
            // Clears the drawn flag before the synchronous Refresh, so this paint is a full one.
            // The callers read dayList and DayRect straight afterwards and rely on the days having
            // been laid out.
            calendar.ResetAlreadyDrawn();
            calendar.Refresh();
            return calendar;
        }

        /// <summary>The day's list, opened as a click on the day opens it.</summary>
        private static CalendarAppointmentListForm OpenDay(BigCalendar calendar, Day day)
        {
            // Takes the calendar's own activePatientId, so the list shows whichever patient the
            // calendar currently holds rather than one passed in.
            CalendarAppointmentListForm list = new CalendarAppointmentListForm(F<long>(calendar, "activePatientId"), day);
            // Links the list to the calendar; the Done handler later clears that calendar's
            // bAlreadyDrawn flag.
            list.SetCalendar(calendar);
            list.Show();
            return list;
        }

        /// <summary>
        /// An id of 0 makes the form add a new entry, while a stored id makes it edit that entry,
        /// as with task.Id below. The type is "APPT" or "TASK".
        /// </summary>
        private static void SaveEntry(long patientId, Day day, long id, string title, string type)
        {
            AddCalendarAppointmentForm form = new AddCalendarAppointmentForm(patientId, day, id);
            F<TextBox>(form, "titleTextBox").Text = title;
            F<ComboBox>(form, "typeComboBox").SelectedItem = type;
            AppFixture.Click(F<Button>(form, "saveButton"));
        }

        /// <summary>
        /// Invokes a private bool method such as DayHasAppointments with the day. The cast throws
        /// if the call returns anything but a bool.
        /// </summary>
        private static bool Dot(BigCalendar calendar, string which, Day day) => (bool)AppFixture.Call(calendar, which, day);

        [Fact]
        public void DayListAddEditRemoveAppointmentAndTaskWithDots()
        {
            long pid = app.NewPatient("Cal", "Endar");
            app.SelectPatient(pid);
            app.TakeDialogs();
            app.Run(() =>
            {
                BigCalendar calendar = ShownCalendar();
                // There is one Day per date of the current month, so index 9 is the 10th, for
                // example.
                Assert.Equal(DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month), calendar.dayList.Count);
                Day day = calendar.dayList[9];
                Assert.Equal(new DateTime(DateTime.Now.Year, DateTime.Now.Month, 10).DayOfWeek.ToString(), day.DayOfWeekAsString);

                // A click inside the day's cell opens that day's list.
                Rectangle r = day.DayRect;
                // The click lands 5 pixels inside the cell's top-left corner, so the hit test
                // falls within the cell rather than on its edge.
                AppFixture.Call(calendar, "Mouse_Clicked_Event", calendar, new MouseEventArgs(MouseButtons.Left, 1, r.X + 5, r.Y + 5, 0));
                Assert.Contains(app.TakeDialogs(), d => d.StartsWith("CalendarAppointmentListForm: " + day.DayOfWeekAsString + " 10 "));

                CalendarAppointmentListForm list = OpenDay(calendar, day);
                // The grid is a static field of the list form type, so it is the grid the saves
                // below refresh, reached without the form instance.
                DataGridView grid = F<DataGridView>(typeof(CalendarAppointmentListForm), "dataGridView");
                SaveEntry(pid, day, 0, "Dentist", "APPT");
                // Saving through the add form alone refreshes the open day's grid and the
                // calendar's dot checks.
                Assert.Single(grid.Rows);
                Assert.True(Dot(calendar, "DayHasAppointments", day));
                Assert.False(Dot(calendar, "DayHasTasks", day));
                SaveEntry(pid, day, 0, "Taxes", "TASK");
                Assert.Equal(2, grid.Rows.Count);
                Assert.True(Dot(calendar, "DayHasTasks", day));

                // Edit loads the entry and updates it; turning the task into an appointment drops the yellow dot.
                CalendarAppointment task = grid.Rows.Cast<DataGridViewRow>().Select(x => (CalendarAppointment)x.Cells[0].Value).Single(a => a.Type == "TASK");
                AddCalendarAppointmentForm edit = new AddCalendarAppointmentForm(pid, day, task.Id);
                Assert.Equal("Taxes", F<TextBox>(edit, "titleTextBox").Text);
                F<ComboBox>(edit, "typeComboBox").SelectedItem = "APPT";
                AppFixture.Click(F<Button>(edit, "saveButton"));
                Assert.Equal(2, grid.Rows.Count);
                Assert.False(Dot(calendar, "DayHasTasks", day));
                CalendarAppointment stored = CalendarAppointment.GetById(global::ObmeLio.ObmeLio.conn, task.Id);
                // The day, month, year and weekday are all stored as strings, so the 10th comes
                // back as "10".
                Assert.Equal(new[] { "10", day.Month, day.Year, day.DayOfWeekAsString, "APPT" }, new[] { stored.DayNumber, stored.Month, stored.Year, stored.DayOfWeek, stored.Type });

                // Remove after the question: No keeps both, Yes removes one; the other keeps the red dot.
                grid.CurrentCell = grid.Rows[0].Cells[1];
                app.Answer("No");
                AppFixture.Call(list, "DeleteButtonClicked", null, EventArgs.Empty);
                Assert.Equal(2, grid.Rows.Count);
                app.Answer("Yes");
                AppFixture.Call(list, "DeleteButtonClicked", null, EventArgs.Empty);
                Assert.Single(grid.Rows);
                Assert.True(Dot(calendar, "DayHasAppointments", day));
                grid.CurrentCell = grid.Rows[0].Cells[1];
                app.Answer("Yes");
                AppFixture.Call(list, "DeleteButtonClicked", null, EventArgs.Empty);
                Assert.Empty(grid.Rows);
                Assert.False(Dot(calendar, "DayHasAppointments", day));

                // Done asks the calendar to redraw the dots.
                AppFixture.Call(list, "DoneButtonClicked", null, EventArgs.Empty);
                Assert.False(F<bool>(calendar, "bAlreadyDrawn"));
            });
            // Three questions were asked: the No and the two Yes replies above, and no ErrorForm
            // appeared.
            ContactInteractionTests.AssertOnlyQuestions(app, 3);
        }

        [Fact]
        public void DoneOnAClickedDayRedrawsWithoutAnError()
        {
            long pid = app.NewPatient("Don", "Eday");
            app.SelectPatient(pid);
            app.TakeDialogs();
            // The reply is given before the click so that the list form the click opens is
            // answered with Done.
            app.Answer("Done");
            app.Run(() =>
            {
                BigCalendar calendar = ShownCalendar();
                Rectangle r = calendar.dayList[2].DayRect;
                AppFixture.Call(calendar, "Mouse_Clicked_Event", calendar, new MouseEventArgs(MouseButtons.Left, 1, r.X + 5, r.Y + 5, 0));
                calendar.Update();
                // After Done, the paint that Update forces sets the drawn flag again without
                // raising an error form.
                Assert.True(F<bool>(calendar, "bAlreadyDrawn"));
            });
            // Exactly one dialog was recorded, and it is the list form the click opened.
            Assert.StartsWith("CalendarAppointmentListForm", Assert.Single(app.TakeDialogs()));
        }

        [Fact]
        public void GridComesBackOnEveryPaintAndTodayIsFoundInAnyCulture()
        {
            app.Run(() =>
            {
                // A paint nobody asked for (the window uncovered) erases the panel first.
                BigCalendar calendar = ShownCalendar();
                calendar.Invalidate();
                calendar.Update();
                Rectangle r = calendar.dayList[10].DayRect;
                using (Bitmap pixel = new Bitmap(1, 1))
                {
                    // Copies one screen pixel at the left edge of the 11th's cell, halfway down. A
                    // colour other than the background shows that the grid line was drawn again
                    // after Invalidate erased the panel.
                    using (Graphics g = Graphics.FromImage(pixel)) g.CopyFromScreen(calendar.PointToScreen(new Point(r.X, r.Y + r.Height / 2)), Point.Empty, pixel.Size);
                    Assert.NotEqual(calendar.BackColor.ToArgb(), pixel.GetPixel(0, 0).ToArgb());
                }

                // Thai names the month in Thai and counts years from another era.
                CultureInfo culture = Thread.CurrentThread.CurrentCulture;
                Thread.CurrentThread.CurrentCulture = new CultureInfo("th-TH");
                try
                {
                    // Patient id 0 is passed. The calendar is built under the Thai culture and
                    // disposed afterwards, since only its combo boxes are checked.
                    using (BigCalendar thai = new BigCalendar(0))
                    {
                        // The month index is still the current month minus one, even though the
                        // month names are in Thai.
                        Assert.Equal(DateTime.Now.Month - 1, F<ComboBox>(thai, "monthComboBox").SelectedIndex);
                        // DateTime.Year is always the Gregorian year, so the year combo must list
                        // it in that form and not in the Thai era.
                        Assert.Equal(DateTime.Now.Year.ToString(), F<ComboBox>(thai, "yearComboBox").SelectedItem);
                    }
                }
                finally
                {
                    // Puts the thread's culture back so that later tests on the UI thread keep
                    // parsing and formatting as before.
                    Thread.CurrentThread.CurrentCulture = culture;
                }
            });
        }

        [Fact]
        public void EachPatientSeesOnlyTheirOwnCalendar()
        {
            long ann = app.NewPatient("Ann", "Own");
            long bob = app.NewPatient("Bob", "Own");
            app.SelectPatient(ann);
            // Run returns the Day, so the database check and Ann's later dot check use the same
            // date.
            Day day = app.Run(() =>
            {
                BigCalendar calendar = ShownCalendar();
                // Index 14 is the 15th, matching the "15" queried below.
                Day d = calendar.dayList[14];
                CalendarAppointmentListForm list = OpenDay(calendar, d);
                SaveEntry(F<long>(calendar, "activePatientId"), d, 0, "Ann's visit", "APPT");
                list.Dispose();
                return d;
            });
            // The stored entry carries Ann's id because SaveEntry took it from the calendar's
            // active patient.
            Assert.Equal(ann, CalendarAppointment.GetAllByPatientIdAndDayAndMonthAndYear(ann, "15", day.Month, day.Year).Single().PatientId);

            app.SelectPatient(bob);
            app.Run(() =>
            {
                BigCalendar calendar = ShownCalendar();
                // Bob's calendar shows no dot on the same day, because the dot query is limited to
                // the active patient.
                Assert.False(Dot(calendar, "DayHasAppointments", calendar.dayList[14]));
                CalendarAppointmentListForm list = OpenDay(calendar, calendar.dayList[14]);
                Assert.Empty(F<DataGridView>(typeof(CalendarAppointmentListForm), "dataGridView").Rows);
                list.Dispose();
            });

            app.SelectPatient(ann);
            // Switching back to Ann shows her dot again, so her entry was kept while Bob was
            // selected.
            app.Run(() => Assert.True(Dot(ShownCalendar(), "DayHasAppointments", day)));
        }
    }
}
