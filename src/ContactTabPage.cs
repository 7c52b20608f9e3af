using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using System.Drawing;
using System.Data.SQLite;

namespace ObmeLio
{
    /// <summary>
    /// Tab page that lists the active patient's contacts in a grid and shows the selected one's
    /// details below it. The grid and the detail boxes are static and shared by every instance, so
    /// the static LoadList can refresh them without a page reference.
    /// </summary>
    class ContactTabPage : TabPage
    {
        /// <summary>
        /// Zero until SetActivePatientId runs. The constructor already loads the list, so that
        /// first load uses whatever id is stored at that moment.
        /// </summary>
        private static long activePatientId;

        private static DataGridView dataGridView = new DataGridView();

        private static TextBox lastNameTextBox = new TextBox();
        private static TextBox firstNameTextBox = new TextBox();
        private static TextBox homePhoneNumberTextBox = new TextBox();
        private static TextBox mobilePhoneNumberTextBox = new TextBox();
        private static TextBox emailTextBox = new TextBox();
        private static TextBox notesTextBox = new TextBox();
        private static TextBox addressTextBox = new TextBox();

        private TextBox searchTextBox;
        private Button addNewButton;

        public ContactTabPage() 
        {
            // Init
            Text = "Contacts";
            Font = new Font("Microsoft Sans Serif", 10, FontStyle.Regular);

            BuildLayout();
        }

        /// <summary>
        /// The id must be stored before LoadList, which queries by it. Clearing first matters
        /// because LoadList fills the details only when the new list has rows. Without it, an empty
        /// list would keep the previous patient's contact on screen.
        /// </summary>
        public void SetActivePatientId(long id)
        {
            // Update the 'active' patient
            activePatientId = id;

            // Clear out current info
            ClearFields();

            // Reload the list to show results for the new patient
            LoadList("");
        }

        private void BuildLayout()
        {
            MakeDataGridView();
            MakeButtons();
            MakeFields();
        }

        private void MakeFields()
        {
            // Used as the Y coordinate of each row of fields. Starting at 300 puts the first row
            // 40 pixels below the grid, which runs from 60 to 260.
            int top = 300;

            firstNameTextBox.Location = new Point(40, top);
            firstNameTextBox.Font = new Font("Microsoft Sans Serif", 16, FontStyle.Regular);
            firstNameTextBox.ReadOnly = true;
            Controls.Add(firstNameTextBox);

            lastNameTextBox.Location = new Point(150, top);
            lastNameTextBox.Width = lastNameTextBox.Width + 100;
            lastNameTextBox.Font = new Font("Microsoft Sans Serif", 16, FontStyle.Regular);
            lastNameTextBox.ReadOnly = true;
            Controls.Add(lastNameTextBox);

            top += 80;

            Label mobileLabel = new Label();
            mobileLabel.Location = new Point(40, top);
            mobileLabel.Text = "Mobile";
            Controls.Add(mobileLabel);

            mobilePhoneNumberTextBox.Location = new Point(150, top);
            mobilePhoneNumberTextBox.ReadOnly = true;
            mobilePhoneNumberTextBox.Font = new Font("Microsoft Sans Serif", 16, FontStyle.Regular);
            mobilePhoneNumberTextBox.Width = mobilePhoneNumberTextBox.Width + 80;
            Controls.Add(mobilePhoneNumberTextBox);

            top += 40;
            Label homeLabel = new Label();
            homeLabel.Text = "Home";
            homeLabel.Location = new Point(40, top);
            Controls.Add(homeLabel);

            homePhoneNumberTextBox.Location = new Point(150, top);
            homePhoneNumberTextBox.ReadOnly = true;
            Controls.Add(homePhoneNumberTextBox);

            top += 40;
            Label emailLabel = new Label();
            emailLabel.Text = "Email";
            emailLabel.Location = new Point(40, top);
            Controls.Add(emailLabel);

            emailTextBox.Location = new Point(150, top);
            emailTextBox.ReadOnly = true;
            emailTextBox.Width = emailTextBox.Width + 90;
            Controls.Add(emailTextBox);
            // Back to 300 so the address box on the right lines up with the name row.
            top = 300;
       
            addressTextBox.Location = new Point(400, top);
            addressTextBox.ReadOnly = true;
            addressTextBox.Size = new Size(250, 100);
            addressTextBox.Multiline = true;
            addressTextBox.Font = new Font("Microsoft Sans Serif", 12, FontStyle.Regular);

            Controls.Add(addressTextBox);

            // The address box spans 300 to 400, so the notes start at 410, leaving a 10 pixel gap.
            top += 110;

            notesTextBox.Location = new Point(400, top);
            notesTextBox.ReadOnly = true;
            notesTextBox.Size = new Size(250, 100);
            notesTextBox.ScrollBars = ScrollBars.Vertical;
            notesTextBox.WordWrap = true;
            notesTextBox.Multiline = true;
            Controls.Add(notesTextBox);
        }
        /// <summary>
        /// Fills the detail boxes from the database. The address is built as four lines: Addr1,
        /// Addr2, "City, State" and Zip. An empty Addr2 leaves a blank second line, and empty City
        /// and State still show ", ".
        /// </summary>
        private static void LoadData(long contactId)
        {
            Contact c = Contact.GetById(ObmeLio.conn, contactId);
            if (c != null)
            {
                firstNameTextBox.Text = c.FirstName;
                lastNameTextBox.Text = c.LastName;
                homePhoneNumberTextBox.Text = c.HomePhoneNumber;
                mobilePhoneNumberTextBox.Text =c.MobilePhoneNumber;
                emailTextBox.Text = c.Email;
                notesTextBox.Text = c.Notes;

                string address = c.Addr1 + Environment.NewLine + c.Addr2 + Environment.NewLine + c.City + ", " + c.State + Environment.NewLine + c.Zip;

                addressTextBox.Text = address; 
            }
        }

