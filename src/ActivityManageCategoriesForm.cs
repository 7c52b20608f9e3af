/*
 * Lets the user list, add and remove one patient's activity categories, working directly on the
 * ACTIVITY_CATEGORY table through the shared ObmeLio.conn. Each add reloads the whole list from
 * the database. A remove drops the item from the list box first and then deletes its row. The "NO
 * CATEGORY" entry is never listed, so it cannot be removed here. Done calls the static
 * AddActivityForm.LoadCategories and then closes the form.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

namespace ObmeLio
{
    public class ActivityManageCategoriesForm : Form
    {
        
        /// <summary>
        /// The patient whose categories are shown. It is fixed for the life of the form and stamped
        /// on every new category.
        /// </summary>
        private long activePatientId;
        private ListBox categoryListBox;
        private TextBox categoryTextBox;
        private System.ComponentModel.IContainer components = null;


        /*
         * Constructor
         */
        public ActivityManageCategoriesForm (long patientId)
        {
            InitializeComponent();
            this.Name = "ActivitiesManageCategoriesForm";
            activePatientId = patientId;
            BuildLayout();
            ObmeLio.SetTheme(this);
        }

        private void BuildLayout ()
        {
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 10, System.Drawing.FontStyle.Regular);
            MakeListBox();
            MakeButtons();
            LoadList();
        }

        private void MakeListBox()
        {
            categoryListBox = new ListBox();
            categoryListBox.Location = new Point(20, 20);
            categoryListBox.Size = new Size(200, 250);
            // Items are ActivityCategory objects shown by their Name, so RemoveButtonClicked can
            // cast the selected item back and read its Id.
            categoryListBox.DisplayMember = "Name";
            this.Controls.Add(categoryListBox);


            Label label = new Label();
            label.Text = "Category";
            label.Location = new Point(230, 20);
            this.Controls.Add(label);

            categoryTextBox = new TextBox();
            categoryTextBox.Location = new Point(330, 20);
            categoryTextBox.Size = new Size(categoryTextBox.Width + 40, categoryTextBox.Height);
            this.Controls.Add(categoryTextBox);
        }

        private void MakeButtons ()
        {
            /* Done button */
            Button doneButton = new Button();
            doneButton.Text = "Done";
            doneButton.Click += new EventHandler (DoneButtonClicked);
            doneButton.Location = new Point (480, 300);
            this.Controls.Add(doneButton);

            /* Button to add to the category list */
            Button addButton = new Button();
            addButton.Text = "Add";
            addButton.Location = new Point(500, 20);
            addButton.Click += new EventHandler(AddButtonClicked);
            // Pressing Enter in the form triggers Add, so a name typed in the text box can be
            // submitted from the keyboard.
            this.AcceptButton = addButton;
            this.Controls.Add(addButton);

            /* Button to remove category */
            Button removeButton = new Button();
            removeButton.Text = "Remove";
            removeButton.Location = new Point(80, 300);
            removeButton.Click += new EventHandler(RemoveButtonClicked);
            this.Controls.Add(removeButton);
        }

        private void RemoveButtonClicked (object sender, EventArgs e)
        {
            // Confirmation is asked only after a category is selected. Declining leaves both the
            // list and the table unchanged.
            if (categoryListBox.SelectedIndex == -1)
            {
                MessageBox.Show("You must first select a category to remove.");
            }
            else if (Util.AreYouSure() == false)
            {
                return;
            }
            else
            {
                Int32 itemIdx = categoryListBox.SelectedIndex;
                if (itemIdx != -1)
                {
                    ActivityCategory c = (ActivityCategory)categoryListBox.SelectedItem;
                    // The list entry is removed before the row is deleted. If the delete throws,
                    // Util.Error reports it and the entry stays out of the list until the next
                    // LoadList.
                    categoryListBox.Items.RemoveAt(itemIdx);
                    ActivityCategory.DeleteById(ObmeLio.conn, c.Id);
                }

            }
        }

        private void AddButtonClicked (object sender, EventArgs e)
        {
            // Only an empty box is rejected; a name made of spaces, or one that repeats an
            // existing name, is inserted.
            if (String.IsNullOrEmpty(categoryTextBox.Text))
            {
                MessageBox.Show("A Category Name is required");
            }
            else
            {
                ActivityCategory c = new ActivityCategory();
                c.PatientId = activePatientId;
                c.Name = categoryTextBox.Text;
                ActivityCategory.Insert(ObmeLio.conn, c);
                categoryTextBox.Text = "";
                // Reloading from the table, instead of adding the object to the list, puts the new
                // name at its ORDER BY NAME position.
                LoadList();
            }
        }

        private void DoneButtonClicked (object sender, EventArgs e)
        {
            AddActivityForm.LoadCategories();
            this.Close();
        }

        private void LoadList()
        {
            categoryListBox.Items.Clear();
            List<ActivityCategory> list = ActivityCategory.GetCategoriesByPatientId(ObmeLio.conn, activePatientId);
            foreach (ActivityCategory a in list)
            {
                // The if has no braces, so it guards only the Items.Add below it: every category
                // except one named exactly "NO CATEGORY" is listed.
                if (!a.Name.Equals("NO CATEGORY"))

                categoryListBox.Items.Add(a);
            }

        }

        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(600, 340);
            this.Text = "Manage Activies Categories";
            this.Name = "ActivitiesManageCategoriesForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Location = new System.Drawing.Point(350, 150);
        }

    }
}
