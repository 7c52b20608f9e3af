using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Data.SQLite;

namespace ObmeLio
{
    /// <summary>
    /// Lists one patient's to-do categories and lets the user add and remove them. Every change
    /// goes straight to the database through ObmeLio.conn, and the list is then rebuilt from
    /// the table.
    /// </summary>
    public class ToDoManageCategoriesForm : Form
    {
        /// <summary>
        /// Set once in the constructor. Every query and insert here uses it as the patient filter.
        /// </summary>
        private long activePatientId;
        private TextBox categoryNameTextBox;
        private ListBox categoryListBox;
        private Button addButton;
        private Button removeButton;
        private Button doneButton;
        private System.ComponentModel.IContainer components = null;


        public ToDoManageCategoriesForm(long patientId)
        {
            activePatientId = patientId;
            InitializeComponent();
           
            this.Name = "ToDoManageCategoriesForm";

            BuildLayout();

            // Runs last, after every control has been added to the form.
            ObmeLio.SetTheme(this);
            
        }

        private void BuildLayout()
        {
            this.Font = new Font("Microsoft Sans Serif", 10, FontStyle.Regular);

            this.categoryListBox = new ListBox();
            this.categoryListBox.DisplayMember = "Name";
            this.categoryListBox.Size = new Size(200, 300);
            this.categoryListBox.Location = new Point(20, 20);
            this.Controls.Add(this.categoryListBox);

            this.MakeFields();
            this.MakeButtons();
            LoadList();


            
        }

        private void MakeFields()
        {
            Label lbl = new Label();
            lbl.Text = "Add Category";
            lbl.Location = new Point(240, 20 + 10);
            this.Controls.Add(lbl);


            this.categoryNameTextBox = new TextBox();
            // Widens the box by 50 pixels beyond its default width and keeps the default height.
            this.categoryNameTextBox.Size = new Size(categoryNameTextBox.Width + 50, categoryNameTextBox.Height);
            this.categoryNameTextBox.Location = new Point(400, 20 + 10);
            this.Controls.Add(this.categoryNameTextBox);

        }

        private void MakeButtons()
        {


            this.addButton = new Button();
            this.addButton.Text = "Add";
            this.addButton.Location = new Point(560, 30);
            this.addButton.Click += new EventHandler(AddButtonClicked);
            this.Controls.Add(this.addButton);

            this.removeButton = new Button();
            this.removeButton.Text = "Remove";
            this.removeButton.Location = new Point(80, 330);
            this.removeButton.Click += new EventHandler(RemoveButtonClicked);
            this.Controls.Add(this.removeButton);

            this.doneButton = new Button();
            this.doneButton.Text = "Done";
            this.doneButton.Location = new Point(560, 330);
            this.doneButton.Click += new EventHandler(DoneButtonClicked);
            this.Controls.Add(this.doneButton);

            // Pressing Enter on the form triggers Add.
            this.AcceptButton = this.addButton;

        }

        private void AddButtonClicked(Object sender, EventArgs e)
        {
            // Only null or empty text is refused, so a name made only of spaces is saved.
            if (String.IsNullOrEmpty(this.categoryNameTextBox.Text))
            {
                MessageBox.Show("A Category Name is required");
                return;
            }

            ToDoCategory category = new ToDoCategory();
            category.PatientId = this.activePatientId;
            category.Name = this.categoryNameTextBox.Text;
            // The returned key is not used. LoadList reads the new row back from the table, Id
            // included.
            ToDoCategory.Insert(ObmeLio.conn, category);
            this.categoryNameTextBox.Text = "";
            
            LoadList();
        }

        private void DoneButtonClicked(Object sender, EventArgs e)
        {

            this.Close();

        }
        private void RemoveButtonClicked(Object sender, EventArgs e)
        {
            int index = this.categoryListBox.SelectedIndex;
            if (index == -1)
            {
                MessageBox.Show("Select the category you wish to delete");
                return;
            }
            // The user can cancel through Util.AreYouSure, and in that case nothing is deleted.
            if (Util.AreYouSure() == false)
            {
                return;
            }

            ToDoCategory c = (ToDoCategory)this.categoryListBox.SelectedItem;
            if (c != null)
            {
                ToDoCategory.DeleteById(ObmeLio.conn, c.Id);
                // LoadList right after clears and refills the items anyway, so this removal only
                // matters until that reload.
                this.categoryListBox.Items.RemoveAt(index);
            }
            LoadList();
        }
        private void LoadList()
        {
            this.categoryListBox.Items.Clear();
            List<ToDoCategory> categories = ToDoCategory.GetCategoriesByPatientId(ObmeLio.conn, this.activePatientId);
            foreach (ToDoCategory c in categories)
            {
                // Hides the seeded 'NO CATEGORY' row, so it cannot be selected or removed here.
                // The match is exact and case-sensitive.
                if (c.Name.Equals("NO CATEGORY") == false)
                {
                    this.categoryListBox.Items.Add(c);
                }
            }

        }


        protected override void Dispose(bool disposing)
        {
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
            this.ClientSize = new System.Drawing.Size(660, 375);
            this.Text = "Manage ToDo Categories";
            this.StartPosition = FormStartPosition.Manual;
            this.Location = new System.Drawing.Point(350, 150);

        }

    }

}
