/*
 * Tests the exercise and expense tabs by calling their private button handlers, filling the
 * dialogs those handlers open, and checking the tab's list and detail boxes along with the raw
 * SQLite rows. A balance row holds the money added per patient, and each expense cost is taken
 * from it. Editing a cost gives back the old cost and takes the new one, while deleting an expense
 * gives its cost back, and the tab shows the result with two decimals. The category and type
 * managers are opened from the add dialog, and the dialog's combo box is checked after Done. Every
 * test ends by checking that no ErrorForm was recorded.
 */
using System;
using System.Data.SQLite;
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
    public class ExerciseExpenseTests
    {
        private readonly AppFixture app;

        public ExerciseExpenseTests(AppFixture app)
        {
            this.app = app;
        }

        /// <summary>
        /// As app.NewPatient, in one UI step: app.NewPatient calls Run from inside Run, which waits
        /// on the UI thread for itself.
        /// </summary>
        private long NewPatient(string first, string last) => app.Run(() =>
        {
            // InsertPatient is a private static method of the fixture, called by reflection with
            // the app's open connection.
            long id = (long)AppFixture.Call(typeof(AppFixture), "InsertPatient", global::ObmeLio.ObmeLio.conn, first, last);
            global::ObmeLio.ObmeLio.LoadPatientList();
            return id;
        });

        /// <summary>
        /// Every tab page is a static field of the main window, so the same page instance carries
        /// its state from one test to the next.
        /// </summary>
        private static object Page(string name) => AppFixture.Field(typeof(global::ObmeLio.ObmeLio), name);

        /// <summary>Calls the tab's (or form's) handler and returns the form it opened.</summary>
        private static T Open<T>(object owner, string handler) where T : Form
        {
            AppFixture.Call(owner, handler, null, EventArgs.Empty);
            return Application.OpenForms.OfType<T>().Last();
        }

        /// <summary>
        /// Goes through Control.Text, so the same call fills text boxes and any other control whose
        /// text is its value.
        /// </summary>
        private static void Set(object form, string field, string text) => AppFixture.Field<Control>(form, field).Text = text;

        /// <summary>
        /// ExecuteScalar returns the first column of the first row. COUNT(*) comes back as a long,
        /// hence the 0L and 1L comparisons, while REPS, BALANCE and CATEGORY compare as strings.
        /// </summary>
        private static object Scalar(string sql) => new SQLiteCommand(sql, global::ObmeLio.ObmeLio.conn).ExecuteScalar();

        private static ListBox List(object page, string name) => AppFixture.Field<ListBox>(page, name);

        private static string Balance() => AppFixture.Field<TextBox>(Page("expensesTabPage"), "balanceTextBox").Text;

        /// <summary>
        /// Taking the dialogs also empties the record, so the next test starts from none.
        /// </summary>
        private void NoErrorForm() => Assert.DoesNotContain(app.TakeDialogs(), d => d.StartsWith("ErrorForm"));

        /// <summary>
        /// Calls the save handler directly instead of clicking the button. The item is always
        /// "Shoes"; only the date and the cost vary.
        /// </summary>
        private static void AddExpense(string cost, DateTime date)
        {
            var form = Open<AddExpenseForm>(Page("expensesTabPage"), "AddNewButtonClicked");
            AppFixture.Field<DateTimePicker>(form, "datePicker").Value = date;
            Set(form, "itemTextBox", "Shoes");
            Set(form, "costTextBox", cost);
            AppFixture.Call(form, "SaveButtonClicked", null, EventArgs.Empty);
        }

        private static void AddBalance(string amount)
        {
            var form = Open<AddBalanceForm>(Page("expensesTabPage"), "BalanceButtonClicked");
            Set(form, "amountTextBox", amount);
            AppFixture.Call(form, "SaveButtonClicked", null, EventArgs.Empty);
        }

        [Fact]
        public void ExerciseIsAddedEditedAndDeleted()
        {
            long pid = NewPatient("Ex", "Ercise");
            app.SelectPatient(pid);
            app.Run(() =>
            {
                object page = Page("exerciseTabPage");
                ListBox list = List(page, "exerciseListBox");
                var add = Open<AddExerciseForm>(page, "AddNewButtonClicked");
                Set(add, "descriptionTextBox", "Morning laps");
                Set(add, "repsTextBox", "12");
                // Saving lists the exercise on the tab at once, without a reselect of the patient.
                AppFixture.Click(AppFixture.Field<Button>(add, "saveButton"));
                Assert.Single(list.Items);

                // Selecting the row fills the tab's detail boxes, and the edit dialog opens on the
                // selected row.
                list.SelectedIndex = 0;
                Assert.Equal("Morning laps", AppFixture.Field<TextBox>(page, "descriptionTextBox").Text);
                var edit = Open<AddExerciseForm>(page, "EditButtonClicked");
                Assert.Equal("12", AppFixture.Field<TextBox>(edit, "repsTextBox").Text);
                Set(edit, "repsTextBox", "20");
                AppFixture.Click(AppFixture.Field<Button>(edit, "saveButton"));
                Assert.Single(list.Items);
                Assert.Equal("20", AppFixture.Field<TextBox>(page, "repsTextBox").Text);
                // Reps are stored as text, so the stored value is the string "20".
                Assert.Equal("20", Scalar("SELECT REPS FROM EXERCISE WHERE PATIENT_ID = " + pid));

                app.Answer("No");
                AppFixture.Call(page, "RemoveButtonClicked", null, EventArgs.Empty);
                Assert.Single(list.Items);
                app.Answer("Yes");
                AppFixture.Call(page, "RemoveButtonClicked", null, EventArgs.Empty);
                Assert.Empty(list.Items);
                // Only the Yes reply removed the row, and the table holds nothing more for this
                // patient.
                Assert.Equal(0L, Scalar("SELECT COUNT(*) FROM EXERCISE WHERE PATIENT_ID = " + pid));
            });
            NoErrorForm();
        }

        [Fact]
        public void ExerciseTypeAddedAndRemovedIsOfferedByTheDialog()
        {
            app.SelectPatient(NewPatient("Ex", "Types"));
            app.Run(() =>
            {
                var dialog = Open<AddExerciseForm>(Page("exerciseTabPage"), "AddNewButtonClicked");
                ComboBox types = AppFixture.Field<ComboBox>(dialog, "typeComboBox");
                // The manager opens from the add dialog's own handler, and the dialog is the one
                // whose combo box is checked.
                var manage = Open<ExerciseManageCategoriesForm>(dialog, "ManageCategoriesButtonClicked");
                AppFixture.AssertInsideClientArea(manage);
                Set(manage, "categoryTextBox", "Rowing");
                AppFixture.Call(manage, "AddButtonClicked", null, EventArgs.Empty);
                AppFixture.Call(manage, "DoneButtonClicked", null, EventArgs.Empty);
                // Done refreshes the open dialog's combo box, so the new type can be chosen
                // without reopening the dialog.
                Assert.Contains("Rowing", types.Items.Cast<string>());

                types.SelectedItem = "Rowing";
                AppFixture.Call(dialog, "SaveButtonClicked", null, EventArgs.Empty);
                ListBox list = List(Page("exerciseTabPage"), "exerciseListBox");
                Assert.Equal("Rowing", ((Exercise)list.Items[0]).Type);

                dialog = Open<AddExerciseForm>(Page("exerciseTabPage"), "AddNewButtonClicked");
                manage = Open<ExerciseManageCategoriesForm>(dialog, "ManageCategoriesButtonClicked");
                // Rowing is the only type, as the empty combo box below shows, so index 0 selects
                // it.
                AppFixture.Field<ListBox>(manage, "categoryListBox").SelectedIndex = 0;
                app.Answer("Yes");
                AppFixture.Call(manage, "RemoveButtonClicked", null, EventArgs.Empty);
                AppFixture.Call(manage, "DoneButtonClicked", null, EventArgs.Empty);
                Assert.Empty(AppFixture.Field<ComboBox>(dialog, "typeComboBox").Items);
                // This dialog is never saved, so it is disposed here rather than left open for
                // later tests.
                dialog.Dispose();
            });
            NoErrorForm();
        }

        [Fact]
        public void BalanceFollowsExpensesAddedEditedAndDeleted()
        {
            long pid = NewPatient("Ex", "Pense");
            app.SelectPatient(pid);
            app.Run(() =>
            {
                object page = Page("expensesTabPage");
                ListBox list = List(page, "expensesListBox");
                AddBalance("100");
                // The amount typed as "100" is shown with two decimals.
                Assert.Equal("100.00", Balance());

                AddExpense("30", DateTime.Now);
                // 100 minus the expense of 30 gives 70.00.
                Assert.Equal("70.00", Balance());

                list.SelectedIndex = 0;
                var edit = Open<AddExpenseForm>(page, "EditButtonClicked");
                Assert.Equal("30", AppFixture.Field<TextBox>(edit, "costTextBox").Text);
                Set(edit, "costTextBox", "40");
                AppFixture.Call(edit, "SaveButtonClicked", null, EventArgs.Empty);
                // Raising the cost from 30 to 40 gives back 30 and takes 40, so 70 becomes 60.00.
                Assert.Equal("60.00", Balance());
                Assert.Equal("40", AppFixture.Field<TextBox>(page, "costTextBox").Text);

                // An edit that leaves the cost alone leaves the balance alone.
                edit = Open<AddExpenseForm>(page, "EditButtonClicked");
                Set(edit, "vendorTextBox", "Corner shop");
                AppFixture.Call(edit, "SaveButtonClicked", null, EventArgs.Empty);
                // The cost is unchanged, so nothing is given back or taken a second time.
                Assert.Equal("60.00", Balance());
                Assert.Single(list.Items);

                app.Answer("No");
                AppFixture.Call(page, "RemoveButtonClicked", null, EventArgs.Empty);
                Assert.Single(list.Items);
                // The No reply kept the expense, and the stored balance is the plain text "60"
                // without decimals.
                Assert.Equal("60", Scalar("SELECT BALANCE FROM EXPENSE_BALANCE WHERE PATIENT_ID = " + pid));

                app.Answer("Yes");
                AppFixture.Call(page, "RemoveButtonClicked", null, EventArgs.Empty);
                Assert.Empty(list.Items);
                // Deleting gives back the cost of 40, so 60 becomes 100.00.
                Assert.Equal("100.00", Balance());
                Assert.Equal(0L, Scalar("SELECT COUNT(*) FROM EXPENSE WHERE PATIENT_ID = " + pid));
            });
            NoErrorForm();
        }

        [Fact]
        public void SecondBalanceAddsToTheSingleRow()
        {
            long pid = NewPatient("Ex", "Balance");
            app.SelectPatient(pid);
            app.Run(() =>
            {
                AddBalance("100");
                AddBalance("25.5");
                // Adding 25.5 to 100 gives 125.50.
                Assert.Equal("125.50", Balance());
                // The second amount is added to the patient's existing row instead of inserting
                // another one.
                Assert.Equal(1L, Scalar("SELECT COUNT(*) FROM EXPENSE_BALANCE WHERE PATIENT_ID = " + pid));
            });
            NoErrorForm();
        }

        [Fact]
        public void ChargesAndPaymentsWithoutABalanceRowAreKeptAndTheSelectionMeetsAShorterList()
        {
            long first = NewPatient("Ex", "Unbalanced");
            long second = NewPatient("Ex", "Shorter");
            app.SelectPatient(second);
            app.Run(() =>
            {
                // The balance row is written directly through the connection, without the dialog.
                ExpenseBalance.AddAmountByPatientId(global::ObmeLio.ObmeLio.conn, second, "15");
                AddExpense("5", DateTime.Now);
                // 15 minus 5 gives 10.00.
                Assert.Equal("10.00", Balance());
            });
            app.SelectPatient(first);
            app.Run(() =>
            {
                AddExpense("20", DateTime.Now);
                // The first patient has no balance row, so it counts as zero and a cost of 20
                // shows as -20.00.
                Assert.Equal("-20.00", Balance());
                AddExpense("7", DateTime.Now);
                // The first patient's list has two rows, and index 1 is selected before switching
                // patients.
                List(Page("expensesTabPage"), "expensesListBox").SelectedIndex = 1;
            });
            // The second patient has one expense, fewer than the selected position.
            app.SelectPatient(second);
            // The balance shown is the second patient's own, and selecting a position past the end
            // of that patient's list raised no error.
            Assert.Equal("10.00", app.Run(() => Balance()));
            NoErrorForm();
        }

        [Fact]
        public void NonNumericCostOrAmountIsRefused()
        {
            long pid = NewPatient("Ex", "Refused");
            app.SelectPatient(pid);
            app.Run(() =>
            {
                // A non-numeric amount writes no balance row.
                AddBalance("lots");
                Assert.Equal(0L, Scalar("SELECT COUNT(*) FROM EXPENSE_BALANCE WHERE PATIENT_ID = " + pid));
                AddExpense("ten", DateTime.Now);
                Assert.Equal(0L, Scalar("SELECT COUNT(*) FROM EXPENSE WHERE PATIENT_ID = " + pid));
                // The refused dialogs stay open, so they are disposed here to keep later tests
                // from finding them through Application.OpenForms.
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f is AddBalanceForm || f is AddExpenseForm).ToList())
                {
                    f.Dispose();
                }
            });
            var dialogs = app.TakeDialogs();
            // Mono's message box keeps its text out of labels, so only the two refusals are counted.
            Assert.Equal(2, dialogs.Count(d => d.StartsWith("MessageBoxForm")));
            Assert.DoesNotContain(dialogs, d => d.StartsWith("ErrorForm"));
        }

        [Fact]
        public void TotalCoversTheChosenDateRange()
        {
            app.SelectPatient(NewPatient("Ex", "Total"));
            app.Run(() =>
            {
                object page = Page("expensesTabPage");
                // One expense of 5 is dated today and one of 7 is dated ten days ago.
                AddExpense("5", DateTime.Now);
                AddExpense("7", DateTime.Now.AddDays(-10));
                TextBox total = AppFixture.Field<TextBox>(page, "totalTextBox");
                // Only today's expense is counted at first, so the starting range leaves out the
                // older one.
                Assert.Equal("5.00", total.Text);
                AppFixture.Field<DateTimePicker>(page, "dateFromPicker").Value = DateTime.Today.AddDays(-20);
                // Moving the start back 20 days takes in both expenses: 5 plus 7 gives 12.00.
                Assert.Equal("12.00", total.Text);
                AppFixture.Field<DateTimePicker>(page, "dateToPicker").Value = DateTime.Today.AddDays(-5);
                // Ending the range 5 days ago leaves only the older expense, 7.00.
                Assert.Equal("7.00", total.Text);
                // The shared page's range is set back to today so that it doesn't carry into later
                // tests.
                AppFixture.Field<DateTimePicker>(page, "dateFromPicker").Value = DateTime.Today;
                AppFixture.Field<DateTimePicker>(page, "dateToPicker").Value = DateTime.Now;
            });
            NoErrorForm();
        }

        [Fact]
        public void ExpenseCategoryAddedAndRemovedIsOfferedByTheDialog()
        {
            long pid = NewPatient("Ex", "Categories");
            app.SelectPatient(pid);
            app.Run(() =>
            {
                var dialog = Open<AddExpenseForm>(Page("expensesTabPage"), "AddNewButtonClicked");
                ComboBox categories = AppFixture.Field<ComboBox>(dialog, "categoryComboBox");
                var manage = Open<ExpenseManageCategoriesForm>(dialog, "ManageCategoriesButtonClicked");
                AppFixture.AssertInsideClientArea(manage);
                Set(manage, "categoryTextBox", "Books");
                // The new category is added in the manager, and Done below carries it into the
                // dialog's combo box.
                AppFixture.Call(manage, "AddButtonClicked", null, EventArgs.Empty);
                AppFixture.Call(manage, "DoneButtonClicked", null, EventArgs.Empty);
                Assert.Contains("Books", categories.Items.Cast<string>());

                categories.SelectedItem = "Books";
                Set(dialog, "costTextBox", "3");
                AppFixture.Call(dialog, "SaveButtonClicked", null, EventArgs.Empty);
                // The expense stores the chosen category name as text.
                Assert.Equal("Books", Scalar("SELECT CATEGORY FROM EXPENSE WHERE PATIENT_ID = " + pid));

                dialog = Open<AddExpenseForm>(Page("expensesTabPage"), "AddNewButtonClicked");
                manage = Open<ExpenseManageCategoriesForm>(dialog, "ManageCategoriesButtonClicked");
                // Books is the only category, as the empty combo box below shows, so index 0
                // selects it.
                AppFixture.Field<ListBox>(manage, "categoryListBox").SelectedIndex = 0;
                app.Answer("Yes");
                AppFixture.Call(manage, "RemoveButtonClicked", null, EventArgs.Empty);
                AppFixture.Call(manage, "DoneButtonClicked", null, EventArgs.Empty);
                Assert.Empty(AppFixture.Field<ComboBox>(dialog, "categoryComboBox").Items);
                // This second dialog is never saved, so it is disposed here.
                dialog.Dispose();
            });
            NoErrorForm();
        }
    }
}
