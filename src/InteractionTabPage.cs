/*
 * Builds a WinForms tab that lists one patient's interactions in a grid and shows the selected one
 * in read-only fields below it. SetActivePatientId stores the patient id and calls LoadList, which
 * clears the grid and refills it from Interaction and InteractionContact queries. Selecting a row
 * calls LoadData with the id held in the row's hidden first cell. The grid and the patient id are
 * static so that LoadList, also static, can refresh the grid without an instance, which means all
 * instances share one grid and each constructor replaces it. The search box feeds LoadList, and
 * the Add, Edit and Delete buttons work through AddInteractionForm and Interaction.DeleteById.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

using System.Data.SQLite;

namespace ObmeLio
{
    class InteractionTabPage : TabPage
    {
        /// <summary>
        /// Id of the patient whose interactions are listed; it stays 0 until SetActivePatientId
        /// runs. LoadList uses it for its queries and theme lookup, and every handler that opens
        /// AddInteractionForm passes it on.
        /// </summary>
        static long activePatientId;

        /// <summary>
        /// Created by MakeGridView and null until the first page is constructed. A LoadList call
        /// before then throws, and LoadList's catch logs the error.
        /// </summary>
        static DataGridView dataGridView;
        TextBox searchTextBox;

        TextBox titleTextBox;
        TextBox typeTextBox;
        TextBox withWhoTextBox;
        TextBox dateTextBox;
        TextBox timeTextBox;
        TextBox durationTextBox;
        TextBox discussionTextBox;
        TextBox notesTextBox;

        /// <summary>
        /// Hidden Id column plus six visible ones. Each row built in LoadList has exactly this many
        /// values, and its styling loop runs up to this bound.
        /// </summary>
        const int NUM_COLUMNS = 7;

        public InteractionTabPage()
        {
            Text = "Interaction";

            BuildLayout();
            // Layout runs first so the page already holds its controls when it is handed to
            // SetTheme.
            ObmeLio.SetTheme(this);
        }

        public void SetActivePatientId(long patientId)
        {
            // LoadList reads the static id, so the id must be set before the reload. An empty
            // search string makes LoadList fetch all of this patient's interactions.
            activePatientId = patientId;
            LoadList("");
        }

        private void BuildLayout()
        {
            // Set before the child controls are made. Controls that don't set their own font take
            // the page's font.
            this.Font = new Font("Microsoft Sans Serif", 10, FontStyle.Regular);

            MakeGridView();
            MakeButtons();
            MakeFields();
        }


        private void MakeFields()
        {
            // The fields sit under the grid, which ends at y 263, in two columns. Labels are at x
            // 20 and boxes at x 120 in the first column, and at 300 and 400 in the second. Each
            // single-line row moves y down by 40, and a taller box moves it by its height plus 10.
            int y = 310;
            int xlabel = 20;
            int xtext = 120;

            // Col One
            Label titleLabel = new Label();
            titleLabel.Text = "Title";
            titleLabel.Location = new Point(xlabel, y);
            Controls.Add(titleLabel);
            titleTextBox = new TextBox();
            titleTextBox.Location = new Point(xtext, y);
            titleTextBox.ReadOnly = true;
            // Widened by 50 from the default TextBox width; the Type box gets the same.
            titleTextBox.Width += 50;
            Controls.Add(titleTextBox);
            y += 40;


            Label typeLabel = new Label();
            typeLabel.Text = "Type";
            typeLabel.Location = new Point(xlabel, y);
            Controls.Add(typeLabel);
            typeTextBox = new TextBox();
            typeTextBox.Location = new Point(xtext, y);
            typeTextBox.ReadOnly = true;
            typeTextBox.Width += 50;
            Controls.Add(typeTextBox);
            y += 40;

            Label withWhoLabel = new Label();
            withWhoLabel.Text = "With Who?";
            withWhoLabel.Location = new Point(xlabel, y);
            Controls.Add(withWhoLabel);
            withWhoTextBox = new TextBox();
            // Multiline with WordWrap off, so each contact name that LoadData puts on its own line
            // stays on one line. When there are more names than fit in 70 pixels, the box scrolls
            // vertically.
            withWhoTextBox.ReadOnly = true;
            withWhoTextBox.Size = new Size(150, 70);
            withWhoTextBox.ScrollBars = ScrollBars.Vertical;
            withWhoTextBox.Multiline = true;
            withWhoTextBox.WordWrap = false;
            withWhoTextBox.Location = new Point(xtext, y);
            Controls.Add(withWhoTextBox);
            // 80 is the box height of 70 plus 10, which puts Date at y 470 and Time at 510.
            y += 80;

            Label dateLabel = new Label();
            dateLabel.Text = "Date";
            dateLabel.Location = new Point(xlabel, y);
            Controls.Add(dateLabel);
            dateTextBox = new TextBox();
            dateTextBox.Location = new Point(xtext, y);
            dateTextBox.ReadOnly = true;
            Controls.Add(dateTextBox);
            y += 40;

            Label timeLabel = new Label();
            timeLabel.Text = "Time";
            timeLabel.Location = new Point(xlabel, y);
            Controls.Add(timeLabel);
            timeTextBox = new TextBox();
            timeTextBox.Location = new Point(xtext, y);
            timeTextBox.ReadOnly = true;
            Controls.Add(timeTextBox);
            y += 40;

            // Col Two
            y = 310;
            // The second column starts again at y 310, so Duration lines up with Title.
            xlabel = 300;
            xtext = 400;


            Label durationLabel = new Label();
            durationLabel.Text = "Duration";
            durationLabel.Location = new Point(xlabel, y);
            Controls.Add(durationLabel);
            durationTextBox = new TextBox();
            durationTextBox.Location = new Point(xtext, y);
            durationTextBox.ReadOnly = true;
            Controls.Add(durationTextBox);
            y += 40;

            Label discussionLabel = new Label();
            discussionLabel.Location = new Point(xlabel, y);
            discussionLabel.Text = "Discussion";
            Controls.Add(discussionLabel);
            discussionTextBox = new TextBox();
            discussionTextBox.ReadOnly = true;
            discussionTextBox.Location = new Point(xtext, y);
            discussionTextBox.Multiline = true;
            discussionTextBox.WordWrap = true;
            discussionTextBox.Size = new Size(250, 100);
            discussionTextBox.ScrollBars = ScrollBars.Vertical;
            Controls.Add(discussionTextBox);
            // 110 is the box height of 100 plus 10, which puts Notes at y 460.
            y += 110;

            Label notesLabel = new Label();
            notesLabel.Text = "Notes";
            notesLabel.Location = new Point(xlabel, y);
            Controls.Add(notesLabel);
            notesTextBox = new TextBox();
            notesTextBox.Location = new Point(xtext, y);
            notesTextBox.ReadOnly = true;
            notesTextBox.Multiline = true;
            notesTextBox.WordWrap = true;
            notesTextBox.ScrollBars = ScrollBars.Vertical;
            notesTextBox.Size = new Size(250, 100);
            Controls.Add(notesTextBox);
        }

        private void ListDoubleClicked(object sender, EventArgs evt)
        {
            // Both checks guard the cast below: with no current row or no selected row there is no
            // id to read.
            if (dataGridView.CurrentRow != null)
            {
                if (dataGridView.SelectedRows.Count > 0)
                {
                    // The hidden Id cell of the selected row is read as the interaction id. LoadList
                    // fills that column with a long.
                    long interactionId = (long)dataGridView.SelectedRows[0].Cells[0].Value;
                    // Opens the same dialog as the Edit button. ShowDialog blocks until the form
                    // closes, and the form is then disposed.
                    AddInteractionForm f = new AddInteractionForm(activePatientId, interactionId);
                    f.ShowDialog();
                    f.Dispose();
                }
            }
        }

        /// <summary>
        /// This also fires while LoadList clears and refills rows, so the checks keep it from
        /// reading a row that is not there or is selected before its values are set.
        /// </summary>
        private void DataGridViewSelectionChanged(object sender, EventArgs e)
        {
            // loads all fields
            if (dataGridView.CurrentRow != null)
            {
                if (dataGridView.SelectedCells.Count > 0 && dataGridView.SelectedCells[0].OwningRow.Cells[0].Value != null)
                {
                    long interactionId = (long)dataGridView.SelectedCells[0].OwningRow.Cells[0].Value;
                    LoadData(interactionId);
                }
            }
        }

        /// <summary>
        /// Looks up the interaction by id and copies its fields into the read-only boxes. A null
        /// result leaves the boxes showing the previous selection. A null date is replaced by an
        /// empty string before it goes to Database.FormatShortDate.
        /// </summary>
        private void LoadData(long interactionId)
        {
            Interaction i = Interaction.GetById(ObmeLio.conn, interactionId);
            if (i != null)
            {
                titleTextBox.Text = i.Title;
                typeTextBox.Text = i.Type;
                dateTextBox.Text = Database.FormatShortDate(i.Date ?? "");
                timeTextBox.Text = i.Time;
                durationTextBox.Text = i.Duration;
                discussionTextBox.Text = i.Discussion;
                notesTextBox.Text = i.Notes;

                // Unlike the grid, which shows only the first contact, this lists every contact
                // name, each followed by a newline. With two names the box holds two lines and a
                // trailing empty one.
                List<InteractionContact> ic = InteractionContact.GetAllByInteractionId(ObmeLio.conn, interactionId);
                string names = "";
                foreach (InteractionContact r in ic)
                {
                    names += r.ContactName + Environment.NewLine;
                }
                withWhoTextBox.Text = names;
            }
        }



        private void MakeGridView()
        {
            // Keep it simple and controlled for Tab Layout in ObmeLio
            try
            {
                dataGridView = new DataGridView();
                dataGridView.ColumnHeadersDefaultCellStyle.Font = new Font(dataGridView.Font, FontStyle.Bold);
                dataGridView.Location = new Point(0, 60);     // single tab - tab pages start at 30 and the tab pager row is 30

                // No blank new row at the bottom, whole-row selection and single selection (set
                // below) together make SelectedRows[0] the one row the user chose. The
                // double-click, Edit and Delete handlers read that row.
                dataGridView.AllowUserToAddRows = false;
                dataGridView.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
                dataGridView.Size = new Size(700, 203);
                // EditProgrammatically keeps users from typing into cells, and LoadList also marks
                // each row ReadOnly.
                dataGridView.EditMode = DataGridViewEditMode.EditProgrammatically;
                dataGridView.ScrollBars = ScrollBars.Both;

                dataGridView.DoubleClick += new EventHandler(ListDoubleClicked);

                // setup columns
                dataGridView.ColumnCount = NUM_COLUMNS;
                // Column 0 holds the interaction id as a long. It is hidden, but every handler
                // reads the id from Cells[0].
                dataGridView.Columns[0].Visible = false;

                // Subscribed before any rows exist. It fires again whenever LoadList clears and
                // refills the grid, which is why the handler checks for a null id.
                dataGridView.SelectionChanged += new EventHandler(DataGridViewSelectionChanged);
                dataGridView.GridColor = System.Drawing.Color.Black;
                dataGridView.Columns[0].Name = "Id";
                dataGridView.Columns[1].Name = "Date";
                dataGridView.Columns[2].Name = "With";
                dataGridView.Columns[3].Name = "Title";
                dataGridView.Columns[4].Name = "Type";
                dataGridView.Columns[5].Name = "Duration";
                dataGridView.Columns[6].Name = "In/Out";

                dataGridView.MultiSelect = false;
                dataGridView.Columns[3].Width = 200;
                dataGridView.Columns[4].Width = 80;

                // Clears Frozen on every column so that all of them scroll horizontally.
                for (int i = 0; i < dataGridView.ColumnCount; ++i)
                {
                    dataGridView.Columns[i].Frozen = false;
                }

                Controls.Add(dataGridView);
            }

            catch (Exception e)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
            }
        }

        /// <summary>
        /// Static so that other code can refresh the grid through InteractionTabPage.LoadList
        /// without a reference to the page. A non-empty searchText narrows the list with a search
        /// query, and null or empty lists all of the active patient's interactions.
        /// </summary>
        public static void LoadList(string searchText)
        {
            try
            {
                // Clearing first makes the counter i match each new row's index, because rows are
                // only appended after this.
                dataGridView.Rows.Clear();

                List<Interaction> list = null;
                if (!String.IsNullOrEmpty(searchText))
                {
                    list = Interaction.GetAllByPatientIdAndSearchString(activePatientId, searchText);
                }
                else
                {
                    list = Interaction.GetAllByPatientId(activePatientId);
                }
                int i = 0;
                foreach (Interaction interaction in list)
                {
                    string name = "";
                    // Runs one contact query per interaction. The With column shows only the first
                    // name returned, or stays empty when there is none.
                    List<InteractionContact> ic = InteractionContact.GetAllByInteractionId(ObmeLio.conn, interaction.Id);
                    if (ic.Count > 0)
                    {
                        name = ic[0].ContactName;
                    }
                    
                    // Values follow the column order set in MakeGridView. The id comes first, so
                    // the hidden column carries it as a long.
                    object[] row = {interaction.Id,
                                        Database.FormatShortDate(interaction.Date ?? ""),
                                        name,
                                        interaction.Title,
                                        interaction.Type,
                                        interaction.Duration,
                                        interaction.Direction
                                    };
                    dataGridView.Rows.Add(row);
                    // Marks the row just added, found through the running counter, as read-only.
                    dataGridView.Rows[i].ReadOnly = true;
          
                    // Column 0 is skipped because it is hidden. THEME_BLACK has its own if;
                    // THEME_SUBMARINE, THEME_WHITE and THEME_CLASSIC form a separate chain. Other
                    // theme values leave the new cells with the grid's defaults.
                    for (int j = 1; j < NUM_COLUMNS; j++)
                    {
                        //set theme color - If black set it to green text
                        if (ObmeLio.GetCurrentTheme(activePatientId) == ObmeLio.THEME_BLACK)
                        {
                            // Besides each cell's colors, the black theme sets the whole grid's
                            // background. Like the other branches, it repeats these grid-wide
                            // settings for every cell it styles.
                            dataGridView.BackgroundColor = System.Drawing.Color.Black;
                            dataGridView.Rows[i].Cells[j].Style.BackColor = System.Drawing.Color.Black;
                            dataGridView.Rows[i].Cells[j].Style.ForeColor = System.Drawing.Color.GreenYellow;
                            dataGridView.Rows[i].Cells[j].Style.SelectionBackColor = System.Drawing.Color.Black;
                            dataGridView.Rows[i].Cells[j].Style.SelectionForeColor = System.Drawing.Color.Magenta;
                            dataGridView.GridColor = System.Drawing.Color.White;
                        }
                        //set theme-color orange
                        if (ObmeLio.GetCurrentTheme(activePatientId) == ObmeLio.THEME_SUBMARINE)
                        {
                            dataGridView.Rows[i].Cells[j].Style.BackColor = System.Drawing.Color.Black;
                            dataGridView.Rows[i].Cells[j].Style.ForeColor = System.Drawing.Color.OrangeRed;
                            dataGridView.Rows[i].Cells[j].Style.SelectionBackColor = System.Drawing.Color.Black;
                            dataGridView.Rows[i].Cells[j].Style.SelectionForeColor = System.Drawing.Color.Magenta;
                            // Only the submarine theme also darkens the row headers.
                            dataGridView.RowHeadersDefaultCellStyle.BackColor = System.Drawing.Color.Black;
                            dataGridView.GridColor = System.Drawing.Color.White;
                            

                        }
                        //else if theme black and white
                        else if (ObmeLio.GetCurrentTheme(activePatientId) == ObmeLio.THEME_WHITE)
                        {
                            dataGridView.BackgroundColor = System.Drawing.Color.White;
                            dataGridView.Rows[i].Cells[j].Style.BackColor = System.Drawing.Color.White;
                            dataGridView.Rows[i].Cells[j].Style.ForeColor = System.Drawing.Color.Black;
                            dataGridView.GridColor = System.Drawing.Color.Black;
                        }
                        //else set windows default
                        else if (ObmeLio.GetCurrentTheme(activePatientId) == ObmeLio.THEME_CLASSIC)
                        {
                            // Classic uses the system Control colors, so it follows the Windows
                            // color scheme.
                            dataGridView.BackgroundColor = System.Drawing.SystemColors.Control;
                            dataGridView.Rows[i].Cells[j].Style.BackColor = System.Drawing.SystemColors.Control;
                            dataGridView.Rows[i].Cells[j].Style.ForeColor = System.Drawing.SystemColors.ControlText;
                            dataGridView.GridColor = System.Drawing.Color.Black;
                        }
                    }
                    i++;
                }

                dataGridView.ScrollBars = ScrollBars.Both;
            }
            catch (Exception e)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
            }
        }

        /// <summary>
        /// Puts the search box and four buttons in a row along the top, above the grid at y 60.
        /// Each button's x position is an offset from the search box's width after it is widened by
        /// 60, so changing that width moves all four buttons together.
        /// </summary>
        private void MakeButtons()
        {
            searchTextBox = new TextBox();
            searchTextBox.Location = new Point(10, 25);
            searchTextBox.Width += 60;
            // Pressing Enter in the box runs the same search as the Search button.
            searchTextBox.KeyPress += new KeyPressEventHandler(SearchButtonEnterKey);
            Controls.Add(searchTextBox);

            Button searchButton = UserInterface.GetIconizedButton(17, "Search");
            searchButton.Location = new Point(searchTextBox.Width + 20, 15);
            searchButton.Click += new EventHandler(SearchButtonClicked);
            Controls.Add(searchButton);

            // Crud - Create Interaction
            Button addButton = UserInterface.GetIconizedButton(Constants.IMAGE_TYPE.CREATE_NEW, "Add Interaction");
            addButton.Location = new Point(searchTextBox.Width + 120, 15);
            addButton.Click += new EventHandler(AddInteractionButtonClicked);
            Controls.Add(addButton);

            // Update Interaction
            Button editButton = UserInterface.GetIconizedButton(Constants.IMAGE_TYPE.EDIT, "Edit Interaction");
            editButton.Location = new Point(searchTextBox.Width + 200, 15);
            editButton.Click += new EventHandler(EditInteractionButtonClicked);
            Controls.Add(editButton);

            // Delete 
            Button deleteButton = UserInterface.GetIconizedButton(Constants.IMAGE_TYPE.TRASH_CAN, "Delete Interaction");
            deleteButton.Location = new Point(searchTextBox.Width + 280, 15);
            deleteButton.Click += new EventHandler(DeleteButtonClicked);
            Controls.Add(deleteButton);
        }

        /// <summary>
        /// Asks for confirmation, deletes the interaction using the id in the hidden column, and
        /// then removes that row from the grid directly instead of reloading the list.
        /// </summary>
        private void DeleteButtonClicked(object sender, EventArgs evt)
        {
            if (dataGridView.CurrentRow != null)
            {
                if (dataGridView.SelectedRows.Count > 0)
                {
                    bool answer = Util.AreYouSure();

                    if (answer == true)
                    {
                        long interactionId = (long)dataGridView.SelectedRows[0].Cells[0].Value;
                        Interaction.DeleteById(ObmeLio.conn, interactionId);
                        dataGridView.Rows.RemoveAt(dataGridView.SelectedRows[0].Index);

                    }
                }
            }
        }
        /// <summary>
        /// Opens AddInteractionForm with the selected row's id; the Add button passes 0 instead.
        /// </summary>
        private void EditInteractionButtonClicked(object sender, EventArgs evt)
        {
            if (dataGridView.CurrentRow != null)
            {
                if (dataGridView.SelectedRows.Count > 0)
                {
                    long interactionId = (long)dataGridView.SelectedRows[0].Cells[0].Value;
                    AddInteractionForm f = new AddInteractionForm(activePatientId, interactionId);
                    f.ShowDialog();
                    f.Dispose();
                }
            }
        }
        /// <summary>
        /// Opens the dialog for a new interaction of the active patient.
        /// </summary>
        void AddInteractionButtonClicked(object sender, EventArgs evt)
        {
            AddInteractionForm f = new AddInteractionForm(activePatientId, 0); // null id prior
            f.ShowDialog();
            f.Dispose();
        }

        void SearchButtonClicked(object sender, EventArgs evt)
        {
            LoadList(searchTextBox.Text);
        }
        void SearchButtonEnterKey(object sender, KeyPressEventArgs evt)
        {
            // Setting Handled stops the TextBox from processing the Enter key any further.
            if (evt.KeyChar == (char)Keys.Enter)
            {
                LoadList(searchTextBox.Text);
                evt.Handled = true;
            }
        }
    }
}
