using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

namespace ObmeLio
{
    public class AddToDoForm: Form
    {
        private DateTimePicker targetDatePicker = null;
        private DateTimePicker startDatePicker = null;
        private TextBox titleTextBox = null;
        private TextBox descriptionTextBox = null;
        private TextBox notesTextBox = null;
        private ComboBox priorityComboBox = null;
        private Button saveButton = null;
        private Button cancelButton = null;
        private ComboBox completedComboBox = null;
        private long projectId;

        private long parentNodeId;
        private long activePatientId;
        private long editToDoId;
        private System.ComponentModel.IContainer components = null;
        #region CONSTRUCTION
        /// <summary>
        /// Builds only the window and theme, with no fields or buttons; the other constructor is
        /// the one that makes a working form.
        /// </summary>
        public AddToDoForm()
        {
            InitializeComponent();
            this.Name = "AddToDoForm";
            ObmeLio.SetTheme(this);
        }
        /// <summary>
        /// The ids are stored before layout, and LoadDataForEditing runs after BuildLayout because
        /// it writes into the controls. The theme is applied last, once every control exists.
        /// </summary>
        public AddToDoForm(long nodeId, long activePatientId, long editToDoId, long projectId)
        {
            parentNodeId = nodeId;
            this.activePatientId = activePatientId;
            this.editToDoId = editToDoId;
            this.projectId = projectId;
            InitializeComponent();
            this.Name = "AddToDoForm";
            BuildLayout();
            if (editToDoId != 0) 
            {
                LoadDataForEditing(editToDoId);
            }
            ObmeLio.SetTheme(this);
        }
        #region LAYOUT
        private void BuildLayout()
        {
            Font = new Font("Microsoft Sans Serif", 10f, FontStyle.Regular);
            MakeButtons();
            MakeFields();
        }
        private void MakeFields()
        {
            // Rows step 40 px from y=40: title, priority at 80, target date at 120, start date at
            // 160, completed at 200 and description at 240. The description's 200 px step puts
            // notes at 440, ending at 540, above the buttons at 560.
            int yOffset = 40;
            {   // Title
                Label label = new Label();
                label.Text = "Title";
                label.Location = new Point(100, yOffset);
                this.Controls.Add(label);
                titleTextBox = new TextBox();
                titleTextBox.Location = new Point(200, yOffset);
                titleTextBox.Size = new Size(titleTextBox.Width + 40, titleTextBox.Height);
                this.Controls.Add(titleTextBox);
                // Gives the title box the initial focus; it is the one field a save requires.
                this.ActiveControl = titleTextBox;
                yOffset += 40;
            }
            {   // Priority
                Label label = new Label();
                label.Text = "Priority";
                label.Location = new Point(100, yOffset);
                this.Controls.Add(label);
                priorityComboBox = new ComboBox();
                string[] PriorityData = new string[] { "Low", "Medium", "High" };
                // DropDownList stops free typing, so the user can only pick one of the listed
                // values.
                priorityComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
                priorityComboBox.Items.AddRange(PriorityData);
                priorityComboBox.Location = new Point(200, yOffset);
                // Strings compare by value, so this selects the listed "Low" entry.
                priorityComboBox.SelectedItem = "Low";
                this.Controls.Add(priorityComboBox);
                yOffset += 40;
            }
            {   // Target Date/Due Date
                Label label = new Label();
                label.Text = "Target Date/Due Date";
                label.Location = new Point(100, yOffset);
                this.Controls.Add(label);
                targetDatePicker = new DateTimePicker();
                targetDatePicker.Location = new Point(200, yOffset);
                targetDatePicker.Size = new Size(targetDatePicker.Width + 40, targetDatePicker.Height);
                targetDatePicker.Value = System.DateTime.Now;
                this.Controls.Add(targetDatePicker);
                yOffset += 40;
            }
            {   // Date Started
                Label label = new Label();
                label.Text = "Start Date";
                label.Location = new Point(100, yOffset);
                this.Controls.Add(label);
                startDatePicker = new DateTimePicker();
                startDatePicker.Location = new Point(200, yOffset);
                startDatePicker.Size = new Size(startDatePicker.Width + 40, startDatePicker.Height);
                startDatePicker.Value = System.DateTime.Now;
                this.Controls.Add(startDatePicker);
                yOffset += 40;
            }
            {   // Completed
                Label label = new Label();
                label.Text = "Completed";
                label.Location = new Point(100, yOffset);
                this.Controls.Add(label);
                completedComboBox = new ComboBox();
                completedComboBox.Location = new Point(200, yOffset);
                completedComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
                string[] data = new string[] { "NO", "YES" };
                completedComboBox.Items.AddRange(data);
                completedComboBox.SelectedItem = "NO";
                this.Controls.Add(completedComboBox);
                yOffset += 40;
            }
            {   // Description
                Label label = new Label();
                label.Text = "Description";
                label.Location = new Point(100, yOffset);
                this.Controls.Add(label);
                descriptionTextBox = new TextBox();
                descriptionTextBox.Location = new Point(200, yOffset);
                descriptionTextBox.Size = new Size(300, 150);
                descriptionTextBox.Multiline = true;
                descriptionTextBox.WordWrap = true;
                descriptionTextBox.ScrollBars = ScrollBars.Vertical;
                this.Controls.Add(descriptionTextBox);
                // This step is larger because the description box is 150 px tall.
                yOffset += 200;
            }
            {   //  Notes
                Label label = new Label();
                label.Location = new Point(100, yOffset);
                label.Text = "Notes";
                this.Controls.Add(label);
                notesTextBox = new TextBox();
                notesTextBox.Size = new Size(300, 100);
                notesTextBox.Location = new Point(200, yOffset);
                notesTextBox.Multiline = true;
                notesTextBox.WordWrap = true;
                notesTextBox.ScrollBars = ScrollBars.Vertical;
                this.Controls.Add(notesTextBox);
            }
        }
        private void MakeButtons()
        {
            saveButton = new Button();
            saveButton.Text = "Save";
            saveButton.Location = new Point(430, 560);
            saveButton.Click += new System.EventHandler(SaveButtonClicked);
            this.Controls.Add(saveButton);
            cancelButton = new Button();
            cancelButton.Text = "Cancel";
            cancelButton.Location = new Point(80, 560);
            cancelButton.Click += new System.EventHandler(CancelButtonClicked);
            this.Controls.Add(cancelButton);
        }
        #endregion
        #region DATA LOAD
        private void LoadDataForEditing(long todoId) 
        {
            ToDo toDo = ToDo.GetById(ObmeLio.conn, todoId);
            if (toDo != null) 
            {
                // The stored Completed and Priority text select the matching list entries.
                completedComboBox.SelectedItem = toDo.Completed;
                titleTextBox.Text = toDo.Title;
                descriptionTextBox.Text = toDo.Description;
                priorityComboBox.SelectedItem = toDo.Priority;
                // Empty dates are skipped, so the picker keeps the current date MakeFields gave
                // it.
                if (!string.IsNullOrEmpty(toDo.TargetDate)) 
                {
                    targetDatePicker.Value = new DateTime(long.Parse(toDo.TargetDate));
                }
                if (!string.IsNullOrEmpty(toDo.DateStarted)) 
                {
                    this.startDatePicker.Value = new DateTime(long.Parse(toDo.DateStarted));
                }
                notesTextBox.Text = toDo.Notes;
            }
        }
        #endregion DATA LOAD
        #region EVENT HANDLERS
        /// <summary>
        /// Validation only rejects an empty title; a title made of spaces passes.
        /// </summary>
        private void SaveButtonClicked(object sender, EventArgs e)
        {
            if (titleTextBox.Text.Equals(""))
            {
                MessageBox.Show("Title is required");
            }
            else
            {
                ToDo todo = new ToDo();
                todo.ParentId = parentNodeId;
                todo.PatientId = activePatientId;
                todo.ProjectId = projectId;
                todo.Title = titleTextBox.Text;
                // DateCreated is set to the current ticks here; an edit keeps the stored one below.
                todo.DateCreated = System.DateTime.Now.Ticks.ToString()!=null ? System.DateTime.Now.Ticks.ToString(): "";
                todo.Description = descriptionTextBox.Text;
                todo.Priority = (string)priorityComboBox.SelectedItem;
                todo.Completed = (string)completedComboBox.SelectedItem;
                // DateCompleted is stamped with the save time whenever YES is chosen; an edit of an
                // item that is already complete keeps the stored one below. Choosing NO clears it
                // to an empty string.
                if (todo.Completed == "YES")
                {
                    todo.DateCompleted = System.DateTime.Now.Ticks.ToString() != null ? System.DateTime.Now.Ticks.ToString() : "";
                }
                else
                {
                    todo.DateCompleted = "";
                }
                // Target and start dates are saved as tick strings, the form LoadDataForEditing
                // parses back.
                todo.TargetDate = targetDatePicker.Value.Ticks.ToString() != null ? targetDatePicker.Value.Ticks.ToString() : "";
                todo.Notes = notesTextBox.Text;
                todo.DateStarted = startDatePicker.Value.Ticks.ToString() != null ? startDatePicker.Value.Ticks.ToString() : "";
                if (this.editToDoId == 0)
                {
                    ToDo.Insert(ObmeLio.conn, todo);
                }
                else
                {
                    todo.Id = editToDoId;
                    // For an edit, the stored row is read again so its dates can carry over. An
                    // item marked YES earlier and saved again as YES keeps its old completion
                    // date, while one moving from NO to YES keeps the current ticks set above.
                    ToDo stored = ToDo.GetById(ObmeLio.conn, editToDoId);
                    todo.DateCreated = stored.DateCreated;
                    if (todo.Completed == "YES" && stored.Completed == "YES")
                    {
                        todo.DateCompleted = stored.DateCompleted;
                    }
                    ToDo.Update(ObmeLio.conn, todo);
                }
                // Reloads the to-do tree through a static call so the change shows before this
                // dialog closes.
                ToDoTabPage.LoadTree();
                Close();
            }
        }
        /// <summary>
        /// Closing without saving discards any edits.
        /// </summary>
        private void CancelButtonClicked(object sender, EventArgs e)
        {
            Close();
        }
        #endregion EVENT HANDLERS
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
        /// Sets a fixed 530 x 600 client area at (350, 40); both constructors also set Name.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(530, 600);
            this.Text = "Add To Do Item";
            this.StartPosition = FormStartPosition.Manual;
            this.Location = new Point(350, 40);
        }
    }
}
