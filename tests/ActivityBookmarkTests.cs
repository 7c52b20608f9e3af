/*
 * Drives the activity and bookmark tabs and their add and category dialogs the way a user would,
 * then checks list items, detail fields and database rows. Controls are reached by field name
 * through AppFixture.Field, buttons are pressed by their text, and each UI step runs inside
 * app.Run. A confirmation is answered by calling app.Answer before the step that asks, and
 * app.TakeDialogs afterwards returns the dialogs that were shown so each test can count them.
 * Every test makes its own patient, so rows left by other tests never change the counts.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace ObmeLio.Tests
{
    /// <summary>
    /// Shares the App collection's fixture with the other test classes; xUnit runs the tests of one
    /// collection one after another, so they never use the UI and the database at the same time.
    /// </summary>
    [Collection("App")]
    public class ActivityBookmarkTests
    {
        private readonly AppFixture app;

        public ActivityBookmarkTests(AppFixture app)
        {
            this.app = app;
        }

        private static object ActivityTab => AppFixture.Field(typeof(global::ObmeLio.ObmeLio), "activityTabPage");
        private static object BookmarkTab => AppFixture.Field(typeof(global::ObmeLio.ObmeLio), "bookmarkTabPage");
        private static ListBox ActivityList => (ListBox)AppFixture.Field(typeof(ActivityTabPage), "activityListBox");
        private static ListBox BookmarkList => (ListBox)AppFixture.Field(typeof(BookmarkTabPage), "bookmarkListBox");
        /// <summary>
        /// Text and Set work on any control field of a tab or form, looked up by name.
        /// </summary>
        private static string Text(object owner, string name) => ((Control)AppFixture.Field(owner, name)).Text;
        private static void Set(object owner, string name, string text) => ((Control)AppFixture.Field(owner, name)).Text = text;
        /// <summary>
        /// Searches every nested control of the form for the first button with exactly this text;
        /// First throws when nothing matches, which fails the test.
        /// </summary>
        private static void Press(Control form, string text) => AppFixture.Click(AppFixture.AllControls(form).OfType<Button>().First(b => b.Text == text));

        /// <summary>
        /// Counts only the given patient's rows, so rows belonging to other tests' patients don't
        /// affect the result.
        /// </summary>
        private static long Rows(string table, long patientId)
        {
            return (long)new System.Data.SQLite.SQLiteCommand("SELECT COUNT(*) FROM " + table + " WHERE PATIENT_ID = " + patientId, global::ObmeLio.ObmeLio.conn).ExecuteScalar();
        }

        private static void SaveActivity(AddActivityForm f, DateTime date, string title, string description, string notes)
        {
            AppFixture.Field<DateTimePicker>(f, "datePicker").Value = date;
            Set(f, "titleTextBox", title);
            Set(f, "descriptionTextBox", description);
            Set(f, "notesTextBox", notes);
            Press(f, "Save");
        }

        private static void SaveBookmark(AddBookmarkForm f, string title, string address)
        {
            Set(f, "titleTextBox", title);
            Set(f, "webAddressTextBox", address);
            Set(f, "descriptionTextBox", "about " + title);
            Press(f, "Save");
        }

        /// <summary>Opens the category manager through the dialog's Manage... button.</summary>
        private static T Manage<T>(Form dialog) where T : Form
        {
            // Pressing Manage... opens the manager, and the last open form of type T is taken as
            // the newest one.
            Press(dialog, "Manage...");
            return Application.OpenForms.OfType<T>().Last();
        }

        private static void AddCategory(Form manager, string name)
        {
            Set(manager, "categoryTextBox", name);
            Press(manager, "Add");
        }

        private static void RemoveCategory(Form manager, string listField, string name)
        {
            ListBox list = (ListBox)AppFixture.Field(manager, listField);
            // FindStringExact gives -1 for a missing name, which leaves nothing selected.
            list.SelectedIndex = list.FindStringExact(name);
            Press(manager, "Remove");
        }

        [Fact]
        public void ActivityAddEditDeleteShowInListAndDetails()
        {
            long id = app.NewPatient("Ada", "Active");
            app.SelectPatient(id);
            // A fixed time, minutes included, lets the edit form's date picker be compared with
            // the exact value that was stored.
            DateTime when = new DateTime(2026, 5, 6, 7, 30, 0);
            app.Run(() =>
            {
                SaveActivity(new AddActivityForm(id, 0), when, "Hike", "hill walk", "sunny");
                Assert.Single(ActivityList.Items);
                Assert.Equal("Hike", ActivityList.GetItemText(ActivityList.Items[0]));
                ActivityList.SelectedIndex = 0;
                // The date is stored as ticks text, so the expected detail text is built by
                // formatting when.Ticks the same way the tab does.
                Assert.Equal(global::ObmeLio.Database.FormatDate(when.Ticks.ToString()), Text(ActivityTab, "activityDateTextBox"));
                Assert.Equal("hill walk", Text(ActivityTab, "descriptionTextBox"));

                long activityId = ((Activity)ActivityList.SelectedItem).Id;
                AddActivityForm edit = new AddActivityForm(id, activityId);
                Assert.Equal("Hike", Text(edit, "titleTextBox"));
                Assert.Equal(when, AppFixture.Field<DateTimePicker>(edit, "datePicker").Value);
                Assert.Equal("sunny", Text(edit, "notesTextBox"));
                // Saving from a form opened with an existing id updates that row instead of adding
                // one, which the count of 1 below checks.
                SaveActivity(edit, when.AddDays(1), "Long hike", "ridge walk", "windy");
                Assert.Equal(1, Rows("ACTIVITY", id));
                Assert.Equal("Long hike", ActivityList.GetItemText(ActivityList.Items[0]));
                Assert.Equal("ridge walk", Text(ActivityTab, "descriptionTextBox"));
                Assert.Equal("windy", Text(ActivityTab, "notesTextBox"));
            });
            // Set before the next step, whose removal asks for confirmation; that question is the
            // single dialog checked at the end.
            app.Answer("Yes");
            app.Run(() =>
            {
                // The handler is called directly with a null sender and removes the entry selected
                // in the first step.
                AppFixture.Call(ActivityTab, "RemoveButtonClicked", null, EventArgs.Empty);
                Assert.Empty(ActivityList.Items);
                Assert.Equal(0, Rows("ACTIVITY", id));
            });
            Assert.Single(app.TakeDialogs());
        }

        [Fact]
        public void ActivityCategoryAddedIsOfferedAndStoredAsTypeUntilRemoved()
        {
            long id = app.NewPatient("Cat", "Egory");
            app.SelectPatient(id);
            app.Run(() =>
            {
                // Fills the patient's default categories; Work is among them, as checked after
                // Chess is removed.
                ActivityCategory.PopulateDefaultActivityCategories(global::ObmeLio.ObmeLio.conn, id);
                AddActivityForm f = new AddActivityForm(id, 0);
                ComboBox types = AppFixture.Field<ComboBox>(f, "typeComboBox");
                Assert.Equal("NO CATEGORY", types.SelectedItem);
                Form manager = Manage<ActivityManageCategoriesForm>(f);
                AppFixture.AssertInsideClientArea(manager);
                AddCategory(manager, "Chess");
                Press(manager, "Done");
                Assert.Contains("Chess", types.Items.Cast<string>());
                // Adding a category offers it in the type list without changing the current
                // choice.
                Assert.Equal("NO CATEGORY", types.SelectedItem);
                types.SelectedItem = "Chess";
                SaveActivity(f, DateTime.Now, "Club night", "", "");
                Assert.Equal("Chess", ((Activity)ActivityList.Items[0]).Type);

                AddActivityForm edit = new AddActivityForm(id, ((Activity)ActivityList.Items[0]).Id);
                Assert.Equal("Chess", AppFixture.Field<ComboBox>(edit, "typeComboBox").SelectedItem);
                manager = Manage<ActivityManageCategoriesForm>(edit);
                // Removing a category asks first; this answer covers that question, which is the
                // one dialog counted at the end.
                app.Answer("Yes");
                RemoveCategory(manager, "categoryListBox", "Chess");
                Press(manager, "Done");
                Assert.DoesNotContain("Chess", AppFixture.Field<ComboBox>(edit, "typeComboBox").Items.Cast<string>());
                Assert.Contains("Work", AppFixture.Field<ComboBox>(edit, "typeComboBox").Items.Cast<string>());
                // This edit form is never saved, so the test disposes of it itself.
                edit.Dispose();
            });
            Assert.Single(app.TakeDialogs());
        }

        [Fact]
        public void DialogsRefuseAnEmptyTitle()
        {
            long id = app.NewPatient("No", "Title");
            app.SelectPatient(id);
            app.Run(() =>
            {
                AddActivityForm a = new AddActivityForm(id, 0);
                // Both dialogs must refuse an empty title. Neither table gets a row, the activity
                // form stays open, and each refusal shows a message containing "Title is
                // required".
                SaveActivity(a, DateTime.Now, "", "x", "y");
                AddBookmarkForm b = new AddBookmarkForm(id, 0);
                SaveBookmark(b, "", "https://example.org/");
                Assert.Equal(0, Rows("ACTIVITY", id));
                Assert.Equal(0, Rows("BOOKMARK", id));
                Assert.False(a.IsDisposed);
                a.Dispose();
                b.Dispose();
            });
            Assert.Equal(2, app.TakeDialogs().Count(d => d.Contains("Title is required")));
        }

        [Fact]
        public void BookmarkAddEditSearchOpenDelete()
        {
            long id = app.NewPatient("Bea", "Bookmark");
            app.SelectPatient(id);
            app.Run(() =>
            {
                SaveBookmark(new AddBookmarkForm(id, 0), "News site", "https://news.example.org/");
                SaveBookmark(new AddBookmarkForm(id, 0), "Recipes", "https://food.example.org/");
                Assert.Equal(2, BookmarkList.Items.Count);
                Bookmark news = (Bookmark)BookmarkList.Items[0];
                // The date set when the bookmark was first saved; the edit below must leave it
                // unchanged.
                string stored = news.Date;
                Assert.False(string.IsNullOrEmpty(stored));

                AddBookmarkForm edit = new AddBookmarkForm(id, news.Id);
                Assert.Equal("https://news.example.org/", Text(edit, "webAddressTextBox"));
                SaveBookmark(edit, "News daily", "https://daily.example.org/");
                Assert.Equal(2, Rows("BOOKMARK", id));
                Bookmark changed = Bookmark.GetById(global::ObmeLio.ObmeLio.conn, news.Id);
                Assert.Equal("News daily", changed.Title);
                Assert.Equal(stored, changed.Date);

                // Search by title, then open the link of the one found.
                Set(BookmarkTab, "searchTextBox", "daily");
                AppFixture.Call(BookmarkTab, "SearchButtonClicked", null, EventArgs.Empty);
                // The search matches "daily" only in the edited title; an empty search afterwards
                // brings both bookmarks back.
                Assert.Equal(new[] { "News daily" }, BookmarkList.Items.Cast<Bookmark>().Select(b => b.Title));
                BookmarkList.SelectedIndex = 0;
                Assert.Equal("https://daily.example.org/", Text(BookmarkTab, "webAddressTextBox"));
                Set(BookmarkTab, "searchTextBox", "");
                AppFixture.Call(BookmarkTab, "SearchButtonClicked", null, EventArgs.Empty);
                Assert.Equal(2, BookmarkList.Items.Count);
                // This selection carries over into the next Run, where the removal acts on it and
                // leaves only Recipes.
                BookmarkList.SelectedIndex = 0;
            });
            app.Answer("Yes");
            app.Run(() =>
            {
                AppFixture.Call(BookmarkTab, "RemoveButtonClicked", null, EventArgs.Empty);
                Assert.Equal(new[] { "Recipes" }, BookmarkList.Items.Cast<Bookmark>().Select(b => b.Title));
                Assert.Equal(1, Rows("BOOKMARK", id));
            });
            Assert.Single(app.TakeDialogs());
        }

        [Fact]
        public void BookmarkCategoryAddedIsOfferedAndStoredUntilRemoved()
        {
            long id = app.NewPatient("Kit", "Category");
            app.SelectPatient(id);
            app.Run(() =>
            {
                AddBookmarkForm f = new AddBookmarkForm(id, 0);
                ComboBox categories = AppFixture.Field<ComboBox>(f, "categoryComboBox");
                Form manager = Manage<BookmarkManageCategoriesForm>(f);
                AppFixture.AssertInsideClientArea(manager);
                AddCategory(manager, "Travel");
                Press(manager, "Done");
                // A new patient has no bookmark categories, so after adding Travel the list holds
                // exactly that one.
                Assert.Equal(new[] { "Travel" }, categories.Items.Cast<string>());
                categories.SelectedItem = "Travel";
                SaveBookmark(f, "Trains", "https://rail.example.org/");
                BookmarkList.SelectedIndex = 0;
                // The tab's detail field shows the stored category of the selected bookmark.
                Assert.Equal("Travel", Text(BookmarkTab, "categoryTextBox"));

                AddBookmarkForm edit = new AddBookmarkForm(id, ((Bookmark)BookmarkList.Items[0]).Id);
                Assert.Equal("Travel", AppFixture.Field<ComboBox>(edit, "categoryComboBox").SelectedItem);
                manager = Manage<BookmarkManageCategoriesForm>(edit);
                app.Answer("Yes");
                RemoveCategory(manager, "categoryListBox", "Travel");
                Press(manager, "Done");
                // After Travel is removed, the edit form's category list is empty again.
                Assert.Empty(AppFixture.Field<ComboBox>(edit, "categoryComboBox").Items);
                edit.Dispose();
            });
            Assert.Single(app.TakeDialogs());
        }
    }
}
