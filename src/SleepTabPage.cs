using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace ObmeLio
{
    /*
     * Contains user interface for the sleep tab in main user interface.
     */
    class SleepTabPage : TabPage
    {
        /* Referece to active patient */
        private static long activePatientId;

        /* Main list box: date with the from and to times of each entry */
        private static ListBox sleepListBox;

        /* Widgets displayed in right side for selected entry */
        private TextBox dateTextBox;
        private TextBox fromTimeTextBox;
        private TextBox toTimeTextBox;
        private TextBox awakeningsTextBox;
        private TextBox notesTextBox;

        /* Buttons */
        private Button addNewButton;
        private Button editButton;
        private Button removeButton;

        /// <summary>
        /// sleepListBox and activePatientId are static, so the static LoadList works on the page
        /// built last.
        /// </summary>
        public SleepTabPage()
        {
            this.Name = "Sleep";
            this.Text = "Sleep";
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 10, System.Drawing.FontStyle.Regular);
            BuildLayout();
            ObmeLio.SetTheme(this);
        }

        /*
         * Called by main program when a patient is selected.
         */
        public void SetActivePatientId(long id)
        {
            activePatientId = id;
            // Emptied first, so no entry or detail of the previous patient stays on show.
            ClearFields();
            sleepListBox.Items.Clear();
            LoadList();
        }

        private void BuildLayout()
        {
            MakeFields();
            MakeListBox();
            MakeButtons();
        }

        private TextBox MakeField(string text, int y)
        {
            Label label = new Label();
            label.Text = text;
            label.Location = new Point(300, y);
            this.Controls.Add(label);

            TextBox textBox = new TextBox();
            textBox.ReadOnly = true;
            textBox.Location = new Point(400, y);
            textBox.Width = textBox.Width + 100;
            this.Controls.Add(textBox);
            return textBox;
        }

        /* User interface fields */
        private void MakeFields()
        {
            dateTextBox = MakeField("Date", 40);
            fromTimeTextBox = MakeField("From Time", 80);
            toTimeTextBox = MakeField("To Time", 120);
            awakeningsTextBox = MakeField("Awakenings", 160);
            notesTextBox = MakeField("Notes", 200);
            notesTextBox.Multiline = true;
            notesTextBox.WordWrap = true;
            notesTextBox.ScrollBars = ScrollBars.Vertical;
            notesTextBox.Size = new Size(250, 100);
        }

        private void ClearFields()
        {
            dateTextBox.Text = "";
            fromTimeTextBox.Text = "";
            toTimeTextBox.Text = "";
            awakeningsTextBox.Text = "";
            notesTextBox.Text = "";
        }

        /*
         * Load the list of the active patient's entries, keeping the selected entry selected.
         */
        public static void LoadList()
        {
            Sleep selected = (Sleep)sleepListBox.SelectedItem;
            sleepListBox.Items.Clear();

            List<Sleep> list = Sleep.GetAllByPatientId(ObmeLio.conn, activePatientId);
            foreach (Sleep s in list)
            {
                sleepListBox.Items.Add(s);
                // Selecting raises ListSelectionChanged, which shows the entry as now stored.
                if (selected != null && s.Id == selected.Id)
                {
                    sleepListBox.SelectedItem = s;
                }
            }
        }

        /* Sleep list is changed */
        private void ListSelectionChanged(object sender, EventArgs evt)
        {
            // -1 means nothing is selected, for example right after Items.Clear.
            if (sleepListBox.SelectedIndex == -1)
            {
                return;
            }
            LoadData((Sleep)sleepListBox.SelectedItem);
        }

        /* Load the selected entry into the read-only fields */
        private void LoadData(Sleep sleep)
        {
            dateTextBox.Text = Database.FormatShortDate(sleep.Date);
            fromTimeTextBox.Text = sleep.FromTime;
            toTimeTextBox.Text = sleep.ToTime;
            awakeningsTextBox.Text = sleep.Awakenings;
            notesTextBox.Text = sleep.Notes;
        }

        private void MakeListBox()
        {
            sleepListBox = new ListBox();
            sleepListBox.Location = new Point(10, 40);
            sleepListBox.Size = new Size(280, 450);
            sleepListBox.ScrollAlwaysVisible = true;
            sleepListBox.SelectionMode = System.Windows.Forms.SelectionMode.One;
            sleepListBox.DisplayMember = "ListDisplayMember";
            sleepListBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 12, System.Drawing.FontStyle.Regular);
            sleepListBox.SelectedIndexChanged += new System.EventHandler(ListSelectionChanged);
            sleepListBox.MouseDoubleClick += new MouseEventHandler(EditButtonClicked);
            this.Controls.Add(sleepListBox);
        }

        /* Create buttons in the user interface */
        private void MakeButtons()
        {
            addNewButton = UserInterface.GetIconizedButton(Constants.IMAGE_TYPE.CREATE_NEW, "Add Sleep");
            addNewButton.Location = new Point(50, 490);
            addNewButton.Click += new EventHandler(AddNewButtonClicked);
            this.Controls.Add(addNewButton);

            editButton = UserInterface.GetIconizedButton(Constants.IMAGE_TYPE.EDIT, "Edit");
            editButton.Location = new Point(130, 490);
            editButton.Click += new EventHandler(EditButtonClicked);
            this.Controls.Add(editButton);

            removeButton = UserInterface.GetIconizedButton(Constants.IMAGE_TYPE.TRASH_CAN, "Delete Sleep");
            removeButton.Location = new Point(210, 490);
            removeButton.Click += new EventHandler(RemoveButtonClicked);
            this.Controls.Add(removeButton);
        }

        private void AddNewButtonClicked(object sender, EventArgs evt)
        {
            // 0 asks AddSleepForm for a new entry; it reloads the list when saved.
            AddSleepForm f = new AddSleepForm(activePatientId, 0);
            f.ShowDialog(this);
            f.Dispose();
        }

        /* Edit button and double-click on the list */
        private void EditButtonClicked(object sender, EventArgs evt)
        {
            Sleep s = (Sleep)sleepListBox.SelectedItem;
            if (s == null)
            {
                return;
            }
            AddSleepForm f = new AddSleepForm(activePatientId, s.Id);
            f.ShowDialog(this);
            f.Dispose();
        }

        private void RemoveButtonClicked(object sender, EventArgs evt)
        {
            Sleep s = (Sleep)sleepListBox.SelectedItem;
            if (s == null || !Util.AreYouSure())
            {
                return;
            }
            Sleep.DeleteById(ObmeLio.conn, s.Id);
            ClearFields();
            LoadList();
        }
    }
}