        private void ClearFields()
        {
            firstNameTextBox.Text = String.Empty;
            lastNameTextBox.Text = String.Empty;
            homePhoneNumberTextBox.Text = String.Empty;
            mobilePhoneNumberTextBox.Text = String.Empty;
            emailTextBox.Text = String.Empty;
            notesTextBox.Text = String.Empty;
            addressTextBox.Text = String.Empty;
        }
        public static void LoadList(string lastNameSearch)
        {
            // Clear out the old
            dataGridView.Rows.Clear();

            // Disable the scroll bars so we can write into the grid when the scroll bar still exists. Ex:
            // When ObmeLio is maximized and has sufficient space to pull rows from the database into the ObmeLio Grid
            // Scroll bars on the grid will still exist because we just cleared the grid. 
            // When we go to read the CONTACT table and begin writing into the new grid 
            // we step into the scroll bar area and an exception will be thrown. So disable them first and restore later.
            dataGridView.ScrollBars = ScrollBars.None; 

            // Never let the user add rows directly in the grid
            dataGridView.AllowUserToAddRows = false;
   
            // Load the contacts of the active patient
            List<Contact> contacts = Contact.GetAllByLastNameSearch(ObmeLio.conn, activePatientId, lastNameSearch);

            // Index of the row just added. It matches Rows.Add order because the grid was cleared
            // above and users cannot add rows.
            int rowCount = 0;
            foreach (Contact c in contacts)
            {
                object[] row = new object[] { c.Id, c.LastName, c.FirstName, c.MobilePhoneNumber, c.Email};

                dataGridView.Rows.Add(row);
                // Columns 1 to 4 only, because column 0 is the hidden Id.
                for (int i = 1; i < 5; i++)
                {
                    // THEME_BLACK is tested on its own, while THEME_SUBMARINE, THEME_WHITE and
                    // THEME_CLASSIC form a chain. The values differ, so at most one branch
                    // applies. Any other value leaves the new cell's default styles in place.
                    if (ObmeLio.GetCurrentTheme(activePatientId) == ObmeLio.THEME_BLACK)
                    {
                        dataGridView.BackgroundColor = Color.Black;

                        dataGridView.Rows[rowCount].Cells[i].Style.BackColor = Color.Black;

                        dataGridView.Rows[rowCount].Cells[i].Style.ForeColor = Color.GreenYellow;

                        dataGridView.Rows[rowCount].Cells[i].Style.SelectionBackColor = Color.Black;
                        dataGridView.Rows[rowCount].Cells[i].Style.SelectionForeColor = Color.Magenta;

                        dataGridView.GridColor = Color.White;
                    }

                    if (ObmeLio.GetCurrentTheme(activePatientId) == ObmeLio.THEME_SUBMARINE)
                    {
                        dataGridView.Rows[rowCount].Cells[i].Style.BackColor = Color.Black;
                        dataGridView.Rows[rowCount].Cells[i].Style.ForeColor = Color.OrangeRed;

                        dataGridView.Rows[rowCount].Cells[i].Style.SelectionBackColor = Color.Black;
                        dataGridView.Rows[rowCount].Cells[i].Style.SelectionForeColor = Color.Magenta;

                        dataGridView.RowHeadersDefaultCellStyle.BackColor = Color.Black;
                        dataGridView.GridColor = Color.White;
                    }
                    else if (ObmeLio.GetCurrentTheme(activePatientId) == ObmeLio.THEME_WHITE)
                    {
                        dataGridView.BackgroundColor = Color.White;

                        dataGridView.Rows[rowCount].Cells[i].Style.BackColor = Color.White;
                        dataGridView.Rows[rowCount].Cells[i].Style.ForeColor = Color.Black;

                        dataGridView.GridColor = Color.Black;
                    }
                    else if (ObmeLio.GetCurrentTheme(activePatientId) == ObmeLio.THEME_CLASSIC)
                    {
                        dataGridView.BackgroundColor = SystemColors.Control;
                        dataGridView.Rows[rowCount].Cells[i].Style.BackColor = SystemColors.Control;
                        dataGridView.Rows[rowCount].Cells[i].Style.ForeColor = SystemColors.ControlText;

                        dataGridView.GridColor = Color.Black;
                    }
                }
                rowCount++;
            }

            // Selecting the first row and loading its details keeps the panel in step with the
            // grid after every reload. Cell 0 of that row is read as the Id.
            if (dataGridView.Rows.Count > 0)
            {
                dataGridView.Rows[0].Selected = true;
                long id = (long)dataGridView.Rows[0].Cells[0].Value;
                LoadData(id);
            }

            dataGridView.ScrollBars = ScrollBars.Both; // Put our scroll bars back in case we removed them. Protects empty database cases from not having scroll bar active

        }

