/*
 * Drives the shopping tab through its real forms and handlers to check trips (stores), their
 * items, the running total, the HTML export and the spend-by-date-range report. Each test makes a
 * fresh patient and builds a trip with PatientWithTrip. It then acts inside app.Run and reads
 * controls back by private field name through AppFixture. Confirmations are answered in advance
 * with app.Answer, and app.TakeDialogs is read at the end to count or match every dialog raised.
 * SQL counts on the application's own connection confirm that what the screen shows matches the
 * stored rows.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace ObmeLio.Tests
{
    /// <summary>
    /// Shares one AppFixture with the other classes in the "App" collection, so xUnit runs them one
    /// after another rather than in parallel against the same application and database.
    /// </summary>
    [Collection("App")]
    public class ShoppingTests
    {
        private readonly AppFixture app;

        public ShoppingTests(AppFixture app)
        {
            this.app = app;
        }

        /// <summary>
        /// The tab page is read as a static field of the main window class, and the list, grid and
        /// total box as static fields of ShoppingListTabPage. Detail instead reads an instance
        /// field of that tab object.
        /// </summary>
        private static object Tab => AppFixture.Field(typeof(global::ObmeLio.ObmeLio), "shoppingListTabPage");
        private static ListBox Stores => (ListBox)AppFixture.Field(typeof(ShoppingListTabPage), "shoppingStoreListBox");
        private static DataGridView Grid => (DataGridView)AppFixture.Field(typeof(ShoppingListTabPage), "dataGridView");
        private static string Total => ((TextBox)AppFixture.Field(typeof(ShoppingListTabPage), "totalTextBox")).Text;
        private static string Detail(string name) => ((TextBox)AppFixture.Field(Tab, name)).Text;
        private static void TabCall(string handler) => AppFixture.Call(Tab, handler, null, EventArgs.Empty);
        /// <summary>
        /// Clicks the first button captioned Save, so a form without one makes First throw.
        /// </summary>
        private static void ClickSave(Form f) => AppFixture.Click(AppFixture.AllControls(f).OfType<Button>().First(b => b.Text == "Save"));

        /// <summary>
        /// Counts the rows of a table that match a literal WHERE clause on the application's
        /// connection. SQLite returns COUNT(*) as a 64-bit integer, hence the cast to long.
        /// </summary>
        private static long Count(string table, string where)
        {
            return (long)new System.Data.SQLite.SQLiteCommand("SELECT COUNT(*) FROM " + table + " WHERE " + where, global::ObmeLio.ObmeLio.conn).ExecuteScalar();
        }

        /// <summary>
        /// Serves both new forms (store id 0) and edit forms opened on an existing store,
        /// overwriting whatever values the form loaded.
        /// </summary>
        private static void SaveStore(AddShoppingStoreForm f, string store, string title, DateTime date)
        {
            AppFixture.Field<TextBox>(f, "storeTextBox").Text = store;
            AppFixture.Field<TextBox>(f, "titleTextBox").Text = title;
            AppFixture.Field<DateTimePicker>(f, "datePicker").Value = date;
            ClickSave(f);
        }

        /// <summary>
        /// Description and notes are derived from the item name, so item "Apples" gets "Apples
        /// desc", which the export test then looks for in the written file.
        /// </summary>
        private static void SaveItem(AddShoppingItemForm f, string item, string qty, string cost, DateTime date)
        {
            AppFixture.Field<DateTimePicker>(f, "datePicker").Value = date;
            AppFixture.Field<TextBox>(f, "itemTextBox").Text = item;
            AppFixture.Field<TextBox>(f, "quantityTextBox").Text = qty;
            AppFixture.Field<TextBox>(f, "costTextBox").Text = cost;
            AppFixture.Field<TextBox>(f, "descriptionTextBox").Text = item + " desc";
            AppFixture.Field<TextBox>(f, "notesTextBox").Text = item + " notes";
            ClickSave(f);
        }

        /// <summary>
        /// A fixed timestamp with a time of day well past midnight, so the range test can place
        /// picker times before and after the items' own time.
        /// </summary>
        private static readonly DateTime Day = new DateTime(2026, 5, 6, 15, 30, 0);

        /// <summary>A new patient, selected, with one trip holding the given items; the trip stays selected.</summary>
        private long PatientWithTrip(string last, params string[] itemsAndCosts)
        {
            long id = app.NewPatient("Sue", last);
            app.SelectPatient(id);
            app.Run(() =>
            {
                SaveStore(new AddShoppingStoreForm(id, 0), "Market", "Weekly", Day);
                // Index 0 works because the new patient has exactly this one store. Selecting it
                // fills the tab's details and grid, and it stays selected for the caller.
                Stores.SelectedIndex = 0;
                long storeId = ((ShoppingStore)Stores.SelectedItem).Id;
                // Arguments come in name/cost pairs, each saved with quantity 1; ("Milk", "2.50",
                // "Bread", "3") gives two items. An odd count makes itemsAndCosts[i + 1] run past
                // the end.
                for (int i = 0; i < itemsAndCosts.Length; i += 2)
                {
                    SaveItem(new AddShoppingItemForm(id, storeId, 0), itemsAndCosts[i], "1", itemsAndCosts[i + 1], Day);
                }
            });
            return id;
        }

        [Fact]
        public void TripAddEditDeleteShowsItsItemsAndTotal()
        {
            long id = PatientWithTrip("Trip", "Milk", "2.50", "Bread", "3");
            app.Run(() =>
            {
                Assert.Equal(1, Stores.Items.Count);
                Assert.Equal("Market", Detail("storeTextBox"));
                Assert.Equal("Weekly", Detail("titleTextBox"));
                // The detail box shows the stored tick count run through Database.FormatDate, so
                // the expected text is built the same way.
                Assert.Equal(Database.FormatDate(Day.Ticks.ToString()), Detail("dateTextBox"));
                // Cell 2 holds the item name. Sorting descending makes the check independent of
                // grid order, since "Milk" sorts after "Bread".
                Assert.Equal(new[] { "Milk", "Bread" }, Grid.Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells[2].Value).OrderByDescending(s => s));
                // The total sums the costs: 2.50 + 3 shows as 5.5, with no trailing zero.
                Assert.Equal("5.5", Total);

                long storeId = ((ShoppingStore)Stores.SelectedItem).Id;
                AddShoppingStoreForm edit = new AddShoppingStoreForm(id, storeId);
                Assert.Equal("Market", AppFixture.Field<TextBox>(edit, "storeTextBox").Text);
                // The edit form must reload the full date and time, not only the day.
                Assert.Equal(Day, AppFixture.Field<DateTimePicker>(edit, "datePicker").Value);
                SaveStore(edit, "Bakery", "Sunday", Day.AddDays(1));
                // Saving an edit replaces the store rather than adding one: one list entry and one
                // row remain, and the items stay attached, as the two grid rows show.
                Assert.Equal(1, Stores.Items.Count);
                Assert.Equal(1, Count("SHOPPING_STORE", "PATIENT_ID = " + id));
                Stores.SelectedIndex = 0;
                Assert.Equal("Bakery", Detail("storeTextBox"));
                Assert.Equal("Sunday", Detail("titleTextBox"));
                Assert.Equal(2, Grid.Rows.Count);
            });

            // Answering No keeps the trip, but the question still counts, which is why two dialogs
            // are expected at the end.
            app.Answer("No");
            app.Run(() => TabCall("RemoveShoppingStoreButtonClicked"));
            app.Run(() => Assert.Equal(1, Stores.Items.Count));
            app.Answer("Yes");
            app.Run(() =>
            {
                // Removing the trip also removes its items and clears the details, grid and total
                // to empty text.
                TabCall("RemoveShoppingStoreButtonClicked");
                Assert.Equal(0, Stores.Items.Count);
                Assert.Equal(0, Count("SHOPPING_STORE", "PATIENT_ID = " + id));
                Assert.Equal(0, Count("SHOPPING_ITEM", "PATIENT_ID = " + id));
                Assert.Equal(0, Grid.Rows.Count);
                Assert.Equal("", Detail("storeTextBox"));
                Assert.Equal("", Total);
            });
            Assert.Equal(2, app.TakeDialogs().Count);
        }

        [Fact]
        public void AnotherPatientSeesNoneOfTheTrip()
        {
            PatientWithTrip("Owner", "Salt", "1");
            // The trip belongs to the first patient; selecting the second must empty every part of
            // the tab, not only the store list.
            app.SelectPatient(app.NewPatient("Nat", "Nobody"));
            app.Run(() =>
            {
                Assert.Equal(0, Stores.Items.Count);
                Assert.Equal(0, Grid.Rows.Count);
                Assert.Equal("", Detail("storeTextBox"));
                Assert.Equal("", Total);
            });
            Assert.Empty(app.TakeDialogs());
        }

        [Fact]
        public void ItemAddEditDeleteThroughTheGrid()
        {
            long id = PatientWithTrip("Items", "Eggs", "4");
            app.Run(() =>
            {
                Assert.Equal(1, Grid.Rows.Count);
                // The edit and delete handlers act on the selected grid row, so a row is selected
                // before each call.
                Grid.Rows[0].Selected = true;
                TabCall("DataGridViewEditButtonClicked");
                // Single fails if the handler opened no item form or if a stray one is still open.
                AddShoppingItemForm edit = Application.OpenForms.OfType<AddShoppingItemForm>().Single();
                Assert.Equal("Eggs", AppFixture.Field<TextBox>(edit, "itemTextBox").Text);
                Assert.Equal("4", AppFixture.Field<TextBox>(edit, "costTextBox").Text);
                SaveItem(edit, "Duck eggs", "6", "7.25", Day);
                Assert.Equal(1, Grid.Rows.Count);
                Assert.Equal("Duck eggs", Grid.Rows[0].Cells[2].Value);
                // Cell 4 is the quantity. The total reads 7.25 although the quantity is 6, so
                // costs are summed without multiplying by quantity.
                Assert.Equal("6", Grid.Rows[0].Cells[4].Value);
                Assert.Equal("7.25", Total);
                // The edit must keep the item under the same trip and patient.
                Assert.Equal(1, Count("SHOPPING_ITEM", "PATIENT_ID = " + id + " AND ITEM = 'Duck eggs' AND SHOPPING_ID = " + ((ShoppingStore)Stores.SelectedItem).Id));
                // Reselects the row so the No-answered delete below has a row to act on.
                Grid.Rows[0].Selected = true;
            });

            app.Answer("No");
            app.Run(() => TabCall("DataGridViewDeleteRowButtonClicked"));
            app.Run(() => Assert.Equal(1, Grid.Rows.Count));
            app.Answer("Yes");
            app.Run(() =>
            {
                Grid.Rows[0].Selected = true;
                TabCall("DataGridViewDeleteRowButtonClicked");
                Assert.Equal(0, Grid.Rows.Count);
                Assert.Equal(0, Count("SHOPPING_ITEM", "PATIENT_ID = " + id));
                // With a trip still chosen but empty, the total reads "0", unlike the empty text
                // shown once no trip exists.
                Assert.Equal("0", Total);
            });
            Assert.Equal(2, app.TakeDialogs().Count);
        }

        [Fact]
        public void CostThatIsNotANumberIsRefused()
        {
            // The trip has no items and exists only to give the item form a store id.
            long id = PatientWithTrip("Refused");
            app.Run(() =>
            {
                AddShoppingItemForm f = new AddShoppingItemForm(id, ((ShoppingStore)Stores.SelectedItem).Id, 0);
                SaveItem(f, "Tea", "1", "cheap", Day);
                // A refused cost keeps the form open for correction and writes no row, so the test
                // disposes the form itself.
                Assert.False(f.IsDisposed);
                Assert.Equal(0, Count("SHOPPING_ITEM", "PATIENT_ID = " + id));
                f.Dispose();
            });
            Assert.Contains("Cost must be a number", Assert.Single(app.TakeDialogs()));
        }

        [Fact]
        public void ExportWritesTheChecklistToTheDesktop()
        {
            // Clears export folders left by earlier runs so Single below finds exactly this run's
            // folder.
            string desktop = Path.Combine(app.DataDir, "Desktop");
            foreach (string dir in Directory.GetDirectories(desktop, "Shopping_List_*"))
            {
                Directory.Delete(dir, true);
            }
            PatientWithTrip("Export", "Apples", "1", "Pears", "2", "Crème brûlée", "3");
            app.Answer("Yes");
            app.Run(() => TabCall("ExportButtonClicked"));
            string html = File.ReadAllText(Path.Combine(Directory.GetDirectories(desktop, "Shopping_List_*").Single(), "shopping_list.html"));
            // Each item becomes one table row of name, quantity and description cells.
            Assert.Contains("<td>Apples</td><td>1</td><td>Apples desc</td>", html);
            Assert.Contains("<td>Pears</td>", html);
            // Non-ASCII text must come through the file unchanged.
            Assert.Contains("<td>Crème brûlée</td>", html);
            // Besides the question, only a failure to open the file (no desktop handler here) may show.
            Assert.All(app.TakeDialogs().Skip(1), d => Assert.Contains("Process.Start", d));

            // A trip with no items writes nothing and says so.
            PatientWithTrip("Empty");
            app.Answer("Yes");
            app.Run(() => TabCall("ExportButtonClicked"));
            // Still one folder: the empty export created none, and its last dialog says why.
            Assert.Single(Directory.GetDirectories(desktop, "Shopping_List_*"));
            Assert.Contains("The Shopping List is empty", app.TakeDialogs().Last());
        }

        [Fact]
        public void SpentByDateRangeTotalsTheItemsOfThoseDays()
        {
            // A second patient, created but never selected, whose item on the same day must be
            // excluded.
            long other = app.NewPatient("Oscar", "Other");
            long id = PatientWithTrip("Range", "Rice", "10", "Oil", "2.5");
            app.Run(() =>
            {
                long storeId = ((ShoppingStore)Stores.SelectedItem).Id;
                SaveItem(new AddShoppingItemForm(id, storeId, 0), "Next day", "1", "100", Day.AddDays(1));
                SaveItem(new AddShoppingItemForm(id, storeId, 0), "Before", "1", "1000", Day.AddDays(-1));
                SaveItem(new AddShoppingItemForm(id, storeId, 0), "After", "1", "1000", Day.AddDays(2));
                // Another patient's spending on the same day stays out.
                SaveItem(new AddShoppingItemForm(other, storeId, 0), "Foreign", "1", "5000", Day);

                ShoppingListTotalSpentByDateRangeForm f = new ShoppingListTotalSpentByDateRangeForm(id);
                // Picker times later than the items' own on the first day and earlier on the last.
                AppFixture.Field<DateTimePicker>(f, "fromDatePicker").Value = Day.Date.AddHours(20);
                AppFixture.Field<DateTimePicker>(f, "toDatePicker").Value = Day.Date.AddDays(1).AddHours(8);
                AppFixture.Click(AppFixture.AllControls(f).OfType<Button>().First(b => b.Text == "Calculate"));
                // Only this patient's items on the chosen days count: 10 + 2.5 on the first day
                // plus 100 on the next give 112.5. The pickers sit at 20:00 (after the 15:30
                // items) and 08:00 (before them), so whole days are compared, and the 1000 items a
                // day either side stay out.
                Assert.Equal("112.5", AppFixture.Field<TextBox>(f, "totalTextBox").Text);
                f.Dispose();
            });
            Assert.Empty(app.TakeDialogs());
        }
    }
}
