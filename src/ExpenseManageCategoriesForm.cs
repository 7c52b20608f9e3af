/*
 * Shows a dialog where one patient's expense categories are listed, added and removed. The
 * constructor stores the patient ID, builds every control in code and fills the list from the
 * database through the shared ObmeLio.conn. Add inserts a row and then reloads the whole list,
 * while Remove takes the selected entry out of the list and deletes its row directly. Done
 * refreshes AddExpenseForm's categories before closing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace ObmeLio
{
	public class ExpenseManageCategoriesForm : Form
	{
		private ListBox categoryListBox;
		private TextBox categoryTextBox;
		/// <summary>
		/// Set once in the constructor and used by both LoadList and Add.
		/// </summary>
		private long activePatientId;
		private IContainer components = null;

		public ExpenseManageCategoriesForm(long patientId)
		{
			// Sets the client size and the components container before BuildLayout places controls
			// inside that area.
			InitializeComponent();
			this.Name = "ExpenseManageCategoriesForm";
			this.activePatientId = patientId;
			
			BuildLayout();
			ObmeLio.SetTheme(this);
		}

		private void BuildLayout()
		{
			this.Font = new Font("Microsoft Sans Serif", 10, FontStyle.Regular);
			MakeListBox();
			MakeButtons();
			LoadList();
		}

		private void MakeListBox()
        {
			categoryListBox = new ListBox();
			categoryListBox.Location = new Point(20, 20);
			categoryListBox.Size = new Size(200, 250);
			// The list shows each item's Name while keeping the whole ExpenseCategory, which
			// RemoveButtonClicked casts back to get the Id.
			categoryListBox.DisplayMember = "Name";

			this.Controls.Add(categoryListBox);

			Label categoryLabel = new Label();
			categoryLabel.Text = "Category";
			categoryLabel.Location = new Point(230, 20);
			this.Controls.Add(categoryLabel);

			categoryTextBox = new TextBox();
			categoryTextBox.Location = new Point(330, 20);
			// Adds 40 pixels to the text box's default width and keeps its height.
			categoryTextBox.Size = new Size(categoryTextBox.Width + 40, categoryTextBox.Height);
			this.Controls.Add(categoryTextBox);

		}

		private void MakeButtons()
		{
			Button done = new Button();
			done.Text = "Done";
			done.Click += new EventHandler(DoneButtonClicked);
			done.Location = new Point(480, 300);
			this.Controls.Add(done);

			Button addItem = new Button();
			addItem.Text = "Add";
			addItem.Location = new Point(500, 20);
			addItem.Click += new EventHandler(AddButtonClicked);
			// Pressing Enter anywhere in the form runs AddButtonClicked.
			this.AcceptButton = addItem;
			this.Controls.Add(addItem);

			Button removeItem = new Button();
			removeItem.Text = "Remove";
			removeItem.Location = new Point(80, 300);
			removeItem.Click += new EventHandler(RemoveButtonClicked);
			this.Controls.Add(removeItem);
		}

		private void RemoveButtonClicked(Object sender, EventArgs e)
		{
			if (categoryListBox.SelectedIndex == -1)
			{
				MessageBox.Show("You must first select a category to remove.");
				return;
			}

			// Returns without changing anything unless the user confirms.
			bool yes = Util.AreYouSure();
			if (!yes)
			{
				return;
			}

			int selected = categoryListBox.SelectedIndex;
			if (selected != -1)
			{
				ExpenseCategory category = (ExpenseCategory)categoryListBox.SelectedItem;
				// The entry leaves the list before the database delete. If that delete throws,
				// Util.Error reports it and the row reappears on the next LoadList.
				categoryListBox.Items.RemoveAt(selected);

				//now delete from the database entirely
				ExpenseCategory.DeleteById(ObmeLio.conn, category.Id);
			}
		}

		private void AddButtonClicked(Object sender, EventArgs e)
		{
			// Only null or empty text is rejected; a name of spaces is inserted.
			if (string.IsNullOrEmpty(categoryTextBox.Text))
			{
				MessageBox.Show("A Category Name is required");
				return;
			}

			ExpenseCategory ec = new ExpenseCategory();
			ec.PatientId = activePatientId;
			ec.Name = categoryTextBox.Text;

			// The returned ID is not used, because LoadList reloads every row with its stored ID.
			ExpenseCategory.Insert(ObmeLio.conn, ec);

			this.categoryTextBox.Text = "";

			this.LoadList();
		}

		private void DoneButtonClicked(Object sender, EventArgs e)
		{
			//reload the categories that are available for display
			//in the Choose Category form
			AddExpenseForm.LoadCategories();

			//close this form and return control to the caller
			this.Close();
		}

		private void LoadList()
		{
			this.categoryListBox.Items.Clear();

			List<ExpenseCategory> list = ExpenseCategory.GetCategoriesByPatientId(ObmeLio.conn, this.activePatientId);
			foreach (ExpenseCategory c in list)
			{
				// The exact, case-sensitive name "NO CATEGORY" is left out, so that row can't be
				// selected for removal here; "No Category" would still appear.
				if (c.Name.Equals("NO CATEGORY")) continue;
				this.categoryListBox.Items.Add(c);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			components = new Container();
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(600, 340);
			this.Text = "Manage Expense Categories";
			this.StartPosition = FormStartPosition.Manual;
			this.Location = new Point(350, 150);
		}
	}
}
