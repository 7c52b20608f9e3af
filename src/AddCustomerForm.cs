/*
 * Edits one time log customer of the active patient: name, address, contact name, email, phone and
 * notes. The constructor builds the rows and, for a non-zero customerId, loads the stored customer
 * into them. Saving updates when the id is above zero and inserts otherwise, both on ObmeLio.conn.
 * It then asks AddTaskProjectForm to refill its customer box before closing.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace ObmeLio
{
    /// <summary>
    /// Dialog that adds or edits one time log customer of the active patient. A customerId of 0
    /// adds a new one. Saving refreshes the customer box of the project form.
    /// </summary>
    public class AddCustomerForm : Form
    {
        private TextBox nameTextBox = null;
        private TextBox addr1TextBox = null;
        private TextBox addr2TextBox = null;
        private TextBox cityTextBox = null;
        private TextBox stateTextBox = null;
        private TextBox zipTextBox = null;
        private TextBox contactNameTextBox = null;
        private TextBox emailTextBox = null;
        private TextBox phoneTextBox = null;
        private TextBox notesTextBox = null;
        private long activePatientId;
        /// <summary>
        /// The constructor loads for any non-zero value, while SaveButtonClicked updates only for
        /// values above zero; zero adds.
        /// </summary>
        private long editCustomerId = 0;
        private System.ComponentModel.IContainer components = null;
        #region CONSTRUCTOR
        public AddCustomerForm(long patientId, long customerId)
        {
            // Sets the size, title and position before any controls are added.
            this.InitializeComponent();
            activePatientId = patientId;
            editCustomerId = customerId;
            this.BuildLayout();
            // LoadData fills the controls made by BuildLayout.
            if (editCustomerId != 0)
            {
                this.LoadData();
            }
            this.Name = "AddCustomerForm";
            ObmeLio.SetTheme(this);
        }
        #endregion
        #region LAYOUT
        private void BuildLayout()
        {
            this.Font = new Font("Microsoft Sans Serif", 10f, FontStyle.Regular);
            this.MakeFields();
            this.MakeButtons();
        }
        private void LoadData()
        {
            // Each box gets the matching property, in the order that SaveButtonClicked reads them
            // back.
            TimeLogCustomer customer = TimeLogCustomer.GetById(ObmeLio.conn, editCustomerId);
            nameTextBox.Text = customer.Name;
            addr1TextBox.Text = customer.Addr1;
            addr2TextBox.Text = customer.Addr2;
            cityTextBox.Text = customer.City;
            stateTextBox.Text = customer.State;
            zipTextBox.Text = customer.Zip;
            contactNameTextBox.Text = customer.ContactName;
            emailTextBox.Text = customer.Email;
            phoneTextBox.Text = customer.Phone;
            notesTextBox.Text = customer.Notes;
        }
        private void MakeFields()
        {
            // Rows step by 35 from 30, Name at 30 through Phone at 310, then Notes at 345. Its
            // 80-high box ends at 425, above the buttons at 470.
            int yOffset = 30;
            nameTextBox = UserInterface.AddTextRow(this, "Name", yOffset);
            yOffset += 35;
            addr1TextBox = UserInterface.AddTextRow(this, "Address 1", yOffset);
            yOffset += 35;
            addr2TextBox = UserInterface.AddTextRow(this, "Address 2", yOffset);
            yOffset += 35;
            cityTextBox = UserInterface.AddTextRow(this, "City", yOffset);
            yOffset += 35;
            stateTextBox = UserInterface.AddTextRow(this, "State", yOffset);
            yOffset += 35;
            zipTextBox = UserInterface.AddTextRow(this, "Zip", yOffset);
            yOffset += 35;
            contactNameTextBox = UserInterface.AddTextRow(this, "Contact Name", yOffset);
            yOffset += 35;
            emailTextBox = UserInterface.AddTextRow(this, "Email", yOffset);
            yOffset += 35;
            phoneTextBox = UserInterface.AddTextRow(this, "Phone", yOffset);
            yOffset += 35;
            // Turned into a multi-line box after AddTextRow returns it, then resized to 220 by 80.
            notesTextBox = UserInterface.AddTextRow(this, "Notes", yOffset);
            notesTextBox.Multiline = true;
            notesTextBox.WordWrap = true;
            notesTextBox.ScrollBars = ScrollBars.Vertical;
            notesTextBox.Size = new Size(220, 80);
        }
        private void MakeButtons()
        {
            Button saveButton = new Button();
            saveButton.Text = "Save";
            saveButton.Click += new System.EventHandler(this.SaveButtonClicked);
            saveButton.Location = new Point(340, 470);
            this.Controls.Add(saveButton);

            Button cancelButton = new Button();
            cancelButton.Text = "Cancel";
            cancelButton.Click += new System.EventHandler(this.CancelButtonClicked);
            cancelButton.Location = new Point(30, 470);
            this.Controls.Add(cancelButton);
        }
        private void CancelButtonClicked(object sender, System.EventArgs evt)
        {
            Close();
        }
        /// <summary>
        /// PatientId is set on edits too, because TimeLogCustomer.Update writes it.
        /// </summary>
        private void SaveButtonClicked(object sender, System.EventArgs evt)
        {
            // Built anew on both paths, so on edit every stored field takes the form's text.
            TimeLogCustomer customer = new TimeLogCustomer();
            customer.PatientId = activePatientId;
            customer.Name = nameTextBox.Text;
            customer.Addr1 = addr1TextBox.Text;
            customer.Addr2 = addr2TextBox.Text;
            customer.City = cityTextBox.Text;
            customer.State = stateTextBox.Text;
            customer.Zip = zipTextBox.Text;
            customer.ContactName = contactNameTextBox.Text;
            customer.Email = emailTextBox.Text;
            customer.Phone = phoneTextBox.Text;
            customer.Notes = notesTextBox.Text;
            // A negative id also falls through to Insert.
            if (editCustomerId > 0)
            {
                customer.Id = editCustomerId;
                TimeLogCustomer.Update(ObmeLio.conn, customer);
            }
            else
            {
                TimeLogCustomer.Insert(ObmeLio.conn, customer);
            }
            // The project form's customer box is refilled and the saved customer selected.
            AddTaskProjectForm.LoadCustomerComboBox(activePatientId, customer.Name);
            Close();
        }
        #endregion
        #region DISPOSAL
        /// <summary>
        /// Disposes the container made in InitializeComponent, then the base form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion
        /// <summary>
        /// A client area of 440 by 520 holds the buttons at y 470. The Manual start position lets
        /// the Location of (350, 40) apply, and the constructor sets Name again afterwards.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(440, 520);
            this.Text = "Customer";
            this.Name = "AddCustomerForm";
            this.StartPosition = FormStartPosition.Manual;
            this.Location = new Point(350, 40);
        }
    }
}
