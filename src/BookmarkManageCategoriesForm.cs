using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ObmeLio
{
    /// <summary>
    /// Dialog for adding and removing one patient's bookmark categories. Every change is written to
    /// the database at once; Done does not save anything.
    /// </summary>
    public class BookmarkManageCategoriesForm : Form
    {
        private ListBox bookmarkListBox;
        private TextBox categoryTextBox;
        private long activePatientId;
        public BookmarkManageCategoriesForm(long patientId)
        {
            InitializeComponent();
            this.Name = "BookmarkManageCategoriesForm";
            activePatientId = patientId;
            BuildLayout();
            ObmeLio.SetTheme(this);
        }

        /// <summary>
        /// LoadList fills the list box that MakeListBox creates, so it has to run last.
        /// </summary>
        void BuildLayout()
        {
            this.Font = new Font("Microsoft Sans Serif", 10, FontStyle.Regular);
            MakeListBox();
            MakeButtons();
            LoadList();
        }


        void MakeListBox()
        {
            bookmarkListBox = new ListBox();
            bookmarkListBox.Location = new Point(20, 20);
            bookmarkListBox.Size = new Size(200, 250);
            bookmarkListBox.DisplayMember = "Name";
            this.Controls.Add(bookmarkListBox);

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
            Button b2 = new Button();
            b2.Text = "Done";
            b2.Click += new EventHandler(DoneButtonClicked);
            b2.Location = new Point(480, 300);
            this.Controls.Add(b2);

            Button b1 = new Button();
            b1.Text = "Add";
            b1.Location = new Point(500, 20);
            b1.Click += new EventHandler(AddButtonClicked);
            // Enter pressed in the category box triggers Add.
            AcceptButton = b1;
            this.Controls.Add(b1);

            Button b = new Button();
            b.Text = "Remove";
            b.Location = new Point(80, 300);
            b.Click += new EventHandler(RemoveButtonClicked);
            this.Controls.Add(b);

        }

        private void RemoveButtonClicked(object sender, System.EventArgs e)
        {

            if (bookmarkListBox.SelectedIndex == -1)
            {
                MessageBox.Show(
                    "You must first select a category to remove.");
                return;
                    
            }
            if (!Util.AreYouSure())
                return;
            int i = bookmarkListBox.SelectedIndex;
            if (i == -1)
                return;         
            BookmarkCategory cat = (BookmarkCategory)
                bookmarkListBox.SelectedItem;
            // The item leaves the list before the row is deleted; if the delete fails, the
            // category shows up again the next time the list loads.
            bookmarkListBox.Items.RemoveAt(i);
            BookmarkCategory.DeleteById(ObmeLio.conn, cat.Id);
        }

        void AddButtonClicked(object sender, EventArgs e)
        {
            // Only empty text is rejected; a name of spaces or one already in the list is still
            // inserted.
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
            LoadList();
        }

        /// <summary>
        /// AddBookmarkForm.LoadCategories runs before the dialog is disposed, whether or not
        /// anything changed.
        /// </summary>
        void DoneButtonClicked(object sender, EventArgs e)
        {
            AddBookmarkForm.LoadCategories();
            this.Close();
        }

        void LoadList()
        {
            bookmarkListBox.Items.Clear();
            List<BookmarkCategory> cats = BookmarkCategory.GetCategoriesByPatientId(
                ObmeLio.conn, activePatientId);
            foreach (BookmarkCategory cat in cats)
            {
                // Keeps "NO CATEGORY" out of the list so it cannot be selected for removal. The
                // match is exact and case-sensitive.
                if (cat.Name.Equals("NO CATEGORY"))
                    continue;
                bookmarkListBox.Items.Add(cat);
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
