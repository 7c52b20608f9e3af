/*
 * Builds the Passwords tab: a search box and button above a list of Password rows, with read-only
 * boxes showing the selected row's title, link, username and notes. Further buttons open modal
 * dialogs for the master password and for adding, editing or showing logins. SetActivePatientId
 * must be called before use. It stores the patient, then triggers the first list load and button
 * update, both of which query through ObmeLio.conn. Selecting an entry copies its fields into the
 * detail boxes, and Delete removes the row from the database and the list box together.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace ObmeLio
{
    /// <summary>
    /// Tab listing the active patient's stored logins by title beside read-only details. The
    /// passwords themselves are only shown decrypted by Show All Passwords. The patient ID, list
    /// box and buttons are static so the dialogs can refresh them through LoadList and
    /// UpdateMasterPasswordButtons.
    /// </summary>
    class PasswordTabPage : TabPage
    {
        /// <summary>
        /// Zero until SetActivePatientId runs; every query and dialog on this tab uses it.
        /// </summary>
        static long activePatientId;
        /// <summary>
        /// Each PasswordTabPage built reassigns these statics, so the static methods act on the
        /// controls of the most recently built tab.
        /// </summary>
        static ListBox passwordListBox;
        static Button addMasterPasswordButton;
        static Button changeMasterPasswordButton;
        static Button showAllPasswordsButton;
        static Button searchButton;
        static Button addNewButton;
        static Button editButton;
        static Button removeButton;
        TextBox titleTextBox;
        TextBox webAddressTextBox;
        TextBox usernameTextBox;
        TextBox notesTextBox;
        TextBox searchTextBox;

        public PasswordTabPage()
        {
            this.Name = "Passwords";
            this.Text = "Passwords";
            this.Font = new Font("Microsoft Sans Serif", 10, FontStyle.Regular);
            // Creates the list box and buttons that LoadList and UpdateMasterPasswordButtons
            // dereference, so SetActivePatientId works only after construction.
            BuildLayout();
            ObmeLio.SetTheme(this);
        }

        public void SetActivePatientId(long id)
        {
            // Set first because both calls below read it. LoadList("") lists every login, and the
            // button update then follows whether this patient has a master record.
            activePatientId = id;
            LoadList("");
            UpdateMasterPasswordButtons();
        }

        void BuildLayout()
        {
            MakeFields();
            MakeListBox();
            MakeButtons();
        }

        private void LoadData(Password password)
        {
            // The Pwd field is never copied here; only these four fields reach the read-only
            // boxes.
            titleTextBox.Text = password.Title;
            webAddressTextBox.Text = password.Url;
            usernameTextBox.Text = password.Username;
            notesTextBox.Text = password.Notes;
        }

        void MakeFields()
        {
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
            Label webAddressLabel = new Label();
            webAddressLabel.Text = "Link";
            webAddressLabel.Location = new Point(300, y);
            this.Controls.Add(webAddressLabel);

            webAddressTextBox = new TextBox();
            webAddressTextBox.ReadOnly = true;
            webAddressTextBox.Width = webAddressTextBox.Width + 140;
            webAddressTextBox.Location = new Point(400, y);
            this.Controls.Add(webAddressTextBox);

            y += 40;
            Label usernameLabel = new Label();
            usernameLabel.Text = "Username";
            usernameLabel.Location = new Point(300, y);
            this.Controls.Add(usernameLabel);

            usernameTextBox = new TextBox();
            usernameTextBox.ReadOnly = true;
            usernameTextBox.Width = usernameTextBox.Width + 50;
            usernameTextBox.Location = new Point(400, y);
            this.Controls.Add(usernameTextBox);

            y += 40;
            Label notesLabel = new Label();
            notesLabel.Text = "Notes";
            notesLabel.Location = new Point(300, y);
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
            if (evt.KeyChar == (char)Keys.Enter)
            {
                LoadList(searchTextBox.Text);
                // Marks the Enter keystroke handled so the single-line box takes no further action
                // on it; other keys type normally.
                evt.Handled = true;
            }
        }

        void MakeButtons()
        {
            searchButton = UserInterface.GetIconizedButton(17, "Search Passwords");
            searchButton.Location = new Point(180, 15);
            searchButton.Click += new EventHandler(SearchButtonClicked);
            this.Controls.Add(searchButton);

            // The three master-password buttons stack 40 pixels apart at y=300, 340 and 380, below
            // the notes box, which spans y=160 to 260.
            addMasterPasswordButton = new Button();
            addMasterPasswordButton.Text = "Add Master Password";
            addMasterPasswordButton.Size = new Size(180, 30);
            addMasterPasswordButton.Location = new Point(300, 300);
            addMasterPasswordButton.Click += new EventHandler(AddMasterPasswordButtonClicked);
            this.Controls.Add(addMasterPasswordButton);

            changeMasterPasswordButton = new Button();
            changeMasterPasswordButton.Text = "Change Master Password";
            changeMasterPasswordButton.Size = new Size(180, 30);
            changeMasterPasswordButton.Location = new Point(300, 340);
            changeMasterPasswordButton.Click += new EventHandler(ChangeMasterPasswordButtonClicked);
            this.Controls.Add(changeMasterPasswordButton);

            showAllPasswordsButton = new Button();
            showAllPasswordsButton.Text = "Show All Passwords";
            showAllPasswordsButton.Size = new Size(180, 30);
            showAllPasswordsButton.Location = new Point(300, 380);
            showAllPasswordsButton.Click += new EventHandler(ShowAllPasswordsButtonClicked);
            this.Controls.Add(showAllPasswordsButton);

            // The three icon buttons sit 80 pixels apart at y=490, right under the list box, which
            // spans y=60 to 490.
            addNewButton = UserInterface.GetIconizedButton(Constants.IMAGE_TYPE.CREATE_NEW, "Add Password");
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

        /// <summary>
        /// "Add Master Password" only while the patient has none; every other button only once
        /// there is one.
        /// </summary>
        public static void UpdateMasterPasswordButtons()
        {
            // Buttons are enabled by default, so until the first call every button works. After
            // it, Search, Add, Edit and Delete stay disabled while the patient has no master
            // record.
            bool hasMaster = Password.GetMasterByPatientId(ObmeLio.conn, activePatientId) != null;
            addMasterPasswordButton.Enabled = !hasMaster;
            changeMasterPasswordButton.Enabled = hasMaster;
            showAllPasswordsButton.Enabled = hasMaster;
            searchButton.Enabled = hasMaster;
            addNewButton.Enabled = hasMaster;
            editButton.Enabled = hasMaster;
            removeButton.Enabled = hasMaster;
        }

        void SearchButtonClicked(object sender, EventArgs evt)
        {
            // Uses the box's current text; an empty box lists every login.
            LoadList(searchTextBox.Text);
        }

        /// <summary>
        /// Clears and reloads the patient's logins whose title matches; "" lists them all.
        /// </summary>
        public static void LoadList(string passwordSearch)
        {
            // Cleared before the query, so a failed query leaves the list empty, or holding only
            // the rows read before the failure.
            passwordListBox.Items.Clear();
            List<Password> passwords = Password.GetAllByPasswordSearch(ObmeLio.conn, activePatientId, passwordSearch);
            foreach (Password p in passwords)
            {
                // Whole Password objects are stored; DisplayMember shows their Title, and the
                // handlers cast SelectedItem back to Password.
                passwordListBox.Items.Add(p);
            }
        }

        void MakeListBox()
        {
            passwordListBox = new ListBox();
            passwordListBox.Location = new Point(10, 60);
            passwordListBox.Size = new Size(280, 430);
            passwordListBox.ScrollAlwaysVisible = true;
            passwordListBox.SelectionMode = SelectionMode.One;
            passwordListBox.Font = new Font("Microsoft Sans Serif", 12, FontStyle.Regular);
            passwordListBox.DisplayMember = "Title";
            passwordListBox.SelectedIndexChanged += new EventHandler(ListSelectionChanged);
            this.Controls.Add(passwordListBox);
        }

        void ListSelectionChanged(object sender, EventArgs evt)
        {
            // -1 means nothing is selected; the detail boxes then keep what they last showed.
            if (passwordListBox.SelectedIndex < 0)
                return;
            LoadData((Password)passwordListBox.SelectedItem);
        }

        void AddMasterPasswordButtonClicked(object sender, EventArgs evt)
        {
            AddMasterPasswordForm form = new AddMasterPasswordForm(activePatientId);
            // ShowDialog blocks until the dialog closes, and a modally shown form is not disposed
            // on close, so it is disposed here; the two handlers below follow the same pattern.
            form.ShowDialog(this);
            form.Dispose();
        }

        void ChangeMasterPasswordButtonClicked(object sender, EventArgs evt)
        {
            ChangeMasterPasswordForm form = new ChangeMasterPasswordForm(activePatientId);
            form.ShowDialog(this);
            form.Dispose();
        }

        void ShowAllPasswordsButtonClicked(object sender, EventArgs evt)
        {
            EnterMasterPasswordForm form = new EnterMasterPasswordForm(activePatientId);
            form.ShowDialog(this);
            form.Dispose();
        }

        void AddNewButtonClicked(object sender, EventArgs evt)
        {
            // 0 makes the dialog insert a new login; it reloads the list on save.
            AddPasswordForm form = new AddPasswordForm(activePatientId, 0);
            form.ShowDialog(this);
            form.Dispose();
        }

        void EditButtonClicked(object sender, EventArgs evt)
        {
            // Without a selection nothing opens; otherwise the login's id makes the dialog edit
            // that row.
            int i = passwordListBox.SelectedIndex;
            if (i < 0)
                return;
            Password p = (Password)passwordListBox.SelectedItem;
            AddPasswordForm form = new AddPasswordForm(activePatientId, p.Id);
            form.ShowDialog(this);
            form.Dispose();
        }

        void RemoveButtonClicked(object sender, EventArgs evt)
        {
            // Both a yes to the confirmation and a selected entry are required before anything is
            // deleted.
            if (!Util.AreYouSure())
                return;
            int i = passwordListBox.SelectedIndex;
            if (i < 0)
                return;
            Password p = (Password)passwordListBox.SelectedItem;
            Password.DeleteById(ObmeLio.conn, p.Id);
            // Removes only the entry at i instead of reloading, which keeps the current search
            // filter and the order of the rest; the detail boxes are not cleared.
            passwordListBox.Items.RemoveAt(i);
        }
    }
}
