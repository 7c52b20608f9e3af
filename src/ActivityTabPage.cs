/*
 * Shows a patient's activities as a list of titles on the left and read-only detail fields on the
 * right, with buttons to add, edit and delete. The list box and the active patient id are static,
 * so LoadList can be called without an instance; it refreshes the list box built by the most
 * recently constructed tab page. Nothing is listed until SetActivePatientId runs. Selecting an
 * item copies its fields into the text boxes. Add and Edit open AddActivityForm modally, while
 * Delete removes the row and its list entry directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;

namespace ObmeLio
{
    /*
     * Contains user interface for activities tab in main user interface.
     */
    class ActivityTabPage : TabPage
    {
        /* Referece to active patient */
        private static long activePatientId;

        /* Main list box to display list of activity titles */
        private static ListBox activityListBox;
     

        /* Widgets displayed in right side for selected activity */
        private TextBox activityTitleTextBox;
        private TextBox activityDateTextBox;
        private TextBox activityTypeTextBox;
        private TextBox descriptionTextBox;
        private TextBox notesTextBox;

        /* Buttons */
        private Button addNewButton;
        private Button editButton;
        private Button removeButton;
       

        public ActivityTabPage()
        {
            this.Name = "Activities";
            this.Text = "Activities";
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 10, System.Drawing.FontStyle.Regular);
            BuildLayout();
            ObmeLio.SetTheme(this);
        }


        /*
         * Called by main program.
         * In lieu of constructor for this class since
         * constructor is called before person is selected.
         */
        public void SetActivePatientId(long id)
        {
            // The id must be set before LoadList runs, because LoadList queries by this static
            // field.
            activePatientId = id;
            LoadList();
        }


        /* Build the layout
         */
        private void BuildLayout()
        {
            MakeFields();
            MakeListBox();
            MakeButtons();
        }


        /* User interface fields */
        private void MakeFields ()
        {

            // Rows start at y=40 and move down 40 pixels each. The step before Notes is 49, so
            // Notes starts at y=209 (40, 80, 120, 160, then 209).
            int yStart = 40;

            Label dateLabel = new Label();
            dateLabel.Text = "Date";
            dateLabel.Location = new Point(300, yStart);
            this.Controls.Add(dateLabel);

            activityDateTextBox = new TextBox();
            activityDateTextBox.ReadOnly = true;
            activityDateTextBox.Width = activityDateTextBox.Width + 100;
            activityDateTextBox.Location = new Point(400, yStart);
            this.Controls.Add(activityDateTextBox);


            yStart += 40;
            Label titleLabel = new Label();
            titleLabel.Text = "Title";
            titleLabel.Location = new Point(300, yStart);
            this.Controls.Add(titleLabel);

            activityTitleTextBox = new TextBox();
            activityTitleTextBox.Location = new Point(400, yStart);
            activityTitleTextBox.ReadOnly = true;
            this.Controls.Add(activityTitleTextBox);

            yStart += 40;
            Label typeLabel = new Label();
            typeLabel.Text = "Type";
            typeLabel.Location = new Point(300, yStart);
            this.Controls.Add(typeLabel);

            activityTypeTextBox = new TextBox();
            activityTypeTextBox.ReadOnly = true;
            activityTypeTextBox.Location = new Point(400, yStart);
            this.Controls.Add(activityTypeTextBox);

            yStart += 40;
            Label descriptionLabel = new Label();
            descriptionLabel.Text = "Description";
            descriptionLabel.Location = new Point(300, yStart);
            this.Controls.Add(descriptionLabel);

            descriptionTextBox = new TextBox();
            descriptionTextBox.ReadOnly = true;
            descriptionTextBox.Location = new Point(400, yStart);
            descriptionTextBox.Width = descriptionTextBox.Width + 100;
            this.Controls.Add(descriptionTextBox);


            yStart += 49;
            Label notesLabel = new Label();
            notesLabel.Text = "Notes";
            notesLabel.Location = new Point(300, yStart);
            this.Controls.Add(notesLabel);

            notesTextBox = new TextBox();
            notesTextBox.ReadOnly = true;
            notesTextBox.ScrollBars = ScrollBars.Vertical;
            notesTextBox.Size = new Size(250,100);
            notesTextBox.Multiline = true;
            notesTextBox.WordWrap = true;
            notesTextBox.Location = new Point(400, yStart);
            this.Controls.Add(notesTextBox);
        }

        /*
         * Load the list of activities
         */
        public static void LoadList()
        {
            /* Remember the index */
            Int32 idx = activityListBox.SelectedIndex;

            // Clear resets the selection to -1, which raises SelectedIndexChanged;
            // ListSelectionChanged returns immediately for -1. MakeListBox must have run first,
            // since it creates the list box.
            activityListBox.Items.Clear();

            List<Activity> list = Activity.GetAllByPatientId(ObmeLio.conn, activePatientId);
            foreach (Activity activity in list)
            {
                activityListBox.Items.Add(activity);
            }

            /* Re-set the index to what it was when we started */
            if (idx >= 0 && idx < activityListBox.Items.Count)
            {
                // Restoring the index raises SelectedIndexChanged again, so the detail fields
                // reload from the fresh object at that position. For example, with index 3
                // selected, a reload of 5 items selects index 3 again, while a reload of 3 items
                // leaves nothing selected.
                activityListBox.SelectedIndex = idx;
            }
        }

        /* Activity list is changed */
        private void ListSelectionChanged(object sender, EventArgs evt)
        {
            int idx = activityListBox.SelectedIndex;
            if (idx == -1)
            {
                return;
            }

            Activity activity = (Activity)activityListBox.SelectedItem;
            LoadData (activity);
        }

        /* Load the current activity into form */
        private void LoadData (Activity activity)
        {
            activityTitleTextBox.Text = activity.Title;
            // FormatDate receives "" rather than null when the activity has no date.
            activityDateTextBox.Text = Database.FormatDate(activity.Date == null ? "" : activity.Date);
            activityTypeTextBox.Text = activity.Type;
            descriptionTextBox.Text = activity.Description;
            notesTextBox.Text = activity.Notes;
        }


        private void MakeListBox()
        {
            activityListBox = new ListBox();
            activityListBox.Location = new Point(10, 40);
            activityListBox.Size = new Size(280, 450);
            activityListBox.ScrollAlwaysVisible = true;
            activityListBox.SelectionMode = System.Windows.Forms.SelectionMode.One;
            // Items are Activity objects shown by Title, so every handler can cast SelectedItem
            // back to Activity.
            activityListBox.DisplayMember = "Title";
            activityListBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 12, System.Drawing.FontStyle.Regular);
            activityListBox.SelectedIndexChanged += new System.EventHandler(ListSelectionChanged);
            this.Controls.Add(activityListBox);
        }




        /* Create buttons in the user interface
         */
        private void MakeButtons()
        {

            addNewButton = UserInterface.GetIconizedButton (Constants.IMAGE_TYPE.CREATE_NEW, "Add Activity");
            addNewButton.Location = new Point(50, 490);
            addNewButton.Click += new EventHandler(AddNewButtonClicked);
            this.Controls.Add(addNewButton);

            editButton = UserInterface.GetIconizedButton(Constants.IMAGE_TYPE.EDIT, "Edit");
            editButton.Location = new Point(130, 490);
            editButton.Click += new EventHandler(EditButtonClicked);
            this.Controls.Add(editButton);

            removeButton = UserInterface.GetIconizedButton(Constants.IMAGE_TYPE.TRASH_CAN, "Delete Activity");
            removeButton.Location = new Point(210, 490);
            removeButton.Click += new EventHandler(RemoveButtonClicked);
            this.Controls.Add(removeButton);
        }



        private void AddNewButtonClicked(object sender, EventArgs evt)
        {
            // Passes 0 as the activity id; AUTOINCREMENT ids start at 1, so 0 matches no stored
            // activity.
            AddActivityForm f = new AddActivityForm (activePatientId, 0);
            f.ShowDialog(this);
            // Disposed explicitly because a form shown with ShowDialog is not disposed when it
            // closes.
            f.Dispose();
        }


        private void EditButtonClicked(object sender, EventArgs evt)
        {
            int idx = activityListBox.SelectedIndex;
            if (idx < 0)
            {
                return;
            }

            Activity activity = (Activity)activityListBox.SelectedItem;
            // The selected activity's database Id is passed on, so the dialog works on that row.
            AddActivityForm f = new AddActivityForm(activePatientId, activity.Id);
            f.ShowDialog(this);
            f.Dispose();
        }


        private void RemoveButtonClicked(object sender, EventArgs evt)
        {
            // Confirmation is asked before the selection check, so with nothing selected the user
            // is still asked and then nothing happens.
            if (!Util.AreYouSure())
            {
                return;
            }
            int idx = activityListBox.SelectedIndex;
            if (idx < 0)
            {
                return;
            }

            Activity activity = (Activity)activityListBox.SelectedItem;
            // The row is deleted by Id, and then the entry at the same index leaves the list. The
            // detail fields keep their text until another item is selected.
            Activity.DeleteById(ObmeLio.conn, activity.Id);
            activityListBox.Items.RemoveAt(idx);
        }


    }
}
