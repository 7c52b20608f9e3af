/*
 * Shows one patient's goals in a list on the left, the selected goal's details in read-only boxes
 * on the right, and its progress entries in a grid below. Selecting a goal fills the boxes through
 * LoadFieldData and rebuilds the grid through LoadGoalProgressList. The buttons and double-clicks
 * open AddGoalForm or AddGoalProgressForm modelessly, or delete rows through Goal and GoalProgress
 * after a confirmation. The list, grid, text boxes and active patient id are static, so the public
 * static LoadGoalList and LoadGoalProgressList can refresh the page without an instance. They
 * depend on BuildLayout, which the constructor runs, having created those controls.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Data.SQLite;

namespace ObmeLio
{
    class GoalTabPage : TabPage
    {
        /// <summary>
        /// Patient whose goals are shown. Every query and form opened here reads it, and because it
        /// is static, all instances share one value.
        /// </summary>
        static long activePatientId;

        /// <summary>
        /// Static like the controls below, so each construction of this page replaces them, and the
        /// static methods then work on the most recently built controls.
        /// </summary>
        static ListBox goalListBox;
        static DataGridView dataGridView;

        static TextBox titleTextBox;
        static TextBox targetDateTextBox;
        static TextBox descriptionTextBox;
        static TextBox achievedTextBox;
        static TextBox dateAchievedTextBox;
        static TextBox categoryTextBox;
        
        Button addProgressButton;
        Button removeProgressButton;

        Button editGoalButton;
        Button editGoalProgressButton;
        /// <summary>
        /// Two columns: a hidden one that ends up holding the GoalProgress object, and the visible
        /// Progress column.
        /// </summary>
        int COLUMN_COUNT = 2;


        /// <summary>
        /// Builds the controls right away, so the static fields are set before SetActivePatientId
        /// or the Load methods can be called.
        /// </summary>
        public GoalTabPage()
        {
            this.Text = "Goals";
            this.Font = new Font("Microsoft Sans Serif", 10, FontStyle.Regular);

            BuildLayout();
        }
        public void SetActivePatientId(long id)
        {
            activePatientId = id;

            // and clear things out
            goalListBox.Items.Clear();
            // The list is emptied first, so LoadGoalList saves a selected index of -1 and no
            // selection from the previous patient is carried into the new patient's list.
            LoadGoalList();

            // LoadGoalList clears the detail boxes but not the grid, so the previous goal's
            // progress rows are removed here.
            dataGridView.Rows.Clear();
        }
        private void BuildLayout()
        {
            MakeGoalList();

            MakeGoalDataGridView();

            MakeFields();

            MakeButtons();
        }
        private void MakeGoalList()
        {
            goalListBox = new ListBox();
            goalListBox.Location = new Point(10, 10);
            goalListBox.Size = new Size(230, 200);
            // Goals are added as objects, so the list shows each one's Title property and the
            // handlers can cast SelectedItem back to Goal.
            goalListBox.DisplayMember = "Title";
            goalListBox.SelectedIndexChanged += new EventHandler(GoalListBoxSelectedIndexChanged);
            // A double-click opens the same edit form as the Edit button.
            goalListBox.MouseDoubleClick += new MouseEventHandler(GoalListDoubleClicked);
            goalListBox.Font = new Font("Microsoft Sans Serif", 12, FontStyle.Regular);
            Controls.Add(goalListBox);
        }
        private void GoalListDoubleClicked( Object sender, EventArgs e)
        {
            // SelectedItem is null when nothing is selected, which the check below covers.
            Goal g = (Goal)goalListBox.SelectedItem;

            if (g != null)
            {
                AddGoalForm addGoalForm = new AddGoalForm(activePatientId, g.Id);

                addGoalForm.Show();
            }
        }
        private void GoalListBoxSelectedIndexChanged(Object sender, EventArgs evt)
        {
            int index = goalListBox.SelectedIndex;
            // Clearing the list or removing the selected item raises this event with index -1.
            // Returning here leaves the fields and grid as they are.
            if (index == -1) return;

            Goal goal = (Goal)goalListBox.SelectedItem;
            // The fields are filled first, then the grid is rebuilt for the same selected goal.
            LoadFieldData(goal);

            LoadGoalProgressList();
        }
        private void LoadFieldData(Goal g)
        {
            titleTextBox.Text = g.Title;
            // A null date becomes an empty string before formatting.
            targetDateTextBox.Text = Database.FormatDate(g.TargetDate?? "");
            descriptionTextBox.Text = g.Description;
            achievedTextBox.Text = g.Achieved;

            // Only the exact, case-sensitive text "YES" shows the achieved date. Any other value,
            // such as "yes" or "NO", leaves the box empty even if a date is stored.
            if (g.Achieved.Equals("YES"))
            {
                dateAchievedTextBox.Text = Database.FormatDate( g.AchievedDate?? "");
            } else
            {
                dateAchievedTextBox.Text = "";
            }
            categoryTextBox.Text = g.Category;
        }
        /// <summary>
        /// Static so that LoadGoalList can call it. It empties the six detail boxes but leaves the
        /// list and the grid alone.
        /// </summary>
        static void ClearFieldData()
        {
            titleTextBox.Text = string.Empty;
            targetDateTextBox.Text = string.Empty;
            descriptionTextBox.Text = string.Empty;
            achievedTextBox.Text = string.Empty;
            dateAchievedTextBox.Text= string.Empty;
            categoryTextBox.Text= string.Empty;
        }
        /// <summary>
        /// Public and static, so it can reload the list without a page instance; SetActivePatientId
        /// also calls it.
        /// </summary>
        public static void LoadGoalList()
        {
            /*
             * Loads list of Goals into ListBox
             */
            ClearFieldData();

            // save the current selected index for the goal list
            int selectedIndex = goalListBox.SelectedIndex;
            // Clearing resets SelectedIndex to -1, which is why the index was saved just above.
            goalListBox.Items.Clear();

            // Items appear in the order that Goal.GetByPatientId returns them.
            List<Goal> goalList = Goal.GetByPatientId(ObmeLio.conn, activePatientId);
            foreach (Goal g in goalList)
            {
                goalListBox.Items.Add(g);
            }

            // set the current selected index back to the index we saved above
            if (selectedIndex != -1)
            {
                // Setting the index raises SelectedIndexChanged, which refills the fields cleared
                // above and rebuilds the progress grid. Example: with the third goal selected,
                // index 2 is saved and selected again after the reload.
                goalListBox.SelectedIndex = selectedIndex;
            }
        }
        private void MakeGoalDataGridView()
        {

            dataGridView = new DataGridView();
            // Rows are 75 pixels tall so the date, the blank line and the wrapped progress text
            // fit. The template is set before any row exists.
            dataGridView.RowTemplate.Height = 75;
            dataGridView.Location = new Point(10, 280);
            // Without the blank new-row at the bottom, every row holds a GoalProgress in cell 0.
            dataGridView.AllowUserToAddRows = false;
            dataGridView.ScrollBars = ScrollBars.Both;

            dataGridView.ColumnCount = COLUMN_COUNT;
            dataGridView.Size = new Size(670, 200);
            dataGridView.ColumnHeadersDefaultCellStyle.Font = new Font(dataGridView.Font, FontStyle.Bold);
            dataGridView.GridColor = System.Drawing.Color.Black;

            dataGridView.Columns[0].Name = "Id";
            // Hidden Id column. LoadGoalProgressList later overwrites its value with the
            // GoalProgress object itself, which the double-click, edit and delete handlers cast
            // back.
            dataGridView.Columns[0].Visible = false;

            dataGridView.Columns[1].Name = "Progress";
            // Matches the grid width, so the Progress column fills the visible area.
            dataGridView.Columns[1].Width = 670;

            dataGridView.ReadOnly = true;
            dataGridView.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            dataGridView.MultiSelect = false;
            // With ReadOnly also set, cells change only from code. Users select whole rows, one at
            // a time.
            dataGridView.EditMode = DataGridViewEditMode.EditProgrammatically;
            dataGridView.DoubleClick += new EventHandler(GoalProgressListDoubleClicked);
            dataGridView.Columns[1].DefaultCellStyle.WrapMode = DataGridViewTriState.True;

            Controls.Add(dataGridView);
            // Row headers are shrunk to 5 pixels, leaving nearly the full width to the Progress
            // column.
            dataGridView.RowHeadersWidth = 5;

        }
        public static void LoadGoalProgressList()
        {
            // Old rows are removed first, so an empty selection below leaves an empty grid.
            if (dataGridView.Rows.Count > 0)
            {
                dataGridView.Rows.Clear();
            }

            int index = goalListBox.SelectedIndex;
            if (index == -1) return;

            Goal goal = (Goal)goalListBox.SelectedItem;

            // Entries are shown in the order that GetProgressByGoalId returns them.
            List<GoalProgress> blocks = GoalProgress.GetProgressByGoalId(ObmeLio.conn, goal.Id);

            // rowCount equals the index of the row just added, because the grid was emptied above
            // and rows are appended in order. Example: the third block is added at index 2 while
            // rowCount is 2.
            int rowCount = 0;
            foreach (GoalProgress block in blocks)
            {
                string[] row = new string[2];

                row[0] = block.Id.ToString() ?? "";

                // build a one string date/title row
                row[1] = Database.FormatDate( block.Date ?? "");
                // Example: a block with date D and text T shows as the formatted D, a blank line,
                // then T. The column's wrap mode lays this out over several lines.
                row[1] += System.Environment.NewLine + System.Environment.NewLine + block.Progress;

                dataGridView.Rows.Add(row);


                // store the goal progress DTO in the table, but hide it
                dataGridView.Rows[rowCount].Cells[0].Value = block;

                // THEME_BLACK is tested on its own. The submarine/white/classic chain that follows
                // then matches nothing for it. Any other theme value leaves the default cell styles.
                if (ObmeLio.GetCurrentTheme(activePatientId) == ObmeLio.THEME_BLACK)
                {
                    // Theme colours are applied inside the row loop, so a goal with no progress
                    // rows leaves the grid's background and grid colour as the previous load set
                    // them.
                    dataGridView.BackgroundColor = System.Drawing.Color.Black;

                    // Each branch styles only the visible Progress cell of the current row. The
                    // hidden cell keeps its default style.
                    dataGridView.Rows[rowCount].Cells[1].Style.BackColor = System.Drawing.Color.Black;
                    dataGridView.Rows[rowCount].Cells[1].Style.ForeColor = Color.GreenYellow;
                    dataGridView.Rows[rowCount].Cells[1].Style.SelectionBackColor = System.Drawing.Color.Black;
                    dataGridView.Rows[rowCount].Cells[1].Style.SelectionForeColor = System.Drawing.Color.Magenta;

                    dataGridView.GridColor = System.Drawing.Color.White;
                }
                if (ObmeLio.GetCurrentTheme(activePatientId) == ObmeLio.THEME_SUBMARINE)
                {
                    // This branch sets the cell colours and the row header background but not
                    // BackgroundColor, so the area past the last row keeps whatever colour it had.
                    dataGridView.Rows[rowCount].Cells[1].Style.BackColor = System.Drawing.Color.Black;
                    dataGridView.Rows[rowCount].Cells[1].Style.ForeColor = Color.OrangeRed;
                    dataGridView.Rows[rowCount].Cells[1].Style.SelectionBackColor = System.Drawing.Color.Black;
                    dataGridView.Rows[rowCount].Cells[1].Style.SelectionForeColor = System.Drawing.Color.Magenta;

                    dataGridView.RowHeadersDefaultCellStyle.BackColor = Color.Black;
                    dataGridView.GridColor = System.Drawing.Color.White;
                }
                else if (ObmeLio.GetCurrentTheme(activePatientId) == ObmeLio.THEME_WHITE)
                {
                    // The white and classic branches both reset BackgroundColor and set GridColor
                    // to black, replacing the white grid colour left by the black or submarine
                    // themes.
                    dataGridView.BackgroundColor = System.Drawing.Color.White;
                    dataGridView.Rows[rowCount].Cells[1].Style.BackColor = System.Drawing.Color.White;
                    dataGridView.Rows[rowCount].Cells[1].Style.ForeColor = System.Drawing.Color.Black;
                    dataGridView.GridColor = System.Drawing.Color.Black;
                }
                else if (ObmeLio.GetCurrentTheme(activePatientId) == ObmeLio.THEME_CLASSIC)
                {
                    // SystemColors follow the Windows colour scheme rather than fixed values.
                    dataGridView.BackgroundColor = System.Drawing.SystemColors.Control;
                    dataGridView.Rows[rowCount].Cells[1].Style.BackColor = System.Drawing.SystemColors.Control;
                    dataGridView.Rows[rowCount].Cells[1].Style.ForeColor = System.Drawing.SystemColors.ControlText;

                    dataGridView.GridColor = System.Drawing.Color.Black;
                }

                rowCount += 1;
    
            }
        }
        /// <summary>
        /// Labels sit at x=250 and text boxes at x=360. The y values run Title 10, Target Date 40,
        /// Description 70, Category 140, Achieved 170, Date Achieved 200.
        /// </summary>
        private void MakeFields()
        {
            // Each row moves top down by 30, except after the taller description box.
            int top = 10;
            int left = 250;
            int offset = 360;


            // TITLE
            Label titleLabel = new Label();
            titleLabel.Text = "Title";
            titleLabel.Location = new Point(left, top);
            Controls.Add(titleLabel);

            titleTextBox = new TextBox();
            titleTextBox.ReadOnly = true;
            titleTextBox.Location = new Point(offset, top);
            // Widths grow from the TextBox default width, so the final sizes depend on that
            // default.
            titleTextBox.Width += 150;
            Controls.Add(titleTextBox);
            top += 30;

            // TARGET DATE
            Label targetDateLabel = new Label();
            targetDateLabel.Text = "Target Date";
            targetDateLabel.Location = new Point(left, top);
            Controls.Add(targetDateLabel);

            targetDateTextBox = new TextBox();
            targetDateTextBox.ReadOnly = true;
            targetDateTextBox.Location = new Point(offset, top);
            targetDateTextBox.Width += 70;
            Controls.Add(targetDateTextBox);
            top += 30;

            // DESCRIPTION
            Label descriptionLabel = new Label();
            descriptionLabel.Text = "Description";
            descriptionLabel.Location = new Point(left, top);
            Controls.Add(descriptionLabel);

            descriptionTextBox = new TextBox();
            descriptionTextBox.ReadOnly = true;
            // The description box is 40 pixels taller than the default and multiline, which is why
            // the next row starts 70 below it instead of 30.
            descriptionTextBox.Size = new Size(descriptionTextBox.Width + 150, descriptionTextBox.Height + 40);
            descriptionTextBox.Multiline = true;
            descriptionTextBox.WordWrap = true;
            descriptionTextBox.ScrollBars = ScrollBars.Vertical;
            descriptionTextBox.Location = new Point(offset, top);
            Controls.Add(descriptionTextBox);
            top += 70;

            // CATEGORY
            Label categoryLabel = new Label();
            categoryLabel.Text = "Category";
            categoryLabel.Location = new Point(left, top);
            Controls.Add(categoryLabel);

            categoryTextBox = new TextBox();
            categoryTextBox.ReadOnly = true;
            categoryTextBox.Width += 50;
            categoryTextBox.Location = new Point(offset, top);
            Controls.Add(categoryTextBox);
            top += 30;



            // ACHIEVED 
            Label achievedLabel = new Label();
            achievedLabel.Text = "Achieved";
            achievedLabel.Location = new Point(left, top);
            Controls.Add(achievedLabel);

            achievedTextBox = new TextBox();
            achievedTextBox.ReadOnly = true;
            achievedTextBox.Location = new Point(offset, top);
            Controls.Add(achievedTextBox);
            top += 30;

            // DATE ACHIEVED 
            Label dateAchievedLabel = new Label();
            dateAchievedLabel.Text = "Date Achieved";
            dateAchievedLabel.Location = new Point(left, top);
            Controls.Add(dateAchievedLabel);

            dateAchievedTextBox = new TextBox();
            dateAchievedTextBox.Location = new Point(offset, top);
            dateAchievedTextBox.ReadOnly = true;
            dateAchievedTextBox.Width += 70;
            Controls.Add(dateAchievedTextBox);
        }
        private void GoalProgressListDoubleClicked(Object sender, EventArgs evt)
        {
            // A current row can exist while no row is selected, so both conditions are checked
            // before reading the hidden cell.
            if (dataGridView.CurrentRow != null)
            {
                if (dataGridView.SelectedRows.Count > 0)
                {
                    // Cell 0 holds the GoalProgress object set in LoadGoalProgressList, not an Id
                    // string.
                    GoalProgress goalProgress = (GoalProgress)dataGridView.Rows[dataGridView.CurrentRow.Index].Cells[0].Value;

                    if (goalProgress != null)
                    {
                        // A zero goal id with the progress id opens the form for that existing
                        // entry. AddProgressButtonClicked passes the goal id with a zero progress
                        // id instead.
                        AddGoalProgressForm addGoalProgressForm = new AddGoalProgressForm(activePatientId, 0, goalProgress.Id);

                        addGoalProgressForm.Show();
                    }
                }
            }
        }
        private void AddGoalButtonClicked(Object sender, EventArgs evt)
        {
            // A zero goal id here, where the edit paths pass the selected goal's id. The form is
            // modeless, and this method does not reload the list.
            AddGoalForm addGoalForm = new AddGoalForm(activePatientId, 0);
            addGoalForm.Show();
        }
        private void RemoveGoalProgressButtonClicked(Object sender, EventArgs evt)
        {

            if (dataGridView.SelectedRows.Count == 0)
            {
                MessageBox.Show("You must first select a Goal Progress row to remove");
                return;
            }

            // Nothing is deleted unless Util.AreYouSure returns true.
            if (!Util.AreYouSure()) return;
            if (dataGridView.SelectedRows.Count > 0)
            {
                GoalProgress goalProgress = (GoalProgress)dataGridView.SelectedRows[0].Cells[0].Value;
                if (goalProgress != null)
                {
                    // The database row is deleted first. The grid row is then removed directly
                    // instead of reloading all progress entries.
                    GoalProgress.DeleteById(ObmeLio.conn, goalProgress.Id);
                }
                dataGridView.Rows.RemoveAt(dataGridView.SelectedRows[0].Index);
                
            }
        }
        private void RemoveGoalButtonClicked(Object sender, EventArgs evt)
        {

            int index = goalListBox.SelectedIndex;

            if (index == -1) return;

            if (!Util.AreYouSure()) return;

            Goal goal = (Goal)goalListBox.SelectedItem;
            if (goal != null)
            {
                // Deletes the goal row and then all of its progress rows. The list item is removed
                // by the saved index rather than by reloading the list.
                Goal.DeleteById(ObmeLio.conn, goal.Id);
                GoalProgress.DeleteAllByGoalId(ObmeLio.conn, goal.Id);

                goalListBox.Items.RemoveAt(index);

                // After the removal, the grid and detail boxes are emptied so they no longer show
                // the deleted goal.
                if (dataGridView.Rows.Count > 0)
                {
                    dataGridView.Rows.Clear();
                }
                ClearFieldData();
            }
        }

        private void AddProgressButtonClicked(Object sender, EventArgs evt)
        {
            int index = goalListBox.SelectedIndex;

            if (index != -1)
            {
                Goal goal = (Goal)goalListBox.SelectedItem;

                // Passes the selected goal's id with a zero progress id, so the new entry belongs
                // to that goal.
                AddGoalProgressForm addGoalProgressForm = new AddGoalProgressForm(activePatientId, goal.Id, 0);

                addGoalProgressForm.Show();
            } else
            {
                MessageBox.Show("You must first select a Goal from the list before you can add a Progress item");
            }
        }
        private void EditGoalButtonClicked(Object sender, EventArgs evt)
        {
            int index = goalListBox.SelectedIndex;

            if (index == -1)
            {
                MessageBox.Show("You must first select an entry to Edit");
                return;
            }

            Goal g = (Goal)goalListBox.SelectedItem;

            if (g != null)
            {
                AddGoalForm addGoalForm = new AddGoalForm(activePatientId, g.Id);

                addGoalForm.Show();
            }
        }
        private void EditGoalProgressButtonClicked(Object sender, EventArgs evt)
        {

            if (dataGridView.SelectedRows.Count == 0)
            {
                MessageBox.Show("You must first select an entry to Edit");
                return;
            }

            // Uses the first selected row. MultiSelect is off, so there is at most one.
            GoalProgress goalProgress = (GoalProgress)dataGridView.SelectedRows[0].Cells[0].Value;

            if (goalProgress != null)
            {
                AddGoalProgressForm addGoalProgressForm = new AddGoalProgressForm(activePatientId, 0 ,goalProgress.Id);

                addGoalProgressForm.Show();
            }
        }
        /// <summary>
        /// The goal buttons sit at y=210, just under the list (10 + 200). The progress buttons sit
        /// at y=500, under the grid, which ends at 480.
        /// </summary>
        private void MakeButtons()
        {
            int top = 210;

            // GetIconizedButton builds each button from an image type and a caption. Only the
            // location and the Click handler are set here.
            Button addGoalButton = UserInterface.GetIconizedButton(Constants.IMAGE_TYPE.CREATE_NEW, "New Goal");
            addGoalButton.Location = new Point(20, top);
            addGoalButton.Click += new EventHandler(AddGoalButtonClicked);
            Controls.Add(addGoalButton);


            Button removeGoalButton = UserInterface.GetIconizedButton(Constants.IMAGE_TYPE.TRASH_CAN, "Delete");
            removeGoalButton.Location = new Point(100, top);
            removeGoalButton.Click += new EventHandler(RemoveGoalButtonClicked);
            Controls.Add(removeGoalButton);


            editGoalButton= UserInterface.GetIconizedButton(Constants.IMAGE_TYPE.EDIT, "Edit");
            editGoalButton.Location = new Point(180, top);
            editGoalButton.Click += new EventHandler(EditGoalButtonClicked);
            Controls.Add(editGoalButton);

            addProgressButton = UserInterface.GetIconizedButton(Constants.IMAGE_TYPE.CREATE_NEW, "New Progress");
            // The progress buttons sit at x 30, 100 and 170, under the grid.
            addProgressButton.Location = new Point(30, 500);
            addProgressButton.Click += new EventHandler(AddProgressButtonClicked);
            Controls.Add(addProgressButton);

            removeProgressButton= UserInterface.GetIconizedButton(Constants.IMAGE_TYPE.TRASH_CAN, "Delete");
            removeProgressButton.Location = new Point(100, 500);
            removeProgressButton.Click += new EventHandler(RemoveGoalProgressButtonClicked);
            Controls.Add(removeProgressButton);

            editGoalProgressButton = UserInterface.GetIconizedButton(Constants.IMAGE_TYPE.EDIT, "Edit");
            editGoalProgressButton.Location = new Point(170, 500);
            editGoalProgressButton.Click += new EventHandler(EditGoalProgressButtonClicked);
            Controls.Add(editGoalProgressButton);
        }
    }
}
