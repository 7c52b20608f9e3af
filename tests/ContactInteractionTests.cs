/*
 * Tests the contact and interaction tabs by filling the add and edit forms through private fields,
 * saving them, and checking both the tab grids and the stored rows. Contacts are listed by last
 * name, and an interaction links to any number of contacts through InteractionContact rows. Each
 * test first works with the tab page's static grid, then switches to the tab, moves to another
 * patient and back, and checks that the reload lists the rows and shows the first one. Removal is
 * answered No and then Yes. The count of question boxes, with no ErrorForm among them, is asserted
 * at the end and is shared with the calendar tests.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace ObmeLio.Tests
{
    /// <summary>
    /// Shares the AppFixture with the other classes in the App collection, so these tests never run
    /// alongside them.
    /// </summary>
    [Collection("App")]
    public class ContactInteractionTests
    {
        private readonly AppFixture app;

        public ContactInteractionTests(AppFixture app)
        {
            this.app = app;
        }

        /// <summary>
        /// Reads a private field by name, from an instance or, given a Type, from a static field.
        /// </summary>
        private static T F<T>(object target, string name) => AppFixture.Field<T>(target, name);

        /// <summary>
        /// Clicks the form's save button, as a user would, instead of calling its handler.
        /// </summary>
        private static void Save(Form form) => AppFixture.Click(F<Button>(form, "saveButton"));

        /// <summary>
        /// Passing id 0 makes the form add a new contact. The other fields are left as the form
        /// sets them.
        /// </summary>
        private static void AddContact(long patientId, string first, string last, string mobile)
        {
            AddContactForm form = new AddContactForm(patientId, 0);
            F<TextBox>(form, "firstNameTextBox").Text = first;
            F<TextBox>(form, "lastNameTextBox").Text = last;
            F<TextBox>(form, "mobilePhoneNumberTextBox").Text = mobile;
            Save(form);
        }

        /// <summary>
        /// Casts each cell of the column to string, so a column holding any other type throws.
        /// </summary>
        private static string[] Column(DataGridView grid, int col) =>
            grid.Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells[col].Value).ToArray();

        /// <summary>Exactly this many question boxes (Mono's shows no label text) and no ErrorForm.</summary>
        internal static void AssertOnlyQuestions(AppFixture app, int count)
        {
            var dialogs = app.TakeDialogs();
            Assert.True(dialogs.Count == count && dialogs.All(d => d.StartsWith("MessageBoxForm")), string.Join(" / ", dialogs));
        }

        /// <summary>
        /// The tab control and pages are static fields of the main window.
        /// </summary>
        private void ShowTab(string field)
        {
            app.Run(() => F<TabControl>(typeof(global::ObmeLio.ObmeLio), "tabControl").SelectedTab = F<TabPage>(typeof(global::ObmeLio.ObmeLio), field));
        }

        [Fact]
        public void ContactsAddEditSearchAndDeleteAfterTheQuestion()
        {
            long pid = app.NewPatient("Con", "Tacts");
            app.SelectPatient(pid);
            app.Run(() =>
            {
                // The contact grid is a static field of ContactTabPage, so saves made through
                // AddContactForm show up in it directly.
                DataGridView grid = F<DataGridView>(typeof(ContactTabPage), "dataGridView");

                AddContact(pid, "Ann", "Smith", "555-1");
                AddContact(pid, "Bob", "Jones", "555-2");
                // Jones comes before Smith even though it was added second, because the grid sorts
                // by last name.
                Assert.Equal(new[] { "Jones", "Smith" }, Column(grid, 1));

                // Edit loads the stored contact and updates it in place.
                long smith = Contact.GetAllByLastNameSearch(global::ObmeLio.ObmeLio.conn, pid, "Smith")[0].Id;
                AddContactForm edit = new AddContactForm(pid, smith);
                Assert.Equal("Ann", F<TextBox>(edit, "firstNameTextBox").Text);
                Assert.Equal("555-1", F<TextBox>(edit, "mobilePhoneNumberTextBox").Text);
                F<TextBox>(edit, "lastNameTextBox").Text = "Smyth";
                F<TextBox>(edit, "cityTextBox").Text = "Leeds";
                Save(edit);
                // The same id now holds Smyth, so the edit updated the row in place instead of
                // adding one.
                Assert.Equal(new[] { "Jones", "Smyth" }, Column(grid, 1));
                Contact stored = Contact.GetById(global::ObmeLio.ObmeLio.conn, smith);
                Assert.Equal(pid, stored.PatientId);
                Assert.Equal("Leeds", stored.City);
            });

            // Coming back to the patient on the shown tab lists their contacts and shows the first one.
            ShowTab("contactTabPage");
            app.SelectPatient(app.PatientId);
            app.SelectPatient(pid);
            // The reload raised no dialog, neither a question nor an error.
            Assert.Empty(app.TakeDialogs());
            app.Run(() =>
            {
                object tab = AppFixture.Field(typeof(global::ObmeLio.ObmeLio), "contactTabPage");
                DataGridView grid = F<DataGridView>(typeof(ContactTabPage), "dataGridView");
                Assert.Equal(new[] { "Jones", "Smyth" }, Column(grid, 1));
                // The detail boxes show the first row after the reload, which is Jones.
                Assert.Equal("Jones", F<TextBox>(typeof(ContactTabPage), "lastNameTextBox").Text);

                // A click on a cell of another row shows that contact.
                Rectangle cell = grid.GetCellDisplayRectangle(2, 1, false);
                foreach (string m in new[] { "OnMouseDown", "OnMouseUp" })
                {
                    AppFixture.Call(grid, m, new MouseEventArgs(MouseButtons.Left, 1, cell.X + 5, cell.Y + 5, 0));
                }
                Assert.Equal("Smyth", F<TextBox>(typeof(ContactTabPage), "lastNameTextBox").Text);

                // Search by last name prefix through the tab's box.
                F<TextBox>(tab, "searchTextBox").Text = "sm";
                AppFixture.Call(tab, "SearchButtonClicked", null, EventArgs.Empty);
                Assert.Equal(new[] { "Smyth" }, Column(grid, 1));

                // No keeps the contact; Yes deletes it.
                app.Answer("No");
                AppFixture.Call(tab, "RemoveContact", null, EventArgs.Empty);
                Assert.Single(grid.Rows);
                app.Answer("Yes");
                AppFixture.Call(tab, "RemoveContact", null, EventArgs.Empty);
                Assert.Empty(grid.Rows);
                // An empty search term returns every contact of the patient, and only Jones is
                // left.
                Assert.Equal(new[] { "Jones" }, Contact.GetAllByLastNameSearch(global::ObmeLio.ObmeLio.conn, pid, "").Select(c => c.LastName));
            });
            // Two questions were asked, the No and the Yes, and no ErrorForm appeared.
            AssertOnlyQuestions(app, 2);
        }

        [Fact]
        public void InteractionWithTwoContactsAddEditSearchAndDelete()
        {
            long pid = app.NewPatient("Inter", "Action");
            app.SelectPatient(pid);
            app.Run(() =>
            {
                object tab = AppFixture.Field(typeof(global::ObmeLio.ObmeLio), "interactionTabPage");
                DataGridView grid = F<DataGridView>(typeof(InteractionTabPage), "dataGridView");
                // Mobile numbers are left empty, which the form accepts.
                AddContact(pid, "Ann", "Smith", "");
                AddContact(pid, "Bob", "Jones", "");

                AddInteractionForm add = new AddInteractionForm(pid, 0);
                CheckedListBox with = F<CheckedListBox>(add, "contactsCheckedListBox");
                // Contacts are offered as "Last, First", sorted by last name, so index 0 is Jones
                // and index 1 is Smith.
                Assert.Equal(new[] { "Jones, Bob", "Smith, Ann" }, with.Items.Cast<string>());
                with.SetItemChecked(0, true);
                with.SetItemChecked(1, true);
                F<TextBox>(add, "titleTextBox").Text = "Lunch";
                F<DateTimePicker>(add, "datePicker").Value = new DateTime(2026, 3, 5, 12, 0, 0);
                F<ComboBox>(add, "directionComboBox").SelectedItem = "Out";
                Save(add);

                Assert.Single(grid.Rows);
                // Although both contacts are linked, the contact column shows a single name, that
                // of Jones.
                Assert.Equal(new[] { "Jones, Bob" }, Column(grid, 2));
                Assert.Equal(new[] { "Out" }, Column(grid, 6));
                long id = (long)grid.Rows[0].Cells[0].Value;
                // The date is stored as the tick count of the picked value, written as a string.
                Assert.Equal(new DateTime(2026, 3, 5, 12, 0, 0).Ticks.ToString(), Interaction.GetById(global::ObmeLio.ObmeLio.conn, id).Date);
                // Checking both contacts wrote one InteractionContact row for each.
                Assert.Equal(2, InteractionContact.GetAllByInteractionId(global::ObmeLio.ObmeLio.conn, id).Count);

                // Edit loads title, direction and both contacts; saving replaces the contact rows.
                AddInteractionForm edit = new AddInteractionForm(pid, id);
                Assert.Equal("Lunch", F<TextBox>(edit, "titleTextBox").Text);
                Assert.Equal("Out", F<ComboBox>(edit, "directionComboBox").SelectedItem);
                with = F<CheckedListBox>(edit, "contactsCheckedListBox");
                Assert.Equal(2, with.CheckedItems.Count);
                // Unchecking index 0 drops Jones, so after the save only Smith stays linked.
                with.SetItemChecked(0, false);
                F<TextBox>(edit, "titleTextBox").Text = "Dinner";
                Save(edit);
                Assert.Equal(new[] { "Dinner" }, Column(grid, 3));
                // The save replaced the contact rows rather than adding to them, so only Smith's
                // row is left.
                Assert.Equal(new[] { "Smith, Ann" }, InteractionContact.GetAllByInteractionId(global::ObmeLio.ObmeLio.conn, id).Select(c => c.ContactName));

                // Search by title and by contact name.
                TextBox search = F<TextBox>(tab, "searchTextBox");
                // Each pair is a term and its expected row count. "Lunch" finds nothing since the
                // title is now Dinner, and "Jones" finds nothing since he was unlinked. "Smith"
                // finds the linked contact, and "inn" finds the match inside "Dinner".
                foreach (var c in new[] { Tuple.Create("Lunch", 0), Tuple.Create("Jones", 0), Tuple.Create("Smith", 1), Tuple.Create("inn", 1) })
                {
                    search.Text = c.Item1;
                    AppFixture.Call(tab, "SearchButtonClicked", null, EventArgs.Empty);
                    // The search term is the failure message, so a failing case names itself.
                    Assert.True(c.Item2 == grid.Rows.Count, c.Item1);
                }
            });

            // Coming back to the patient on the shown tab lists the interaction again.
            ShowTab("interactionTabPage");
            app.SelectPatient(app.PatientId);
            app.SelectPatient(pid);
            Assert.Empty(app.TakeDialogs());
            app.Run(() =>
            {
                object tab = AppFixture.Field(typeof(global::ObmeLio.ObmeLio), "interactionTabPage");
                DataGridView grid = F<DataGridView>(typeof(InteractionTabPage), "dataGridView");
                // Single fails unless the reload listed exactly the one interaction.
                long id = (long)grid.Rows.Cast<DataGridViewRow>().Single().Cells[0].Value;

                // No keeps it; Yes deletes the interaction and its contact rows.
                grid.CurrentCell = grid.Rows[0].Cells[1];
                app.Answer("No");
                AppFixture.Call(tab, "DeleteButtonClicked", null, EventArgs.Empty);
                Assert.Single(grid.Rows);
                app.Answer("Yes");
                AppFixture.Call(tab, "DeleteButtonClicked", null, EventArgs.Empty);
                Assert.Empty(grid.Rows);
                Assert.Empty(Interaction.GetAllByPatientId(pid));
                // Deleting the interaction also removed its contact links, so nothing is left for
                // its id.
                Assert.Empty(InteractionContact.GetAllByInteractionId(global::ObmeLio.ObmeLio.conn, id));

                // A click on a cell of another row shows that interaction.
                foreach (string title in new[] { "Cake", "Tea" })
                {
                    AddInteractionForm add = new AddInteractionForm(pid, 0);
                    F<TextBox>(add, "titleTextBox").Text = title;
                    Save(add);
                }
                // Row 0 is made current first, so the click on row 1 is a change of row.
                grid.CurrentCell = grid.Rows[0].Cells[3];
                Rectangle cell = grid.GetCellDisplayRectangle(3, 1, false);
                foreach (string m in new[] { "OnMouseDown", "OnMouseUp" })
                {
                    AppFixture.Call(grid, m, new MouseEventArgs(MouseButtons.Left, 1, cell.X + 5, cell.Y + 5, 0));
                }
                // Whichever order the grid sorts the titles in, the detail title box must show row
                // 1's title.
                Assert.Equal((string)grid.Rows[1].Cells[3].Value, F<TextBox>(tab, "titleTextBox").Text);
            });
            // Only the No and Yes questions appeared, with no ErrorForm.
            AssertOnlyQuestions(app, 2);
        }
    }
}
