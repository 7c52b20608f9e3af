/*
 * Checks the sleep tab end to end. A night is added through AddSleepForm, then shown in the list
 * and detail boxes for its own patient only. It is edited in place and deleted only after a Yes.
 * Forms are filled by private field name and saved with their Save button, and the tab is read
 * back and compared with the patient's SLEEP rows. Dialogs are collected at the end so that any
 * unexpected message fails the test.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace ObmeLio.Tests
{
    /// <summary>
    /// Joins the shared "App" collection so it never runs alongside the other UI tests on the same
    /// application.
    /// </summary>
    [Collection("App")]
    public class SleepTests
    {
        private readonly AppFixture app;

        public SleepTests(AppFixture app)
        {
            this.app = app;
        }

        private static object Tab => AppFixture.Field(typeof(global::ObmeLio.ObmeLio), "sleepTabPage");
        /// <summary>
        /// The list box is a static field of SleepTabPage, while the detail boxes are instance
        /// fields of the tab object.
        /// </summary>
        private static ListBox List => (ListBox)AppFixture.Field(typeof(SleepTabPage), "sleepListBox");
        private static string Detail(string name) => ((TextBox)AppFixture.Field(Tab, name)).Text;

        /// <summary>
        /// The patient's SLEEP row count, cast from SQLite's 64-bit COUNT(*).
        /// </summary>
        private static long Rows(long patientId)
        {
            return (long)new System.Data.SQLite.SQLiteCommand("SELECT COUNT(*) FROM SLEEP WHERE PATIENT_ID = " + patientId, global::ObmeLio.ObmeLio.conn).ExecuteScalar();
        }

        /// <summary>Fills AddSleepForm as a person does and clicks Save.</summary>
        private static void Save(AddSleepForm f, DateTime date, string from, string to, string awakenings, string notes)
        {
            AppFixture.Field<DateTimePicker>(f, "fromDatePicker").Value = date;
            // Times are chosen by SelectedItem, so each string must equal one of the combo's
            // entries, such as "12:00 am (midnight)".
            ComboBox fromBox = AppFixture.Field<ComboBox>(f, "fromTimeComboBox");
            fromBox.SelectedItem = from;
            ComboBox toBox = AppFixture.Field<ComboBox>(f, "toTimeComboBox");
            toBox.SelectedItem = to;
            AppFixture.Field<TextBox>(f, "awakeningsTextBox").Text = awakenings;
            AppFixture.Field<TextBox>(f, "notesTextBox").Text = notes;
            AppFixture.Click(AppFixture.AllControls(f).OfType<Button>().First(b => b.Text == "Save"));
        }

        /// <summary>
        /// An evening start time, so the list and detail texts come from one known date.
        /// </summary>
        private static readonly DateTime Night = new DateTime(2026, 3, 4, 22, 0, 0);

        [Fact]
        public void AddedNightShowsInListAndDetailsOfItsPatientOnly()
        {
            long id = app.NewPatient("Sam", "Sleeper");
            app.SelectPatient(id);
            app.Run(() =>
            {
                Save(new AddSleepForm(id, 0), Night, "10:15 pm", "6:45 am", "2", "restless");
                Assert.Single(List.Items);
                // The list text is the date as MMM-dd-yyyy, two spaces, then the from and to times
                // joined by " - ".
                Assert.Equal(Night.ToString("MMM-dd-yyyy") + "  10:15 pm - 6:45 am", List.GetItemText(List.Items[0]));
                List.SelectedIndex = 0;
                Assert.Equal(Night.ToString("MMM-dd-yyyy"), Detail("dateTextBox"));
                Assert.Equal("10:15 pm", Detail("fromTimeTextBox"));
                Assert.Equal("6:45 am", Detail("toTimeTextBox"));
                Assert.Equal("2", Detail("awakeningsTextBox"));
                Assert.Equal("restless", Detail("notesTextBox"));
                Assert.Equal(1, Rows(id));
            });
            // Another patient sees neither the entry nor its details.
            app.SelectPatient(app.NewPatient("Other", "Patient"));
            app.Run(() =>
            {
                Assert.Empty(List.Items);
                Assert.Equal("", Detail("notesTextBox"));
            });
            Assert.Empty(app.TakeDialogs());
        }

        [Fact]
        public void EditOpensWithStoredValuesAndUpdatesTheSameEntry()
        {
            long id = app.NewPatient("Eve", "Editor");
            app.SelectPatient(id);
            app.Run(() =>
            {
                Save(new AddSleepForm(id, 0), Night, "11:00 pm", "7:00 am", "1", "first");
                List.SelectedIndex = 0;
                long sleepId = ((Sleep)List.SelectedItem).Id;

                AddSleepForm edit = new AddSleepForm(id, sleepId);
                AppFixture.AssertInsideClientArea(edit);
                Assert.Equal(Night, AppFixture.Field<DateTimePicker>(edit, "fromDatePicker").Value);
                Assert.Equal("11:00 pm", AppFixture.Field<ComboBox>(edit, "fromTimeComboBox").SelectedItem);
                Assert.Equal("7:00 am", AppFixture.Field<ComboBox>(edit, "toTimeComboBox").SelectedItem);
                Assert.Equal("1", AppFixture.Field<TextBox>(edit, "awakeningsTextBox").Text);
                Assert.Equal("first", AppFixture.Field<TextBox>(edit, "notesTextBox").Text);

                // Moves the night a day later and uses the midnight entry to check that a label
                // with extra text round-trips.
                Save(edit, Night.AddDays(1), "12:00 am (midnight)", "8:15 am", "0", "changed");
                Assert.Single(List.Items);
                // Still one row and one list entry: the save updated the existing id rather than
                // inserting a new one.
                Assert.Equal(1, Rows(id));
                Assert.Equal(Night.AddDays(1).ToString("MMM-dd-yyyy") + "  12:00 am (midnight) - 8:15 am", List.GetItemText(List.Items[0]));
                // The edited entry stays selected and its details show the change.
                Assert.Equal(0, List.SelectedIndex);
                Assert.Equal("changed", Detail("notesTextBox"));
                Assert.Equal("8:15 am", Detail("toTimeTextBox"));
                // The stored date is the picker value written as a tick count in text.
                Assert.Equal(Night.AddDays(1).Ticks.ToString(), Sleep.GetById(global::ObmeLio.ObmeLio.conn, sleepId).Date);
            });
            Assert.Empty(app.TakeDialogs());
        }

        [Fact]
        public void DeleteRemovesTheEntryOnlyAfterYes()
        {
            long id = app.NewPatient("Dee", "Deleter");
            app.SelectPatient(id);
            app.Run(() =>
            {
                Save(new AddSleepForm(id, 0), Night, "9:00 pm", "5:00 am", "3", "gone soon");
                List.SelectedIndex = 0;
            });
            // No keeps the entry; the single dialog taken afterwards is the question itself.
            app.Answer("No");
            app.Run(() => AppFixture.Call(Tab, "RemoveButtonClicked", null, EventArgs.Empty));
            app.Run(() => Assert.Single(List.Items));
            // Taking the dialogs here empties the record, so the Yes step is counted on its own.
            Assert.Single(app.TakeDialogs());

            app.Answer("Yes");
            app.Run(() =>
            {
                AppFixture.Call(Tab, "RemoveButtonClicked", null, EventArgs.Empty);
                Assert.Empty(List.Items);
                Assert.Equal(0, Rows(id));
                // Deleting the entry also clears the detail boxes.
                Assert.Equal("", Detail("notesTextBox"));
            });
            Assert.Single(app.TakeDialogs());
        }
    }
}
