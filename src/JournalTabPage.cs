/*
 * Shows one patient's journal as a tab page: a searchable list of entry titles on the left, title
 * and entry boxes on the right, and buttons and font pickers that move the page between viewing an
 * entry, editing it and writing a new one. All reads and writes go through the static Journal
 * methods on ObmeLio.conn. Three flags carry the mode: bEditingLocked makes KeyPress reject
 * typing, bEditingExistingEntry decides whether SaveJournal updates activeJournalId or inserts,
 * and bDirty makes a list selection change offer to save first. BuildLayout loads no entries, so
 * the list stays empty until SetActivePatientId is called.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Drawing;

namespace ObmeLio
{
    class JournalTabPage : TabPage
    {
        /// <summary>
        /// Patient whose entries are listed; every load and every saved entry uses it.
        /// </summary>
        private long activePatientId = 0;
        private TextBox journalEntryTextBox;
        private TextBox journalTitleTextBox;
        private ListBox journalListBox;
        private Button saveButton;
        private Button newEntryButton;
        private Button removeButton;
        private Button editButton;
        /// <summary>
        /// ID of the entry shown in the boxes, 0 for none; SaveJournal passes it to Journal.Update
        /// when editing.
        /// </summary>
        private long activeJournalId = 0;
        private ComboBox fontComboBox;
        private ComboBox fontSizeComboBox;
        private TextBox searchTextBox;
        /// <summary>
        /// Set by Edit so SaveJournal updates instead of inserting; New Entry and a patient change
        /// reset it.
        /// </summary>
        private bool bEditingExistingEntry = false;
        /// <summary>
        /// While true, KeyPress swallows characters typed into the title and entry boxes; only Edit
        /// and New Entry clear it.
        /// </summary>
        private bool bEditingLocked = true;
        /// <summary>
        /// Set by accepted typing and by New Entry; a list selection change while it is set asks
        /// whether to save.
        /// </summary>
        private bool bDirty = false;

        /// <summary>
        /// Choices for the font picker; a stored FONT value is matched back to this list by prefix
        /// with FindString.
        /// </summary>
        private string[] fontArray = new string[]
        {
        "Arial",
        "Arial Black",
        "Arial Narrow",
        "Batang",
        "Book Antiqua",
        "Bookman Old Style",
        "Century Gothic",
        "Comic Sans MS",
        "Courier New",
        "Georgia",
        "Impact",
        "Lucida Console",
        "Microsoft Sans Serif",
        "Times New Roman",
        "Tahoma",
        "Verdana"
        };

        /// <summary>
        /// Sizes offered; each must parse as a number, since FontWasChanged uses float.Parse and
        /// SaveJournal long.Parse.
        /// </summary>
        private string[] fontSizeArray = new string[]
        {
        "8",
        "10",
        "12",
        "14",
        "16",
        "20",
        "22",
        "24",
        "28"
        };

        /*
         * Constructor
         */
        public JournalTabPage()
        {
            BuildLayout();
        }

        /// <summary>
        /// Switches to another patient: clears and locks both boxes, reloads the unfiltered list
        /// and resets the edit state. bDirty is dropped without prompting, so unsaved text from the
        /// previous patient is discarded.
        /// </summary>
        public void SetActivePatientId(long id)
        {
            activePatientId = id;
            journalListBox.Items.Clear();
            journalEntryTextBox.Text = "";
            journalTitleTextBox.Text = "";
            journalEntryTextBox.ReadOnly = true;
            journalTitleTextBox.ReadOnly = true;
            LoadJournalList("");
            saveButton.Enabled = false;
            newEntryButton.Enabled = true;
            bEditingExistingEntry = false;
            activeJournalId = 0;
            bDirty = false;
        }

        private void SearchButtonEnterKey(object sender, KeyPressEventArgs evt)
        {
            // '\r' is the Enter key; marking it handled keeps the text box from processing it
            // after the search runs.
            if (evt.KeyChar == '\r')
            {
                LoadJournalList(searchTextBox.Text);
                evt.Handled = true;
            }

        }

        private void SearchButtonClicked(object sender, EventArgs evt)
        {
            LoadJournalList(searchTextBox.Text);
        }

        private void BuildLayout()
        {
            /* Controls */
            this.Text = "Journal";
            this.Font = new Font("Microsoft Sans Serif", 10, FontStyle.Regular);

            //Search box
            searchTextBox = new TextBox();
            searchTextBox.Location = new Point(10, 25);
            searchTextBox.Width = searchTextBox.Width + 60;
            searchTextBox.KeyPress += new KeyPressEventHandler(SearchButtonEnterKey);
            this.Controls.Add(searchTextBox);

            Button searchButton = UserInterface.GetIconizedButton(17, "Search");
            searchButton.Location = new Point(searchTextBox.Width + 20, 15);
            searchButton.Click += new System.EventHandler(SearchButtonClicked);
            this.Controls.Add(searchButton);

            //The list box that holds the journal titles
            journalListBox = new ListBox();
            journalListBox.Location = new Point(10, 60);
            journalListBox.Size = new Size(210, 410);
            journalListBox.SelectedIndexChanged += new EventHandler(ListBoxSelectedIndexChanged);
            // Items are Journal objects, so DisplayMember shows each Title while SelectedItem
            // still returns the whole Journal.
            journalListBox.DisplayMember = "Title";
            journalListBox.ValueMember = "Id";
            journalListBox.ScrollAlwaysVisible = true;
            this.Controls.Add(journalListBox);

            Label journalTitleLabel = new Label();
            journalTitleLabel.Text = "Title ";
            journalTitleLabel.Location = new Point(235, 25);
            this.Controls.Add(journalTitleLabel);

            //Journal title and entry form fields
            journalTitleTextBox = new TextBox();
            // Both boxes share this handler, which applies the editing lock and sets the dirty
            // flag.
            journalTitleTextBox.KeyPress += new KeyPressEventHandler(KeyPress);
            journalTitleTextBox.Location = new Point(340, 20);
            journalTitleTextBox.Size = new Size(200, journalTitleTextBox.Height);
            this.Controls.Add(journalTitleTextBox);

            journalEntryTextBox = new TextBox();
            journalEntryTextBox.KeyPress += new KeyPressEventHandler(KeyPress);
            // This font is replaced by FontWasChanged once the size combo box gets its first
            // selection below.
            journalEntryTextBox.Font = new Font("Microsoft Sans Serif", 12, FontStyle.Regular);
            journalEntryTextBox.Multiline = true;
            journalEntryTextBox.WordWrap = true;
            journalEntryTextBox.ScrollBars = ScrollBars.Vertical;
            journalEntryTextBox.Location = new Point(230, 50);
            journalEntryTextBox.Size = new Size(450, 410);
            this.Controls.Add(journalEntryTextBox);

            //Save the current changes to entry
            saveButton = UserInterface.GetIconizedButton(2, "Save");
            saveButton.Click += new System.EventHandler(SaveButtonClicked);
            saveButton.Location = new Point(560, 480);
            this.Controls.Add(saveButton);

            //New entry button, adds a new entry to the database
            newEntryButton = UserInterface.GetIconizedButton(Constants.IMAGE_TYPE.CREATE_NEW, "Add Journal Entry");
            newEntryButton.Click += new EventHandler(NewEntryButtonClicked);
            newEntryButton.Location = new Point(435, 480);
            this.Controls.Add(newEntryButton);

            removeButton = UserInterface.GetIconizedButton(Constants.IMAGE_TYPE.TRASH_CAN, "Delete Journal");
            removeButton.Location = new Point(90, 480);
            removeButton.Click += new EventHandler(RemoveButtonClicked);
            this.Controls.Add(removeButton);

            editButton = UserInterface.GetIconizedButton(Constants.IMAGE_TYPE.EDIT, "Edit");
            editButton.Location = new Point(310, 480);
            editButton.Click += new EventHandler(EditButtonClicked);
            this.Controls.Add(editButton);

            //Font drop down and font size dropdown
            fontComboBox = new ComboBox();
            fontComboBox.Items.AddRange(fontArray);
            fontComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            fontComboBox.Location = new Point(300, 540);
            fontComboBox.Width = fontComboBox.Width + 100;
            // The handler is attached before SelectedIndex is set, so the next assignment already
            // runs FontWasChanged; fontSizeComboBox is still null then, which is why
            // FontWasChanged checks both boxes.
            fontComboBox.SelectedIndexChanged += new EventHandler(FontWasChanged);
            // FindString matches by prefix and returns the first hit, here "Microsoft Sans Serif";
            // a miss would give -1 and no selection.
            fontComboBox.SelectedIndex = fontComboBox.FindString("Microsoft Sans Serif");
            this.Controls.Add(fontComboBox);

            fontSizeComboBox = new ComboBox();
            fontSizeComboBox.Location = new Point(550, 540);
            fontSizeComboBox.Items.AddRange(fontSizeArray);
            fontSizeComboBox.Width = 50;
            fontSizeComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            fontSizeComboBox.SelectedIndexChanged += new EventHandler(FontWasChanged);
            // Now both boxes exist, so FontWasChanged sets the entry box to Microsoft Sans Serif
            // at 12 points.
            fontSizeComboBox.SelectedIndex = fontSizeComboBox.FindString("12");
            this.Controls.Add(fontSizeComboBox);
        }

        /// <summary>
        /// While locked, each typed character is swallowed and a message tells the user how to
        /// unlock; any character accepted while unlocked marks the page dirty.
        /// </summary>
        private void KeyPress(object sender, KeyPressEventArgs evt)
        {
            if (bEditingLocked == true)
            {
                MessageBox.Show("Editing is locked, press on the Edit button to edit the text");
                evt.Handled = true;
            }
            else
            {
                bDirty = true;
            }
        }

        /**
         * Font, or font size, was changed so change the font 
         * live to show the change.
         */
        private void FontWasChanged(object sender, EventArgs evt)
        {
            // Runs during BuildLayout before both combo boxes exist and whenever a selection is
            // set to -1; a missing box or selection leaves the current font unchanged.
            if (fontComboBox != null && fontSizeComboBox != null)
            {
                string fontFace = (string)fontComboBox.SelectedItem;
                if (!string.IsNullOrEmpty(fontFace))
                {
                    string fontSizeString = (string)fontSizeComboBox.SelectedItem;
                    if (fontSizeString != null)
                    {
                        // Only the entry box takes the chosen font; the title box keeps the page
                        // font.
                        float fontSize = float.Parse(fontSizeString);
                        journalEntryTextBox.Font = new Font(fontFace, fontSize, FontStyle.Regular);
                    }
                }
            }
        }

        /*
         * Edit the current journal entry
         */
        private void EditButtonClicked(object sender, EventArgs e)
        {
            journalEntryTextBox.Enabled = true;
            journalTitleTextBox.Enabled = true;

            //Move caret to end
            journalEntryTextBox.Select(journalEntryTextBox.Text.Length, journalEntryTextBox.Text.Length);

            bEditingExistingEntry = true;
            saveButton.Enabled = true;
            // Edit and New Entry stay disabled until a save or a list selection enables them
            // again.
            editButton.Enabled = false;
            newEntryButton.Enabled = false;
            journalEntryTextBox.ReadOnly = false;
            journalTitleTextBox.ReadOnly = false;

            //Set focus and caret to the end of the entry text box
            journalEntryTextBox.Focus();
            // ScrollToCaret then scrolls a long entry so its last line is visible.
            journalEntryTextBox.Select(journalEntryTextBox.TextLength, journalEntryTextBox.TextLength);
            journalEntryTextBox.ScrollToCaret();

            // Only THEME_CLASSIC repaints both boxes white when editing starts.
            if (ObmeLio.THEME_CURRENT == ObmeLio.THEME_CLASSIC)
            {
                journalEntryTextBox.BackColor = Color.White;
                journalTitleTextBox.BackColor = Color.White;
            }
            bEditingLocked = false;
        }

        /*
         * Remove the currently selected journal entry
         */
        private void RemoveButtonClicked(object sender, EventArgs e)
        {
            // When the user declines, nothing changes and editing goes on as before.
            if (Util.AreYouSure())
            {
                journalEntryTextBox.Clear();
                journalTitleTextBox.Clear();
                // Deletes using the Journal object held in the list, not activeJournalId; with
                // nothing selected only the boxes are cleared and the page is relocked.
                Journal selectedJournal = (Journal)journalListBox.SelectedItem;
                if (selectedJournal != null)
                {
                    Journal.DeleteById(ObmeLio.conn, selectedJournal.Id);
                    // The item is removed from the list directly instead of reloading the list
                    // from the database.
                    journalListBox.Items.RemoveAt(journalListBox.SelectedIndex);
                    activeJournalId = 0;
                    if (journalListBox.Items.Count > 0)
                    {
                        // Setting SelectedIndex raises ListBoxSelectedIndexChanged, which fills
                        // the boxes with the first remaining entry; bDirty is cleared only below,
                        // so if it is still set that handler asks about saving first.
                        journalListBox.SelectedIndex = 0;
                        editButton.Enabled = true;
                        removeButton.Enabled = true;
                    }
                    else //There are no entries in the list
                    {
                        removeButton.Enabled = false;
                        editButton.Enabled = false;
                    }
                }
                bEditingLocked = true;
                bDirty = false;
            }
        }

        /*
         * Create new entry button clicked
         */
        private void NewEntryButtonClicked(object sender, EventArgs e)
        {
            // Starts a blank entry whose title defaults to the current ticks formatted by
            // Database.FormatDate, selected so typing replaces it.
            journalEntryTextBox.Text = "";
            journalTitleTextBox.Text = Database.FormatDate(DateTime.Now.Ticks.ToString());
            journalTitleTextBox.Focus();
            journalTitleTextBox.SelectAll();
            // Clearing a selection raises ListBoxSelectedIndexChanged with no item, which enables
            // New Entry and Edit and locks editing; the lines after it reverse that, so they must
            // stay after this call.
            journalListBox.ClearSelected();
            newEntryButton.Enabled = false;
            saveButton.Enabled = true;
            editButton.Enabled = false;
            journalEntryTextBox.ReadOnly = false;
            journalTitleTextBox.ReadOnly = false;

            if (ObmeLio.THEME_CURRENT == ObmeLio.THEME_CLASSIC)
            {
                journalEntryTextBox.BackColor = Color.White;
                journalTitleTextBox.BackColor = Color.White;
            }
            bEditingExistingEntry = false;
            bEditingLocked = false;
            // Set at once, so selecting another entry before saving offers to save even an
            // untouched new entry.
            bDirty = true;
        }

        /*
         * An item in the journal list was selected, show the 
         * entry for the item
         */
        private void ListBoxSelectedIndexChanged(object sender, EventArgs e)
        {
            // The prompt comes before the new item is shown; answering no drops the changes, since
            // the boxes are then refilled from the selected entry.
            if (bDirty == true)
            {
                if (Util.AreYouSure("You have made changes, would you like to save them?"))
                {
                    // SaveJournal clears bDirty before it reloads and reselects the list, so the
                    // selection changes it raises do not prompt again.
                    SaveJournal();
                }
                bDirty = false;
            }

            Journal journal = (Journal)journalListBox.SelectedItem;
            if (journal != null)
            {
                journalEntryTextBox.Text = journal.Entry;
                journalTitleTextBox.Text = journal.Title;
                activeJournalId = journal.Id;
                journalEntryTextBox.ReadOnly = true;
                journalTitleTextBox.ReadOnly = true;
                // FontSize converts implicitly from long to float.
                journalEntryTextBox.Font = new Font(journal.Font, journal.FontSize, FontStyle.Regular);

                // Each assignment raises FontWasChanged, which rebuilds the font from both combo
                // boxes; a stored font or size missing from the lists gives -1 and clears that
                // box, and FontWasChanged changes nothing while either box is empty.
                fontComboBox.SelectedIndex = fontComboBox.FindString(journal.Font);
                fontSizeComboBox.SelectedIndex = fontSizeComboBox.FindString(journal.FontSize.ToString());
            }

            // These are enabled even when the selection was cleared and no entry is shown.
            newEntryButton.Enabled = true;
            editButton.Enabled = true;
            removeButton.Enabled = true;
            bEditingLocked = true;
        }

        /// <summary>
        /// Builds a new Journal from the boxes and combo boxes rather than changing the listed
        /// object, then inserts it, or with bEditingExistingEntry set overwrites row
        /// activeJournalId.
        /// </summary>
        private void SaveJournal()
        {
            Journal journal = new Journal();
            journal.Entry = journalEntryTextBox.Text;
            journal.Title = journalTitleTextBox.Text;
            journal.PatientId = activePatientId;
            // The date is the save time in ticks, so an updated entry also takes a new ENTRY_DATE
            // and moves to the end of the date-ordered list.
            journal.EntryDate = DateTime.Now.Ticks.ToString();
            journal.Font = (string)fontComboBox.SelectedItem;
            // Both combo boxes need a selection here; the size text is parsed as a whole number,
            // e.g. "14" gives 14.
            journal.FontSize = long.Parse((string)fontSizeComboBox.SelectedItem);

            if (bEditingExistingEntry == false)
            {
                Journal.Insert(ObmeLio.conn, journal);
                editButton.Enabled = true;
            }
            else
            {
                journal.Id = activeJournalId;
                Journal.Update(ObmeLio.conn, journal);
                editButton.Enabled = true;
            }

            bDirty = false;
            LoadJournalList("");
            // The reload is unfiltered and sorted by ENTRY_DATE, so the entry just saved, with the
            // newest ticks, is last; selecting Count - 1 shows it through
            // ListBoxSelectedIndexChanged. With an empty list this is -1, which selects nothing.
            journalListBox.SelectedIndex = journalListBox.Items.Count - 1;
            newEntryButton.Enabled = true;
            saveButton.Enabled = false;
            journalTitleTextBox.ReadOnly = true;
            journalEntryTextBox.ReadOnly = true;

            // Under THEME_WHITE both boxes are painted white after saving.
            if (ObmeLio.THEME_CURRENT == ObmeLio.THEME_WHITE)
            {
                journalEntryTextBox.BackColor = Color.White;
                journalTitleTextBox.BackColor = Color.White;
            }
            bEditingLocked = true;
        }

        private void SaveButtonClicked(object sender, EventArgs e)
        {
            SaveJournal();
        }

        /*
         * Load the journal title list box with the list of entries
         */
        private void LoadJournalList(string searchText)
        {
            // Clearing drops the selection and adding items does not make one, so callers that
            // want an entry shown set SelectedIndex afterwards, as SaveJournal does.
            journalListBox.Items.Clear();
            List<Journal> journalList = Journal.GetAllByPatientIdAndSearchString(activePatientId, searchText);
            foreach (Journal j in journalList)
            {
                journalListBox.Items.Add(j);
            }

            // Edit and Remove act on the selected entry, so they are enabled only while the list
            // has a selection.
            if (journalListBox.Items.Count > 0)
            {
                if (journalListBox.SelectedIndex >= 0)
                {
                    editButton.Enabled = true;
                    removeButton.Enabled = true;
                }
                else
                {
                    editButton.Enabled = false;
                    removeButton.Enabled = false;
                }
            }
            else
            {
                editButton.Enabled = false;
                removeButton.Enabled = false;
            }
            // Every reload relocks typing, including a search run while an entry is being edited.
            bEditingLocked = true;
        }
    }
}