        /// <summary>
        /// SelectionChanged also fires while rows are cleared and added. The checks skip the cases
        /// with no current row, no selected cell, or a row selected before its values are set.
        /// </summary>
        private void DataGridViewSelectionChanged(object sender, EventArgs e)
        {
            if (dataGridView.CurrentRow != null)
            {
                if(dataGridView.SelectedCells.Count > 0 && dataGridView.SelectedCells[0].OwningRow.Cells[0].Value != null)
                {
                    long id = (long)dataGridView.SelectedCells[0].OwningRow.Cells[0].Value; // The hidden Id cell of the selected row

                    LoadData(id);
                }
            }
        }

        /// <summary>
        /// Opens the same form as the Edit button, for the selected contact.
        /// </summary>
        private void ListDoubleClicked(object sender, EventArgs evt)
        {
            if (dataGridView.CurrentRow != null)
            {
                if (dataGridView.SelectedRows.Count > 0)
                {
                    long id = (long)dataGridView.SelectedRows[0].Cells[0].Value; // Starting 0 from the left

                    AddContactForm addContactForm = new AddContactForm(activePatientId, id);
                    addContactForm.Show();
                }
            }
        }
        private void EditContact(object sender, EventArgs evt)
        {
            if (dataGridView.CurrentRow != null)
            {
                if (dataGridView.SelectedRows.Count > 0)
                {
                    long id = (long)dataGridView.SelectedRows[0].Cells[0].Value; // Starting 0 from the left

                    AddContactForm addContactForm = new AddContactForm(activePatientId, id);
                    addContactForm.Show();
                }
            }
        }

        private void RemoveContact(object sender, EventArgs evt)
        {
            // Give the user a large visual delimiter stating they are now confirming the delete). But be brief because we love our users
            if (dataGridView.SelectedRows.Count > 0)
            {
                if (Util.AreYouSure())
                {
                    long id = (long)dataGridView.SelectedRows[0].Cells[0].Value; // Starting 0 from the left

                    // The database row is deleted first. Then the grid row is removed in place
                    // instead of reloading the list, so the current search filter and the other
                    // rows stay as they are.
                    Contact.DeleteById(ObmeLio.conn, id);

                    dataGridView.Rows.RemoveAt(dataGridView.SelectedRows[0].Index);

                }
            }
        }

