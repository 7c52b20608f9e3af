/*
 * Edits one interaction and the names of the contacts it involved, writing both through
 * Interaction and InteractionContact. MakeFields fills a checked list with every contact of the
 * patient. For a nonzero id, LoadData copies the stored interaction into the controls and checks
 * each stored name, adding any name the list lacks. Save writes the interaction first, because its
 * id keys the contact rows, then rewrites those rows from the checked items. Finally it reloads
 * InteractionTabPage and closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ObmeLio
{
    /// <summary>
    /// Dialog for creating an interaction (interactionId 0) or editing the stored one with that id.
    /// The contacts it was with are picked from the patient's contacts and saved as
    /// INTERACTION_CONTACT rows by name, "Last, First". Saving refreshes the interaction list and
    /// closes the form.
    /// </summary>
    public class AddInteractionForm : Form
    {
        private long activePatientId;
        /// <summary>
        /// Read by LoadData and by SaveButtonClicked, where it chooses between insert and update.
        /// </summary>
        private long interactionId;

        private TextBox titleTextBox;
        private TextBox typeTextBox;
        private DateTimePicker datePicker;
        private TextBox timeTextBox;
        private TextBox durationTextBox;
        private ComboBox directionComboBox;
        private CheckedListBox contactsCheckedListBox;
        private TextBox discussionTextBox;
        private TextBox notesTextBox;
        private Button saveButton;
        private Button cancelButton;
        private IContainer components = null;

        public AddInteractionForm(long patientId, long interactionId)
        {
            // Must be set before BuildLayout, which queries the patient's contacts with it.
            activePatientId = patientId;
            this.interactionId = interactionId;

            InitializeComponent();

            // The controls must exist before LoadData writes into them.
            BuildLayout();

            if (interactionId != 0)
            {
                LoadData();
            }

            this.Name = "AddInteractionForm";
            ObmeLio.SetTheme(this);
        }

        private void BuildLayout()
        {
            this.Font = new Font("Microsoft Sans Serif", 10.0F, FontStyle.Regular);

            MakeFields();
            MakeButtons();
        }

        /// <summary>
        /// Puts a default-sized label at x 50; the row's input goes at x 200 on the same top.
        /// </summary>
        private void AddLabel(string text, int top)
        {
            Label label = new Label();
            label.Text = text;
            label.Location = new Point(50, top);
            Controls.Add(label);
        }

        private void MakeFields()
        {
            // Rows step 40 pixels from y 30, or 110 after each 100-pixel box. The contacts list
            // sits at 270, discussion at 380, and notes at 490, ending at 590, above the buttons
            // at 670.
            int top = 30;

            AddLabel("Title", top);
            titleTextBox = new TextBox();
            titleTextBox.Location = new Point(200, top);
            // Grows the default text box width by 140 pixels.
            titleTextBox.Width += 140;
            Controls.Add(titleTextBox);
            top += 40;

            AddLabel("Type", top);
            typeTextBox = new TextBox();
            typeTextBox.Location = new Point(200, top);
            typeTextBox.Width += 50;
            Controls.Add(typeTextBox);
            top += 40;

            AddLabel("Date", top);
            datePicker = new DateTimePicker();
            datePicker.Location = new Point(200, top);
            datePicker.Width += 40;
            datePicker.Value = DateTime.Now;
            Controls.Add(datePicker);
            top += 40;

            AddLabel("Time", top);
            timeTextBox = new TextBox();
            timeTextBox.Location = new Point(200, top);
            Controls.Add(timeTextBox);
            top += 40;

            AddLabel("Duration", top);
            durationTextBox = new TextBox();
            durationTextBox.Location = new Point(200, top);
            Controls.Add(durationTextBox);
            top += 40;

            AddLabel("In/Out", top);
            directionComboBox = new ComboBox();
            directionComboBox.Location = new Point(200, top);
            directionComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            // Fixed choices; index 0 makes "In" the default for a new interaction.
            directionComboBox.Items.AddRange(new string[] { "In", "Out" });
            directionComboBox.SelectedIndex = 0;
            Controls.Add(directionComboBox);
            top += 40;

            AddLabel("With Who?", top);
            contactsCheckedListBox = new CheckedListBox();
            contactsCheckedListBox.Location = new Point(200, top);
            contactsCheckedListBox.Size = new Size(250, 100);
            // A single click toggles the check mark instead of first selecting the row.
            contactsCheckedListBox.CheckOnClick = true;
            // Named as the tab shows and searches them.
            List<Contact> contacts = Contact.GetAllByLastNameSearch(ObmeLio.conn, activePatientId, "");
            foreach (Contact c in contacts)
            {
                // This exact text is what Save stores as ContactName and what LoadData matches
                // with IndexOf.
                contactsCheckedListBox.Items.Add(c.LastName + ", " + c.FirstName);
            }
            Controls.Add(contactsCheckedListBox);
            top += 110;

            AddLabel("Discussion", top);
            discussionTextBox = new TextBox();
            discussionTextBox.Location = new Point(200, top);
            discussionTextBox.Size = new Size(300, 100);
            discussionTextBox.Multiline = true;
            discussionTextBox.WordWrap = true;
            discussionTextBox.ScrollBars = ScrollBars.Vertical;
            Controls.Add(discussionTextBox);
            top += 110;

            AddLabel("Notes", top);
            notesTextBox = new TextBox();
            notesTextBox.Location = new Point(200, top);
            notesTextBox.Size = new Size(300, 100);
            notesTextBox.Multiline = true;
            notesTextBox.WordWrap = true;
            notesTextBox.ScrollBars = ScrollBars.Vertical;
            Controls.Add(notesTextBox);
        }

        private void MakeButtons()
        {
            saveButton = new Button();
            saveButton.Text = "Save";
            saveButton.Location = new Point(420, 670);
            saveButton.Click += SaveButtonClicked;
            Controls.Add(saveButton);

            cancelButton = new Button();
            cancelButton.Text = "Cancel";
            cancelButton.Location = new Point(50, 670);
            cancelButton.Click += CancelButtonClicked;
            Controls.Add(cancelButton);
        }

        private void LoadData()
        {
            Interaction i = Interaction.GetById(ObmeLio.conn, interactionId);
            titleTextBox.Text = i.Title;
            typeTextBox.Text = i.Type;
            // An empty Date keeps the picker at now; a non-numeric one makes long.Parse throw.
            if (!String.IsNullOrEmpty(i.Date))
            {
                // Stored as DateTime ticks in text.
                datePicker.Value = new DateTime(long.Parse(i.Date));
            }
            timeTextBox.Text = i.Time;
            durationTextBox.Text = i.Duration;
            // A stored direction not in the list leaves the current selection.
            directionComboBox.SelectedItem = i.Direction;
            discussionTextBox.Text = i.Discussion;
            notesTextBox.Text = i.Notes;

            // A stored name no longer among the contacts is added, so saving keeps it.
            foreach (InteractionContact ic in InteractionContact.GetAllByInteractionId(ObmeLio.conn, interactionId))
            {
                // IndexOf compares whole strings exactly, case included; if two contacts share a
                // name, only the first is checked.
                int index = contactsCheckedListBox.Items.IndexOf(ic.ContactName);
                if (index < 0)
                {
                    // Items.Add returns the new item's index, which the next line uses to check
                    // it.
                    index = contactsCheckedListBox.Items.Add(ic.ContactName);
                }
                contactsCheckedListBox.SetItemChecked(index, true);
            }
        }

        private void SaveButtonClicked(object sender, EventArgs e)
        {
            Interaction i = new Interaction();
            i.PatientId = activePatientId;
            i.Title = titleTextBox.Text;
            i.Type = typeTextBox.Text;
            // Only the picker's ticks are stored here; the time field is free text kept
            // separately.
            i.Date = datePicker.Value.Ticks.ToString();
            i.Time = timeTextBox.Text;
            i.Duration = durationTextBox.Text;
            i.Direction = (string)directionComboBox.SelectedItem;
            i.Discussion = discussionTextBox.Text;
            i.Notes = notesTextBox.Text;

            // Zero means a new interaction. On an edit the old contact rows are replaced below.
            long id = interactionId;
            if (id == 0)
            {
                // Insert returns the new id, which the contact rows below must reference.
                id = Interaction.Insert(ObmeLio.conn, i);
            }
            else
            {
                i.Id = id;
                Interaction.Update(ObmeLio.conn, i);
                // Deleting all old rows first means unchecked names disappear and names still
                // checked are not stored twice.
                InteractionContact.DeleteByInteractionId(ObmeLio.conn, id);
            }

            // Writes one row per checked item; with none checked, the interaction has no contact
            // rows.
            foreach (object name in contactsCheckedListBox.CheckedItems)
            {
                InteractionContact ic = new InteractionContact();
                ic.InteractionId = id;
                ic.ContactName = (string)name;
                InteractionContact.Insert(ObmeLio.conn, ic);
            }

            // Reloads the tab's list with an empty search string before closing.
            InteractionTabPage.LoadList("");
            Close();
        }

        private void CancelButtonClicked(object sender, EventArgs e)
        {
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// A client area of 550 by 710 fits the rows down to the buttons at y 670; the form opens
        /// at screen point (350, 40).
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(550, 710);
            this.Text = "Add/Edit Interaction";
            StartPosition = FormStartPosition.Manual;
            Location = new Point(350, 40);
        }
    }
}
