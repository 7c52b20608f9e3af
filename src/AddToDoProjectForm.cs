using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

namespace ObmeLio
{
    public class AddToDoProjectForm: Form
    {
        private long activePatientId;
        private Button saveButton = null;
        private Button cancelButton = null;
        private TextBox projectNameTextBox = null;
        private ComboBox priorityComboBox = null;
        private ComboBox completedComboBox = null;
        private DateTimePicker dueDatePicker = null;
        private ComboBox categoryComboBox = null;
        private Button manageCategoriesButton = null;    // pops up list of Categories
        private DateTimePicker startDatePicker = null;
        private TextBox notesTextBox = null;

        /// <summary>
        /// Zero means a new project; any other value is the id that is loaded and updated.
        /// </summary>
        private long editProjectId = 0;
        private System.ComponentModel.IContainer components = null;
        #region CONSTRUCTION
        /// <summary>
        /// Builds only the window and theme, with no fields or buttons.
        /// </summary>
        public AddToDoProjectForm()
        {
            InitializeComponent();
            this.Name = "AddToDoProjectForm";
            ObmeLio.SetTheme(this);
        }
        /// <summary>
        /// activePatientId must be set before BuildLayout because MakeFields loads that patient's
        /// categories. Loading comes after layout because it fills the controls.
        /// </summary>
        public AddToDoProjectForm(long activePatientId, long editProjectId)
        {
            InitializeComponent();
            this.Name = "AddToDoProjectForm";
            this.activePatientId = activePatientId;
            this.editProjectId = editProjectId;
            BuildLayout();
            if (editProjectId != 0)
            {
                LoadDataForEditing();
            }
            ObmeLio.SetTheme(this);
        }
        /// <summary>
        /// Precondition: editProjectId names an existing project, since the result is used without
        /// a null test.
        /// </summary>
        private void LoadDataForEditing()
        {
            ToDoProject project = ToDoProject.GetById(ObmeLio.conn, editProjectId);
            this.projectNameTextBox.Text = project.Name;
            this.priorityComboBox.SelectedItem = project.Priority;
            if (!String.IsNullOrEmpty(project.DateDue))
            {
                this.dueDatePicker.Value = new DateTime(long.Parse(project.DateDue));
            }
            this.categoryComboBox.SelectedIndex = categoryComboBox.FindStringExact(project.Category);
            // FindString matches by prefix, and "YES" and "NO" share none, so each selects its own
            // entry.
            this.completedComboBox.SelectedIndex = completedComboBox.FindString(project.Completed);
            if (!String.IsNullOrEmpty(project.DateStarted))
            {
                this.startDatePicker.Value = new DateTime(long.Parse(project.DateStarted));
            }
            this.notesTextBox.Text = project.Notes;
        }
        #region LAYOUT
        private void BuildLayout()
        {
            Font = new Font("Microsoft Sans Serif", 10f, FontStyle.Regular);
            MakeFields();
            MakeButtons();
        }
        private void MakeButtons() 
        {
            cancelButton = new Button();
            cancelButton.Text = "Cancel";
            // Cancel sits on the left and Save on the right, both at y=400 below the notes box,
            // which ends at 380.
            cancelButton.Location = new Point(30, 400);
            cancelButton.Click += new System.EventHandler(this.CancelButtonClicked);
            this.Controls.Add(cancelButton);

            saveButton = new Button();
            saveButton.Text = "Save";
            saveButton.Location = new Point(360, 400);
            saveButton.Click += new System.EventHandler(this.SaveButtonClicked);
            this.Controls.Add(saveButton);

            manageCategoriesButton = new Button();
            manageCategoriesButton.Text = "Manage...";
            manageCategoriesButton.Height = manageCategoriesButton.Height + 3;
            // Placed at y=200, on the category row just right of the category box.
            manageCategoriesButton.Location = new Point(300, 200);
            manageCategoriesButton.Click +=new System.EventHandler(this.ManageCategoriesButtonClicked);
            this.Controls.Add(manageCategoriesButton);
        }
        /// <summary>
        /// Shows the category editor modelessly for the same patient, so this form stays usable;
        /// CategoryComboBoxClicked picks up any changes on the next click.
        /// </summary>
        private void ManageCategoriesButtonClicked(object sender, System.EventArgs e)
        {
            ToDoManageCategoriesForm form = new ToDoManageCategoriesForm(activePatientId);
            form.Show();
        }
        private void MakeFields()
        {
            // Rows step 40 px from y=40: name, priority at 80, due date at 120, start date at 160,
            // category at 200, complete at 240 and notes at 280.
            int yOffset = 40;
            {   // Project Name
                Label label = new Label();
                label.Text = "Project Name";
                label.Location = new Point(50, yOffset);
                this.Controls.Add(label);
                projectNameTextBox = new TextBox();
                projectNameTextBox.Location = new Point(150, yOffset);
                projectNameTextBox.Size = new Size(150, projectNameTextBox.Height);
                this.Controls.Add(projectNameTextBox);
                yOffset += 40;
            }
            {   // Priority
                // Listed High first, unlike the to-do form's Low-first order; the default is still
                // Low.
                string[] PriorityData = new string[] { "High", "Medium", "Low" };
                Label label = new Label();
                label.Location = new Point(50, yOffset);
                label.Text = "Priority";
                this.Controls.Add(label);
                priorityComboBox = new ComboBox();
                priorityComboBox.Items.AddRange(PriorityData);
                priorityComboBox.Location = new Point(150, yOffset);
                priorityComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
                priorityComboBox.SelectedItem = "Low";
                this.Controls.Add(priorityComboBox);
                yOffset += 40;
            }
            {   // Due Date
                Label label = new Label();
                label.Text = "Due Date";
                label.Location = new Point(50, yOffset);
                this.Controls.Add(label);
                dueDatePicker = new DateTimePicker();
                dueDatePicker.Value = System.DateTime.Now;
                dueDatePicker.Size = new Size(dueDatePicker.Width + 40, dueDatePicker.Height);
                dueDatePicker.Location = new Point(150, yOffset);
                this.Controls.Add(dueDatePicker);
                yOffset += 40;
            }
            {   // Date Started
                Label label = new Label();
                label.Text = "Start Date";
                label.Location = new Point(50, yOffset);
                this.Controls.Add(label);
                startDatePicker = new DateTimePicker();
                startDatePicker.Value = System.DateTime.Now;
                startDatePicker.Size = new Size(startDatePicker.Width + 40, startDatePicker.Height);
                startDatePicker.Location = new Point(150, yOffset);
                this.Controls.Add(startDatePicker);
                yOffset += 40;
            }
            {   // Category
                Label label = new Label();
                label.Text = "Category";
                label.Location = new Point(50, yOffset);
                this.Controls.Add(label);

                categoryComboBox = new ComboBox();
                categoryComboBox.Location = new Point(150, yOffset);
                categoryComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
                // Reloads the categories on every click; see CategoryComboBoxClicked.
                categoryComboBox.Click += new System.EventHandler(this.CategoryComboBoxClicked);
                // Get List of Category to display in the drop-down
                List<ToDoCategory> categories = ToDoCategory.GetCategoriesByPatientId(ObmeLio.conn, activePatientId);
                foreach (ToDoCategory category in categories)
                {
                    categoryComboBox.Items.Add(category);
                    categoryComboBox.DisplayMember = "Name";
                }
                // Selects the "NO CATEGORY" entry when one exists. FindString is a prefix match
                // and returns -1, leaving no selection, when no entry starts with that text.
                if (categoryComboBox.Items.Count > 0)
                {
                    categoryComboBox.SelectedIndex = categoryComboBox.FindString("NO CATEGORY");
                }
                this.Controls.Add(categoryComboBox);
                yOffset += 40;
            }
            {   // Completed
                Label label = new Label();
                label.Text = "Complete";
                label.Location = new Point(50, yOffset);
                this.Controls.Add(label);
                completedComboBox = new ComboBox();
                // The stored Completed text is YES or NO, and SaveButtonClicked tests for YES.
                string[] data = new string[] { "YES", "NO" };
                completedComboBox.Items.AddRange(data);
                completedComboBox.Location = new Point(150, yOffset);
                completedComboBox.SelectedItem = "NO";
                completedComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
                this.Controls.Add(completedComboBox);
                yOffset += 40;
            }
            {   // Notes
                Label label = new Label();
                label.Text = "Notes";
                label.Location = new Point(50, yOffset);
                this.Controls.Add(label);
                notesTextBox = new TextBox();
                notesTextBox.Location = new Point(150, yOffset);
                notesTextBox.Size = new Size(250, 100);
                notesTextBox.Multiline = true;
                notesTextBox.ScrollBars = ScrollBars.Vertical;
                notesTextBox.WordWrap = true;
                this.Controls.Add(notesTextBox);
            }

        }
        /// <summary>
        /// Rebuilds the items from the database so categories added or removed in the Manage form
        /// appear. DisplayMember, set in MakeFields, still applies after Clear. Each click moves
        /// the selection back to "NO CATEGORY", or to none when it is absent.
        /// </summary>
        private void CategoryComboBoxClicked(object sender, EventArgs e)
        {
            categoryComboBox.Items.Clear();
            List<ToDoCategory> categories = ToDoCategory.GetCategoriesByPatientId(ObmeLio.conn, activePatientId);
            foreach (ToDoCategory category in categories)
            {
                categoryComboBox.Items.Add(category);
            }
            if (categoryComboBox.Items.Count > 0)
            {
                categoryComboBox.SelectedIndex = categoryComboBox.FindString("NO CATEGORY");
            }
        }
        #endregion LAYOUT
        #region EVENT HANDLING
        /// <summary>
        /// Only an empty name is rejected.
        /// </summary>
        private void SaveButtonClicked(object sender, EventArgs e)
        {
            if (projectNameTextBox.Text.Equals(""))
            {
                MessageBox.Show("A Project Name is required");
            }
            else
            {
                ToDoProject project = new ToDoProject();
                project.PatientId = activePatientId;
                project.Name = projectNameTextBox.Text;
                project.DateDue = dueDatePicker.Value.Ticks.ToString() != null ? dueDatePicker.Value.Ticks.ToString() : "";
                project.Priority = (string)priorityComboBox.SelectedItem;
                project.Notes = notesTextBox.Text;
                // Null when no category is selected, in which case "NO CATEGORY" is stored
                // instead.
                ToDoCategory tdc = (ToDoCategory)categoryComboBox.SelectedItem;
                if (tdc != null)
                {
                    project.Category = tdc.Name;
                }
                else {
                    project.Category = "NO CATEGORY";
                }
                project.Completed = (string)completedComboBox.SelectedItem;
                // Stamped with the save time on both insert and update.
                project.DateCreated = System.DateTime.Now.Ticks.ToString() != null ? System.DateTime.Now.Ticks.ToString() : "";
                project.DateStarted = startDatePicker.Value.Ticks.ToString() != null ? startDatePicker.Value.Ticks.ToString() : "";
                // Neither branch stamps a new completion date: an insert leaves DateCompleted
                // unset, and an update can only copy the stored one.
                if (editProjectId == 0)
                {
                    // Insert's return value is kept as the new project's id, which the completion
                    // step below needs.
                    project.Id = ToDoProject.Insert(ObmeLio.conn, project);
                }
                else
                {
                    project.Id = editProjectId;
                    // A project saved as completed keeps its stored completion date.
                    if (project.Completed == "YES")
                    {
                        project.DateCompleted = ToDoProject.GetById(ObmeLio.conn, project.Id).DateCompleted;
                    }
                    ToDoProject.Update(ObmeLio.conn, project);
                }
                // Cascades completion: saving a project as YES marks all its to-do items complete
                // on insert or update, while saving as NO leaves them as they are.
                if (project.Completed == "YES") 
                {
                    ToDo.MarkAllCompletedByProjectId(ObmeLio.conn, project.Id);
                }
                // Refreshes the tree through a static call before closing.
                ToDoTabPage.LoadTree();
                Close();
            }
        }
        private void CancelButtonClicked(object sender, EventArgs e)
        {
            Close();
        }
        #endregion EVENT HANDLING
        #endregion CONSTRUCTION
        #region DISPOSAL
        /// <summary>
        /// Releases the component container when disposing, then lets Form release its controls.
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
        /// Sets a fixed 460 x 440 client area at (350, 150).
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(460, 440);
            this.Text = "ToDo Project";
            this.Name = "AddToDoProjectForm";
            this.StartPosition = FormStartPosition.Manual;
            this.Location = new Point(350, 150);
        }
    }
}
