/*
 * Builds a dialog that creates or edits one bookmark of the active patient. The constructor
 * records the patient id and bookmark id, lays out the controls, fills them from the stored row
 * when the id is not zero, and then applies the theme. Category names come from the public static
 * LoadCategories, which MakeFields calls while building the combo box. Because the patient id and
 * the combo box are static, every later call serves the form constructed last. Save writes a new
 * row or overwrites the edited one, refreshes the bookmark tab's list, and closes; Cancel only
 * closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ObmeLio
{
    /// <summary>
    /// Dialog for creating a bookmark (editId 0) or editing the stored bookmark with that id.
    /// Saving refreshes the bookmark list and closes the form.
    /// </summary>
    public class AddBookmarkForm : Form
    {
        /// <summary>
        /// Static so the static LoadCategories can read them; they belong to the form built last.
        /// </summary>
        private static long activePatientId;
        /// <summary>
        /// Holds category names as plain strings, so SelectedItem is a string both when a bookmark
        /// is loaded and when it is saved.
        /// </summary>
        private static ComboBox categoryComboBox;

        /// <summary>
        /// Zero selects Insert on save; any other value is the row that LoadDataForEditing reads
        /// and Update overwrites.
        /// </summary>
        private long editId;
        // The stored date of the bookmark being edited; a new bookmark gets the time of saving.
        private string date;

        private Button saveButton;
        private Button cancelButton;
        private TextBox titleTextBox;
        private TextBox webAddressTextBox;
        private TextBox descriptionTextBox;
        private TextBox notesTextBox;
        private IContainer components = null;

        public AddBookmarkForm(long patientId, long bookmarkId)
        {
            // Set before BuildLayout, because MakeFields calls LoadCategories, which queries the
            // categories with this id.
            activePatientId = patientId;
            this.editId = bookmarkId;

            this.InitializeComponent();

            this.Name = "AddBookmarkForm";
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
            // Set before any control is created; child controls that set no font of their own take
            // the form's font.
            this.Font = new Font("Microsoft Sans Serif", 10.0F, FontStyle.Regular);

            MakeButtons();
            MakeFields();
        }

        private void MakeFields()
        {
            // Rows sit 40 pixels apart, with labels at x 50 and inputs at x 200: title at 40,
            // category at 80, web address at 120, description at 160 and notes at 200. The
            // 100-pixel notes box ends at 300, above the buttons at 360 in the 400-high client
            // area.
            int top = 40;
            int labelLeft = 50;

            Label titleLabel = new Label();
            titleLabel.Text = "Title";
            titleLabel.Location = new Point(labelLeft, top);
            Controls.Add(titleLabel);

            titleTextBox = new TextBox();
            titleTextBox.Location = new Point(200, top);
            // Keeps the default height and widens the default width by 140 pixels.
            titleTextBox.Size = new Size(titleTextBox.Width + 140, titleTextBox.Height);
            Controls.Add(titleTextBox);

            top += 40;

            Label categoryLabel = new Label();
            categoryLabel.Text = "Category";
            categoryLabel.Location = new Point(labelLeft, top);
            Controls.Add(categoryLabel);

            categoryComboBox = new ComboBox();
            categoryComboBox.Location = new Point(200, top);
            // DropDownList accepts only listed names, so the saved category is one of the
            // patient's categories, or null when nothing is selected.
            categoryComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            Controls.Add(categoryComboBox);

            Button manageButton = new Button();
            manageButton.Text = "Manage...";
            manageButton.Location = new Point(350, top);
            manageButton.Click += ManageCategoriesButtonClicked;
            Controls.Add(manageButton);

            // The categories offered are the active patient's bookmark categories.
            LoadCategories();

            top += 40;

            Label webAddressLabel = new Label();
            webAddressLabel.Text = "Web Address";
            webAddressLabel.Location = new Point(labelLeft, top);
            Controls.Add(webAddressLabel);

            webAddressTextBox = new TextBox();
            webAddressTextBox.Location = new Point(200, top);
            webAddressTextBox.Size = new Size(300, webAddressTextBox.Height);
            Controls.Add(webAddressTextBox);

            top += 40;

            Label descriptionLabel = new Label();
            descriptionLabel.Text = "Description";
            descriptionLabel.Location = new Point(labelLeft, top);
            Controls.Add(descriptionLabel);

            descriptionTextBox = new TextBox();
            descriptionTextBox.Location = new Point(200, top);
            descriptionTextBox.Size = new Size(300, descriptionTextBox.Height);
            Controls.Add(descriptionTextBox);

            top += 40;

            Label notesLabel = new Label();
            notesLabel.Text = "Notes";
            notesLabel.Location = new Point(labelLeft, top);
            Controls.Add(notesLabel);

            notesTextBox = new TextBox();
            notesTextBox.Location = new Point(200, top);
            notesTextBox.Size = new Size(300, 100);
            notesTextBox.Multiline = true;
            notesTextBox.WordWrap = true;
            notesTextBox.ScrollBars = ScrollBars.Vertical;
            Controls.Add(notesTextBox);
        }

        private void ManageCategoriesButtonClicked(object sender, EventArgs evt)
        {
            // Shown modeless. Category changes reach this form through the static LoadCategories.
            BookmarkManageCategoriesForm form = new BookmarkManageCategoriesForm(activePatientId);
            form.Show();
        }

        private void MakeButtons()
        {
            saveButton = new Button();
            saveButton.Text = "Save";
            saveButton.Location = new Point(420, 360);
            saveButton.Click += SaveButtonClicked;
            Controls.Add(saveButton);

            cancelButton = new Button();
            cancelButton.Text = "Cancel";
            cancelButton.Location = new Point(50, 360);
            cancelButton.Click += CancelButtonClicked;
            Controls.Add(cancelButton);
        }

        private void LoadDataForEditing(long bookmarkId)
        {
            // GetById returns null when the row is gone; the form then stays empty.
            Bookmark bookmark = Bookmark.GetById(ObmeLio.conn, bookmarkId);
            if (bookmark != null)
            {
                titleTextBox.Text = bookmark.Title;
                // A category that no longer exists leaves the NO CATEGORY default selected.
                categoryComboBox.SelectedItem = bookmark.Category;
                webAddressTextBox.Text = bookmark.WebAddress;
                descriptionTextBox.Text = bookmark.Description;
                notesTextBox.Text = bookmark.Notes;
                date = bookmark.Date;
            }
        }

        private void SaveButtonClicked(object sender, EventArgs e)
        {
            // Only an exactly empty title is refused; a title made of spaces passes and is saved
            // as typed.
            if (titleTextBox.Text.Equals(""))
            {
                MessageBox.Show("Title is required");
                return;
            }

            // A fresh object is filled from the fields each time, so every column is written from
            // the form and none is carried over from the stored row.
            Bookmark bookmark = new Bookmark();
            bookmark.PatientId = activePatientId;
            bookmark.Title = titleTextBox.Text;
            // This is null when no item is selected. That happens when no category name begins
            // with NO CATEGORY and the user picked none.
            bookmark.Category = (string)categoryComboBox.SelectedItem;
            bookmark.WebAddress = webAddressTextBox.Text;
            bookmark.Description = descriptionTextBox.Text;
            bookmark.Notes = notesTextBox.Text;
            // date is still null for a new bookmark, and also when editing found no stored row. In
            // both cases the decimal text of the current DateTime ticks is saved.
            bookmark.Date = date ?? DateTime.Now.Ticks.ToString();

            // Zero means the bookmark is new. Any other editId overwrites that stored bookmark.
            if (editId == 0)
            {
                Bookmark.Insert(ObmeLio.conn, bookmark);
            }
            else
            {
                // Id is set only on the update path; Insert receives the object without it.
                bookmark.Id = editId;
                Bookmark.Update(ObmeLio.conn, bookmark);
            }

            // The list is refreshed after either write and before Close, so the tab shows the
            // values just saved.
            BookmarkTabPage.LoadList("");
            Close();
        }

        private void CancelButtonClicked(object sender, EventArgs e)
        {
            // Nothing is written and the list is not refreshed.
            Close();
        }

        /// <summary>
        /// Rebuilds the category list from the patient's categories, with NO CATEGORY selected if
        /// there is one. It acts on the combo box of the most recent form.
        /// </summary>
        public static void LoadCategories()
        {
            // Cleared first, so repeated calls do not add the same names again.
            categoryComboBox.Items.Clear();
            List<BookmarkCategory> categories = BookmarkCategory.GetCategoriesByPatientId(ObmeLio.conn, activePatientId);
            foreach (BookmarkCategory category in categories)
            {
                categoryComboBox.Items.Add(category.Name);
            }
            // FindString returns the index of the first item that begins with the text, ignoring
            // case, or -1 when none does. Setting -1 leaves nothing selected.
            categoryComboBox.SelectedIndex = categoryComboBox.FindString("NO CATEGORY");
        }

        protected override void Dispose(bool disposing)
        {
            // Only the components container is disposed here; the controls in Controls are
            // disposed through base.Dispose.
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
            this.ClientSize = new System.Drawing.Size(550, 400);
            this.Text = "Add/Edit Bookmark";
            StartPosition = FormStartPosition.Manual;
            Location = new Point(350, 40);
        }
    }
}
