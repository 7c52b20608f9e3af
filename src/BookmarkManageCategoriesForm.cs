/*
 * A dialog for editing one patient's bookmark categories. The list on the left shows the names
 * from BookmarkCategory.GetCategoriesByPatientId except "NO CATEGORY". The text box and Add button
 * insert a new name, and Remove deletes the selected one after a confirmation. Each change goes
 * straight to the database through ObmeLio.conn. Done tells AddBookmarkForm to reload its
 * categories before the dialog closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ObmeLio
{
    public class BookmarkManageCategoriesForm : Form
    {
        private ListBox categoryListBox;
        private TextBox categoryTextBox;
        private long activePatientId;
        /// <summary>
        /// InitializeComponent sets size, title and position first. activePatientId has to be set
        /// before BuildLayout, because BuildLayout ends with LoadList, which queries by that ID.
        /// </summary>
        public BookmarkManageCategoriesForm(long patientId)
        {
            InitializeComponent();
            this.Name = "BookmarkManageCategoriesForm";
            activePatientId = patientId;
            BuildLayout();
            ObmeLio.SetTheme(this);
        }

        void BuildLayout()
        {
            this.Font = new Font("Microsoft Sans Serif", 10, FontStyle.Regular);
            MakeListBox();
            MakeButtons();
            LoadList();
        }


        void MakeListBox()
        {
            categoryListBox = new ListBox();
            categoryListBox.Location = new Point(20, 20);
            categoryListBox.Size = new Size(200, 250);
            // The items are the BookmarkCategory objects themselves, shown by their Name property,
            // so Remove can read the selected item's Id back.
            categoryListBox.DisplayMember = "Name";
            this.Controls.Add(categoryListBox);

            Label categoryLabel = new Label();
            categoryLabel.Text = "Category";
            categoryLabel.Location = new Point(230, 20);
            this.Controls.Add(categoryLabel);

            categoryTextBox = new TextBox();
            categoryTextBox.Location = new Point(330, 20);
            categoryTextBox.Size = new Size(
                categoryTextBox.Width + 40, categoryTextBox.Height);
            this.Controls.Add(categoryTextBox);
        }

        void MakeButtons()
        {
            Button doneButton = new Button();
            doneButton.Text = "Done";
            doneButton.Click += new EventHandler(DoneButtonClicked);
            doneButton.Location = new Point(480, 300);
            this.Controls.Add(doneButton);

            Button addButton = new Button();
            addButton.Text = "Add";
            addButton.Location = new Point(500, 20);
            addButton.Click += new EventHandler(AddButtonClicked);
            // AcceptButton makes Enter anywhere in the form run Add, so typing a name and pressing
            // Enter adds it.
            AcceptButton = addButton;
            this.Controls.Add(addButton);

            Button removeButton = new Button();
            removeButton.Text = "Remove";
            removeButton.Location = new Point(80, 300);
            removeButton.Click += new EventHandler(RemoveButtonClicked);
            this.Controls.Add(removeButton);

        }

        /// <summary>
        /// The selection is checked before the confirmation and again after it. The item leaves the
        /// list before its row is deleted, and the list is not reloaded afterwards.
        /// </summary>
        private void RemoveButtonClicked(object sender, System.EventArgs e)
        {

            if (categoryListBox.SelectedIndex == -1)
            {
                MessageBox.Show(
                    "You must first select a category to remove.");
                return;
                    
            }
            if (!Util.AreYouSure())
                return;
            int i = categoryListBox.SelectedIndex;
            if (i == -1)
                return;         
            BookmarkCategory cat = (BookmarkCategory)
                categoryListBox.SelectedItem;
            categoryListBox.Items.RemoveAt(i);
            BookmarkCategory.DeleteById(ObmeLio.conn, cat.Id);
        }

        void AddButtonClicked(object sender, EventArgs e)
        {
            // Only an empty box is rejected; names made only of spaces, and names already in the
            // list, are inserted.
            if (string.IsNullOrEmpty(categoryTextBox.Text))
            {
                MessageBox.Show("A Category Name is required");
                return;
            }
            BookmarkCategory cat = new BookmarkCategory();
            cat.PatientId = activePatientId;
            cat.Name = categoryTextBox.Text;
            BookmarkCategory.Insert(ObmeLio.conn, cat);
            categoryTextBox.Text = "";
            // Reloading, rather than appending, puts the new name in its sorted place and gives it
            // the ID the database assigned.
            LoadList();
        }

        void DoneButtonClicked(object sender, EventArgs e)
        {
            // LoadCategories is called on the AddBookmarkForm type itself, so no reference to a
            // particular form is needed here.
            AddBookmarkForm.LoadCategories();
            this.Close();
        }

        void LoadList()
        {
            categoryListBox.Items.Clear();
            List<BookmarkCategory> cats = BookmarkCategory.GetCategoriesByPatientId(
                ObmeLio.conn, activePatientId);
            foreach (BookmarkCategory cat in cats)
            {
                // The match is exact and case-sensitive, so a category named "No Category" would
                // still be listed. The hidden row stays in the database.
                if (cat.Name.Equals("NO CATEGORY"))
                    continue;
                categoryListBox.Items.Add(cat);
            }
        }

        /// <summary>
        /// Disposes the designer container when the form is disposed, then lets the base Form
        /// dispose its controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private System.ComponentModel.IContainer components = null;
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(600, 340);
            this.Text = "Manage Bookmark Categories";
            this.Name = "BookmarkManageCategoriesForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Location = new Point(350, 150);
        }

    }
}
