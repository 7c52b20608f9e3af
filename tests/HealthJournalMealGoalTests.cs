/*
 * Drives the health, medication, health-graph, journal, meal and goal pages of the running main
 * window through the shared AppFixture, and reaches private controls and handlers by name through
 * small reflection helpers. Each test first makes and selects a patient of its own. It passes its
 * UI work to app.Run and sets the answer to a confirmation box with app.Answer before the Run that
 * raises it. It then checks the outcome twice: on screen through the page's text boxes and lists,
 * and in the SQLite tables by counting the patient's rows. At the end it counts the boxes recorded
 * by TakeDialogs, so every stray message box shows up as a failure.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace ObmeLio.Tests
{
    /// <summary>
    /// Tests in the "App" collection share one AppFixture instance, and xUnit runs them one after
    /// another rather than in parallel. A selection, a disabled window or an unread dialog left by
    /// one test is therefore still there in the next.
    /// </summary>
    [Collection("App")]
    public class HealthJournalMealGoalTests
    {
        private readonly AppFixture app;

        public HealthJournalMealGoalTests(AppFixture app)
        {
            this.app = app;
        }

        /// <summary>
        /// The main window's static connection, so these counts read exactly what the forms just
        /// wrote.
        /// </summary>
        private static SQLiteConnection Conn => global::ObmeLio.ObmeLio.conn;
        /// <summary>
        /// Reads the named field of the main window type; the tests pass the names of its tab
        /// pages.
        /// </summary>
        private static object Tab(string name) => AppFixture.Field(typeof(global::ObmeLio.ObmeLio), name);
        private static T F<T>(object target, string name) => AppFixture.Field<T>(target, name);
        private static string Text(object target, string name) => F<TextBox>(target, name).Text;
        /// <summary>
        /// Calls the named event handler directly, with a null sender and EventArgs.Empty, as if
        /// its control had raised the event.
        /// </summary>
        private static void Handler(object target, string name) => AppFixture.Call(target, name, null, EventArgs.Empty);
        /// <summary>
        /// Clicks the first button whose text is exactly "Save"; First throws if the form has none,
        /// which fails the test.
        /// </summary>
        private static void Save(Form f) => AppFixture.Click(AppFixture.AllControls(f).OfType<Button>().First(b => b.Text == "Save"));

        /// <summary>
        /// COUNT(*) comes back from SQLite as a long, so the cast matches. Counting by PATIENT_ID
        /// keeps rows of other tests' patients out of the result.
        /// </summary>
        private static long Rows(string table, long patientId)
        {
            return (long)new SQLiteCommand("SELECT COUNT(*) FROM " + table + " WHERE PATIENT_ID = " + patientId, Conn).ExecuteScalar();
        }

        /// <summary>
        /// The page handlers act on whichever patient is selected, so the new patient must also be
        /// the selected one before any page is used.
        /// </summary>
        private long NewSelectedPatient(string first, string last)
        {
            long id = app.NewPatient(first, last);
            app.SelectPatient(id);
            // Boxes left by earlier tests are not this test's.
            app.TakeDialogs();
            return id;
        }

        /// <summary>
        /// Passing 0 as the second argument makes the form add a new entry. The edit step below
        /// passes a stored id instead, and the form then loads that entry. The notes are always
        /// "fine", which the detail check expects.
        /// </summary>
        private static void AddHealth(long patientId, DateTime date, string mood, string anxiety, string pulse)
        {
            AddHealthForm f = new AddHealthForm(patientId, 0);
            F<DateTimePicker>(f, "moodDateTimePicker").Value = date;
            F<ComboBox>(f, "moodLevelComboBox").SelectedItem = mood;
            F<ComboBox>(f, "anxietyLevelComboBox").SelectedItem = anxiety;
            F<TextBox>(f, "pulseTextBox").Text = pulse;
            F<TextBox>(f, "notesTextBox").Text = "fine";
            Save(f);
        }

        /// <summary>
        /// Uses the shared medication page, so the list is saved for the currently selected
        /// patient; the page's save handler raises a "Medications saved" box.
        /// </summary>
        private static void SaveMedication(string list, string notes)
        {
            object tab = Tab("medicationTabPage");
            F<TextBox>(tab, "medicationsTextBox").Text = list;
            F<TextBox>(tab, "notesTextBox").Text = notes;
            Handler(tab, "SaveButtonClicked");
        }

        [Fact]
        public void HealthEntryIsAddedEditedAndDeletedAfterYes()
        {
            long id = NewSelectedPatient("Hal", "Health");
            object tab = Tab("healthTabPage");
            // The list is read as a field of the page type, not of the page object.
            ListBox list = F<ListBox>(typeof(HealthTabPage), "healthListBox");
            DateTime day = new DateTime(2026, 3, 5, 9, 0, 0);
            app.Run(() =>
            {
                AddHealth(id, day, "+2", "3", "72");
                // An item reads as the mood, two spaces, then the date formatted by
                // Database.FormatDate from the stored ticks.
                Assert.Equal("+2  " + Database.FormatDate(day.Ticks.ToString()), list.GetItemText(list.Items.Cast<object>().Single()));
                list.SelectedIndex = 0;
                // Selecting a row fills the page's detail boxes; they are joined with "|" so one
                // assertion covers all three.
                Assert.Equal("3|72|fine", Text(tab, "anxietyLevelTextBox") + "|" + Text(tab, "pulseTextBox") + "|" + Text(tab, "notesTextBox"));

                // Opening the form with the entry's id loads its stored mood and date, and saving
                // then updates that row rather than adding one.
                AddHealthForm edit = new AddHealthForm(id, ((Health)list.Items[0]).Id);
                Assert.Equal("+2", F<ComboBox>(edit, "moodLevelComboBox").SelectedItem);
                Assert.Equal(day, F<DateTimePicker>(edit, "moodDateTimePicker").Value);
                F<TextBox>(edit, "pulseTextBox").Text = "80";
                Save(edit);
                // Still one row, so the edit replaced the entry in place.
                Assert.Equal(1, Rows("HEALTH", id));
                list.SelectedIndex = 0;
                Assert.Equal("80", Text(tab, "pulseTextBox"));
            });
            // The next remove question gets No, so the entry and the list item both stay.
            app.Answer("No");
            app.Run(() => { Handler(tab, "RemoveButtonClicked"); Assert.Single(list.Items); });
            app.Run(() =>
            {
                // Mend: a reload with fewer rows than the selected position drops the selection.
                AddHealth(id, day.AddDays(1), "0", "0", "60");
                list.SelectedIndex = 1;
                Health.DeleteById(Conn, ((Health)list.Items[1]).Id);
                HealthTabPage.LoadMoodList();
                Assert.Equal(-1, list.SelectedIndex);
                // The first row is selected again, so the removal answered with Yes has a target.
                list.SelectedIndex = 0;
            });
            app.Answer("Yes");
            app.Run(() =>
            {
                Handler(tab, "RemoveButtonClicked");
                // The second entry was already deleted straight from the table, so only one
                // remains here. List count plus row count equals 0 only when both the list and the
                // table are empty.
                Assert.Equal(0, list.Items.Count + Rows("HEALTH", id));
                // Mend: the deleted entry's details no longer stay on show.
                Assert.Equal("", Text(tab, "notesTextBox") + Text(tab, "pulseTextBox"));
            });
            // Two boxes in all: the question answered No and the one answered Yes.
            Assert.Equal(2, app.TakeDialogs().Count);
        }

        [Fact]
        public void MedicationSaveKeepsHistoryAndTheNewestIsShown()
        {
            long id = NewSelectedPatient("Mel", "Medic");
            object tab = Tab("medicationTabPage");
            // Each save stores a new row rather than replacing the last, and each one shows its
            // own "saved" box.
            app.Run(() => { SaveMedication("Aspirin", "daily"); SaveMedication("Aspirin, Ibuprofen", "with food"); });
            Assert.Equal(2, app.TakeDialogs().Count(d => d.Contains("Medications saved")));
            // Mend: an insert that fails shows its error and no "saved".
            app.Run(() =>
            {
                // A temporary trigger makes every insert into MEDICATIONS abort with an error, so
                // this save fails inside the database. A TEMP trigger lives only on this
                // connection.
                new SQLiteCommand("CREATE TEMP TRIGGER refuse20 BEFORE INSERT ON MEDICATIONS BEGIN SELECT RAISE(ABORT, 'disk full'); END", Conn).ExecuteNonQuery();
                // The finally block drops the trigger even if the save throws; otherwise every
                // later medication insert in the run would fail too.
                try { SaveMedication("Lost", ""); }
                finally { new SQLiteCommand("DROP TRIGGER refuse20", Conn).ExecuteNonQuery(); }
            });
            Assert.DoesNotContain(app.TakeDialogs(), d => d.Contains("Medications saved"));
            // The page shows nothing for a patient with no list saved.
            NewSelectedPatient("Other", "Medic");
            app.Run(() => Assert.Equal("", Text(tab, "medicationsTextBox")));
            // Coming back to the first patient shows the newest of its two saved lists. Both rows
            // are still stored, and the refused save added none.
            app.SelectPatient(id);
            app.Run(() =>
            {
                Assert.Equal("Aspirin, Ibuprofen|with food", Text(tab, "medicationsTextBox") + "|" + Text(tab, "notesTextBox"));
                Assert.Equal(2, Rows("MEDICATIONS", id));
            });
        }

        [Fact]
        public void HealthGraphPlotsTheMonthAndAClickedPointShowsItsDetails()
        {
            long id = NewSelectedPatient("Gra", "Graph");
            object graph = Tab("healthGraphTabPage");
            // The entry the click below is aimed at.
            DateTime plotted = new DateTime(2026, 4, 10, 8, 0, 0);
            TabControl tabs = F<TabControl>(app.Main, "tabControl");
            // The tab shown now is put back at the end, so later tests see the main window
            // unchanged.
            TabPage before = app.Run(() => tabs.SelectedTab);
            app.Run(() =>
            {
                // A medication is saved first, so the clicked point's details can name it.
                SaveMedication("Metformin", "morning");
                // Three entries: two fall in the chosen month and one in the next month. Only the
                // first two should be plotted.
                AddHealth(id, new DateTime(2026, 4, 3, 8, 0, 0), "+5", "1", "70");
                AddHealth(id, plotted, "-1", "4", "90");
                AddHealth(id, new DateTime(2026, 5, 20, 8, 0, 0), "0", "0", "60");
                F<ComboBox>(graph, "yearComboBox").SelectedItem = "2026";
                F<ComboBox>(graph, "monthComboBox").SelectedItem = "April";
                // Painting into a 10 by 10 bitmap drives Paint_Event without showing the window;
                // the handler rebuilds moodNodeList as it draws.
                using (Bitmap bmp = new Bitmap(10, 10))
                using (Graphics g = Graphics.FromImage(bmp))
                {
                    AppFixture.Call(graph, "Paint_Event", null, new PaintEventArgs(g, new Rectangle(0, 0, 10, 10)));
                }
                List<Node> moods = F<List<Node>>(graph, "moodNodeList");
                // One node per entry of the month, in date order. The +5 mood sits higher on the
                // chart, with the smaller y, than the -1 mood.
                Assert.Equal(new[] { 40, 280 }, moods.Select(n => n.YLocation));
                // Drops the boxes raised by the saves, so the only box left afterwards is the one
                // from the click.
                app.TakeDialogs();
                // Shown and drawn, so the page repaints while the box is open.
                tabs.SelectedTab = (TabPage)graph;
                ((Control)graph).Refresh();
                // The click lands 2 pixels right of and below the second node's location, the -1
                // entry, so the handler should pick that node.
                AppFixture.Call(graph, "Mouse_Clicked_Event", null,
                    new MouseEventArgs(MouseButtons.Left, 1, moods[1].XLocation + 2, moods[1].YLocation + 2, 0));
            });
            // Single fails if the click raised no box or more than one.
            string shown = app.TakeDialogs().Single();
            Assert.Contains(Database.FormatDate(plotted.Ticks.ToString()), shown);
            Assert.Contains("Mood Level:  -1", shown);
            Assert.Contains("Metformin", shown);

            // Mend: the chart is drawn again when the shown page is painted over (uncovered,
            // restored), and not only after a change.
            app.Run(() =>
            {
                // With the node list emptied, a Refresh alone must rebuild it; two nodes again
                // shows the month was drawn anew.
                F<List<Node>>(graph, "moodNodeList").Clear();
                ((Control)graph).Refresh();
                Assert.Equal(2, F<List<Node>>(graph, "moodNodeList").Count);
                // Puts back the tab that was selected before the test.
                tabs.SelectedTab = before;
            });
        }

        [Fact]
        public void HealthGraphYearCanBeChangedUnderAnotherLanguage()
        {
            app.Run(() =>
            {
                // The thread's culture is saved here and put back in finally, because later tests
                // run on the same UI thread.
                System.Globalization.CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture;
                // French uses other month names and number formats, which the year and month lists
                // must cope with.
                System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("fr-FR");
                try
                {
                    // A fresh page, disposed by using, so the shared graph page keeps its own year
                    // and month.
                    using (HealthGraphTabPage page = new HealthGraphTabPage())
                    {
                        // The month list starts on the current month; SelectedIndex is zero-based
                        // and Month starts at 1, hence the minus one.
                        Assert.Equal(DateTime.Now.Month - 1, F<ComboBox>(page, "monthComboBox").SelectedIndex);
                        // Choosing another year must not throw under this culture.
                        F<ComboBox>(page, "yearComboBox").SelectedItem = "2027";
                    }
                }
                finally { System.Threading.Thread.CurrentThread.CurrentCulture = culture; }
            });
        }

        /// <summary>
        /// Fills the title and body and calls the page's save handler. The caller decides whether
        /// this makes a new entry or an edit by pressing New or Edit first.
        /// </summary>
        private static void JournalEntry(object tab, string title, string entry)
        {
            F<TextBox>(tab, "journalTitleTextBox").Text = title;
            F<TextBox>(tab, "journalEntryTextBox").Text = entry;
            Handler(tab, "SaveButtonClicked");
        }

        [Fact]
        public void JournalEntryIsCreatedEditedSearchedAndDeleted()
        {
            long id = NewSelectedPatient("Jo", "Journal");
            object tab = Tab("journalTabPage");
            ListBox list = F<ListBox>(tab, "journalListBox");
            app.Run(() =>
            {
                // New clears the page for a fresh entry, and the save that follows inserts a row.
                Handler(tab, "NewEntryButtonClicked");
                JournalEntry(tab, "Monday", "Went for a walk");
                Assert.Equal("Monday", list.GetItemText(list.Items.Cast<object>().Single()));
                // After saving, the new entry is the selected item; its id is kept to read the row
                // back after the edit.
                long journalId = ((Journal)list.SelectedItem).Id;

                // Edit followed by save updates the selected entry; GetById confirms the stored
                // body changed.
                Handler(tab, "EditButtonClicked");
                JournalEntry(tab, "Monday", "Went for a long walk");
                Assert.Equal("Went for a long walk", Journal.GetById(Conn, journalId).Entry);

                Handler(tab, "NewEntryButtonClicked");
                JournalEntry(tab, "Tuesday", "Read a book");
                Assert.Equal(2, Rows("JOURNAL", id));

                // Only the first entry contains "walk", so the search leaves a single item in the
                // list.
                F<TextBox>(tab, "searchTextBox").Text = "walk";
                Handler(tab, "SearchButtonClicked");
                Assert.Equal("Monday", list.GetItemText(list.Items.Cast<object>().Single()));
                list.SelectedIndex = 0;
                Assert.Equal("Went for a long walk", Text(tab, "journalEntryTextBox"));
            });
            app.Answer("No");
            // Answered No, so both rows stay.
            app.Run(() => { Handler(tab, "RemoveButtonClicked"); Assert.Equal(2, Rows("JOURNAL", id)); });
            app.Answer("Yes");
            app.Run(() =>
            {
                // The list is still filtered by the search, so index 0 is the first entry; after
                // removing it the filtered list is empty.
                list.SelectedIndex = 0;
                Handler(tab, "RemoveButtonClicked");
                Assert.Empty(list.Items);
                // An empty search string returns all of the patient's entries, and only the second
                // one is left.
                Assert.Equal("Tuesday", Journal.GetAllByPatientIdAndSearchString(id, "").Single().Title);
            });
            Assert.Equal(2, app.TakeDialogs().Count);
        }

        [Fact]
        public void JournalEditsStayTrackedAfterADeclinedDeleteAndAreForgottenOnPatientSwitch()
        {
            // A second patient with one entry of their own, to check against later.
            long other = NewSelectedPatient("Jon", "Other");
            object tab = Tab("journalTabPage");
            ListBox list = F<ListBox>(tab, "journalListBox");
            app.Run(() => { Handler(tab, "NewEntryButtonClicked"); JournalEntry(tab, "Theirs", "Swam"); });
            NewSelectedPatient("Jan", "Journal");
            app.Run(() =>
            {
                Handler(tab, "NewEntryButtonClicked");
                JournalEntry(tab, "Mine", "Ran");
                list.SelectedIndex = 0;
                // The patient's own entry is put into edit mode, which is left unsaved.
                Handler(tab, "EditButtonClicked");
            });
            app.Answer("No");
            app.Run(() =>
            {
                // The remove question is answered No, and the page must stay in edit mode
                // afterwards.
                Handler(tab, "RemoveButtonClicked");
                KeyPressEventArgs key = new KeyPressEventArgs('x');
                // A typed key in the body box is let through (Handled stays false) and marks the
                // page as changed through bDirty.
                AppFixture.Call(tab, "KeyPress", F<TextBox>(tab, "journalEntryTextBox"), key);
                Assert.False(key.Handled);
                Assert.True(F<bool>(tab, "bDirty"));
            });
            // Drops the remove question before the patient switch.
            app.TakeDialogs();
            // Unsaved edits of one patient raise no save prompt, and save nothing, for the next.
            app.SelectPatient(other);
            // Selecting a row for the other patient would be the point where a save prompt for the
            // pending edit could appear.
            app.Run(() => list.SelectedIndex = 0);
            Assert.Empty(app.TakeDialogs());
            // The other patient still has only their own row, so nothing was saved under them.
            app.Run(() => Assert.Equal(1, Rows("JOURNAL", other)));
        }

        /// <summary>
        /// A mealId of 0 adds a meal; any other id edits that meal. Type and time are always Lunch
        /// and "12:30 pm". The form is returned so a caller can keep or dispose a form whose save
        /// was refused.
        /// </summary>
        private static AddMealForm SaveMeal(long patientId, long mealId, string description, string calories, string protein)
        {
            AddMealForm f = new AddMealForm(patientId, mealId);
            F<ComboBox>(f, "mealTypeComboBox").SelectedItem = "Lunch";
            F<ComboBox>(f, "timeOfDayComboBox").SelectedItem = "12:30 pm";
            F<TextBox>(f, "descriptionTextBox").Text = description;
            F<TextBox>(f, "caloriesTextBox").Text = calories;
            F<TextBox>(f, "proteinTextBox").Text = protein;
            Save(f);
            return f;
        }

        [Fact]
        public void MealIsAddedEditedDeletedAndCountsInTodaysTotals()
        {
            long id = NewSelectedPatient("Meg", "Meal");
            object tab = Tab("mealTabPage");
            // Read as a field of the page type, the same list the meal page shows.
            ListBox list = F<ListBox>(typeof(MealTabPage), "mealListBox");
            app.Run(() =>
            {
                SaveMeal(id, 0, "Soup", "300", "12");
                list.SelectedIndex = 0;
                // Selecting the row fills the page's detail boxes, including the type chosen on
                // the form.
                Assert.Equal("Soup|Lunch|300", Text(tab, "descriptionTextBox") + "|" + Text(tab, "mealTypeTextBox") + "|" + Text(tab, "caloriesTextBox"));

                long mealId = ((Meal)list.SelectedItem).Id;
                // An edit form opened with the meal's id loads the stored time. It is then
                // disposed without saving.
                AddMealForm edit = new AddMealForm(id, mealId);
                Assert.Equal("12:30 pm", F<ComboBox>(edit, "timeOfDayComboBox").SelectedItem);
                // The form must fit inside the screen's client area.
                AppFixture.AssertInsideClientArea(edit);
                edit.Dispose();
                // Saving with the same id replaces the calories; the row count stays 1 and the
                // page shows the new value.
                SaveMeal(id, mealId, "Soup", "350", "12");
                Assert.Equal(1, Rows("MEAL", id));
                Assert.Equal("350", Text(tab, "caloriesTextBox"));

                // A second meal with empty protein.
                SaveMeal(id, 0, "Apple", "150", "");
                Assert.Equal(2, list.Items.Count);
                // Drops earlier boxes, so the totals box is the only one recorded.
                app.TakeDialogs();
                // Today's totals add both meals: 350 + 150 = 500 calories, and 12 plus the empty
                // protein stays 12.
                Handler(tab, "ShowTodaysTotals");
            });
            string totals = app.TakeDialogs().Single();
            Assert.Contains("CALORIES: 500", totals);
            Assert.Contains("PROTEIN: 12", totals);

            // The remove question is answered Yes.
            app.Answer("Yes");
            app.Run(() =>
            {
                list.SelectedIndex = 0;
                Handler(tab, "RemoveButtonClicked");
                // One meal is left both in the list and in the table, and the cleared details show
                // nothing for the deleted meal.
                Assert.Single(list.Items);
                Assert.Equal(1, Rows("MEAL", id));
                Assert.Equal("", Text(tab, "descriptionTextBox"));
            });
            // Only the remove question was recorded.
            Assert.Single(app.TakeDialogs());
        }

        /// <summary>
        /// Adds a goal through the form with id 0, a fixed target date and description. A null
        /// category leaves the combo box unselected. The goal is then read back by title; Single
        /// throws if the patient has two goals with that title.
        /// </summary>
        private static Goal AddGoal(long patientId, string title, string category)
        {
            AddGoalForm f = new AddGoalForm(patientId, 0);
            F<TextBox>(f, "titleTextBox").Text = title;
            F<DateTimePicker>(f, "targetDatePicker").Value = new DateTime(2026, 6, 1, 12, 0, 0);
            F<TextBox>(f, "descriptionTextBox").Text = "Run " + title;
            F<ComboBox>(f, "categoryComboBox").SelectedItem = category;
            Save(f);
            return Goal.GetByPatientId(Conn, patientId).Single(g => g.Title == title);
        }

        private static void SaveProgress(AddGoalProgressForm f, string text)
        {
            F<TextBox>(f, "progressTextBox").Text = text;
            Save(f);
        }

        [Fact]
        public void GoalIsAddedEditedAndDeletedWithItsProgress()
        {
            long id = NewSelectedPatient("Gil", "Goal");
            object tab = Tab("goalTabPage");
            ListBox list = F<ListBox>(typeof(GoalTabPage), "goalListBox");
            DateTime achieved = new DateTime(2026, 5, 30, 7, 0, 0);
            app.Run(() =>
            {
                // The default categories are stored first, so "Health" is there for the combo box.
                GoalCategory.PopulateDefaultGoalCategories(Conn, id);
                Goal goal = AddGoal(id, "5k", "Health");
                Assert.Equal("5k", list.GetItemText(list.Items.Cast<object>().Single()));
                list.SelectedIndex = 0;
                // A new goal is shown as not achieved.
                Assert.Equal("Health|NO", Text(tab, "categoryTextBox") + "|" + Text(tab, "achievedTextBox"));

                AddGoalForm edit = new AddGoalForm(id, goal.Id);
                Assert.Equal("Health", F<ComboBox>(edit, "categoryComboBox").SelectedItem);
                // Marking the goal achieved with a date; saving updates the same row.
                F<ComboBox>(edit, "achievedComboBox").SelectedItem = "YES";
                F<DateTimePicker>(edit, "dateAchievedDatePicker").Value = achieved;
                Save(edit);
                Assert.Equal(1, Rows("GOAL", id));
                Assert.Equal("YES", Text(tab, "achievedTextBox"));
                // The achieved date is shown through the same FormatDate used for stored ticks.
                Assert.Equal(Database.FormatDate(achieved.Ticks.ToString()), Text(tab, "dateAchievedTextBox"));

                // Goal id plus 0 as the note id adds a new progress note to this goal.
                SaveProgress(new AddGoalProgressForm(id, goal.Id, 0), "first run");
                Assert.Equal(1, Rows("GOAL_PROGRESS", id));
            });
            app.Answer("Yes");
            app.Run(() =>
            {
                Handler(tab, "RemoveGoalButtonClicked");
                // Removing the goal also removes its progress rows; the sum is 0 only if list,
                // goals and notes are all empty.
                Assert.Equal(0, list.Items.Count + Rows("GOAL", id) + Rows("GOAL_PROGRESS", id));
                // The details of the deleted goal are cleared from the page.
                Assert.Equal("", Text(tab, "titleTextBox"));
            });
            Assert.Single(app.TakeDialogs());
        }

        [Fact]
        public void GoalProgressIsAddedEditedAndDeletedAfterYes()
        {
            long id = NewSelectedPatient("Pam", "Progress");
            object tab = Tab("goalTabPage");
            // The progress grid is read as a field of the page type.
            DataGridView grid = F<DataGridView>(typeof(GoalTabPage), "dataGridView");
            app.Run(() =>
            {
                // A goal with no category chosen.
                long goalId = AddGoal(id, "Read", null).Id;
                (F<ListBox>(typeof(GoalTabPage), "goalListBox")).SelectedIndex = 0;
                SaveProgress(new AddGoalProgressForm(id, goalId, 0), "chapter one");
                // Cell 1 holds the note's text, which ends with what was typed; Single checks
                // there is exactly one row.
                Assert.EndsWith("chapter one", (string)grid.Rows.Cast<DataGridViewRow>().Single().Cells[1].Value);

                // The tab opens a stored note with goal id 0 and the note's id.
                GoalProgress note = (GoalProgress)grid.Rows[0].Cells[0].Value;
                AddGoalProgressForm edit = new AddGoalProgressForm(id, 0, note.Id);
                AppFixture.AssertInsideClientArea(edit);
                Assert.Equal("chapter one", F<TextBox>(edit, "progressTextBox").Text);
                SaveProgress(edit, "chapter two");
                Assert.EndsWith("chapter two", (string)grid.Rows.Cast<DataGridViewRow>().Single().Cells[1].Value);
                // Although the form was opened with goal id 0, the saved note keeps its original
                // goal.
                Assert.Equal(goalId, GoalProgress.GetById(Conn, note.Id).GoalId);
                // Selects the row for the remove handler.
                grid.Rows[0].Selected = true;
            });
            app.Answer("No");
            // Answered No, so the note stays.
            app.Run(() => { Handler(tab, "RemoveGoalProgressButtonClicked"); Assert.Equal(1, Rows("GOAL_PROGRESS", id)); });
            app.Answer("Yes");
            app.Run(() =>
            {
                Handler(tab, "RemoveGoalProgressButtonClicked");
                Assert.Equal(0, grid.Rows.Count + Rows("GOAL_PROGRESS", id));
            });
            // One box for each remove question.
            Assert.Equal(2, app.TakeDialogs().Count);
        }

        [Fact]
        public void ManagedGoalCategoriesReachTheOpenGoalForm()
        {
            long id = NewSelectedPatient("Cat", "Egory");
            AddGoalForm goalForm = null;
            GoalManageCategoriesForm manage = null;
            app.Run(() =>
            {
                GoalCategory.PopulateDefaultGoalCategories(Conn, id);
                goalForm = new AddGoalForm(id, 0);
                // A new goal form starts on "NO CATEGORY".
                Assert.Equal("NO CATEGORY", F<ComboBox>(goalForm, "categoryComboBox").SelectedItem);
                manage = new GoalManageCategoriesForm(id);
                AppFixture.AssertInsideClientArea(manage);
                ListBox list = F<ListBox>(manage, "categoryListBox");
                // The manage list leaves out "NO CATEGORY".
                Assert.DoesNotContain("NO CATEGORY", list.Items.Cast<GoalCategory>().Select(c => c.Name));
                F<TextBox>(manage, "categoryTextBox").Text = "Hobbies";
                Handler(manage, "AddButtonClicked");
                // A default category is selected for the removal answered below.
                list.SelectedItem = list.Items.Cast<GoalCategory>().First(c => c.Name == "Career");
            });
            app.Answer("Yes");
            app.Run(() =>
            {
                // The Yes answer removes the selected category, and Done closes the manage form.
                Handler(manage, "RemoveButtonClicked");
                Handler(manage, "DoneButtonClicked");
                List<string> names = GoalCategory.GetCategoriesByPatientId(Conn, id).Select(c => c.Name).ToList();
                Assert.Contains("Hobbies", names);
                Assert.DoesNotContain("Career", names);
                ComboBox box = F<ComboBox>(goalForm, "categoryComboBox");
                // The still-open goal form now offers exactly the stored names, in the same order.
                Assert.Equal(names, box.Items.Cast<string>());
                box.SelectedItem = "Hobbies";
                F<TextBox>(goalForm, "titleTextBox").Text = "Paint";
                Save(goalForm);
                // A goal saved with the new category stores it.
                Assert.Equal("Hobbies", Goal.GetByPatientId(Conn, id).Single().Category);
            });
            // Only the removal question was recorded.
            Assert.Single(app.TakeDialogs());
        }

        [Fact]
        public void FormsRefuseMissingOrNonNumericInput()
        {
            long id = NewSelectedPatient("Ref", "Used");
            List<Form> open = new List<Form>();
            app.Run(() =>
            {
                // "lots" is not a number, so the meal save is refused.
                open.Add(SaveMeal(id, 0, "Stew", "lots", ""));
                open.Add(new AddGoalForm(id, 0));
                // Saving a goal with no title is refused.
                Save(open[1]);
                // The new patient has no goal selected, so adding progress is refused.
                Handler(Tab("goalTabPage"), "AddProgressButtonClicked");
                // The goal is made through AddGoal so the progress form has a real goal; its empty
                // note is refused.
                open.Add(new AddGoalProgressForm(id, AddGoal(id, "Swim", null).Id, 0));
                Save(open[2]);
                open.Add(new GoalManageCategoriesForm(id));
                // An empty category name is refused.
                Handler(open[3], "AddButtonClicked");
                // The only row stored is the goal made for the progress form.
                Assert.Equal(1, Rows("GOAL", id));
                Assert.Equal(0, Rows("MEAL", id) + Rows("GOAL_PROGRESS", id) + Rows("GOAL_CATEGORY", id));
                // Refused forms stay open; they are disposed here so they don't pile up.
                Assert.DoesNotContain(open, f => f.IsDisposed);
                open.ForEach(f => f.Dispose());
            });
            // The messages are listed in the order of the steps above.
            string[] expected = { "Calories must be Numeric", "Title is required", "You must first select a Goal",
                                  "Progress must be populated", "A Category Name is required" };
            List<string> dialogs = app.TakeDialogs();
            Assert.Equal(expected.Length, dialogs.Count);
            // Messages and boxes are paired by position, so a box in the wrong order also fails.
            Assert.All(expected.Zip(dialogs, (e, d) => d.Contains(e)), Assert.True);
        }
    }
}
