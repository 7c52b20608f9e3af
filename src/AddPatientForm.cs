/*
 * Collects a patient's name, address, phones, email, birth date and primary care provider, and
 * stores them through Patient.Insert or Patient.Update. The constructor builds the rows, then for
 * a nonzero id loads the stored patient into them. An insert also creates a CustomUseTab row for
 * every tab number and seeds each category table with its defaults under the new id. After either
 * write, the main patient list is reloaded, the invoice sender address is reloaded when in
 * editButtonMode, and the form closes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ObmeLio
{
    /// <summary>
    /// Dialog for adding a patient (patientId 0) or editing the stored patient with that id.
    /// editButtonMode is set when the invoice form opens it to edit the sender's address.
    /// </summary>
    public class AddPatientForm : Form
    {
        /// <summary>
        /// Zero for a new patient; any other value is the row that LoadData reads and Save updates.
        /// </summary>
        private long activePatientId;
        /// <summary>
        /// When true, Save also calls GenerateInvoiceForm.LoadInvoiceFromAddress after writing the
        /// patient.
        /// </summary>
        private bool editButtonMode;

        private TextBox firstNameTextBox;
        private TextBox lastNameTextBox;
        private TextBox addr1TextBox;
        private TextBox addr2TextBox;
        private TextBox cityTextBox;
        private TextBox stateTextBox;
        private TextBox zipTextBox;
        private TextBox homePhoneTextBox;
        private TextBox mobilePhoneTextBox;
        private TextBox emailTextBox;
        private DateTimePicker dobDateTimePicker;
        private TextBox primaryCareProviderTextBox;
        private TextBox primaryCareProviderPhoneTextBox;
        private Button saveButton;
        private IContainer components = null;

        public AddPatientForm(long patientId, bool editButtonMode)
        {
            activePatientId = patientId;
            this.editButtonMode = editButtonMode;

            InitializeComponent();

            this.Name = "AddPatientForm";

            // The controls must exist before LoadData writes into them.
            BuildLayout();

            // Only an existing patient is loaded; a new one starts with empty rows and the picker
            // at now.
            if (activePatientId != 0)
            {
                LoadData();
            }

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
            int top = 30;
            // Rows sit 30 pixels apart from y 30: Email lands at 300, Date of Birth at 330 and
            // Provider Phone at 390, clear of the buttons at 440.
            int increment = 30;

            firstNameTextBox = UserInterface.AddTextRow(this, "First Name", top);
            top += increment;
            lastNameTextBox = UserInterface.AddTextRow(this, "Last Name", top);
            top += increment;
            addr1TextBox = UserInterface.AddTextRow(this, "Address 1", top);
            top += increment;
            addr2TextBox = UserInterface.AddTextRow(this, "Address 2", top);
            top += increment;
            cityTextBox = UserInterface.AddTextRow(this, "City", top);
            top += increment;
            stateTextBox = UserInterface.AddTextRow(this, "State", top);
            top += increment;
            zipTextBox = UserInterface.AddTextRow(this, "Zip", top);
            top += increment;
            homePhoneTextBox = UserInterface.AddTextRow(this, "Home Phone", top);
            top += increment;
            mobilePhoneTextBox = UserInterface.AddTextRow(this, "Mobile Phone", top);
            top += increment;
            emailTextBox = UserInterface.AddTextRow(this, "Email", top);
            top += increment;

            Label dobLabel = new Label();
            dobLabel.Text = "Date of Birth";
            dobLabel.Width = 150;
            dobLabel.Location = new Point(40, top);
            Controls.Add(dobLabel);

            dobDateTimePicker = new DateTimePicker();
            // Short format shows only the date, but Value still carries a time of day, and that
            // time goes into the saved ticks.
            dobDateTimePicker.Format = DateTimePickerFormat.Short;
            dobDateTimePicker.Location = new Point(200, top);
            Controls.Add(dobDateTimePicker);
            top += increment;

            primaryCareProviderTextBox = UserInterface.AddTextRow(this, "Primary Care Provider", top);
            top += increment;
            primaryCareProviderPhoneTextBox = UserInterface.AddTextRow(this, "Provider Phone", top);
        }

        private void MakeButtons()
        {
            saveButton = new Button();
            saveButton.Text = "Save";
            saveButton.Location = new Point(320, 440);
            saveButton.Click += SaveButtonClicked;
            Controls.Add(saveButton);

            Button cancelButton = new Button();
            cancelButton.Text = "Cancel";
            cancelButton.Location = new Point(40, 440);
            cancelButton.Click += CancelButtonClicked;
            Controls.Add(cancelButton);
        }

        private void LoadData()
        {
            Patient patient = Patient.GetById(ObmeLio.conn, activePatientId);
            firstNameTextBox.Text = patient.FirstName;
            lastNameTextBox.Text = patient.LastName;
            addr1TextBox.Text = patient.Addr1;
            addr2TextBox.Text = patient.Addr2;
            cityTextBox.Text = patient.City;
            stateTextBox.Text = patient.State;
            zipTextBox.Text = patient.Zip;
            homePhoneTextBox.Text = patient.HomePhoneNumber;
            mobilePhoneTextBox.Text = patient.MobilePhoneNumber;
            emailTextBox.Text = patient.Email;
            // An empty DOB keeps the picker at today.
            if (!String.IsNullOrEmpty(patient.DOB))
            {
                // DOB is DateTime ticks stored as text; a non-numeric value makes long.Parse
                // throw.
                dobDateTimePicker.Value = new DateTime(long.Parse(patient.DOB));
            }
            primaryCareProviderTextBox.Text = patient.PrimaryCareProvider;
            primaryCareProviderPhoneTextBox.Text = patient.PrimaryCareProviderPhoneNumber;
        }

        private void SaveButtonClicked(object sender, EventArgs e)
        {
            Patient patient = new Patient();
            patient.FirstName = firstNameTextBox.Text;
            patient.LastName = lastNameTextBox.Text;
            patient.Addr1 = addr1TextBox.Text;
            patient.Addr2 = addr2TextBox.Text;
            patient.City = cityTextBox.Text;
            patient.State = stateTextBox.Text;
            patient.Zip = zipTextBox.Text;
            patient.HomePhoneNumber = homePhoneTextBox.Text;
            patient.MobilePhoneNumber = mobilePhoneTextBox.Text;
            patient.Email = emailTextBox.Text;
            // Always stored, so a picker left untouched saves the current date and time as the
            // birth date.
            patient.DOB = dobDateTimePicker.Value.Ticks.ToString();
            patient.PrimaryCareProvider = primaryCareProviderTextBox.Text;
            patient.PrimaryCareProviderPhoneNumber = primaryCareProviderPhoneTextBox.Text;

            if (activePatientId == 0)
            {
                // Insert returns the new patient's id, and every row created below is keyed to it.
                long newId = Patient.Insert(ObmeLio.conn, patient);

                // A new patient sees every tab and gets the default categories
                CustomUseTab cut = new CustomUseTab();
                // One CustomUseTab object is reused, and only TabId changes between inserts,
                // giving tab numbers 0 through NUM_TABS - 1; a NUM_TABS of zero inserts none.
                cut.PatientId = newId;
                for (long tab = 0; tab < ObmeLio.NUM_TABS; tab++)
                {
                    cut.TabId = tab;
                    CustomUseTab.Insert(ObmeLio.conn, cut);
                }

                // Each category kind gets its default rows for the new id; editing an existing
                // patient never repeats this.
                ToDoCategory.PopulateDefaultToDoCategories(ObmeLio.conn, newId);
                GoalCategory.PopulateDefaultGoalCategories(ObmeLio.conn, newId);
                ExerciseCategory.PopulateDefaultExerciseCategories(ObmeLio.conn, newId);
                ExpenseCategory.PopulateDefaultExpenseCategories(ObmeLio.conn, newId);
                ActivityCategory.PopulateDefaultActivityCategories(ObmeLio.conn, newId);
                BookmarkCategory.PopulateDefaultBookmarkCategories(ObmeLio.conn, newId);
                ScrapbookCategory.PopulateDefaultScrapbookCategories(ObmeLio.conn, newId);
            }
            else
            {
                // Id tells Update which stored row to overwrite.
                patient.Id = activePatientId;
                Patient.Update(ObmeLio.conn, patient);
            }

            // Reloads the main patient list, so a new or renamed patient shows up.
            ObmeLio.LoadPatientList();
            if (editButtonMode)
            {
                GenerateInvoiceForm.LoadInvoiceFromAddress();
            }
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

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(440, 490);
            this.Text = "Add/Edit User";
            StartPosition = FormStartPosition.Manual;
            Location = new Point(350, 40);
        }
    }
}
