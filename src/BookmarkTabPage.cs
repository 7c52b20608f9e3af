/*
 * A tab page that shows the active patient's bookmarks. The list on the left is filled by
 * Bookmark.GetAllByBookmarkSearch, and the read-only boxes on the right are filled from the
 * selected item. A search box filters by title, and buttons open AddBookmarkForm to add or edit,
 * or delete the selected bookmark. The list box and the patient ID are static so that the static
 * LoadList can refresh the list without an instance. As a result, every instance shares one
 * patient, and LoadList fills the list made by the page built most recently. The list stays empty
 * until SetActivePatientId loads it.
 */
using System.Windows.Forms;
using System.Collections.Generic;
using System.Data.SQLite;
using System;
using System.Diagnostics;
using System.Drawing;

namespace ObmeLio
{
    class BookmarkTabPage : TabPage
    {
        /// <summary>
        /// Shared by all instances; it stays 0 until SetActivePatientId runs.
        /// </summary>
        static long activePatientId;
        /// <summary>
        /// Static so that LoadList can reach it; each new page replaces it with its own list box.
        /// </summary>
        static ListBox bookmarkListBox;
        Button addNewButton;
        Button removeButton;
        Button editButton;
        TextBox titleTextBox;
        TextBox categoryTextBox;
        TextBox webAddressTextBox;
        TextBox descriptionTextBox;
        TextBox notesTextBox;
        TextBox searchTextBox;

        public BookmarkTabPage()
        {
            this.Name = "Bookmarks";
            this.Text = "Bookmarks";
            this.Font = new Font("Microsoft Sans Serif", 10, FontStyle.Regular);
            BuildLayout();
            ObmeLio.SetTheme(this);
        }

        /// <summary>
        /// Switches the patient and reloads with no filter; any text left in the search box is not
        /// applied.
        /// </summary>
        public void SetActivePatientId(long id)
        {
            activePatientId = id;
            LoadList("");
        }

        void BuildLayout()
        {
            MakeFields();
            MakeListBox();
            MakeButtons();
        }

        /// <summary>
        /// Date is not shown. These boxes change only when a bookmark is selected.
        /// </summary>
        private void LoadData(Bookmark bookmark)
        {
            titleTextBox.Text = bookmark.Title;
            categoryTextBox.Text = bookmark.Category;
            webAddressTextBox.Text = bookmark.WebAddress;
            descriptionTextBox.Text = bookmark.Description;
            notesTextBox.Text = bookmark.Notes;
        }

        void MakeFields()
        {
            // Rows step 40 pixels down from y = 40: Title at 40, Category at 80, Web Address at
            // 120, Description at 160 and Notes at 200. Labels sit at x = 300 and boxes at x =
            // 400.
            int y = 40;

  
            searchTextBox = new TextBox();
            searchTextBox.Location = new Point(10, 25);
            searchTextBox.KeyPress += new KeyPressEventHandler(SearchButtonEnterKey);
            searchTextBox.Width = searchTextBox.Width + 60;

            this.Controls.Add(searchTextBox);

            Label titleLabel = new Label();
            titleLabel.Text = "Title";
            titleLabel.Location = new Point(300, y);
            this.Controls.Add(titleLabel);

            titleTextBox = new TextBox();
            titleTextBox.ReadOnly = true;
            titleTextBox.Width = titleTextBox.Width + 50;
            titleTextBox.Location = new Point(400, y);
            this.Controls.Add(titleTextBox);
            y += 40;

            Label categoryLabel = new Label();
            categoryLabel.Text = "Category";
            categoryLabel.Location = new Point(300, y);
            this.Controls.Add(categoryLabel);

            categoryTextBox = new TextBox();
            categoryTextBox.Location = new Point(400, y);
            categoryTextBox.Width = categoryTextBox.Width + 60;
            categoryTextBox.ReadOnly = true;
            this.Controls.Add(categoryTextBox);

            y += 40;
            Label webAddressLabel = new Label();
            webAddressLabel.Text = "Web Address";
            webAddressLabel.Location = new Point(300, y);
            this.Controls.Add(webAddressLabel);

            webAddressTextBox = new TextBox();
            webAddressTextBox.ReadOnly = true;
            webAddressTextBox.Width = webAddressTextBox.Width + 140;
            webAddressTextBox.Location = new Point(400, y);
            // Clicking the address box opens the link with the same handler as the Go button.
            webAddressTextBox.Click += new EventHandler(GoButtonClicked);
            this.Controls.Add(webAddressTextBox);

            Button goButton = UserInterface.GetIconizedButton(11, "Go to Link");
            goButton.Location = new Point(645, y - 5);
            goButton.Click += new EventHandler(GoButtonClicked);
            this.Controls.Add(goButton);
            
            y += 40;
            Label descriptionLabel = new Label();
            descriptionLabel.Text = "Description";
            descriptionLabel.Location = new Point(300, y);
            this.Controls.Add(descriptionLabel);

            descriptionTextBox = new TextBox();
            descriptionTextBox.Location = new Point(400, y);
            descriptionTextBox.Width = 280;
            this.Controls.Add(descriptionTextBox);

            y += 40;
            Label notesLabel = new Label();
            notesLabel.Location = new Point(300, y);
            notesLabel.Text = "Notes";
            this.Controls.Add(notesLabel);

            notesTextBox = new TextBox();
            notesTextBox.Location = new Point(400, y);
            notesTextBox.Size = new Size(280, 100);
            notesTextBox.ReadOnly = true;
            notesTextBox.Multiline = true;
            notesTextBox.WordWrap = true;
            notesTextBox.ScrollBars = ScrollBars.Vertical;
            this.Controls.Add(notesTextBox);
        }

