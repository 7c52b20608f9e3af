/*
 * Edits one contact of the active patient: names, address, two phone numbers, email and notes. The
 * constructor builds the controls, then fills them from the stored contact when contactId is
 * non-zero. Saving copies every box into a new Contact, inserts it or updates the stored one on
 * ObmeLio.conn, and asks ContactTabPage to reload its list.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ObmeLio
{
    /// <summary>
    /// Dialog for creating a contact (contactId 0) or editing the stored contact with that id.
    /// Saving refreshes the contact list and closes the form.
    /// </summary>
    public class AddContactForm : Form
    {
        private long activePatientId;
        /// <summary>
        /// Zero adds a contact. Any other value names the stored contact that LoadData reads and
        /// the save overwrites.
        /// </summary>
        private long contactId;

        private TextBox firstNameTextBox;
        private TextBox lastNameTextBox;
        private TextBox addr1TextBox;
        private TextBox addr2TextBox;
        private TextBox cityTextBox;
        private TextBox stateTextBox;
        private TextBox zipTextBox;
        private TextBox homePhoneNumberTextBox;
        private TextBox mobilePhoneNumberTextBox;
        private TextBox emailTextBox;
        private TextBox notesTextBox;
        private Button saveButton;
        private Button cancelButton;
        private IContainer components = null;

        public AddContactForm(long patientId, long contactId)
        {
            activePatientId = patientId;
            this.contactId = contactId;

            InitializeComponent();

            // The controls must exist before LoadData writes into them.
            BuildLayout();

            if (contactId != 0)
            {
                LoadData();
            }

            this.Name = "AddContactForm";
            ObmeLio.SetTheme(this);
        }

        private void BuildLayout()
        {
            this.Font = new Font("Microsoft Sans Serif", 10.0F, FontStyle.Regular);

            MakeFields();
            MakeButtons();
        }

        private void MakeFields()
        {
            // Ten AddTextRow rows sit 40 apart from 30, First Name at 30 through Email at 390.
            // Notes follows at 430, and its 100-high box ends at 530, above the buttons at 560.
            int top = 30;
            // Each returned text box is kept in a field, so LoadData and SaveButtonClicked can
            // reach it.
            firstNameTextBox = UserInterface.AddTextRow(this, "First Name", top);
            top += 40;
            lastNameTextBox = UserInterface.AddTextRow(this, "Last Name", top);
            top += 40;
            addr1TextBox = UserInterface.AddTextRow(this, "Address 1", top);
            top += 40;
            addr2TextBox = UserInterface.AddTextRow(this, "Address 2", top);
            top += 40;
            cityTextBox = UserInterface.AddTextRow(this, "City", top);
            top += 40;
            stateTextBox = UserInterface.AddTextRow(this, "State", top);
            top += 40;
            zipTextBox = UserInterface.AddTextRow(this, "Zip", top);
            top += 40;
            homePhoneNumberTextBox = UserInterface.AddTextRow(this, "Home Phone", top);
            top += 40;
            mobilePhoneNumberTextBox = UserInterface.AddTextRow(this, "Mobile Phone", top);
            top += 40;
            emailTextBox = UserInterface.AddTextRow(this, "Email", top);
            top += 40;

            Label notesLabel = new Label();
            notesLabel.Text = "Notes";
            notesLabel.Location = new Point(50, top);
            Controls.Add(notesLabel);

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
            saveButton.Location = new Point(420, 560);
            saveButton.Click += SaveButtonClicked;
            Controls.Add(saveButton);

            cancelButton = new Button();
            cancelButton.Text = "Cancel";
            cancelButton.Location = new Point(50, 560);
            cancelButton.Click += CancelButtonClicked;
            Controls.Add(cancelButton);
        }

        private void LoadData()
        {
            // Fills each box from the matching property of the stored contact, in the same order
            // that SaveButtonClicked reads them back.
            Contact c = Contact.GetById(ObmeLio.conn, contactId);
            firstNameTextBox.Text = c.FirstName;
            lastNameTextBox.Text = c.LastName;
            addr1TextBox.Text = c.Addr1;
            addr2TextBox.Text = c.Addr2;
            cityTextBox.Text = c.City;
            stateTextBox.Text = c.State;
            zipTextBox.Text = c.Zip;
            homePhoneNumberTextBox.Text = c.HomePhoneNumber;
            mobilePhoneNumberTextBox.Text = c.MobilePhoneNumber;
            emailTextBox.Text = c.Email;
            notesTextBox.Text = c.Notes;
        }

        private void SaveButtonClicked(object sender, EventArgs e)
        {
            // A new object on both paths. On edit only Id is added, so every stored field is
            // replaced with the form's text.
            Contact c = new Contact();
            // Set on edits too, because Contact.Update writes PATIENT_ID.
            c.PatientId = activePatientId;
            c.FirstName = firstNameTextBox.Text;
            c.LastName = lastNameTextBox.Text;
            c.Addr1 = addr1TextBox.Text;
            c.Addr2 = addr2TextBox.Text;
            c.City = cityTextBox.Text;
            c.State = stateTextBox.Text;
            c.Zip = zipTextBox.Text;
            c.HomePhoneNumber = homePhoneNumberTextBox.Text;
            c.MobilePhoneNumber = mobilePhoneNumberTextBox.Text;
            c.Email = emailTextBox.Text;
            c.Notes = notesTextBox.Text;

            // Zero means a new contact. Any other id overwrites that stored contact.
            if (contactId == 0)
            {
                Contact.Insert(ObmeLio.conn, c);
            }
            else
            {
                c.Id = contactId;
                Contact.Update(ObmeLio.conn, c);
            }

            // Reloads after the write, so the list shows the saved contact.
            ContactTabPage.LoadList("");
            Close();
        }

        private void CancelButtonClicked(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Disposes the container made in InitializeComponent before the base form disposes itself.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// The 600-high client area leaves room for the buttons at y 560. The Manual start position
        /// applies the Location of (350, 40).
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(550, 600);
            this.Text = "Add/Edit Contact";
            StartPosition = FormStartPosition.Manual;
            Location = new Point(350, 40);
        }
    }
}
