/*
 * Lets the user list, add and remove one patient's exercise categories, backed by ExerciseCategory
 * on the shared ObmeLio.conn connection. The list box holds ExerciseCategory objects and shows
 * their Name through DisplayMember, so a selected item still carries its database Id. Adding
 * reloads the whole list from the database. Removing takes the item out of the list box and the
 * table without a reload. Done calls the static AddExerciseForm.LoadExerciseCategories before
 * closing the form.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ObmeLio
{
    public class ExerciseManageCategoriesForm : Form
    {
        ListBox categoryListBox;
        TextBox categoryTextBox;
        long activePatientId;
        private System.ComponentModel.IContainer components = null;

        public ExerciseManageCategoriesForm(long patientId)
        {
            InitializeComponent();
            this.Name = "ExerciseManageCategoriesForm";
            // activePatientId must be set before BuildLayout, because BuildLayout ends with
            // LoadList, which queries by this id.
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
            categoryListBox.Location = new System.Drawing.Point(20, 20);
            categoryListBox.Size = new System.Drawing.Size(200, 250);
            // With DisplayMember set to "Name", each entry shows the category's Name property
            // instead of the object's ToString text.
            categoryListBox.DisplayMember = "Name";
            this.Controls.Add(categoryListBox);

            Label l = new Label();
            l.Text = "Category";
            l.Location = new System.Drawing.Point(230, 20);
            this.Controls.Add(l);

            categoryTextBox = new TextBox();
            categoryTextBox.Location = new System.Drawing.Point(330, 20);
            // Keeps the default height and widens the box by 40 pixels, so it ends just before the
            // Add button at x 500.
            categoryTextBox.Size = new System.Drawing.Size(categoryTextBox.Width + 40, categoryTextBox.Height);
            this.Controls.Add(categoryTextBox);
        }

        private void MakeButtons()
        {
            Button doneButton = new Button();
            doneButton.Text = "Done";
            doneButton.Click += new System.EventHandler(DoneButtonClicked);
            doneButton.Location = new System.Drawing.Point(480, 300);
            this.Controls.Add(doneButton);

            Button addButton = new Button();
            addButton.Text = "Add";
            addButton.Location = new System.Drawing.Point(500, 20);
            addButton.Click += new System.EventHandler(AddButtonClicked);
            // Setting AcceptButton lets the Enter key in the text box add the typed category.
            AcceptButton = addButton;
            this.Controls.Add(addButton);

            Button removeButton = new Button();
            removeButton.Text = "Remove";
            removeButton.Location = new System.Drawing.Point(80, 300);
            removeButton.Click += new System.EventHandler(RemoveButtonClicked);
            this.Controls.Add(removeButton);
        }

        private void RemoveButtonClicked(Object sender, System.EventArgs e)
        {
            // SelectedIndex is -1 when nothing is selected.
            if (categoryListBox.SelectedIndex == -1)
            {
                MessageBox.Show("You must first select a category to remove.");
            }
            else
            {
                bool answer = Util.AreYouSure();
                if (answer == true)
                {
                    int index = categoryListBox.SelectedIndex;
                    // The index is read again after the confirmation dialog, and the -1 guard is
                    // repeated for that value.
                    if (index != -1)
                    {
                        ExerciseCategory category = (ExerciseCategory)categoryListBox.SelectedItem;     // this needed, in order to delete It by Id & 
                        categoryListBox.Items.RemoveAt(index);										    // by the value of Id itself in the Delete call
                        // The item leaves the list before the row is deleted. If DeleteById fails,
                        // Util.Error reports it, and the category reappears at the next LoadList.
                        ExerciseCategory.DeleteById(ObmeLio.conn, category.Id);
                    }
                }
            }
        }

        private void AddButtonClicked(Object sender, System.EventArgs e)
        {
            // Only null or "" is rejected. Whitespace such as "  " and names that already exist
            // are inserted.
            if (String.IsNullOrEmpty(categoryTextBox.Text))
            {
                MessageBox.Show("A Category Name is required");
                return;
            }

            ExerciseCategory c = new ExerciseCategory();
            c.PatientId = activePatientId;
            c.Name = categoryTextBox.Text;
            // The new row appears because LoadList rereads the patient's categories, which also
            // places it in NAME order.
            ExerciseCategory.Insert(ObmeLio.conn, c);
            categoryTextBox.Text = "";
            LoadList();
        }

        private void DoneButtonClicked(Object sender, System.EventArgs e)
        {
            AddExerciseForm.LoadExerciseCategories();
            Close();
        }

        private void LoadList()
        {
            // Clearing first stops a reload from showing each category twice.
            categoryListBox.Items.Clear();
            List<ExerciseCategory> categories = ExerciseCategory.GetCategoriesByPatientId(ObmeLio.conn, activePatientId);
            foreach (ExerciseCategory c in categories)
            {
                // Equals is case-sensitive, so a category named "No Category" would still be
                // listed.
                if (!c.Name.Equals("NO CATEGORY"))    // Dont show the default category, because you can't delete it.
                {
                    categoryListBox.Items.Add(c);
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
            this.ClientSize = new System.Drawing.Size(600, 340);
            this.Text = "Manage Exercise Categories";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Location = new System.Drawing.Point(350, 150);
        }
    }
}