        void SearchButtonEnterKey(object sender, KeyPressEventArgs evt)
        {
            // Enter runs the search; setting Handled keeps the TextBox from processing the Enter
            // character itself.
            if (evt.KeyChar == (char)Keys.Enter)
            {
                LoadList(searchTextBox.Text);
                evt.Handled = true;
            }
        }

        void MakeButtons()
        {
            Button searchButton = UserInterface.GetIconizedButton(17, "Search Bookmarks");
            searchButton.Location = new Point(180, 15);
            searchButton.Click += new EventHandler(SearchButtonClicked);
            this.Controls.Add(searchButton);

            addNewButton = UserInterface.GetIconizedButton(Constants.IMAGE_TYPE.CREATE_NEW, "Add Bookmark");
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

        void GoButtonClicked(object sender, EventArgs evt)
        {
            // Does nothing until a bookmark with an address is shown; otherwise the text goes
            // unchanged to Process.Start.
            if (string.IsNullOrEmpty(webAddressTextBox.Text))
                return;
            System.Diagnostics.Process.Start(webAddressTextBox.Text);
        }

        void SearchButtonClicked(object sender, EventArgs evt)
        {
            // Both branches load the full list for empty text, because GetAllByBookmarkSearch also
            // treats "" as no filter.
            if (string.IsNullOrEmpty(searchTextBox.Text))
            {
                LoadList("");
                return;
            }
            LoadList(searchTextBox.Text);
        }

        /// <summary>
        /// Replaces the list contents without clearing the detail boxes, so they keep showing the
        /// last selected bookmark until another is chosen.
        /// </summary>
        public static void LoadList(string bookmarkSearch)
        {
            bookmarkListBox.Items.Clear();
            List<Bookmark> bookmarks =
                Bookmark.GetAllByBookmarkSearch(ObmeLio.conn,
                    activePatientId, bookmarkSearch);
            foreach (Bookmark b in bookmarks)
            {
                bookmarkListBox.Items.Add(b);
            }
        }


        void MakeListBox()
        {
            bookmarkListBox = new ListBox();
            bookmarkListBox.Location = new Point(10, 60);
            bookmarkListBox.Size = new Size(280, 430);
            bookmarkListBox.ScrollAlwaysVisible = true;
            bookmarkListBox.SelectionMode = SelectionMode.One;
            bookmarkListBox.Font = new Font("Microsoft Sans Serif", 12, FontStyle.Regular);
            // The items are Bookmark objects shown by their Title property, so the selection
            // handlers can cast SelectedItem back to Bookmark.
            bookmarkListBox.DisplayMember = "Title";
            bookmarkListBox.SelectedIndexChanged += new EventHandler(ListSelectionChanged);
            this.Controls.Add(bookmarkListBox);
        }

        void ListSelectionChanged(object sender, EventArgs evt)
        {
            int i = bookmarkListBox.SelectedIndex;
            // A negative index means nothing is selected, for example after the list is cleared.
            if (i < 0)
                return;
            Bookmark bookmark = (Bookmark)
                bookmarkListBox.SelectedItem;
            LoadData(bookmark);
        }

        void AddNewButtonClicked(object sender, EventArgs evt)
        {
            // Passes 0 as the bookmark ID, where Edit passes the selected bookmark's Id.
            AddBookmarkForm form = new AddBookmarkForm(activePatientId, 0);         
            form.ShowDialog(this);
            // A form shown with ShowDialog is not disposed when it closes, so it is disposed here.
            form.Dispose();
        }

        void EditButtonClicked(object sender, EventArgs evt)
        {
            int i = bookmarkListBox.SelectedIndex;
            if (i < 0)
                return;
            Bookmark b = (Bookmark)bookmarkListBox.SelectedItem;
            AddBookmarkForm form = new AddBookmarkForm(activePatientId, b.Id);
            form.ShowDialog(this);
            form.Dispose();
        }

        void RemoveButtonClicked(object sender, EventArgs evt)
        {
            // The confirmation comes before the selection check, so with nothing selected the user
            // is asked and then nothing happens. The row is deleted before the list item is
            // removed.
            if (!Util.AreYouSure())
                return;
            int i = bookmarkListBox.SelectedIndex;
            if (i < 0)
                return;
            Bookmark b = (Bookmark)bookmarkListBox.SelectedItem;
            Bookmark.DeleteById(ObmeLio.conn, b.Id);
            bookmarkListBox.Items.RemoveAt(i);
        }
    }
}
