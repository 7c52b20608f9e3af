/*
 * Shows one patient's projects and their nested tasks as a tree, with a read-only detail panel for
 * the clicked item, and writes changes made in the tree back through the TimeLogTask and
 * TimeLogProject data calls. The constructor builds every control and stores most of them in
 * static fields, so SetActivePatientId and the static LoadTree need a constructed page first.
 * SetActivePatientId clears the panels and calls LoadTree, which rebuilds the whole tree from the
 * database with projects at the root and tasks below them by parent id. Clicks set the shared
 * active ids that the add, remove, complete and drag-drop handlers read, and those handlers change
 * the database and the tree nodes together.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace ObmeLio
{
    /// <summary>
    /// A tab page laid out at fixed pixel positions: the tree on the left, and a task panel and a
    /// project panel stacked at the same spot on the right, of which a click shows one and hides
    /// the other.
    /// </summary>
    class TimeLogTabPage : TabPage
    {
        /// <summary>
        /// Patient whose projects LoadTree reads; it is also passed to the add and edit forms.
        /// </summary>
        static long activePatientId;
        static TreeView treeView;
        /// <summary>
        /// Id of the last clicked or double-clicked node, project or task, used as the parent id of
        /// a new task. 0 means no usable parent, and both add-task handlers refuse to run then.
        /// </summary>
        static long activeParentNodeId;
        /// <summary>
        /// Id of the clicked task node, or 0 after a project node is clicked or double-clicked.
        /// </summary>
        static long activeTaskId;
        /// <summary>
        /// Project id handed to the task forms: a task's own ProjectId, a clicked project's Id, or
        /// the root project found above the selected node.
        /// </summary>
        static long activeProjectId;
        /// <summary>
        /// Heading label that shows the text of the last clicked or double-clicked node.
        /// </summary>
        static Label mainProjectNameLabel;
        /// <summary>
        /// taskPanel and projectPanel occupy the same rectangle; the click handlers show one and
        /// hide the other.
        /// </summary>
        static Panel taskPanel;
        static Panel projectPanel;
        /// <summary>
        /// Indexes into the tree's context menu. They equal the positions at which MakeTreeView
        /// adds the three items, so reordering those Add calls needs these changed too.
        /// </summary>
        const int REMOVE_MENU_ITEM = 0;
        const int MARK_COMPLETED_MENU_ITEM = 1;
        const int ADD_TASK_MENU_ITEM = 2;
        /// <summary>
        /// Indexes into the tree's ImageList. They match the order of the Image.FromFile calls in
        /// MakeTreeView.
        /// </summary>
        const int PROJECT_ICON = 0;
        const int TODO_ICON = 1;
        const int TODO_COMPLETE_ICON = 2;
        const int PROJECT_COMPLETE_ICON = 3;
        const int LOW_PRIORITY_ICON = 4;
        const int MEDIUM_PRIORITY_ICON = 5;
        const int HIGH_PRIORITY_ICON = 6;

        Button addProjectButton;
        static Button addTaskButton;
        Button removeButton;
        /// <summary>
        /// Read-only boxes of the task panel, filled by LoadTaskData and emptied by
        /// ClearTaskPanelFields.
        /// </summary>
        static TextBox completedTextBox;
        static TextBox titleTextBox;
        static TextBox descriptionTextBox;
        static TextBox priorityTextBox;
        static TextBox targetDateTextBox;
        static TextBox dateCompletedTextBox;
        static TextBox dateStartedTextBox;
        static TextBox notesTextBox;

        /// <summary>
        /// Read-only boxes of the project panel, filled by LoadProjectData and emptied by
        /// ClearProjectPanelFields.
        /// </summary>
        static TextBox projectNameTextBox;
        static TextBox projectPriorityTextBox;
        static TextBox projectDueDateTextBox;
        static TextBox projectStartDateTextBox;
        static TextBox projectCompletedTextBox;
        static TextBox projectNotesTextBox;
        static TextBox projectDateCompletedTextBox;
        static TextBox projectDateCreatedTextBox;

        /// <summary>
        /// Builds every control; the tree stays empty until SetActivePatientId is called.
        /// </summary>
        public TimeLogTabPage()
        {
            Text = "Time-Log";
            Name = "Time-Log";

            BuildLayout();
        }

        /// <summary>
        /// Switches the page to another patient. activeParentNodeId is reset because the old
        /// selection belongs to the previous tree, which LoadTree replaces.
        /// </summary>
        public void SetActivePatientId(long patientId)
        {
            activePatientId = patientId;
            activeParentNodeId = 0;

            ClearTaskPanelFields();
            ClearProjectPanelFields();

            // LoadTree reads activePatientId, so the id has to be stored before this call.
            LoadTree();
        }

        /// <summary>
        /// Called whenever the selection changes or the selected node is deleted, so the panel
        /// shows no data from a node that is no longer selected.
        /// </summary>
        static void ClearTaskPanelFields()
        {
            completedTextBox.Text = string.Empty;
            titleTextBox.Text = string.Empty;
            descriptionTextBox.Text = string.Empty;
            priorityTextBox.Text = string.Empty;
            targetDateTextBox.Text = string.Empty;
            dateStartedTextBox.Text = string.Empty;
            dateCompletedTextBox.Text = string.Empty;
            notesTextBox.Text = string.Empty;
        }

        static void ClearProjectPanelFields()
        {
            projectNameTextBox.Text = string.Empty;
            projectPriorityTextBox.Text = string.Empty;
            projectDueDateTextBox.Text = string.Empty;
            projectStartDateTextBox.Text = string.Empty;
            projectCompletedTextBox.Text = string.Empty;
            projectNotesTextBox.Text = string.Empty;
            projectDateCompletedTextBox.Text = string.Empty;
            projectDateCreatedTextBox.Text = string.Empty;
        }

        /// <summary>
        /// Each Make method creates static controls that the handlers and LoadTree use, so all four
        /// must run before any of those.
        /// </summary>
        void BuildLayout()
        {
            MakeTreeView();
            MakeButtons();
            MakeTaskFieldPanel();
            MakeTaskProjectFieldPanel();
        }

        /// <summary>
        /// All three buttons sit on the row below the tree at y 490; they share one Click path each
        /// with the matching context menu action where one exists.
        /// </summary>
        private void MakeButtons()
        {
            addProjectButton = UserInterface.GetIconizedButton(13, "Add Task Project");
            addProjectButton.Location = new Point(50, 490);
            addProjectButton.Click += new EventHandler(AddProjectButtonClicked);
            Controls.Add(addProjectButton);

            addTaskButton = UserInterface.GetIconizedButton(14, "Add Task item");
            addTaskButton.Location = new Point(120, 490);
            addTaskButton.Click += new EventHandler(AddTaskButtonClicked);
            Controls.Add(addTaskButton);

            removeButton = UserInterface.GetIconizedButton(Constants.IMAGE_TYPE.TRASH_CAN, "Delete selected task item");
            removeButton.Location = new Point(260, 490);
            removeButton.Click += new EventHandler(RemoveButtonClicked);
            Controls.Add(removeButton);
        }

        /// <summary>
        /// Opens the project form modally with 0 as the project id, where EditTaskProject passes an
        /// existing project's Id. The tree is not reloaded here.
        /// </summary>
        void AddProjectButtonClicked(Object sender, EventArgs evt)
        {
            AddTaskProjectForm addProjectForm = new AddTaskProjectForm(activePatientId, 0);
            addProjectForm.ShowDialog();
            addProjectForm.Dispose();
        }

        /// <summary>
        /// Takes the same path as the context menu's Remove item.
        /// </summary>
        void RemoveButtonClicked(Object sender, EventArgs evt)
        {
            RemoveTreeNode();
        }

        /// <summary>
        /// Starts a drag of the pressed node: a left-button drag offers Move and a right-button
        /// drag offers Copy. Only a Move effect changes anything in treeView1_DragDrop.
        /// </summary>
        void treeView1_ItemDrag(object sender, ItemDragEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                DoDragDrop(e.Item, DragDropEffects.Move);
            }
            else if (e.Button == MouseButtons.Right)
            {
                DoDragDrop(e.Item, DragDropEffects.Copy);
            }
        }

        void treeView1_DragEnter(object sender, DragEventArgs e)
        {
            // Only a tree node is accepted. Anything else, a file say, is refused.
            e.Effect = e.Data.GetDataPresent(typeof(TreeNode)) ? DragDropEffects.Move : DragDropEffects.None;
        }

        /// <summary>
        /// Highlighting the node under the pointer gives feedback while dragging, and it leaves the
        /// drop target selected after the drop.
        /// </summary>
        void treeView1_DragOver(object sender, DragEventArgs e)
        {
            //  Select the node under the mouse pointer
            Point targetPoint = treeView.PointToClient(new Point(e.X, e.Y));
            treeView.SelectedNode = treeView.GetNodeAt(targetPoint);
        }

        /// <summary>
        /// A drop passes four guards: a node under the pointer, a dragged node that is not a
        /// project, a target that is neither the dragged node nor inside it, and a Move effect.
        /// Only when all pass is the node moved in the tree and its new parent written to the
        /// database.
        /// </summary>
        void treeView1_DragDrop(object sender, DragEventArgs e)
        {
            Point targetPoint = treeView.PointToClient(new Point(e.X, e.Y));

            //  Get the node underneath the mouse.
            TreeNode targetNode = treeView.GetNodeAt(targetPoint);
            // A drop on empty space below the last node does nothing.
            if (targetNode == null)
            {
                return;
            }

            //  Retrieve the node that was dragged.
            TreeNode draggedNode = (TreeNode)e.Data.GetData(typeof(TreeNode));

            // LoadTree puts projects only at the root, so refusing to move them keeps every
            // non-root node a task.
            if (DraggedNodeIsTaskProjectType(draggedNode))
            {
                MessageBox.Show("Task Projects cannot be moved.");
                return;
            }

            //  Confirm that the node at the drop location is not 
            //  the dragged node or a descendant of the dragged node.
            if (!draggedNode.Equals(targetNode) && !ContainsNode(draggedNode, targetNode))
            {
                // Any other effect skips the move but still expands the target below.
                if (e.Effect == DragDropEffects.Move)
                {
                    //  If it is a move operation, remove the node from its current 
                    //  location and add it to the node at the drop location.
                    draggedNode.Remove();
                    // Remove has to come before Add, since adding a TreeNode that still belongs to
                    // a tree throws.
                    targetNode.Nodes.Add(draggedNode);
                    // The tree is changed before the database. If ChangeNodeParent fails it logs
                    // the error, and the node stays in its new place.
                    ChangeNodeParent(targetNode, draggedNode);
                }

                //  Expand the node at the location 
                //  to show the dropped node.
                targetNode.Expand();
            }
        }

        /// <summary>
        /// Writes projectId into the task row of treeNode and of every task beneath it,
        /// depth-first. Every node reached must carry a TimeLogTask in Tag; a project Tag would
        /// fail the cast, so it is only called with a dragged task node.
        /// </summary>
        void UpdateProjectIdsRecursively(TreeNode treeNode, long projectId)
        {
            TimeLogTask timeLogTask = (TimeLogTask)treeNode.Tag;
            TimeLogTask.UpdateProjectId(ObmeLio.conn, projectId, timeLogTask.Id);

            foreach (TreeNode theNode in treeNode.Nodes)
            {
                timeLogTask = (TimeLogTask)theNode.Tag;
                TimeLogTask.UpdateProjectId(ObmeLio.conn, projectId, timeLogTask.Id);
                UpdateProjectIdsRecursively(theNode, projectId);
            }
        }

        /// <summary>
        /// Walks Parent links to the root and returns that project's Id; LoadTree puts only
        /// projects at the root, so the cast holds. For a task two levels under project 7 it walks
        /// task, task, project and returns 7. A null node returns 0 and also clears
        /// activeParentNodeId.
        /// </summary>
        long GetParentProjectId(TreeNode node)
        {
            if (node == null)
            {
                activeParentNodeId = 0;
                return 0;
            }
            else
            {
                while (node.Parent != null)
                {
                    node = node.Parent;
                }
            }

            TimeLogProject timeLogProject = (TimeLogProject)node.Tag;

            return timeLogProject.Id;
        }

        /// <summary>
        /// Reparents the dragged task in the database. The target may be a project or a task, so
        /// the new ParentId is whichever Id its Tag holds; the dragged node is a task because
        /// projects are refused before this call.
        /// </summary>
        void ChangeNodeParent(TreeNode targetNode, TreeNode draggedNode)
        {
            long targetId = 0;

            try
            {
                TimeLogTask tlt = null;

                // Compares exact runtime types, so only a Tag whose type is exactly TimeLogProject
                // takes this branch.
                if (targetNode.Tag.GetType() == new TimeLogProject().GetType())
                {
                    TimeLogProject tlp = (TimeLogProject)targetNode.Tag;

                    if (tlp != null)
                    {
                        targetId = tlp.Id;
                    }
                }
                else
                {
                    tlt = (TimeLogTask)targetNode.Tag;

                    if (tlt != null)
                    {
                        targetId = tlt.Id;
                    }
                }

                TimeLogTask timeLogTask = (TimeLogTask)draggedNode.Tag;

                // Debug.WriteLine writes only in builds with DEBUG defined.
                System.Diagnostics.Debug.WriteLine("TimeLogTabPage.ChangeNodeParent() taskID: " + timeLogTask.Id + " to ParentId: " + targetId);

                TimeLogTask.UpdateParentId(ObmeLio.conn, timeLogTask.Id, targetId);

                // The task is read back after the update so the node's Tag carries the new
                // ParentId instead of the value loaded with the tree.
                TimeLogTask t = TimeLogTask.GetById(ObmeLio.conn, timeLogTask.Id);

                draggedNode.Tag = t;

                // The target's root project becomes the project of the moved task and all its
                // subtasks, so a task dragged into another project takes its whole subtree along.
                long projectId = GetParentProjectId(targetNode);

                UpdateProjectIdsRecursively(draggedNode, projectId);
            }
            catch (Exception exception)
            {
                // The log name is built by reflection and comes out as
                // "TimeLogTabPage.ChangeNodeParent".
                Util.Error(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, exception);
            }
        }

        /// <summary>
        /// True only when the Tag is exactly a TimeLogProject. A null node or Tag throws inside the
        /// try, is logged, and the method returns false.
        /// </summary>
        bool DraggedNodeIsTaskProjectType(TreeNode node)
        {
            bool result = false;

            try
            {
                if (node.Tag.GetType() == new TimeLogProject().GetType())
                {
                    result = true;
                }
                else
                {
                    result = false;
                }
            }
            catch (Exception exception)
            {
                Util.Error(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, exception);
            }

            return result;
        }

        /// <summary>
        /// Tells whether node1 is an ancestor of node2 by walking up node2's parents. With task A
        /// under project P and task B under A, ContainsNode(A, B) is true and ContainsNode(B, A) is
        /// false; this keeps a node from being dropped into its own subtree, which would form a
        /// cycle.
        /// </summary>
        bool ContainsNode(TreeNode node1, TreeNode node2)
        {
            //  Check the parent node of the second node.
            if (node2 == null) return false;
            if (node2.Parent == null) return false;
            if (node2.Parent.Equals(node1)) return true;

            //  If the parent node is not null or equal to the first node, 
            //  call the ContainsNode method recursively using the parent of 
            //  the second node.
            return ContainsNode(node1, node2.Parent);
        }

        /// <summary>
        /// Creates the tree with its drag and click handlers, the two heading labels, the icon list
        /// and the context menu.
        /// </summary>
        void MakeTreeView()
        {
            treeView = new FlickerFreeTreeView();
            treeView.ShowLines = true;
            treeView.AllowDrop = true;

            //  Set the event handlers for handling node drag and 
            //  drop operations.
            treeView.ItemDrag += new ItemDragEventHandler(this.treeView1_ItemDrag);
            treeView.DragEnter += new DragEventHandler(this.treeView1_DragEnter);
            treeView.DragOver += new DragEventHandler(this.treeView1_DragOver);
            treeView.DragDrop += new DragEventHandler(this.treeView1_DragDrop);

            treeView.NodeMouseClick += new TreeNodeMouseClickEventHandler(NodeClicked);
            treeView.NodeMouseDoubleClick += new TreeNodeMouseClickEventHandler(NodeDoubleClicked);
            treeView.Bounds = new Rectangle(new Point(10, 40), new Size(320, 440));
            treeView.Font = new Font("Microsoft Sans Serif", 12f, FontStyle.Regular);
            treeView.Scrollable = true;

            Label projectLabel = new Label();
            projectLabel.Font = new Font("Microsoft Sans Serif", 12f, FontStyle.Bold);
            projectLabel.Location = new Point(10, 15);
            projectLabel.Width += 20;
            projectLabel.Text = "Project/Task:";
            Controls.Add(projectLabel);

            mainProjectNameLabel = new Label();
            mainProjectNameLabel.Font = new Font("Microsoft Sans Serif", 12f, FontStyle.Bold);
            mainProjectNameLabel.Width += 300;
            mainProjectNameLabel.Location = new Point(135, 15);
            Controls.Add(mainProjectNameLabel);

            // Images have to be added in the order of the *_ICON constants, since nodes refer to
            // them by index.
            ImageList imageList = new ImageList();

            try
            {
                imageList.Images.Add(Image.FromFile("./icons/project.png"));
                imageList.Images.Add(Image.FromFile("./icons/todo.jpg"));
                imageList.Images.Add(Image.FromFile("./icons/todo_complete.jpg"));
                imageList.Images.Add(Image.FromFile("./icons/project_completed.png"));
                imageList.Images.Add(Image.FromFile("./icons/low_priority.png"));
                imageList.Images.Add(Image.FromFile("./icons/medium_priority.png"));
                imageList.Images.Add(Image.FromFile("./icons/high_priority.png"));
            }
            catch (Exception)
            {
                // If a file is missing, images added before it keep their indexes, later ones are
                // not added, and the page still opens after this message.
                MessageBox.Show("It appears that one or more images are missing from the application");
            }

            treeView.ImageList = imageList;

            // The menu starts disabled; NodeClicked enables it once a project or task node has
            // been clicked.
            treeView.ContextMenuStrip = new ContextMenuStrip();

            treeView.ContextMenuStrip.Items.Add("Remove...");
            // Items[REMOVE_MENU_ITEM] is the item added just above, as the constant equals its
            // position.
            treeView.ContextMenuStrip.Items[REMOVE_MENU_ITEM].Click += new EventHandler(RemoveMenuItemClicked);

            treeView.ContextMenuStrip.Items.Add("Mark Completed");
            treeView.ContextMenuStrip.Items[MARK_COMPLETED_MENU_ITEM].Click += new EventHandler(CompletedMenuItemClicked);

            treeView.ContextMenuStrip.Items.Add("Add Task Item");
            treeView.ContextMenuStrip.Items[ADD_TASK_MENU_ITEM].Click += new EventHandler(AddTaskMenuItemClicked);

            treeView.ContextMenuStrip.Enabled = false;

            Controls.Add(treeView);
        }

        /// <summary>
        /// Opens a modal form for a new task under the selected node, with 0 in the place where
        /// EditTask passes an existing task's Id.
        /// </summary>
        void AddTaskMenuItemClicked(Object sender, EventArgs e)
        {
            // GetNodeCount(true) counts nodes at every depth, so this returns silently only when
            // the tree has no nodes at all.
            if (treeView.GetNodeCount(true) == 0)
            {
                return;
            }

            // Stays 0 until a node is clicked. Once the tree is reloaded no node is selected, and
            // the last clicked one counts no more.
            if (activeParentNodeId == 0 || treeView.SelectedNode == null)
            {
                MessageBox.Show("You must select a Project, or Task item before adding Task items");
                return;
            }

            TreeNode treeNode = treeView.SelectedNode;
            // The project comes from the root above the selected node, so the new task lands in
            // the same project as its parent.
            activeProjectId = GetParentProjectId(treeNode);

            AddTaskForm addTaskForm = new AddTaskForm(activeParentNodeId, activePatientId, 0, activeProjectId);
            addTaskForm.ShowDialog();
            addTaskForm.Dispose();
        }

        /// <summary>
        /// Same checks and form as AddTaskMenuItemClicked, without the empty-tree check;
        /// RemoveTreeNode disables this button once the tree is empty.
        /// </summary>
        void AddTaskButtonClicked(Object sender, EventArgs evt)
        {
            if (activeParentNodeId == 0 || treeView.SelectedNode == null)
            {
                MessageBox.Show("You must select a Project, or Task item before adding Task items");
                return;
            }

            TreeNode treeNode = treeView.SelectedNode;
            activeProjectId = GetParentProjectId(treeNode);

            AddTaskForm addTaskForm = new AddTaskForm(activeParentNodeId, activePatientId, 0, activeProjectId);
            addTaskForm.ShowDialog();
            addTaskForm.Dispose();
        }

        /// <summary>
        /// Deletes node's subtree from the database and the tree, children before their parent. The
        /// loop counts down because each recursive call ends with Remove, which shrinks node.Nodes:
        /// with children at 0, 1 and 2, removing 0 shifts the others down and an upward count would
        /// skip one. A null node, as when nothing is selected, does nothing.
        /// </summary>
        void DeleteNodesRecursively(TreeNode node)
        {
            if (node == null)
            {
                return;
            }

            for (int i = (node.Nodes.Count - 1); i >= 0; i--)
            {
                DeleteNodesRecursively(node.Nodes[i]);
            }

            // Any Tag that is not exactly a TimeLogProject is cast to TimeLogTask.
            if (node.Tag.GetType() != new TimeLogProject().GetType())
            {
                TimeLogTask task = (TimeLogTask)node.Tag;
                TimeLogTask.DeleteById(ObmeLio.conn, task.Id);
            }
            else if (node.Tag.GetType() == new TimeLogProject().GetType())
            {
                TimeLogProject project = (TimeLogProject)node.Tag;

                if (project != null)
                {
                    TimeLogProject.DeleteById(ObmeLio.conn, project.Id);
                }
            }

            // The node leaves the tree only after its own row and all rows beneath it have been
            // deleted.
            node.Remove();
        }

        /// <summary>
        /// Asks for confirmation, then deletes the selected node with everything under it and
        /// clears both panels.
        /// </summary>
        void RemoveTreeNode()
        {
            if (Util.AreYouSure())
            {
                TreeNode treeNode = treeView.SelectedNode;
                DeleteNodesRecursively(treeNode);
                // A deleted node is no parent for new tasks.
                activeParentNodeId = 0;

                // True only when no project is left; adding tasks stays disabled until a
                // NodeClicked call enables the button and menu item again.
                if (treeView.GetNodeCount(true) == 0)
                {
                    addTaskButton.Enabled = false;
                    treeView.ContextMenuStrip.Items[ADD_TASK_MENU_ITEM].Enabled = false;
                }

                ClearTaskPanelFields();
                ClearProjectPanelFields();
            }
        }

        void RemoveMenuItemClicked(Object sender, EventArgs e)
        {
            RemoveTreeNode();
        }

        /// <summary>
        /// Marks every task under treeNode completed in the database and gives each node the
        /// completed-task icon; treeNode itself is handled by the caller. Every descendant must be
        /// a task, which holds because only roots are projects.
        /// </summary>
        void MarkCompletedRecursively(TreeNode treeNode)
        {
            foreach (TreeNode node in treeNode.Nodes)
            {
                TimeLogTask timeLogTask = (TimeLogTask)node.Tag;
                TimeLogTask.SetCompleted(ObmeLio.conn, timeLogTask);

                node.ImageIndex = TODO_COMPLETE_ICON;
                node.SelectedImageIndex = TODO_COMPLETE_ICON;

                MarkCompletedRecursively(node);
            }
        }

        /// <summary>
        /// Marks the selected project or task completed, fills the Completed fields of the open
        /// panel, cascades to all tasks beneath it, then reloads the tree. Nothing happens when no
        /// node is selected.
        /// </summary>
        void CompletedMenuItemClicked(Object sender, EventArgs e)
        {
            TreeNode treeNode = treeView.SelectedNode;

            if (treeNode != null)
            {
                if (treeNode.Tag.GetType() == new TimeLogProject().GetType())
                {
                    TimeLogProject project = (TimeLogProject)treeNode.Tag;
                    TimeLogProject.SetCompleted(ObmeLio.conn, project);

                    projectCompletedTextBox.Text = "YES";
                    // The shown date comes from the current time's ticks turned into a string and
                    // passed to Database.FormatDate, not from the stored value.
                    projectDateCompletedTextBox.Text = Database.FormatDate(DateTime.Now.Ticks.ToString());
                }
                else
                {
                    TimeLogTask task = (TimeLogTask)treeNode.Tag;
                    TimeLogTask.SetCompleted(ObmeLio.conn, task);

                    completedTextBox.Text = "YES";
                    dateCompletedTextBox.Text = Database.FormatDate(DateTime.Now.Ticks.ToString());
                }

                // A project node gets the task icon here too, but LoadTree just below rebuilds
                // every node from the database, so the icons set here and in
                // MarkCompletedRecursively last only until then.
                treeNode.ImageIndex = TODO_COMPLETE_ICON;
                treeNode.SelectedImageIndex = TODO_COMPLETE_ICON;
                MarkCompletedRecursively(treeNode);

                // After the rebuild no node is selected, while the panel keeps the values set
                // above.
                LoadTree();
            }
        }

        /// <summary>
        /// Puts the node's text into the heading label. Both branches copy node.Text, which for a
        /// project includes the customer suffix added by LoadTree; a Tag of any other type leaves
        /// the label empty.
        /// </summary>
        static void ShowProjectName(TreeNode node)
        {
            string projectName = "";

            if (node.Tag.GetType() == new TimeLogProject().GetType())
            {
                projectName = node.Text;
            }
            else if (node.Tag.GetType() == new TimeLogTask().GetType())
            {
                projectName = node.Text;
            }

            mainProjectNameLabel.Text = projectName;
        }

        /// <summary>
        /// Makes the node the parent for new tasks, shows its panel and opens its edit form with
        /// Show, so the form is modeless, this method does not wait for it, and several can be open
        /// at once.
        /// </summary>
        static void NodeDoubleClicked(Object sender, TreeNodeMouseClickEventArgs e)
        {
            TreeNode treeNode = e.Node;

            ShowProjectName(treeNode);

            if (treeNode.Tag.GetType() == new TimeLogProject().GetType())
            {
                TimeLogProject project = (TimeLogProject)treeNode.Tag;
                activeParentNodeId = project.Id;
            }
            else
            {
                TimeLogTask task = (TimeLogTask)treeNode.Tag;
                activeParentNodeId = task.Id;
            }

            if (treeNode.Tag != null)
            {
                if (treeNode.Tag.GetType() == new TimeLogTask().GetType())
                {
                    TimeLogTask task = (TimeLogTask)treeNode.Tag;

                    LoadTaskData(task);

                    projectPanel.Hide();
                    taskPanel.Show();

                    // Set before EditTask, which reads activeProjectId for the form.
                    activeProjectId = task.ProjectId;
                    activeTaskId = task.Id;

                    EditTask(task);
                }
                else if (treeNode.Tag.GetType() == new TimeLogProject().GetType())
                {
                    // This branch does not call LoadProjectData, so the project panel shows
                    // whatever it already held.
                    TimeLogProject project = (TimeLogProject)treeNode.Tag;

                    taskPanel.Hide();
                    projectPanel.Show();

                    activeProjectId = project.Id;
                    activeTaskId = 0;

                    // Opens the project's branch so its tasks are visible.
                    treeNode.Expand();

                    EditTaskProject(project);
                }
            }
        }

        /// <summary>
        /// Opens the form for an existing task with its own ParentId, PatientId and Id plus the
        /// shared activeProjectId.
        /// </summary>
        static void EditTask(TimeLogTask task)
        {
            AddTaskForm addTaskForm = new AddTaskForm(task.ParentId, task.PatientId, task.Id, activeProjectId);
            addTaskForm.Show();
        }

        /// <summary>
        /// Opens the project form for an existing project; it differs from AddProjectButtonClicked
        /// only in passing project.Id instead of 0.
        /// </summary>
        static void EditTaskProject(TimeLogProject project)
        {
            AddTaskProjectForm addProjectForm = new AddTaskProjectForm(activePatientId, project.Id);
            addProjectForm.Show();
        }

        /// <summary>
        /// Runs for every mouse click on a node, right clicks included, and selecting the node here
        /// lets the context menu act on it. Selection, shared ids, panel contents and the menu are
        /// all reset to match the clicked node.
        /// </summary>
        static void NodeClicked(Object sender, TreeNodeMouseClickEventArgs e)
        {
            treeView.SelectedNode = e.Node;

            if (treeView.SelectedNode != null && treeView.GetNodeCount(true) > 0)
            {
                // Turns the button back on after RemoveTreeNode disabled it on an empty tree.
                addTaskButton.Enabled = true;
            }

            ClearTaskPanelFields();
            ClearProjectPanelFields();

            ShowProjectName(e.Node);

            if (e.Node.Tag.GetType() == new TimeLogProject().GetType())
            {
                TimeLogProject project = (TimeLogProject)e.Node.Tag;
                activeParentNodeId = project.Id;
                activeProjectId = project.Id;
            }
            else
            {
                TimeLogTask task = (TimeLogTask)e.Node.Tag;
                activeParentNodeId = task.Id;
            }

            // Disabled first and re-enabled below only for a task or project Tag, so no other Tag
            // type gets a menu.
            treeView.ContextMenuStrip.Enabled = false;

            if (e.Node.Tag != null)
            {
                if (e.Node.Tag.GetType() == new TimeLogTask().GetType())
                {
                    TimeLogTask task = (TimeLogTask)e.Node.Tag;

                    LoadTaskData(task);
                    projectPanel.Hide();
                    taskPanel.Show();

                    activeTaskId = task.Id;
                    activeProjectId = task.ProjectId;

                    treeView.ContextMenuStrip.Enabled = true;
                    // Re-enables the item RemoveTreeNode disables when the tree empties.
                    treeView.ContextMenuStrip.Items[ADD_TASK_MENU_ITEM].Enabled = true;
                    treeView.ContextMenuStrip.Items[ADD_TASK_MENU_ITEM].Visible = true;
                }

                if (e.Node.Tag.GetType() == new TimeLogProject().GetType())
                {
                    TimeLogProject project = (TimeLogProject)e.Node.Tag;

                    taskPanel.Hide();

                    LoadProjectData(project);
                    projectPanel.Show();

                    activeProjectId = project.Id;
                    activeTaskId = 0;

                    treeView.ContextMenuStrip.Enabled = true;
                    treeView.ContextMenuStrip.Items[ADD_TASK_MENU_ITEM].Enabled = true;
                    treeView.ContextMenuStrip.Items[ADD_TASK_MENU_ITEM].Visible = true;
                }
            }
        }

        /// <summary>
        /// Fills the project panel from the stored strings; dates go through Database.FormatDate.
        /// </summary>
        static void LoadProjectData(TimeLogProject project)
        {
            projectNameTextBox.Text = project.Name;
            projectPriorityTextBox.Text = project.Priority;
            projectDueDateTextBox.Text = Database.FormatDate(project.DateDue);
            projectStartDateTextBox.Text = Database.FormatDate(project.DateStarted);
            projectCompletedTextBox.Text = project.Completed;
            projectNotesTextBox.Text = project.Notes;

            // A completion date equal to "0" leaves the box empty instead of formatting it.
            if (project.DateCompleted != "0")
            {
                projectDateCompletedTextBox.Text = Database.FormatDate(project.DateCompleted);
            }
            else
            {
                projectDateCompletedTextBox.Text = string.Empty;
            }

            projectDateCreatedTextBox.Text = Database.FormatDate(project.DateCreated);
        }

        /// <summary>
        /// Fills the task panel. Null start and target dates become an empty string before
        /// formatting, and the completion date is shown only when Completed is exactly "YES", case
        /// included.
        /// </summary>
        static void LoadTaskData(TimeLogTask task)
        {
            dateStartedTextBox.Text = Database.FormatDate(task.DateStarted ?? "");
            completedTextBox.Text = task.Completed;
            titleTextBox.Text = task.Title;
            descriptionTextBox.Text = task.Description;
            priorityTextBox.Text = task.Priority;
            targetDateTextBox.Text = Database.FormatDate(task.TargetDate ?? "");

            if (task.Completed == "YES")
            {
                dateCompletedTextBox.Text = Database.FormatDate(task.DateCompleted);
            }
            else
            {
                dateCompletedTextBox.Text = "";
            }

            notesTextBox.Text = task.Notes;
        }

        /// <summary>
        /// Adds under parentNode one node per task whose parent id is parentId, recursing into each
        /// to load its own subtasks, so the branch is built depth-first. The first call passes a
        /// project Id and deeper calls pass task Ids, so a top-level task has its project's Id as
        /// ParentId.
        /// </summary>
        static void LoadSubNodes(TreeNode parentNode, long parentId)
        {
            // Kept apart because parentId is reused in the loop to hold each child's Id.
            long startParentId = parentId;

            try
            {
                List<TimeLogTask> timeLogTasks = TimeLogTask.GetTaskListByParentId(ObmeLio.conn, parentId);

                foreach (TimeLogTask timeLogTask in timeLogTasks)
                {
                    TreeNode theNode = new TreeNode();

                    theNode.Tag = timeLogTask;
                    theNode.Text = timeLogTask.Title;
                    parentId = timeLogTask.Id;

                    if (timeLogTask.Completed == "YES")
                    {
                        theNode.ImageIndex = TODO_COMPLETE_ICON;
                        theNode.SelectedImageIndex = TODO_COMPLETE_ICON;
                    }
                    else
                    {
                        // Any Priority other than exactly "Low" or "Medium", "High" included, gets
                        // the high-priority icon. A null Priority throws, and the catch below ends
                        // this level.
                        if (timeLogTask.Priority.Equals("Low"))
                        {
                            theNode.ImageIndex = LOW_PRIORITY_ICON;
                            theNode.SelectedImageIndex = LOW_PRIORITY_ICON;
                        }
                        else if (timeLogTask.Priority.Equals("Medium"))
                        {
                            theNode.ImageIndex = MEDIUM_PRIORITY_ICON;
                            theNode.SelectedImageIndex = MEDIUM_PRIORITY_ICON;
                        }
                        else 
                        {
                            theNode.ImageIndex = HIGH_PRIORITY_ICON;
                            theNode.SelectedImageIndex = HIGH_PRIORITY_ICON;
                        }
                    }

                    parentNode.Nodes.Add(theNode);

                    // A task whose Id equals the parent id being listed gets a node but is not
                    // recursed into, since listing it again would return itself without end.
                    // Listing parent 12 and finding a task with Id 12 stops there.
                    if (startParentId != parentId)
                    {
                        LoadSubNodes(theNode, parentId);
                    }
                }
            }
            catch (Exception exception)
            {
                // The error is logged, and nodes added before it stay in the tree.
                Util.Error(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, exception);
            }
        }

        /// <summary>
        /// Rebuilds the whole tree for activePatientId: each project becomes a root node and
        /// LoadSubNodes hangs its tasks beneath it. Being public and static it needs no page
        /// reference, but the controls must already exist.
        /// </summary>
        public static void LoadTree()
        {
            try
            {
                // BeginUpdate and EndUpdate bracket the rebuild so the control is not redrawn for
                // every added node. The expanded state is captured before Clear and restored
                // after, so a reload keeps the same branches open.
                treeView.BeginUpdate();
                TreeViewState state = treeView.GetExpandedNodesState();
                treeView.Nodes.Clear();

                List<TimeLogProject> projectList = TimeLogProject.GetProjectsByPatientId(ObmeLio.conn, activePatientId);

                foreach (TimeLogProject timeLogProject in projectList)
                {
                    TreeNode treeNode = new TreeNode();
                    treeNode.Tag = timeLogProject;

                    string customerName = string.Empty;

                    // A CustomerId of 0 or less, or a customer not found, adds no suffix;
                    // otherwise the name follows three spaces in parentheses, as in "Name
                    // (Customer)".
                    if (timeLogProject.CustomerId > 0)
                    {
                        TimeLogCustomer timeLogCustomer = TimeLogCustomer.GetById(ObmeLio.conn, timeLogProject.CustomerId);

                        if (timeLogCustomer != null)
                        {
                            customerName = "   (" + timeLogCustomer.Name + ")";
                        }
                    }

                    treeNode.Text = timeLogProject.Name + customerName;

                    if (timeLogProject.Completed == "YES")
                    {
                        treeNode.ImageIndex = PROJECT_COMPLETE_ICON;
                        treeNode.SelectedImageIndex = PROJECT_COMPLETE_ICON;
                    }
                    else
                    {
                        treeNode.ImageIndex = PROJECT_ICON;
                        treeNode.SelectedImageIndex = PROJECT_ICON;
                    }

                    treeView.Nodes.Add(treeNode);
                    LoadSubNodes(treeNode, timeLogProject.Id);
                }

                treeView.RestoreExpandedNodesState(state);
                treeView.EndUpdate();
            }
            catch (Exception exception)
            {
                Util.Error(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, exception);
            }
        }

        /// <summary>
        /// Builds the project panel at the same location and size as the task panel. Rows are 40
        /// pixels apart, labels at x 20 and boxes at x 150, and every box is read-only.
        /// </summary>
        void MakeTaskProjectFieldPanel()
        {
            int yLocation = 40;
            int xLocation = 20;
            int xOffset = 150;

            projectPanel = new Panel();
            projectPanel.Size = new Size(500, 500);
            projectPanel.Location = new Point(320, 10);
            Label label;

            label = new Label();
            label.Text = "Project Name";
            label.Location = new Point(xLocation, yLocation);
            projectPanel.Controls.Add(label);

            projectNameTextBox = new TextBox();
            projectNameTextBox.Location = new Point(xOffset, yLocation);
            projectNameTextBox.ReadOnly = true;
            projectNameTextBox.Size = new Size(200, projectNameTextBox.Height);
            projectPanel.Controls.Add(projectNameTextBox);

            yLocation += 40;
            label = new Label();
            label.Text = "Date Created";
            label.Location = new Point(xLocation, yLocation);
            projectPanel.Controls.Add(label);

            projectDateCreatedTextBox = new TextBox();
            projectDateCreatedTextBox.Location = new Point(xOffset, yLocation);
            projectDateCreatedTextBox.Size = new Size(200, projectDateCreatedTextBox.Height);
            projectDateCreatedTextBox.ReadOnly = true;
            projectPanel.Controls.Add(projectDateCreatedTextBox);

            yLocation += 40;
            label = new Label();
            label.Text = "Priority";
            label.Location = new Point(xLocation, yLocation);
            projectPanel.Controls.Add(label);

            projectPriorityTextBox = new TextBox();
            projectPriorityTextBox.Location = new Point(xOffset, yLocation);
            projectPriorityTextBox.ReadOnly = true;
            projectPanel.Controls.Add(projectPriorityTextBox);

            yLocation += 40;
            label = new Label();
            label.Text = "Due Date";
            label.Location = new Point(xLocation, yLocation);
            projectPanel.Controls.Add(label);

            projectDueDateTextBox = new TextBox();
            projectDueDateTextBox.Location = new Point(xOffset, yLocation);
            projectDueDateTextBox.Size = new Size(200, projectDueDateTextBox.Height);
            projectDueDateTextBox.ReadOnly = true;
            projectPanel.Controls.Add(projectDueDateTextBox);

            yLocation += 40;
            label = new Label();
            label.Text = "Date Started";
            label.Location = new Point(xLocation, yLocation);
            projectPanel.Controls.Add(label);

            projectStartDateTextBox = new TextBox();
            projectStartDateTextBox.Location = new Point(xOffset, yLocation);
            projectStartDateTextBox.Size = new Size(200, projectStartDateTextBox.Height);
            projectStartDateTextBox.ReadOnly = true;
            projectPanel.Controls.Add(projectStartDateTextBox);

            yLocation += 40;
            label = new Label();
            label.Text = "Completed?";
            label.Location = new Point(xLocation, yLocation);
            projectPanel.Controls.Add(label);

            projectCompletedTextBox = new TextBox();
            projectCompletedTextBox.Location = new Point(xOffset, yLocation);
            projectCompletedTextBox.Size = new Size(200, projectCompletedTextBox.Height);
            projectCompletedTextBox.ReadOnly = true;
            projectPanel.Controls.Add(projectCompletedTextBox);

            yLocation += 40;
            label = new Label();
            label.Text = "Completed On";
            label.Location = new Point(xLocation, yLocation);
            projectPanel.Controls.Add(label);

            projectDateCompletedTextBox = new TextBox();
            projectDateCompletedTextBox.Location = new Point(xOffset, yLocation);
            projectDateCompletedTextBox.Size = new Size(200, projectDateCompletedTextBox.Height);
            projectDateCompletedTextBox.ReadOnly = true;
            projectPanel.Controls.Add(projectDateCompletedTextBox);

            yLocation += 40;
            label = new Label();
            label.Text = "Notes";
            label.Location = new Point(xLocation, yLocation);
            projectPanel.Controls.Add(label);

            projectNotesTextBox = new TextBox();
            projectNotesTextBox.ReadOnly = true;
            projectNotesTextBox.Multiline = true;
            projectNotesTextBox.WordWrap = true;
            projectNotesTextBox.ScrollBars = ScrollBars.Vertical;
            projectNotesTextBox.Location = new Point(xOffset, yLocation);
            projectNotesTextBox.Size = new Size(200, 100);
            projectPanel.Controls.Add(projectNotesTextBox);

            Controls.Add(projectPanel);
            projectPanel.Visible = true;
            // Setting Visible and then calling Hide leaves the panel hidden until a project node
            // is clicked.
            projectPanel.Hide();
        }

        /// <summary>
        /// Builds the task panel on the same grid as the project panel. It is left visible, so the
        /// page opens with its empty fields showing.
        /// </summary>
        void MakeTaskFieldPanel()
        {
            int yLocation = 40;
            int xLocation = 20;
            int xOffset = 150;

            yLocation = 40;

            taskPanel = new Panel();
            taskPanel.Location = new Point(320, 10);
            taskPanel.Size = new Size(500, 500);
            Label label;

            label = new Label();
            label.Text = "Title";
            label.Location = new Point(xLocation, yLocation);
            taskPanel.Controls.Add(label);

            titleTextBox = new TextBox();
            titleTextBox.Location = new Point(xOffset, yLocation);
            titleTextBox.ReadOnly = true;
            titleTextBox.Size = new Size(200, titleTextBox.Height);
            taskPanel.Controls.Add(titleTextBox);

            yLocation += 40;
            label = new Label();
            label.Text = "Description";
            label.Location = new Point(xLocation, yLocation);
            taskPanel.Controls.Add(label);

            descriptionTextBox = new TextBox();
            descriptionTextBox.Location = new Point(xOffset, yLocation);
            descriptionTextBox.Size = new Size(200, 100);
            descriptionTextBox.ScrollBars = ScrollBars.Vertical;
            descriptionTextBox.Multiline = true;
            descriptionTextBox.WordWrap = true;
            descriptionTextBox.ReadOnly = true;
            taskPanel.Controls.Add(descriptionTextBox);

            // The description box is 100 pixels tall, so the next row moves down 110 instead of
            // 40.
            yLocation += 110;
            label = new Label();
            label.Text = "Priority";
            label.Location = new Point(xLocation, yLocation);
            taskPanel.Controls.Add(label);

            priorityTextBox = new TextBox();
            priorityTextBox.ReadOnly = true;
            priorityTextBox.Location = new Point(xOffset, yLocation);
            taskPanel.Controls.Add(priorityTextBox);

            yLocation += 40;
            label = new Label();
            label.Text = "Date Started";
            label.Location = new Point(xLocation, yLocation);
            taskPanel.Controls.Add(label);

            dateStartedTextBox = new TextBox();
            dateStartedTextBox.Location = new Point(xOffset, yLocation);
            dateStartedTextBox.Size = new Size(200, dateStartedTextBox.Height);
            dateStartedTextBox.ReadOnly = true;
            taskPanel.Controls.Add(dateStartedTextBox);

            yLocation += 40;
            label = new Label();
            label.Text = "Completed?";
            label.Location = new Point(xLocation, yLocation);
            taskPanel.Controls.Add(label);

            completedTextBox = new TextBox();
            completedTextBox.Location = new Point(xOffset, yLocation);
            completedTextBox.ReadOnly = true;
            taskPanel.Controls.Add(completedTextBox);

            yLocation += 40;
            label = new Label();
            label.Text = "Completed On";
            label.Location = new Point(xLocation, yLocation);
            taskPanel.Controls.Add(label);

            dateCompletedTextBox = new TextBox();
            dateCompletedTextBox.ReadOnly = true;
            dateCompletedTextBox.Location = new Point(xOffset, yLocation);
            dateCompletedTextBox.Size = new Size(200, dateCompletedTextBox.Height);
            taskPanel.Controls.Add(dateCompletedTextBox);

            yLocation += 40;
            label = new Label();
            label.Text = "Target Date";
            label.Location = new Point(xLocation, yLocation);
            taskPanel.Controls.Add(label);

            targetDateTextBox = new TextBox();
            targetDateTextBox.Location = new Point(xOffset, yLocation);
            targetDateTextBox.ReadOnly = true;
            targetDateTextBox.Size = new Size(200, targetDateTextBox.Height);
            taskPanel.Controls.Add(targetDateTextBox);

            yLocation += 40;
            label = new Label();
            label.Text = "Notes";
            label.Location = new Point(xLocation, yLocation);
            taskPanel.Controls.Add(label);

            notesTextBox = new TextBox();
            notesTextBox.ReadOnly = true;
            notesTextBox.Multiline = true;
            notesTextBox.WordWrap = true;
            notesTextBox.ScrollBars = ScrollBars.Vertical;
            notesTextBox.Location = new Point(xOffset, yLocation);
            notesTextBox.Size = new Size(200, 100);
            taskPanel.Controls.Add(notesTextBox);

            Controls.Add(taskPanel);
        }
    }
}
