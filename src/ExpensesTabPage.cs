/*
 * Shows one patient's expense records in a tab: a list box of Expense items, read-only detail
 * boxes filled from the selected item, a total of costs between two picked dates, and the
 * patient's expense balance. Most state lives in static fields, so the public static LoadList and
 * LoadExpenseBalance can refresh the page without an instance, and building a second page replaces
 * the controls they touch. Add, edit and double-click open AddExpenseForm. Delete first credits
 * the cost back to the balance through ExpenseBalance and then removes the record.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
using System.Data.SQLite;


namespace ObmeLio
{
	class ExpensesTabPage : TabPage
	{
		/// <summary>
		/// Shared by every instance; all database reads and writes on this page use it, and it
		/// holds 0 until SetActivePatientId first runs.
		/// </summary>
		static long activePatientId;
		static ListBox expensesListBox;
		static Button addNewButton;
		static Button editButton;
		static Button removeButton;
		
		TextBox dateTextBox;
		TextBox categoryTextBox;
		TextBox itemTextBox;
		TextBox descriptionTextBox;
		TextBox quantityTextBox;
		TextBox vendorTextBox;
		TextBox costTextBox;
		TextBox notesTextBox;
		static TextBox balanceTextBox;
        static DateTimePicker dateToPicker;
        static DateTimePicker dateFromPicker;
		static TextBox totalTextBox;
		
		public ExpensesTabPage()
		{
			this.Text = "Expenses";
			this.Name = "Expenses";
			this.Font = new System.Drawing.Font("Microsoft Sans Serif", 10, FontStyle.Regular);
			
			BuildLayout();
		}
		
		/// <summary>
		/// Clears the detail boxes first so nothing from the previous patient stays visible, then
		/// reloads the list with a cost of "0" and refreshes the balance box.
		/// </summary>
		public void SetActivePatientId(long id)
		{
			activePatientId = id;
			ClearFields();
			LoadList("0");
			LoadExpenseBalance();
		}
		
		/// <summary>
		/// The order matters: LoadList touches editButton, removeButton and both date pickers, so
		/// MakeButtons and MakeFields must have created them before it runs.
		/// </summary>
		private void BuildLayout()
		{
			MakeListBox();
			MakeButtons();
			MakeFields();
			
			LoadList("0");
		}
		
        private void MakeButtons()
        {
			addNewButton = UserInterface.GetIconizedButton(Constants.IMAGE_TYPE.CREATE_NEW, "Add Expense item");
			addNewButton.Location = new Point(50, 490);
			addNewButton.Click += new EventHandler(AddNewButtonClicked);
			this.Controls.Add(addNewButton);
			
			editButton = UserInterface.GetIconizedButton(Constants.IMAGE_TYPE.EDIT, "Edit");
			editButton.Location = new Point(130, 490);
			editButton.Click += new EventHandler(EditButtonClicked);
			this.Controls.Add(editButton);
			
			removeButton = UserInterface.GetIconizedButton(Constants.IMAGE_TYPE.TRASH_CAN, "Delete");
			removeButton.Location = new Point(210, 490);
			removeButton.Click += new EventHandler(RemoveButtonClicked);
			this.Controls.Add(removeButton);
		}
		
		private void AddNewButtonClicked(Object sender, EventArgs evt)
		{
			// Passes 0 as the expense id, where the edit and double-click paths pass the selected
			// expense's Id.
			AddExpenseForm expenseForm = new AddExpenseForm(activePatientId, 0);
			expenseForm.Show();
		}
		
		private void EditButtonClicked(Object sender, EventArgs evt)
		{
			Expense selectedExpense = (Expense)expensesListBox.SelectedItem;
			if (selectedExpense != null) {
				
				AddExpenseForm expenseForm = new AddExpenseForm(activePatientId, selectedExpense.Id);
				expenseForm.Show();
			}
		}
		
		private void RemoveButtonClicked(Object sender, EventArgs evt)
		{
			// -1 means nothing is selected.
			int index = expensesListBox.SelectedIndex;
			if (index == -1) {
				MessageBox.Show("You must first select an Expense from the list to remove");
				return;
			}
			
			Expense expense = (Expense)expensesListBox.SelectedItem;
			string cost = expense.Cost;
			// The parse only checks the stored Cost and formats it for the prompt; the balance is
			// credited with the original string, not with costAmount.
			double costAmount = 0;
			try 
			{
				costAmount = double.Parse(cost);
			}
			catch (Exception)
			{
				MessageBox.Show("ExpensesTabPage.RemoveButtonClicked() - An error occurred parsing Cost");
				return;
			}
			
			string message = "Are you sure? This action cannot be undone. If you remove this entry, ";
			message += costAmount.ToString("#,##0.00");
			message += " will be added back into your Balance.";
			if (Util.AreYouSure(message)) 
			{
				// The balance is credited before the record is deleted, and the list item is then
				// removed by the same index so the display follows the database.
				ExpenseBalance.AddAmountByPatientId(ObmeLio.conn, activePatientId, cost);
				Expense.DeleteById(ObmeLio.conn, expense.Id);
				
				expensesListBox.Items.RemoveAt(index);
				// ClearFields also empties the balance box; LoadExpenseBalance refills it only
				// when a balance row with a non-empty Balance exists, otherwise it stays blank.
				ClearFields();
				CalculateCostTotal();
				LoadExpenseBalance();
			}
			return;
		}
		
		private void MakeListBox()
		{
			expensesListBox = new ListBox();
			expensesListBox.Size = new Size(280, 450);
			expensesListBox.Location = new Point(10, 40);
			expensesListBox.Font = new Font("Courier New", 12, FontStyle.Regular);
			expensesListBox.MouseDoubleClick += new MouseEventHandler(MouseDoubleClicked);
			expensesListBox.SelectedIndexChanged += new EventHandler(SelectedIndexChanged);
			// Each item is shown through its Expense property named ListDisplayMember.
			expensesListBox.DisplayMember = "ListDisplayMember";
			expensesListBox.ScrollAlwaysVisible = true;
			this.Controls.Add(expensesListBox);
		}
		
        private void MouseDoubleClicked(System.Object sender, EventArgs evt)
        {
        	Expense expense = (Expense)expensesListBox.SelectedItem;
        	if (expense != null) {
        		
			AddExpenseForm expenseForm = new AddExpenseForm(activePatientId, expense.Id);
			expenseForm.Show();
        	}
        }
		
		private void SelectedIndexChanged(Object sender, EventArgs evt)
		{
			Expense e = (Expense)expensesListBox.SelectedItem;
			// Selection only ever enables Edit and Delete; LoadList is where they are disabled
			// again when no valid selection survives a reload.
			if (e != null) {
				LoadData(e);
				
				editButton.Enabled = true;
				removeButton.Enabled = true;
			}
		}
        
        private void BalanceButtonClicked(Object sender, EventArgs evt)
        {
			AddBalanceForm balanceForm = new AddBalanceForm(activePatientId);
			balanceForm.Show();
        }
        
		/// <summary>
		/// Labels sit at x 300 and boxes at x 400, each row 40 pixels below the last, except 90
		/// after the 80-pixel-high notes box and 30 between the total row and the two date rows.
		/// </summary>
		private void MakeFields()
		{
			int yLoc = 40;
			
			int leftLoc = 300;
			int rightLoc = 400;
			
			Button balanceButton = new Button();
			balanceButton.Text = "Balance...";
			balanceButton.Location = new System.Drawing.Point(20, 10);
			balanceButton.Click += new EventHandler(BalanceButtonClicked);
			this.Controls.Add(balanceButton);
			
			balanceTextBox = new TextBox();
			balanceTextBox.Location = new System.Drawing.Point(110, 10);
			balanceTextBox.ReadOnly = true;
			balanceTextBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 12.0f, FontStyle.Bold);
			balanceTextBox.Width += 40;
			balanceTextBox.TextAlign = HorizontalAlignment.Right;
			this.Controls.Add(balanceTextBox);
			
			Label dateLabel = new Label();
			dateLabel.Text = "Date";
			dateLabel.Location = new Point(leftLoc, yLoc);
			this.Controls.Add(dateLabel);
			
			dateTextBox = new TextBox();
			dateTextBox.Location = new Point(rightLoc, yLoc);
			dateTextBox.ReadOnly = true;
			dateTextBox.Size = new Size(dateTextBox.Width + 100, dateTextBox.Height);
			this.Controls.Add(dateTextBox);
			
			yLoc += 40;
			
			Label categoryLabel = new Label();
			categoryLabel.Text = "Category";
			categoryLabel.Location = new Point(leftLoc, yLoc);
			this.Controls.Add(categoryLabel);
			
			categoryTextBox = new TextBox();
			categoryTextBox.Location = new Point(rightLoc, yLoc);
			categoryTextBox.ReadOnly = true;
			categoryTextBox.Size = new Size(categoryTextBox.Width + 100, categoryTextBox.Height);
			this.Controls.Add(categoryTextBox);
			
			yLoc += 40;
			
			Label itemLabel = new Label();
			itemLabel.Text = "Item";
			itemLabel.Location = new Point(leftLoc, yLoc);
			this.Controls.Add(itemLabel);
			
			itemTextBox = new TextBox();
			itemTextBox.Location = new Point(rightLoc, yLoc);
			itemTextBox.ReadOnly = true;
			itemTextBox.Size = new Size(itemTextBox.Width + 100, itemTextBox.Height);
			this.Controls.Add(itemTextBox);
			
			yLoc += 40;
			
			Label descriptionLabel = new Label();
			descriptionLabel.Text = "Description";
			descriptionLabel.Location = new Point(leftLoc, yLoc);
			this.Controls.Add(descriptionLabel);
			
			descriptionTextBox = new TextBox();
			descriptionTextBox.Location = new Point(rightLoc, yLoc);
			descriptionTextBox.ReadOnly = true;
			descriptionTextBox.Size = new Size(descriptionTextBox.Width + 100, descriptionTextBox.Height);
			this.Controls.Add(descriptionTextBox);
			
			yLoc += 40;
			
			Label quantityLabel = new Label();
			quantityLabel.Text = "Quantity";
			quantityLabel.Location = new Point(leftLoc, yLoc);
			this.Controls.Add(quantityLabel);
			
			quantityTextBox = new TextBox();
			quantityTextBox.Location = new Point(rightLoc, yLoc);
			quantityTextBox.ReadOnly = true;
			this.Controls.Add(quantityTextBox);
			
			yLoc += 40;
			
			Label vendorLabel = new Label();
			vendorLabel.Text = "Vendor";
			vendorLabel.Location = new Point(leftLoc, yLoc);
			this.Controls.Add(vendorLabel);
			
			vendorTextBox = new TextBox();
			vendorTextBox.Location = new Point(rightLoc, yLoc);
			vendorTextBox.ReadOnly = true;
			vendorTextBox.Size = new Size(vendorTextBox.Width + 100, vendorTextBox.Height);
			this.Controls.Add(vendorTextBox);
			
			yLoc += 40;
			
			Label costLabel = new Label();
			costLabel.Text = "Cost";
			costLabel.Location = new Point(leftLoc, yLoc);
			this.Controls.Add(costLabel);
			
			costTextBox = new TextBox();
			costTextBox.Location = new Point(rightLoc, yLoc);
			costTextBox.ReadOnly = true;
			this.Controls.Add(costTextBox);
			
			yLoc += 40;
			
			Label notesLabel = new Label();
			notesLabel.Text = "Notes";
			notesLabel.Location = new Point(leftLoc, yLoc);
			this.Controls.Add(notesLabel);
			
			notesTextBox = new TextBox();
			notesTextBox.Multiline = true;
			notesTextBox.ReadOnly = true;
			notesTextBox.WordWrap = true;
			notesTextBox.ScrollBars = ScrollBars.Vertical;
			notesTextBox.Size = new Size(250, 80);
			notesTextBox.Location = new Point(rightLoc, yLoc);
			this.Controls.Add(notesTextBox);
			
			yLoc += 90;
			
			Label totalSpentLabel = new Label();
			totalSpentLabel.Text = "Total Spent";
			totalSpentLabel.Location = new Point(leftLoc, yLoc);
			this.Controls.Add(totalSpentLabel);
			
			totalTextBox = new TextBox();
			totalTextBox.Location = new Point(rightLoc, yLoc);
			totalTextBox.Size = new Size(totalTextBox.Width + 50, totalTextBox.Height);
			totalTextBox.ReadOnly = true;
			totalTextBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 12.0f, FontStyle.Bold);
			totalTextBox.TextAlign = HorizontalAlignment.Right;
			this.Controls.Add(totalTextBox);

			yLoc += 30;
			
			Label fromLabel = new Label();
			fromLabel.Text = "From";
			fromLabel.Location = new Point(leftLoc, yLoc);
			this.Controls.Add(fromLabel);
			
			dateFromPicker = new DateTimePicker();
			// The defaults give a range of today only. The ValueChanged handler is attached after
			// Value is set, so no recalculation runs here while dateToPicker is still null.
			dateFromPicker.Value = DateTime.Today;
			dateFromPicker.Size = new Size(dateFromPicker.Width + 40, dateFromPicker.Height);
			dateFromPicker.Location = new Point(rightLoc, yLoc);
			dateFromPicker.ValueChanged += new EventHandler(DateChanged);
			this.Controls.Add(dateFromPicker);
			
			yLoc += 30;
			
			Label toLabel = new Label();
			toLabel.Text = "To";
			toLabel.Location = new Point(leftLoc, yLoc);
			this.Controls.Add(toLabel);
			
			dateToPicker = new DateTimePicker();
			dateToPicker.Value = DateTime.Now;
			dateToPicker.Size = new Size(dateToPicker.Width + 40, dateToPicker.Height);
			dateToPicker.Location = new Point(rightLoc, yLoc);
			dateToPicker.ValueChanged += new EventHandler(DateChanged);
			this.Controls.Add(dateToPicker);
		}
		
		/// <summary>
		/// Turns the pickers into a start and end in ticks: the From date truncated to midnight,
		/// and midnight of the day after the To date. Picking the 5th through the 7th gives start
		/// at the 5th 00:00 and end at the 8th 00:00, so the whole To day is covered. Any cost
		/// string that fails to parse adds 0. Any other failure is reported in a message box and
		/// leaves the total box unchanged.
		/// </summary>
		private static void CalculateCostTotal()
		{
			try 
			{
				long start = dateFromPicker.Value.Ticks;
				DateTime pickedDate = new DateTime(start);
				DateTime startDate = new DateTime(pickedDate.Year, pickedDate.Month, pickedDate.Day, 0, 0, 0);
				
				start = startDate.Ticks;

				long end = dateToPicker.Value.Ticks;
				pickedDate = new DateTime(end);
				DateTime endDate = new DateTime(pickedDate.Year, pickedDate.Month, pickedDate.Day, 0, 0, 0);
				// Adding a day makes the end cover every time of day on the To date.
				endDate = endDate.AddDays(1);
				
				end = endDate.Ticks;
				
				List<string> list = Expense.GetCostTotalList(ObmeLio.conn, activePatientId, start, end);
				double total = 0;
				
				foreach (string costStr in list) 
				{
					double cost = 0;
					try {
						cost = double.Parse(costStr);
					}
					catch (Exception) {				
					}
					
					total += cost;
				}
				
				totalTextBox.Text = total.ToString("#,##0.00");
			}
			catch (Exception e) {
				
				MessageBox.Show("Exception in ExpenseTabPage.CalculateCostTotal(): " + e.Message);
			}
		}
		
        private void DateChanged(Object sender, EventArgs evt)
        {
			CalculateCostTotal();
        }
        
		/// <summary>
		/// Reloads every Expense for the active patient and keeps the previous selected index when
		/// it is still in range. It then recomputes the total and passes cost to
		/// UpdateExpenseBalance. If the list was empty before the reload, selectIndex stays -1 and
		/// the buttons are disabled. Setting SelectedIndex raises SelectedIndexChanged, which
		/// refills the detail boxes and re-enables the buttons.
		/// </summary>
		public static void LoadList(string cost)
		{
			int selectIndex = -1;
			if (expensesListBox.Items.Count > 0) {
				selectIndex = expensesListBox.SelectedIndex;
				expensesListBox.Items.Clear();
			}
			
			List<Expense> expenseList = Expense.GetByPatientId(ObmeLio.conn, activePatientId);
			foreach (Expense expense in expenseList)
			{
				expensesListBox.Items.Add(expense);
			}
			
			// A reload can shrink the list, so an index past the new end counts as no selection.
			if ((selectIndex > -1) && (selectIndex < expenseList.Count))
				expensesListBox.SelectedIndex = selectIndex;
			else {
				editButton.Enabled = false;
				removeButton.Enabled = false;
			}
			
			CalculateCostTotal();
			UpdateExpenseBalance(cost);
		}
		
		/// <summary>
		/// Hands cost to SubtractAmountByPatientId and shows the stored balance, formatted like
		/// 1,234.50. Its return value is 0 for a cost of "0", so it is not shown.
		/// </summary>
		private static void UpdateExpenseBalance(string cost)
		{
			ExpenseBalance.SubtractAmountByPatientId(ObmeLio.conn, activePatientId, cost);
			LoadExpenseBalance();
		}
		
		/// <summary>
		/// Leaves the box unchanged when there is no balance row or its Balance is null or empty;
		/// an unparsable Balance shows 0.00.
		/// </summary>
		public static void LoadExpenseBalance()
		{
			ExpenseBalance eb = ExpenseBalance.GetByPatientId(ObmeLio.conn, activePatientId);
			if (eb != null) {
				if (!String.IsNullOrEmpty(eb.Balance)) {
					try {
						double balance = double.Parse(eb.Balance);
						balanceTextBox.Text = balance.ToString("#,##0.00");
					}
					catch (Exception) {
						balanceTextBox.Text = "0.00";
					}
				}
			}
		}
		
		private void LoadData(Expense e)
		{
			// The stored date goes through Database.FormatDate; every other field is shown as
			// stored.
			dateTextBox.Text = Database.FormatDate(e.Date);
			categoryTextBox.Text = e.Category;
			itemTextBox.Text = e.Item;
			descriptionTextBox.Text = e.Description;
            quantityTextBox.Text = e.Quantity;
            vendorTextBox.Text = e.Vendor;
            costTextBox.Text = e.Cost;
            notesTextBox.Text = e.Notes;
		}
		
		private void ClearFields()
		{
			dateTextBox.Text = string.Empty;
			categoryTextBox.Text = string.Empty;
			itemTextBox.Text = string.Empty;
			descriptionTextBox.Text = string.Empty;
            quantityTextBox.Text = string.Empty;
            vendorTextBox.Text = string.Empty;
            costTextBox.Text = string.Empty;
            notesTextBox.Text = string.Empty;
            // The balance box is cleared too, while totalTextBox keeps its value.
            balanceTextBox.Text = string.Empty;
		}
	}
}
