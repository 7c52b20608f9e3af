/*
 * Shows a dialog where the user lists, adds and removes goal categories for one patient. The
 * constructor stores the patient id before BuildLayout, because LoadList, which BuildLayout calls,
 * queries categories for that id. Add inserts a row and reloads the whole list from the database.
 * Remove takes the selected item out of the list and deletes its row, without reloading. Done has
 * AddGoalForm reload its categories and then closes. All database work goes through GoalCategory
 * on the shared ObmeLio.conn connection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace ObmeLio
{
    public class GoalManageCategoriesForm : Form
    {
        ListBox categoryListBox;
        TextBox categoryTextBox;
        long activePatientId;
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// InitializeComponent runs first, so size, title and position are set before any control
        /// is added. SetTheme runs last, after every control exists.
        /// </summary>
        public GoalManageCategoriesForm(long patientId)
        {
            InitializeComponent();
            Name = "GoalManageCategoriesForm";

            activePatientId = patientId;

            BuildLayout();
            ObmeLio.SetTheme(this);
        }

        /// <summary>
        /// Draw the entire form layout
        /// </summary>
        void BuildLayout()
        {
            // The font is set before the controls are created, so controls that do not set their
            // own font take this one from the form.
            this.Font = new Font("Microsoft Sans Serif", 10);
            MakeListBox();
            MakeButtons();
            // Must follow MakeListBox, since LoadList fills categoryListBox, which is created
            // there.
            LoadList();
        }




        /// <summary>
        /// Draw the ListBox of categories and the controls for entering a new category.
        /// </summary>
        void MakeListBox()
        {
            categoryListBox = new ListBox();
            categoryListBox.Location = new Point(20, 20);
            categoryListBox.Size = new Size(200, 250);
            // Items are whole GoalCategory objects. DisplayMember shows their Name, and
            // RemoveButtonClicked casts the selected item back to GoalCategory to get its Id.
            categoryListBox.DisplayMember = "Name";

            Controls.Add(categoryListBox);

            Label label = new Label();
            label.Text = "Category";
            label.Location = new Point(230, 20);
            Controls.Add(label);

            categoryTextBox = new TextBox();
            categoryTextBox.Location = new Point(330, 20);
            // Keeps the default height and widens the default width by 40 pixels.
            categoryTextBox.Size = new Size(categoryTextBox.Width + 40, categoryTextBox.Height);
            Controls.Add(categoryTextBox);
        }


        /// <summary>
        /// Draws the form buttons
        /// </summary>
        void MakeButtons()
        {
            Button button = new Button();
            button.Text = "Done";
            button.Click += new EventHandler(DoneButtonClicked);
            button.Location = new Point(480, 300);
            Controls.Add(button);

            button = new Button();
            button.Text = "Add";
            button.Location = new Point(500, 20);
            button.Click += new EventHandler(AddButtonClicked);
            // Pressing Enter anywhere in the form triggers Add.
            AcceptButton = button;
            Controls.Add(button);

            button = new Button();
            button.Text = "Remove";
            button.Location = new Point(80, 300);
            button.Click += new EventHandler(RemoveButtonClicked);
            Controls.Add(button);
        }



        /// <summary>
        /// Removes the selected option from the list
        /// </summary>
        void RemoveButtonClicked(object sender, EventArgs e)
        {
            // SelectedIndex is -1 when nothing is selected.
            if (categoryListBox.SelectedIndex == -1)
            {
                MessageBox.Show("You must first select a category to remove.");
                return;
            }

            // Returns without changing anything when Util.AreYouSure returns false.
            if (!Util.AreYouSure())
                return;

            int selectedIndex = categoryListBox.SelectedIndex;
            if (selectedIndex == -1)
                return;

            GoalCategory category = (GoalCategory)categoryListBox.SelectedItem;
            // The item is removed by index instead of reloading the list. The row is deleted
            // afterwards using the Id taken from the item.
            categoryListBox.Items.RemoveAt(selectedIndex);
            GoalCategory.DeleteById(ObmeLio.conn, category.Id);
        }


        /// <summary>
        /// Adds a category to the database and reloads the list
        /// </summary>
        void AddButtonClicked(object sender, EventArgs e)
        {
            // Only null or empty text is rejected, so a name made only of spaces is accepted.
            if (string.IsNullOrEmpty(categoryTextBox.Text))
            {
                MessageBox.Show("A Category Name is required");
                return;
            }
            GoalCategory category = new GoalCategory();
            category.PatientId = activePatientId;
            category.Name = categoryTextBox.Text;

            // The returned ID is not used here; LoadList reloads the rows, new ID included.
            GoalCategory.Insert(ObmeLio.conn, category);
            categoryTextBox.Text = "";
            LoadList();
        }


        /// <summary>
        /// Reloads the categories of the goal form and closes
        /// </summary>
        void DoneButtonClicked(object sender, EventArgs e)
        {
            // AddGoalForm.LoadCategories is called as a static method before the dialog closes.
            AddGoalForm.LoadCategories();
            Close();
        }

        /// <summary>
        /// Loads the patient's goal categories into the listbox
        /// </summary>
        void LoadList()
        {
            // Clearing first keeps a reload from adding each category a second time.
            categoryListBox.Items.Clear();

            List<GoalCategory> categories = GoalCategory.GetCategoriesByPatientId(ObmeLio.conn, activePatientId);
            // The name check is exact and case-sensitive, so only the seeded spelling "NO
            // CATEGORY" is hidden.
            foreach (GoalCategory category in categories)
            {
                //No need to offer to delete the default "NO CATEGORY"
                if(!category.Name.Equals("NO CATEGORY"))
                    categoryListBox.Items.Add(category);
            }
        }


        /// <summary>
        /// Clean Up
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // components is only disposed when Dispose is called with disposing true.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }






        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(600, 340);
            this.Text = "Manage Goal Categories";
            this.Name = "GoalManageCategoriesForm";



            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Location = new Point(350, 150);

        }

        #endregion
    }
}