        private void MakeButtons()
        {
            // SEARCH

            searchTextBox = new TextBox();
            searchTextBox.Location = new Point(10, 25);
            searchTextBox.Width = searchTextBox.Width + 60;

            // Enter runs the same search as the button.
            searchTextBox.KeyPress += new KeyPressEventHandler(SearchButtonEnterKey);

            Controls.Add(searchTextBox);

           Button searchButton = UserInterface.GetIconizedButton(17, "Search");


            // Placed just right of the search box. The box's default width of 100 plus 60 gives
            // 160, so the button sits at x 180.
            searchButton.Location = new Point(searchTextBox.Width + 20, 15);

            searchButton.Click += new EventHandler(SearchButtonClicked);
            Controls.Add(searchButton);

            // ADD NEW CONTACT

            addNewButton = UserInterface.GetIconizedButton(Constants.IMAGE_TYPE.CREATE_NEW, "Add Contact");
            addNewButton.Location = new Point(280, 15);

            addNewButton.Click += new EventHandler(AddContactButtonClicked);
            Controls.Add(addNewButton);

            // EDIT

            Button editButton = UserInterface.GetIconizedButton(Constants.IMAGE_TYPE.EDIT, "Edit");
            editButton.Location = new Point(360, 15);

            editButton.Click += new EventHandler(EditContact);
            Controls.Add(editButton);

            // REMOVE

            Button removeButton = UserInterface.GetIconizedButton(Constants.IMAGE_TYPE.TRASH_CAN, "Delete");
            removeButton.Location = new Point(440, 15);

            removeButton.Click += new EventHandler(RemoveContact);
            Controls.Add(removeButton);
        }

        private void AddContactButtonClicked(object sender, EventArgs evt)
        {
            // Passes 0 as the contact id where Edit passes a stored one. AUTOINCREMENT ids start
            // at 1, so 0 never names a stored contact.
            AddContactForm addContactForm = new AddContactForm(activePatientId, 0);
            addContactForm.Show();
        }
        private void SearchButtonClicked(object sender, EventArgs evt)
        {
            LoadList(searchTextBox.Text);           
        }

        private void SearchButtonEnterKey(object sender, KeyPressEventArgs evt)
        {
            if (evt.KeyChar == (char)Keys.Enter)
            {
                LoadList(searchTextBox.Text);
                // Marking the key handled stops the beep a single-line TextBox gives on Enter.
                evt.Handled = true;
            }
        }
        private void MakeDataGridView()
        {
            dataGridView.Location = new Point(10, 60);

            // The columns must exist before they are named and sized below.
            dataGridView.ColumnCount = 5;

            dataGridView.Size = new Size(680, 200);

            dataGridView.ColumnHeadersDefaultCellStyle.Font = new Font(dataGridView.Font, FontStyle.Bold);
            // Default line colour. LoadList may replace it according to the theme.
            dataGridView.GridColor = Color.Black;
            dataGridView.Columns[0].Name = "Id";
            dataGridView.Columns[1].Name = "Last Name";
            dataGridView.Columns[2].Name = "First Name";
            dataGridView.Columns[3].Name = "Mobile Phone";
            dataGridView.Columns[4].Name = "Email";

            dataGridView.Columns[1].Width = 130;
            dataGridView.Columns[3].Width = 120;
            dataGridView.Columns[4].Width = 290;

            dataGridView.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            dataGridView.MultiSelect = false;
            // Cells can change only from code, so the grid shows data but the user cannot edit it.
            dataGridView.EditMode = DataGridViewEditMode.EditProgrammatically;
            dataGridView.SelectionChanged += new EventHandler(DataGridViewSelectionChanged);

            dataGridView.DoubleClick += new EventHandler(ListDoubleClicked);

            // Hidden but kept, so each row carries its database id for select, edit and delete.
            dataGridView.Columns[0].Visible = false; // ID

            // Load up any data in the table so far
            LoadList("");

            Controls.Add(dataGridView);


        }
    }
}
