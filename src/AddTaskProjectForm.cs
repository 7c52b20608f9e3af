/*
 * Shows a window for creating or editing one time-log project of a patient, with its name,
 * customer, priority, due and start dates, completion flag and notes. The two-argument constructor
 * builds the controls through BuildLayout. When editTaskProjectId is non-zero it then fills them
 * from the stored row via LoadDataForEditing; an id of 0 means a new project. Saving checks the
 * name, copies every field into a TimeLogProject, inserts or updates it, marks the project's tasks
 * complete when asked, calls TimeLogTabPage.LoadTree and closes. The customer list sits in a
 * static combo box so LoadCustomerComboBox can refresh it without an instance.
 */
namespace ObmeLio
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using System.Collections.Generic;

    public class AddTaskProjectForm : Form
    {
        /// <summary>
        /// Patient whose customers fill the combo box and who owns a saved project; the
        /// parameterless constructor leaves it 0.
        /// </summary>
        private long activePatientId;

        /// <summary>
        /// Id of the stored project being edited. A value of 0 makes Save insert instead of update,
        /// and it is passed as-is to GenerateInvoiceForm.
        /// </summary>
        private long editTaskProjectId = 0;

        private Button saveButton;
        private Button cancelButton;
        private Button deleteCustomerButton;
        private TextBox projectNameTextBox;
        /// <summary>
        /// Static, so every instance shares it: each MakeFields call replaces it with the newest
        /// form's combo box, and it is null until the first call. LoadCustomerComboBox depends on
        /// this to reach the list without a form reference.
        /// </summary>
        private static ComboBox customerComboBox;
        private ComboBox priorityComboBox;
        private ComboBox completedComboBox;
        private DateTimePicker dueDatePicker;
        private DateTimePicker startDatePicker;
        private TextBox notesTextBox;

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Only initializes the window and applies the theme; BuildLayout is not called, so this
        /// form gets no input controls.
        /// </summary>
        public AddTaskProjectForm() 
        {
            InitializeComponent();
            ObmeLio.SetTheme(this);
        }
        /// <summary>
        /// The ids must be stored before BuildLayout, because MakeFields loads customers for
        /// activePatientId. LoadDataForEditing needs the controls that BuildLayout creates.
        /// </summary>
        public AddTaskProjectForm(long activePatientId, long editTaskProjectId) 
        {
            InitializeComponent();

            this.activePatientId = activePatientId;
            this.editTaskProjectId = editTaskProjectId;
            this.BuildLayout();
            if (editTaskProjectId != 0)
            {
                LoadDataForEditing();
            }
            ObmeLio.SetTheme(this);
        } 
        /// <summary>
        /// Copies the stored project into the controls. Dates are kept as tick-count strings: a
        /// DateDue of "12345" is parsed to 12345 ticks and becomes the picker value. An empty or
        /// null date leaves the picker at the current time set in MakeFields.
        /// </summary>
        private void LoadDataForEditing()
        {
            TimeLogProject p = TimeLogProject.GetById(ObmeLio.conn, editTaskProjectId);
            this.projectNameTextBox.Text = p.Name;
            this.priorityComboBox.SelectedItem = p.Priority;
            if (!string.IsNullOrEmpty(p.DateDue))
            {
                this.dueDatePicker.Value = new DateTime(long.Parse(p.DateDue));
            }
            // FindString returns the index of the first item starting with the text, or -1, and an
            // index of -1 clears the selection.
            this.completedComboBox.SelectedIndex = this.completedComboBox.FindString(p.Completed);
            if (!string.IsNullOrEmpty(p.DateStarted))
            {
                this.startDatePicker.Value = new DateTime(long.Parse(p.DateStarted));
            }
            this.notesTextBox.Text = p.Notes;
            // The project holds only CustomerId, so it is compared with each listed customer's Id.
            // With no match, the selection stays as MakeFields left it, which is empty.
            foreach (TimeLogCustomer c in customerComboBox.Items)
            {
                if (c.Id == p.CustomerId)
                {
                    customerComboBox.SelectedItem = c;
                }
            }
        }
        /// <summary>
        /// Reloads the static customer list for patientId and selects the first entry whose
        /// displayed Name starts with newItem, or nothing when FindString gives -1. It throws a
        /// NullReferenceException if no form has run MakeFields yet, because customerComboBox is
        /// still null then.
        /// </summary>
        public static void LoadCustomerComboBox(long patientId, string newItem) 
        {
            customerComboBox.Items.Clear();
            List<TimeLogCustomer> list = TimeLogCustomer.GetAllByPatientId(patientId);

            foreach (TimeLogCustomer cust in list)
            {
                customerComboBox.Items.Add(cust);
            }

            customerComboBox.SelectedIndex = customerComboBox.FindString(newItem);
        }
        private void BuildLayout() 
        {
            // Set on the form; child controls without a font of their own take it from the form.
            this.Font = new System.Drawing.Font("Microsoft Sans Serif",
                10, 
                System.Drawing.FontStyle.Regular);

            this.MakeFields();
            this.MakeButtons();
        }
        /// <summary>
        /// Needs a selected customer, otherwise only a message is shown. For a project not yet
        /// saved, editTaskProjectId is 0, and that is the value GenerateInvoiceForm receives.
        /// </summary>
        private void GenerateInvoiceButtonClicked(object sender, EventArgs evt) 
        {
            if (customerComboBox.SelectedItem == null)
            {
                MessageBox.Show("You must select a Customer");
            }
            else
            {
                TimeLogCustomer cust = (TimeLogCustomer)customerComboBox.SelectedItem;
                GenerateInvoiceForm generateInvoiceForm = new GenerateInvoiceForm(this.activePatientId, this.editTaskProjectId, 
                    cust.Id);
                generateInvoiceForm.ShowDialog();
                // ShowDialog does not dispose the form when it closes, so it is disposed here.
                generateInvoiceForm.Dispose();
            }
        }
        /// <summary>
        /// All three buttons share y = 400, below the notes box that ends at y = 340, inside the
        /// 460 by 440 client area.
        /// </summary>
        private void MakeButtons() 
        {
            cancelButton = new Button();
            cancelButton.Text = "Cancel";
            cancelButton.Location = new Point(30, 400);
            cancelButton.Click += new EventHandler(this.CancelButtonClicked);
            this.Controls.Add(this.cancelButton);

            Button generateInvoiceButton = new Button();
            generateInvoiceButton.Text = "Generate Invoice";
            generateInvoiceButton.Width += 50;
            generateInvoiceButton.Location = new Point(170, 400);
            generateInvoiceButton.Click += new EventHandler(this.GenerateInvoiceButtonClicked);
            this.Controls.Add(generateInvoiceButton);

            this.saveButton = new Button();
            this.saveButton.Text = "Save";
            this.saveButton.Location = new Point(360, 400);
            this.saveButton.Click += new EventHandler(this.SaveButtonClicked);
            this.Controls.Add(this.saveButton);
        }
        private void MakeFields() 
        {
            // Rows step down by 40 pixels: name at 40, customer 80, priority 120, due date 160,
            // start date 200, complete 240 and notes 280. Labels sit at x = 50 and inputs at x =
            // 150.
            int y = 40;
            Label label = new Label();
            label.Text = "Project Name";
            label.Location = new Point(50, y);
            this.Controls.Add(label);
            this.projectNameTextBox = new TextBox();
            projectNameTextBox.Location = new Point(150, y);
            projectNameTextBox.Size = new Size(150, projectNameTextBox.Height);
            this.Controls.Add(this.projectNameTextBox);

            y += 40;
            label = new Label();
            label.Location = new Point(50, y);
            label.Text = "Customer";
            this.Controls.Add(label);

            customerComboBox = new ComboBox();
            // DropDownList limits the choice to listed customers. DisplayMember shows each
            // customer's Name while the item stays a TimeLogCustomer, which the handlers cast
            // back.
            customerComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            customerComboBox.Location = new Point(150, y);
            customerComboBox.DisplayMember = "Name";
            customerComboBox.Width += 20;
            this.Controls.Add(customerComboBox);

            List<TimeLogCustomer> list = TimeLogCustomer.GetAllByPatientId(activePatientId);

            foreach (TimeLogCustomer cust in list)
            {
                customerComboBox.Items.Add(cust);
            }

            // The three icon buttons sit right of the combo at x = 300, 350 and 400, raised 5
            // pixels to line up with it.
            Button addCustomerButton = UserInterface.GetIconizedButton(Constants.IMAGE_TYPE.CREATE_NEW, "Add customer");
            addCustomerButton.Location = new Point(300, y - 5);
            addCustomerButton.Click += new EventHandler(this.AddCustomerButtonClicked);
            this.Controls.Add(addCustomerButton);

            Button editCustomerButton = UserInterface.GetIconizedButton(Constants.IMAGE_TYPE.EDIT, "Edit selected customer");
            editCustomerButton.Location = new Point(350, y - 5);
            editCustomerButton.Click += new EventHandler(this.EditCustomerButtonClicked);
            this.Controls.Add(editCustomerButton);

            deleteCustomerButton = UserInterface.GetIconizedButton(Constants.IMAGE_TYPE.TRASH_CAN, "Delete selected customer");
            deleteCustomerButton.Location = new Point(400, y - 5);
            deleteCustomerButton.Click += new EventHandler(this.DeleteCustomerButtonClicked);
            this.Controls.Add(deleteCustomerButton);

            y += 40;
            String[] priorityArray = { "High", "Medium", "Low" };
            label = new Label();
            label.Location = new Point(50, y);
            label.Text = "Priority";
            this.Controls.Add(label);
            this.priorityComboBox = new ComboBox();
            this.priorityComboBox.Items.AddRange(priorityArray);
            this.priorityComboBox.Location = new Point(150, y);
            this.priorityComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            // Low is the default for a new project; LoadDataForEditing may replace it.
            this.priorityComboBox.SelectedItem = "Low";
            this.Controls.Add(this.priorityComboBox);

            y += 40;
            label = new Label();
            label.Text = "Due Date";
            label.Location = new Point(50, y);
            this.Controls.Add(label);
            this.dueDatePicker = new DateTimePicker();
            dueDatePicker.Value = DateTime.Now;
            dueDatePicker.Size = new Size(dueDatePicker.Width+40, dueDatePicker.Height);
            dueDatePicker.Location = new Point(150, y);
            this.Controls.Add(this.dueDatePicker);

            y += 40;
            label = new Label();
            label.Text = "Start Date";
            label.Location = new Point(50, y);
            this.Controls.Add(label);
            startDatePicker = new DateTimePicker();
            startDatePicker.Value = DateTime.Now;
            startDatePicker.Size = new Size(startDatePicker.Width + 40, startDatePicker.Height);
            startDatePicker.Location = new Point(150, y);
            this.Controls.Add(this.startDatePicker);

            y += 40;
            label = new Label();
            label.Text = "Complete";
            label.Location = new Point(50, y);
            this.Controls.Add(label);
            this.completedComboBox = new ComboBox();
            String[] completed = { "YES", "NO" };
            this.completedComboBox.Items.AddRange(completed);
            this.completedComboBox.Location = new Point(150, y);
            // NO is the default; SaveButtonClicked compares against the exact string YES.
            this.completedComboBox.SelectedItem = "NO";
            this.completedComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.Controls.Add(this.completedComboBox);

            y += 40;
            label = new Label();
            label.Text = "Notes";
            label.Location = new Point(50, y);
            this.Controls.Add(label);
            this.notesTextBox = new TextBox();
            this.notesTextBox.Location = new Point(150, y);
            this.notesTextBox.Size = new System.Drawing.Size(250, 60);
            this.notesTextBox.Multiline = true;
            this.notesTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.notesTextBox.WordWrap = true;
            this.Controls.Add(this.notesTextBox);
        }
        /// <summary>
        /// Acts only after confirmation and only with a selection. The database row is deleted
        /// first, then the list entry at the same index, so the list stops offering that customer.
        /// </summary>
        private void DeleteCustomerButtonClicked(object sender, EventArgs evt) 
        {
            if (Util.AreYouSure())
            {
                int index = customerComboBox.SelectedIndex;
                if (index >= 0)
                {
                    TimeLogCustomer customer = (TimeLogCustomer)customerComboBox.SelectedItem;
                    if (customer != null)
                    {
                        TimeLogCustomer.DeleteById(ObmeLio.conn, customer.Id);
                    }
                    customerComboBox.Items.RemoveAt(index);
                }
            }
        }
        /// <summary>
        /// Opens the customer editor for the selected entry. This handler does not reload
        /// customerComboBox afterwards.
        /// </summary>
        private void EditCustomerButtonClicked(object sender, EventArgs evt) 
        {
            int index = customerComboBox.SelectedIndex;
            if (index >= 0)
            {
                TimeLogCustomer customer = (TimeLogCustomer)customerComboBox.SelectedItem;
                if (customer != null)
                {
                    AddCustomerForm addCustomerForm = new AddCustomerForm(activePatientId, customer.Id);
                    addCustomerForm.ShowDialog();
                    addCustomerForm.Dispose();
                }
            }
        }
        /// <summary>
        /// Passes 0 as the customer id where the edit handler passes the selected customer's Id.
        /// </summary>
        private void AddCustomerButtonClicked(object sender, EventArgs evt) 
        {
            AddCustomerForm addCustomerForm = new AddCustomerForm(activePatientId, 0);
            addCustomerForm.ShowDialog();
            addCustomerForm.Dispose();
        }
        /// <summary>
        /// Only an empty project name blocks saving. A missing customer is stored as CustomerId 0.
        /// </summary>
        private void SaveButtonClicked(object sender, EventArgs e) 
        {
            if (projectNameTextBox.Text.Equals(""))
            {
                MessageBox.Show("A Project Name is required");
            }
            else
            {
                TimeLogProject p = new TimeLogProject();
                p.PatientId = this.activePatientId;
                p.Name = this.projectNameTextBox.Text;
                // Dates are saved as the decimal text of DateTime.Ticks: 12345 ticks becomes
                // "12345", which LoadDataForEditing parses back with long.Parse.
                p.DateDue = "" + this.dueDatePicker.Value.Ticks;
                p.Priority = (string) priorityComboBox.SelectedItem;
                p.Notes = this.notesTextBox.Text;
                p.Completed = (string)this.completedComboBox.SelectedItem;
                TimeLogCustomer cust = (TimeLogCustomer)customerComboBox.SelectedItem;
                if (cust != null)
                {
                    p.CustomerId = cust.Id;
                }
                else
                {
                    p.CustomerId = 0;
                }
                p.DateCreated = "" + DateTime.Now.Ticks;
                p.DateStarted = "" + this.startDatePicker.Value.Ticks;

                // DateCompleted is left null, so an update stores "" there unless the project
                // stays completed, which keeps the stored date.
                if (editTaskProjectId == 0)
                {
                    // Insert returns the new row's id, which the task-marking step below needs.
                    p.Id = TimeLogProject.Insert(ObmeLio.conn, p);
                }
                else
                {
                    // The edited row is addressed by editTaskProjectId, because the new object's
                    // Id would otherwise be 0.
                    p.Id = editTaskProjectId;
                    if (p.Completed == "YES")
                    {
                        p.DateCompleted = TimeLogProject.GetById(ObmeLio.conn, p.Id).DateCompleted;
                    }
                    TimeLogProject.Update(ObmeLio.conn, p);
                }

                // Runs for both new and edited projects, after the row is written so p.Id refers
                // to it.
                if (p.Completed == "YES")
                {
                    TimeLogTask.MarkAllCompletedByProjectId(ObmeLio.conn, p.Id);
                }

                TimeLogTabPage.LoadTree();
                this.Close();
            }
        }
        private void CancelButtonClicked(object sender, EventArgs e) 
        {
            this.Close();
        }
        /// <summary>
        /// Standard Form disposal pattern: the components container is freed first, then the base
        /// Form releases its controls.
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
        /// Sets only window properties; the input fields come from BuildLayout. A Manual
        /// StartPosition makes the form open at Location (350, 150).
        /// </summary>
        private void InitializeComponent() 
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(460, 440);
            this.Text = "Task Project";
            this.Name = "AddTaskProjectForm";
            this.StartPosition = FormStartPosition.Manual;
            this.Location = new System.Drawing.Point(350, 150);
        }
    }
}
