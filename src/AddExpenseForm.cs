/*
 * Builds a dialog that records or edits one expense of the active patient. The constructor stores
 * the patient id in a static field, lays out the date, category and text fields, fills them from
 * the stored row when the id is not zero, and then applies the theme. Category names come from the
 * static LoadCategories, which fills the static combo box and so serves whichever form was built
 * last. Save requires a numeric cost and writes a new row or overwrites the edited one. It then
 * works out the change in cost, passes it as text to the expenses tab refresh, and closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ObmeLio
{
    /// <summary>
    /// Dialog for adding an expense (editId 0) or editing the stored one with that id. Saving
    /// takes the cost, or the change in cost, off the patient's balance and refreshes the tab.
    /// </summary>
    public class AddExpenseForm : Form
    {
        /// <summary>
        /// Static so the static LoadCategories can read it. Each new form overwrites it, so this
        /// field and categoryComboBox belong to the most recently constructed instance.
        /// </summary>
        private static long activePatientId;

        /// <summary>
        /// Zero means insert. Any other value is the row whose stored cost is read before Update to
        /// work out the difference.
        /// </summary>
        private long editId;

        private DateTimePicker datePicker;
        /// <summary>
        /// Holds category names as strings; the cast in SaveButtonClicked relies on that.
        /// </summary>
        private static ComboBox categoryComboBox;
        private TextBox itemTextBox;
        private TextBox descriptionTextBox;
        private TextBox quantityTextBox;
        private TextBox vendorTextBox;
        private TextBox costTextBox;
        private TextBox notesTextBox;
        private Button saveButton;
        private Button cancelButton;
        private IContainer components = null;

        public AddExpenseForm(long patientId, long editId)
        {
            // Set before BuildLayout, because MakeFields calls LoadCategories, which reads this
            // id.
            activePatientId = patientId;
            this.editId = editId;

            this.InitializeComponent();

            this.Name = "AddExpenseForm";
            // The controls must exist before LoadDataForEditing writes into them.
            this.BuildLayout();

            if (editId != 0)
            {
                LoadDataForEditing(editId);
            }

            ObmeLio.SetTheme(this);
        }

        private void BuildLayout()
        {
            this.Font = new Font("Microsoft Sans Serif", 10.0F, FontStyle.Regular);

            MakeButtons();
            MakeFields();
        }

        private void MakeFields()
        {
            int top = 40;

            Label dateLabel = new Label();
            dateLabel.Text = "Date";
            dateLabel.Location = new Point(50, top);
            Controls.Add(dateLabel);

            datePicker = new DateTimePicker();
            datePicker.Location = new Point(200, top);
            // Widens the picker by 40 pixels over its default width.
            datePicker.Size = new Size(datePicker.Width + 40, datePicker.Height);
            // A new expense defaults to now. For an edited one, LoadDataForEditing replaces this
            // when a date is stored.
            datePicker.Value = DateTime.Now;
            Controls.Add(datePicker);

            top += 40;

            Label categoryLabel = new Label();
            categoryLabel.Text = "Category";
            categoryLabel.Location = new Point(50, top);
            Controls.Add(categoryLabel);

            categoryComboBox = new ComboBox();
            categoryComboBox.Location = new Point(200, top);
            categoryComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            Controls.Add(categoryComboBox);
            // Must follow the assignment to categoryComboBox above, since LoadCategories writes
            // into that static field.
            LoadCategories();

            Button manageButton = new Button();
            manageButton.Text = "Manage...";
            manageButton.Location = new Point(350, top);
            manageButton.Click += ManageCategoriesButtonClicked;
            Controls.Add(manageButton);

            // Text rows continue 40 pixels apart: item at 120, description at 160, quantity at
            // 200, vendor at 240 and cost at 280. Notes at 320 is 100 high and ends at 420, above
            // the buttons at 450 in the 490-high client area.
            top += 40;
            // AddTextRow returns the text box it places at that height, and the form keeps it for
            // loading and saving.
            itemTextBox = UserInterface.AddTextRow(this, "Item", top);
            top += 40;
            descriptionTextBox = UserInterface.AddTextRow(this, "Description", top);
            top += 40;
            quantityTextBox = UserInterface.AddTextRow(this, "Quantity", top);
            top += 40;
            vendorTextBox = UserInterface.AddTextRow(this, "Vendor", top);
            top += 40;
            costTextBox = UserInterface.AddTextRow(this, "Cost", top);
            top += 40;

            Label notesLabel = new Label();
            notesLabel.Text = "Notes";
            notesLabel.Location = new Point(50, top);
            Controls.Add(notesLabel);

            notesTextBox = new TextBox();
            notesTextBox.Size = new Size(300, 100);
            notesTextBox.Location = new Point(200, top);
            notesTextBox.Multiline = true;
            notesTextBox.WordWrap = true;
            notesTextBox.ScrollBars = ScrollBars.Vertical;
            Controls.Add(notesTextBox);
        }

        private void ManageCategoriesButtonClicked(object sender, EventArgs evt)
        {
            // Shown modeless. Its Done button refreshes this form through LoadCategories.
            ExpenseManageCategoriesForm form = new ExpenseManageCategoriesForm(activePatientId);
            form.Show();
        }

        private void MakeButtons()
        {
            saveButton = new Button();
            saveButton.Text = "Save";
            saveButton.Location = new Point(420, 450);
            saveButton.Click += SaveButtonClicked;
            Controls.Add(saveButton);

            cancelButton = new Button();
            cancelButton.Text = "Cancel";
            cancelButton.Location = new Point(50, 450);
            cancelButton.Click += CancelButtonClicked;
            Controls.Add(cancelButton);
        }

        private void LoadDataForEditing(long expenseId)
        {
            Expense expense = Expense.GetById(ObmeLio.conn, expenseId);
            // An empty stored date leaves the picker at the current time set in MakeFields.
            if (!String.IsNullOrEmpty(expense.Date))
            {
                // The stored text is a tick count in the same form SaveButtonClicked writes, so
                // DateTime(long) rebuilds the exact value.
                datePicker.Value = new DateTime(long.Parse(expense.Date));
            }
            // A category no longer in the list leaves the NO CATEGORY default selected.
            categoryComboBox.SelectedItem = expense.Category;
            itemTextBox.Text = expense.Item;
            descriptionTextBox.Text = expense.Description;
            // Quantity and cost are loaded as stored text; only the cost is checked as a number on
            // save.
            quantityTextBox.Text = expense.Quantity;
            vendorTextBox.Text = expense.Vendor;
            costTextBox.Text = expense.Cost;
            notesTextBox.Text = expense.Notes;
        }

        private void SaveButtonClicked(object sender, EventArgs e)
        {
            // The balance arithmetic parses the cost, so it must be a number.
            double cost;
            // TryParse follows the current culture and allows surrounding spaces. Empty text
            // fails, so an expense cannot be saved without a cost.
            if (!double.TryParse(costTextBox.Text, out cost))
            {
                MessageBox.Show("Cost must be a number");
                return;
            }

            Expense expense = new Expense();
            expense.PatientId = activePatientId;
            // Saved as the decimal text of the ticks and read back with long.Parse when editing.
            expense.Date = datePicker.Value.Ticks.ToString();
            expense.Category = (string)categoryComboBox.SelectedItem;
            expense.Item = itemTextBox.Text;
            expense.Description = descriptionTextBox.Text;
            expense.Quantity = quantityTextBox.Text;
            expense.Vendor = vendorTextBox.Text;
            expense.Cost = costTextBox.Text;
            expense.Notes = notesTextBox.Text;

            // The amount taken off the balance: the whole cost of a new expense, the change in
            // cost of an edited one, "0" when it did not change.
            string amount = costTextBox.Text;
            // A new expense passes the cost text as typed, not the parsed number.
            if (editId == 0)
            {
                Expense.Insert(ObmeLio.conn, expense);
            }
            else
            {
                double oldCost;
                // This runs before Update, because afterwards the row holds the new cost and the
                // difference would be zero. If the stored cost is not a number, TryParse leaves
                // oldCost at 0 and the whole new cost counts.
                double.TryParse(Expense.GetById(ObmeLio.conn, editId).Cost, out oldCost);
                // Example: an old cost of 20 and a new cost of 35 give "15", a new cost of 10
                // gives "-10", and equal costs give "0". The difference is formatted with the
                // current culture.
                amount = cost == oldCost ? "0" : (cost - oldCost).ToString();
                expense.Id = editId;
                Expense.Update(ObmeLio.conn, expense);
            }

            // The refresh happens after the write and before closing; Cancel skips both.
            ExpensesTabPage.LoadList(amount);
            Close();
        }

        private void CancelButtonClicked(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Fills the category list of the most recent form with the patient's expense categories
        /// and selects NO CATEGORY, if there is one.
        /// </summary>
        public static void LoadCategories()
        {
            // Cleared first, so a second call does not repeat names.
            categoryComboBox.Items.Clear();
            List<ExpenseCategory> categories = ExpenseCategory.GetCategoriesByPatientId(ObmeLio.conn, activePatientId);
            foreach (ExpenseCategory category in categories)
            {
                categoryComboBox.Items.Add(category.Name);
            }
            // FindString matches the first name that begins with the text, ignoring case. It
            // returns -1 when none does, which clears the selection and makes the saved category
            // null.
            categoryComboBox.SelectedIndex = categoryComboBox.FindString("NO CATEGORY");
        }

        protected override void Dispose(bool disposing)
        {
            // Only the components container is disposed here; child controls are disposed through
            // base.Dispose.
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(520, 490);
            this.Text = "Add/Edit Expense";
            StartPosition = FormStartPosition.Manual;
            Location = new Point(350, 40);
        }
    }
}
