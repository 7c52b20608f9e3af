namespace ObmeLio
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Reflection;
    using System.Windows.Forms;

    /// <summary>
    /// A TabPage that places the tree, two detail panels and three buttons at fixed pixel
    /// positions. The handlers and SetActivePatientId write to static controls, so BuildLayout must
    /// have created them before any of these run.
    /// </summary>
    class ToDoTabPage : TabPage
    {
        const int REMOVE_MENU_ITEM = 0;
        const int MARK_COMPLETED_MENU_ITEM = 1;
        const int ADD_TODO_MENU_ITEM = 2;
        /// <summary>
        /// Indexes into the tree's ImageList. They match the order in which MakeTreeView adds the
        /// seven icon files, so reordering either side shows the wrong icons.
        /// </summary>
        const int PROJECT_ICON = 0;
        const int TODO_ICON = 1;
        const int TODO_COMPLETE_ICON = 2;
        const int PROJECT_COMPLETE_ICON = 3;
        const int LOW_PRIORITY_ICON = 4;
        const int MEDIUM_PRIORITY_ICON = 5;
        const int HIGH_PRIORITY_ICON = 6;
        static long activePatientId;
        static long activeToDoId;
        static long activeProjectId;
        static long activeParentNodeId;
        static TextBox completedTextBox;
        static TextBox titleTextBox;
        static TextBox descriptionTextBox;
        static TextBox priorityTextBox;
        static TextBox targetDateTextBox;
        static TextBox dateCompletedTextBox;
        static TextBox dateStartedTextBox;
        static TextBox notesTextBox;
        static TreeView treeView;
        Button addProjectButton;
        static Button addToDoButton;
        Button removeButton;
        static Label mainProjectNameLabel;
        static Panel todoPanel;
        static Panel projectPanel;
        /// <summary>
        /// Read-only project detail boxes inside projectPanel, filled by LoadProjectData and
        /// emptied by ClearProjectPanelFields.
        /// </summary>
        static TextBox projectNameTextBox;
        static TextBox projectPriorityTextBox;
        static TextBox projectDueDateTextBox;
        static TextBox projectStartDateTextBox;
        static TextBox projectCategoryTextBox;
        static TextBox projectCompletedTextBox;
        static TextBox projectNotesTextBox;
        static TextBox projectDateCompletedTextBox;
        static TextBox projectDateCreatedTextBox;

        /// <summary>
        /// The caption and base font are set before BuildLayout, so child controls created without
        /// a font of their own inherit this one.
        /// </summary>
        public ToDoTabPage()
        {
            Text = "To Do";
            Font = new Font("Microsoft Sans Serif", 10, FontStyle.Regular);
            BuildLayout();
        }

        /// <summary>
        /// The project and parent ids are reset and both detail panels are cleared before
        /// reloading, so nothing from the previous patient remains chosen or on screen.
        /// </summary>
        public void SetActivePatientId(long id)
        {
            activePatientId = id;
            activeProjectId = 0;
            activeParentNodeId = 0;
            ClearToDoPanelFields();
            ClearProjectPanelFields();
            LoadTree();
        }

        /// <summary>
        /// MakeTreeView runs first because LoadTree at the end fills treeView. The panels and
        /// buttons are built before any node can be clicked, because the click handlers write to
        /// their text boxes and to addToDoButton. At construction, LoadTree uses whatever
        /// activePatientId holds, which is 0 until SetActivePatientId is first called.
        /// </summary>
        void BuildLayout()
        {
            MakeTreeView();
            MakeToDoFieldPanel();
            MakeToDoProjectFieldPanel();
            MakeButtons();
            LoadTree();
        }

        void MakeButtons()
        {
            var x = 50;
            var y = 490;
            addProjectButton = UserInterface.GetIconizedButton(13, "Add ToDo Project");
            addProjectButton.Location = new Point(x, y);
            addProjectButton.Click += AddProjectButtonClicked;
            Controls.Add(addProjectButton);
            x = 120;
            addToDoButton = UserInterface.GetIconizedButton(14, "Add ToDo item");
            addToDoButton.Location = new Point(x, y);
            addToDoButton.Click += AddToDoButtonClicked;
            Controls.Add(addToDoButton);
            x = 260;
            removeButton = UserInterface.GetIconizedButton(Constants.IMAGE_TYPE.TRASH_CAN, "Delete selected todo item");
            removeButton.Location = new Point(x, y);
            removeButton.Click += RemoveButtonClicked;
            Controls.Add(removeButton);
        }

        static void EditToDo(ToDo toDo)
        {
            var parentProjectId = GetParentProjectId();
            var f = new AddToDoForm(toDo.ParentId, toDo.PatientId, toDo.Id, parentProjectId);
            f.Show();
        }

        /// <summary>
        /// Opens the edit form for an existing project with the active patient id. Show does not
        /// block, so this returns at once and the tree is not reloaded here.
        /// </summary>
        static void EditToDoProject(ToDoProject toDoProject)
        {
            var f = new AddToDoProjectForm(activePatientId, toDoProject.Id);
            f.Show();
        }

        static void NodeDoubleClicked(object sender, TreeNodeMouseClickEventArgs e)
        {
            var node = e.Node;
            ShowProjectName(node);

            if (node.Tag.GetType() == new ToDoProject().GetType())
            {
                var project = (ToDoProject)node.Tag;
                activeParentNodeId = project.Id;
            }
            else
            {
                var child = (ToDo)node.Tag;
                activeParentNodeId = child.Id;
            }

            if (node.Tag != null)
            {
                if (node.Tag.GetType() == new ToDo().GetType())
                {
                    var toDo = (ToDo)node.Tag;
                    LoadToDoData(toDo);
                    projectPanel.Hide();
                    todoPanel.Show();
                    // activeProjectId takes the item's own ProjectId. ChangeNodeParent and
                    // UpdateProjectIdsRecursively keep that value equal to the id of the root
                    // project.
                    activeProjectId = toDo.ProjectId;
                    activeToDoId = toDo.Id;
                    EditToDo(toDo);
                }
                else if (node.Tag.GetType() == new ToDoProject().GetType())
                {
                    var toDoProject = (ToDoProject)node.Tag;
                    todoPanel.Hide();
                    projectPanel.Show();
                    activeProjectId = toDoProject.Id;
                    activeToDoId = 0;
                    node.Expand();
                    EditToDoProject(toDoProject);
                }
            }
        }

        /// <summary>
        /// A single click, left or right, selects the node and enables adding. It shows the node's
        /// data in the matching panel and records the active ids that the add, remove and
        /// mark-completed actions use.
        /// </summary>
        static void NodeClicked(object sender, TreeNodeMouseClickEventArgs e)
        {
            // Setting SelectedNode explicitly makes a right-click select the node too. The context
            // menu actions read SelectedNode, so they then act on the node just clicked.
            treeView.SelectedNode = e.Node;

            // The add button is enabled once any node is clicked. RemoveTreeNode disables it again
            // when the tree becomes empty.
            if (treeView.SelectedNode != null && treeView.GetNodeCount(true) > 0)
            {
                addToDoButton.Enabled = true;
            }

            ClearToDoPanelFields();

            ShowProjectName(e.Node);

            if (e.Node.Tag.GetType() == new ToDoProject().GetType())
            {
                var project = (ToDoProject)e.Node.Tag;
                activeParentNodeId = project.Id;
            }
            else
            {
                var child = (ToDo)e.Node.Tag;
                activeParentNodeId = child.Id;
            }

            treeView.ContextMenuStrip.Enabled = false;
            if (e.Node.Tag != null)
            {
                if (e.Node.Tag.GetType() == new ToDo().GetType())
                {
                    var toDo = (ToDo)e.Node.Tag;
                    LoadToDoData(toDo);
                    projectPanel.Hide();
                    todoPanel.Show();
                    activeToDoId = toDo.Id;
                    activeProjectId = toDo.ProjectId;
                    treeView.ContextMenuStrip.Enabled = true;
                    treeView.ContextMenuStrip.Items[ADD_TODO_MENU_ITEM].Enabled = true;
                    treeView.ContextMenuStrip.Items[ADD_TODO_MENU_ITEM].Visible = true;
                }
                // This is a separate if, not else-if. A tag is one type or the other, so at most
                // one branch runs.
                if (e.Node.Tag.GetType() == new ToDoProject().GetType())
                {
                    var toDoProject = (ToDoProject)e.Node.Tag;
                    todoPanel.Hide();
                    LoadProjectData(toDoProject);
                    projectPanel.Show();
                    activeProjectId = toDoProject.Id;
                    activeToDoId = 0;
                    treeView.ContextMenuStrip.Enabled = true;
                    treeView.ContextMenuStrip.Items[ADD_TODO_MENU_ITEM].Enabled = true;
                    treeView.ContextMenuStrip.Items[ADD_TODO_MENU_ITEM].Visible = true;
                }
            }
        }

        void DeleteNodeRecursively(TreeNode node)
        {
            if (node == null)
            {
                return;
            }

            // The loop walks backward because each recursive call ends with node.Remove(), which
            // shrinks node.Nodes; counting up would skip every other child.
            for (var i = node.Nodes.Count - 1; i >= 0; --i)
            {
                DeleteNodeRecursively(node.Nodes[i]);
            }

            if (node.Tag.GetType() != new ToDoProject().GetType())
            {
                var toDo = (ToDo)node.Tag;
                ToDo.DeleteById(ObmeLio.conn, toDo.Id);
            }
            else if (node.Tag.GetType() == new ToDoProject().GetType())
            {
                var project = (ToDoProject)node.Tag;
                if (project != null)
                {
                    ToDoProject.DeleteById(ObmeLio.conn, project.Id);
                }
            }
            // The node leaves the tree only after its row is deleted. A null node returns early
            // above, which is the path taken when remove runs with nothing selected.
            node.Remove();
        }

        void MarkCompletedRecursively(TreeNode treeNode)
        {
            foreach (TreeNode node in treeNode.Nodes)
            {
                var toDo = (ToDo)node.Tag;
                ToDo.SetCompleted(ObmeLio.conn, toDo);
                node.ImageIndex = TODO_COMPLETE_ICON;
                node.SelectedImageIndex = TODO_COMPLETE_ICON;
                MarkCompletedRecursively(node);
            }
        }

        static void LoadSubNodes(TreeNode parentNode, long parentId)
        {
            // parentId is overwritten with each child's id so that the recursive call loads that
            // child's own children. startParentId keeps the id this call started with, so
            // parentIdChanged() is true whenever the current child's id differs from it.
            var startParentId = parentId;

            try
            {
                // An error in the query or while building nodes is logged by the catch below. Any
                // nodes already added stay in the tree.
                var children = ToDo.GetToDoListByParentId(ObmeLio.conn, parentId);

                foreach (var c in children)
                {
                    var subNode = new TreeNode();
                    subNode.Tag = c;
                    subNode.Text = c.Title;
                    parentId = c.Id;
                    // Only the exact string "YES" counts as completed. A completed item gets the
                    // completed icon whatever its priority.
                    if (c.Completed == "YES")
                    {
                        subNode.ImageIndex = TODO_COMPLETE_ICON;
                        subNode.SelectedImageIndex = TODO_COMPLETE_ICON;
                    }
                    else
                    {

                        // "Low" and "Medium" are matched exactly and case-sensitively. Any other
                        // value, an empty string included, shows the high-priority icon.
                        if (c.Priority.Equals("Low"))
                        {
                            subNode.ImageIndex = LOW_PRIORITY_ICON;
                            subNode.SelectedImageIndex = LOW_PRIORITY_ICON;
                        }
                        else if (c.Priority.Equals("Medium"))
                        {
                            subNode.ImageIndex = MEDIUM_PRIORITY_ICON;
                            subNode.SelectedImageIndex = MEDIUM_PRIORITY_ICON;
                        }
                        else
                        {
                            subNode.ImageIndex = HIGH_PRIORITY_ICON;
                            subNode.SelectedImageIndex = HIGH_PRIORITY_ICON;
                        }
                    }
                    
                    parentNode.Nodes.Add(subNode);

                    // A child whose id equals the starting parent id is not descended into, so a
                    // row listed as its own parent does not recurse without end.
                    if (parentIdChanged()) //then parentID has changed.
                    {
                        LoadSubNodes(subNode, parentId);
                    }
                }
            }
            catch (Exception ex)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex);
            }

            // Local function that reads the captured startParentId and parentId. It compares ids
            // only and does not query the database.
            bool parentIdChanged()
            {
                return startParentId != parentId;
            }
        }

       /// <summary>
       /// Rebuilds the whole tree from the database for activePatientId and keeps which nodes were
       /// expanded. It is static, so it needs no page instance, but it works only after a page has
       /// created treeView.
       /// </summary>
       public static void LoadTree()
        {
            try
            {
                // BeginUpdate suspends repainting while every node is cleared and re-added.
                // EndUpdate, called after the state is restored, repaints once.
                treeView.BeginUpdate();
                // The expansion state is captured before Clear because the nodes that hold it are
                // discarded. RestoreExpandedNodesState later reapplies it to the rebuilt nodes.
                var treeViewState = treeView.GetExpandedNodesState();
                treeView.Nodes.Clear();

                var projects = ToDoProject.GetProjectsByPatientId(ObmeLio.conn, activePatientId);

                foreach (var project in projects)
                {
                    var parentNode = new TreeNode();
                    parentNode.Tag = project;
                    // Example: a project named "Taxes" in category "Home" shows as "Taxes
                    // (Home)", with three spaces before the bracket.
                    parentNode.Text = project.Name + "   (" + project.Category + ")";

                    if (project.Completed=="YES")
                    {
                        parentNode.ImageIndex = PROJECT_COMPLETE_ICON;
                        parentNode.SelectedImageIndex = PROJECT_COMPLETE_ICON;
                    }
                    else
                    {
                        parentNode.ImageIndex = PROJECT_ICON;
                        parentNode.SelectedImageIndex = PROJECT_ICON;
                    }


                    treeView.Nodes.Add(parentNode);

                    LoadSubNodes( parentNode, project.Id);
                }

                // The state is restored only after every project and its subtree exist, so nested
                // expanded nodes can be matched.
                treeView.RestoreExpandedNodesState(treeViewState);
                treeView.EndUpdate();

            }
            catch (Exception ex)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "."  + MethodBase.GetCurrentMethod().Name, ex);
            }

        }

        /// <summary>
        /// Starts a drag of the pressed node: the left button requests Move and the right button
        /// requests Copy. DragEnter then offers Move either way.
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
            // A tree node entering is offered as Move, whatever the source requested. Anything
            // else, a file say, is refused.
            e.Effect = e.Data.GetDataPresent(typeof(TreeNode)) ? DragDropEffects.Move : DragDropEffects.None;
        }

        /// <summary>
        /// Selects the node under the cursor as it moves, which highlights the drop target. e.X and
        /// e.Y are screen coordinates, so they are converted to tree-client coordinates first.
        /// </summary>
        void treeView1_DragOver(object sender, DragEventArgs e)
        {
            Point pt = treeView.PointToClient(new Point(e.X, e.Y));
            treeView.SelectedNode = treeView.GetNodeAt(pt);
        }

        void treeView1_DragDrop(object sender, DragEventArgs e)
        {
            Point pt = treeView.PointToClient(new Point(e.X, e.Y));

            TreeNode targetNode = treeView.GetNodeAt(pt);
            // A drop on empty space below the last node finds no node, so nothing happens.
            if (targetNode == null)
            {
                return;
            }

            TreeNode draggedNode = (TreeNode)e.Data.GetData(typeof(TreeNode));

            if (DraggedNodeIsToDoProjectType(draggedNode))
            {
                MessageBox.Show("Projects cannot be moved.");
                return;
            }

            // A node cannot be dropped on itself or on one of its own descendants, since that
            // would make it its own ancestor. Example: dragging A onto its grandchild C is refused
            // because ContainsNode(A, C) finds A above C.
            if (!draggedNode.Equals(targetNode) && !ContainsNode(draggedNode, targetNode))
            {
                // Only a Move re-parents the node; with any other effect the target is just
                // expanded.
                if (e.Effect == DragDropEffects.Move)
                {
                    draggedNode.Remove();
                    targetNode.Nodes.Add(draggedNode);
                    ChangeNodeParent(targetNode, draggedNode);
                }
                targetNode.Expand();
            }
        }

        void ChangeNodeParent(TreeNode targetNode, TreeNode draggedNode)
        {
            long newParentId = 0;

            try
            {
                ToDo targetToDo = null;

                if (targetNode.Tag.GetType() == new ToDoProject().GetType())
                {
                    var targetProject = (ToDoProject)targetNode.Tag;
                    if (targetProject != null)
                    {
                        newParentId = targetProject.Id;
                    }
                }
                else
                {
                    targetToDo = (ToDo)targetNode.Tag;
                    if (targetToDo != null)
                    {
                        newParentId = targetToDo.Id;
                    }
                }

                var draggedToDo = (ToDo)draggedNode.Tag;
                // The parent is written first, then the row is read back, so the node's Tag
                // matches the stored values before the project ids are updated below.
                ToDo.UpdateParentId(ObmeLio.conn, draggedToDo.Id, newParentId);

                var updatedTodo = ToDo.GetById(ObmeLio.conn, draggedToDo.Id);
                draggedNode.Tag = updatedTodo;

                // Climbs from the target to its root. The dragged node now sits under the target,
                // so this root is the project that owns the whole dragged subtree.
                var rootNode = targetNode;
                while (rootNode.Parent != null)
                {
                    rootNode = rootNode.Parent;
                }
                UpdateProjectIdsRecursively(draggedNode, ((ToDoProject)rootNode.Tag).Id);
            }
            catch (Exception ex)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        void UpdateProjectIdsRecursively(TreeNode treeNode, long projectId)
        {
            // Each item is reloaded by id before its ProjectId changes, so the row written back is
            // the stored copy rather than the node's older Tag. The saved object then replaces the
            // Tag.
            var toDo = ToDo.GetById(ObmeLio.conn, ((ToDo)treeNode.Tag).Id);
            toDo.ProjectId = projectId;
            ToDo.Update(ObmeLio.conn, toDo);
            treeNode.Tag = toDo;

            foreach (TreeNode node in treeNode.Nodes)
            {
                UpdateProjectIdsRecursively(node, projectId);
            }
        }

        bool DraggedNodeIsToDoProjectType(TreeNode node)
        {
            var result = false;

            try
            {
                if (node.Tag.GetType() == new ToDoProject().GetType())
                {
                    result = true;
                }
                else
                {
                    result = false;
                }
            }
            catch (Exception ex)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex);
            }

            return result;
        }

        /// <summary>
        /// Reports whether node1 is a proper ancestor of node2, by walking up node2's parents until
        /// one equals node1 or the root is passed. Example: for A &gt; B &gt; C, ContainsNode(A, C)
        /// checks C's parent B, then B's parent A, and returns true. ContainsNode(C, A) returns
        /// false at once because A has no parent.
        /// </summary>
        bool ContainsNode(TreeNode node1, TreeNode node2)
        {
            if (node2 == null)
            {
                return false;
            }

            if (node2.Parent == null)
                return false;
            if (node2.Parent.Equals(node1))
                return true;

            return ContainsNode(node1, node2.Parent);
        }

        void Hover(object sender, EventArgs evt)
        {
        }

        /// <summary>
        /// Builds the tree with drag and drop, the mouse handlers, the heading labels, the icon
        /// list and the context menu. The tree starts at (10, 40) and is 320 by 440 pixels.
        /// </summary>
        void MakeTreeView()
        {
            treeView = new FlickerFreeTreeView
            {
                FullRowSelect = true,
                ShowLines = true,
                AllowDrop = true
            };

            treeView.ItemDrag += treeView1_ItemDrag;
            treeView.DragEnter += treeView1_DragEnter;
            treeView.DragOver += treeView1_DragOver;
            treeView.DragDrop += treeView1_DragDrop;
            treeView.NodeMouseClick += NodeClicked;
            treeView.NodeMouseDoubleClick += NodeDoubleClicked;
            treeView.Bounds = new Rectangle(new Point(10, 40), new Size(320, 440));
            treeView.Font = new Font("Microsoft Sans Serif", 12, FontStyle.Regular);
            treeView.Scrollable = true;
            var treeViewLabel = new Label();
            treeViewLabel.Font = new Font("Microsoft Sans Serif", 12, FontStyle.Bold);
            treeViewLabel.Location = new Point(10, 15);
            treeViewLabel.Width += 20;
            treeViewLabel.Text = "Project/ToDo:";
            Controls.Add(treeViewLabel);
            mainProjectNameLabel = new Label();
            mainProjectNameLabel.Font = new Font("Microsoft Sans Serif", 12, FontStyle.Bold);
            mainProjectNameLabel.Width += 300;
            mainProjectNameLabel.Location = new Point(135, 15);
            Controls.Add(mainProjectNameLabel);
            var imageList = new ImageList();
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
                MessageBox.Show("It appears that one or more images are missing from the application");
            }
            treeView.ImageList = imageList;
            // Items are added in the order of the menu constants, so each index lookup right after
            // an Add refers to the item just added.
            treeView.ContextMenuStrip = new ContextMenuStrip();
            treeView.ContextMenuStrip.Items.Add("Remove...");
            treeView.ContextMenuStrip.Items[REMOVE_MENU_ITEM].Click += RemoveMenuItemClicked;
            treeView.ContextMenuStrip.Items.Add("Mark Completed");
            treeView.ContextMenuStrip.Items[MARK_COMPLETED_MENU_ITEM].Click += CompletedMenuItemClicked;
            treeView.ContextMenuStrip.Items.Add("Add ToDo Item");
            treeView.ContextMenuStrip.Items[ADD_TODO_MENU_ITEM].Click += AddToDoMenuItemClicked;
            treeView.ContextMenuStrip.Enabled = false;
            Controls.Add(treeView);
        }

        void AddToDoMenuItemClicked(object sender, EventArgs e)
        {
            if (treeView.GetNodeCount(true) == 0)
            {
                return;
            }

            // Once the tree is reloaded no node is selected, and the last clicked one counts no more.
            if (activeParentNodeId == 0 || treeView.SelectedNode == null)
            {
                MessageBox.Show("You must create/select a Project, or ToDo item before adding ToDo items");
            }
            else if (activeParentNodeId != 0)
            {
                // The root project of the selection is passed along with the parent id, so a
                // nested item receives both its direct parent and its project.
                var parentProjectId = GetParentProjectId();
                var form = new AddToDoForm(activeParentNodeId, activePatientId, 0, parentProjectId);
                form.Show();
            }
        }

        static long GetParentProjectId()
        {
            var node = treeView.SelectedNode;
            if (node == null)
            {
                activeParentNodeId = 0;
                return 0;
            }

            while (node.Parent != null)
            {
                node = node.Parent;
            }

            var project = (ToDoProject)node.Tag;
            return project.Id;
        }

        void RemoveMenuItemClicked(object sender, EventArgs e)
        {
            RemoveTreeNode();
        }

        void CompletedMenuItemClicked(object sender, EventArgs e)
        {
            var node = treeView.SelectedNode;
            if (node != null)
            {
                if (node.Tag.GetType() == new ToDoProject().GetType())
                {
                    var project = (ToDoProject)node.Tag;
                    ToDoProject.SetCompleted(ObmeLio.conn, project);
                    projectCompletedTextBox.Text = "YES";
                    projectDateCompletedTextBox.Text = Database.FormatDate(DateTime.Now.Ticks.ToString()??"");
                }
                else
                {

                    var toDo = (ToDo)node.Tag;
                    ToDo.SetCompleted(ObmeLio.conn, toDo);
                    completedTextBox.Text = "YES";
                    dateCompletedTextBox.Text = Database.FormatDate(DateTime.Now.Ticks.ToString()??"");
                }
                node.ImageIndex = TODO_COMPLETE_ICON;
                node.SelectedImageIndex = TODO_COMPLETE_ICON;
                MarkCompletedRecursively(node);
                // Reloading rebuilds every node from the database, which replaces the Tags and
                // icons set just above.
                LoadTree();
            }
        }

        /// <summary>
        /// After a yes to the confirmation, deletes the selected node and its whole subtree from
        /// the database and the tree. With nothing selected, DeleteNodeRecursively returns at once
        /// and only the resets below happen.
        /// </summary>
        void RemoveTreeNode()
        {
            if (Util.AreYouSure())
            {
                var node = treeView.SelectedNode;
                DeleteNodeRecursively(node);
                // A deleted node is no parent for new items.
                activeParentNodeId = 0;
                // Once the tree is empty there is nothing to add under, so both add controls stay
                // disabled until a node is clicked again.
                if (treeView.GetNodeCount(true) == 0)
                {
                    addToDoButton.Enabled = false;
                    treeView.ContextMenuStrip.Items[ADD_TODO_MENU_ITEM].Enabled = false;
                }
                ClearToDoPanelFields();
                ClearProjectPanelFields();
            }
        }

        void RemoveButtonClicked(object sender, EventArgs e)
        {
            RemoveTreeNode();
        }

        /// <summary>
        /// Same check as the context-menu entry. It passes the active parent node, the patient, 0
        /// as the item id and the root project of the selection to AddToDoForm.
        /// </summary>
        void AddToDoButtonClicked(object sender, EventArgs e)
        {
            if (activeParentNodeId == 0 || treeView.SelectedNode == null)
            {
                MessageBox.Show("You must create/select a Project, or a ToDo Item before adding new ToDo items");
            }
            else
            {
                var parentProjectId = GetParentProjectId();
                var form = new AddToDoForm(activeParentNodeId, activePatientId, 0, parentProjectId);
                form.Show();
            }
        }

        /// <summary>
        /// Opens the project form for the active patient with id 0. EditToDoProject passes a real
        /// project id instead when editing.
        /// </summary>
        void AddProjectButtonClicked(object sender, EventArgs e)
        {
            var form = new AddToDoProjectForm(activePatientId, 0);
            form.Show();
        }

        /// <summary>
        /// Shows the clicked node's text in the heading label; for a project this includes the
        /// "(Category)" suffix that LoadTree adds. Any other tag type leaves the label blank.
        /// </summary>
        static void ShowProjectName(TreeNode node)
        {
            var name = "";
            if (node.Tag.GetType() == new ToDoProject().GetType())
            {
                name = node.Text;
            }
            else if (node.Tag.GetType() == new ToDo().GetType())
            {
                name = node.Text;
            }
            mainProjectNameLabel.Text = name;
        }

        static void LoadProjectData(ToDoProject project)
        {
            projectNameTextBox.Text = project.Name;
            projectPriorityTextBox.Text = project.Priority;
            projectDueDateTextBox.Text = Database.FormatDate(project.DateDue);
            projectStartDateTextBox.Text = Database.FormatDate(project.DateStarted);
            projectCategoryTextBox.Text = project.Category;
            projectCompletedTextBox.Text = project.Completed;
            projectNotesTextBox.Text = project.Notes;
            // A DateCompleted of "0" is shown as an empty box rather than passed to FormatDate.
            if (project.DateCompleted !="0")
            {
                projectDateCompletedTextBox.Text = Database.FormatDate(project.DateCompleted);
            }
            else
            {
                projectDateCompletedTextBox.Text = string.Empty;
            }
            projectDateCreatedTextBox.Text = Database.FormatDate(project.DateCreated);
        }

        static void LoadToDoData(ToDo todo)
        {
            dateStartedTextBox.Text = Database.FormatDate(todo.DateStarted ?? "");
            completedTextBox.Text = todo.Completed;
            titleTextBox.Text = todo.Title;
            descriptionTextBox.Text = todo.Description;
            priorityTextBox.Text = todo.Priority;
            targetDateTextBox.Text = Database.FormatDate(todo.TargetDate ?? "");
            // The completion date is shown only when Completed is exactly "YES", whatever
            // DateCompleted holds.
            if (todo.Completed == "YES")
            {
                dateCompletedTextBox.Text = Database.FormatDate(todo.DateCompleted);
            }
            else
            {
                dateCompletedTextBox.Text = "";
            }
            notesTextBox.Text = todo.Notes;
        }

        static void ClearToDoPanelFields()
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
            projectCategoryTextBox.Text = string.Empty;
            projectCompletedTextBox.Text = string.Empty;
            projectNotesTextBox.Text = string.Empty;
            projectDateCompletedTextBox.Text = string.Empty;
            projectDateCreatedTextBox.Text = string.Empty;

        }

        void MakeToDoProjectFieldPanel()
        {
            var startY = 40;
            var labelX = 20;
            var fieldX = 150;

            projectPanel = new Panel();
            projectPanel.Size = new Size(500, 500);
            projectPanel.Location = new Point(320, 10);
            //  Project Name
            var projectNameLabel = new Label();
            projectNameLabel.Text = "Project Name";
            projectNameLabel.Location = new Point(labelX, startY);
            projectPanel.Controls.Add(projectNameLabel);
            projectNameTextBox = new TextBox();
            projectNameTextBox.Location = new Point(fieldX, startY);
            projectNameTextBox.ReadOnly = true;
            projectNameTextBox.Size = new Size(200, projectNameTextBox.Height);
            projectPanel.Controls.Add(projectNameTextBox);
            startY += 40;
            //  Date Created
            var projectDateCreatedLabel = new Label();
            projectDateCreatedLabel.Text = "Date Created";
            projectDateCreatedLabel.Location = new Point(labelX, startY);
            projectPanel.Controls.Add(projectDateCreatedLabel);
            projectDateCreatedTextBox = new TextBox();
            projectDateCreatedTextBox.Location = new Point(fieldX, startY);
            projectDateCreatedTextBox.Size = new Size(200, projectDateCreatedTextBox.Height);
            projectDateCreatedTextBox.ReadOnly = true;
            projectPanel.Controls.Add(projectDateCreatedTextBox);
            startY += 40;
            //  Priority
            var projectPriorityLabel = new Label();
            projectPriorityLabel.Text = "Priority";
            projectPriorityLabel.Location = new Point(labelX, startY);
            projectPanel.Controls.Add(projectPriorityLabel);
            projectPriorityTextBox = new TextBox();
            projectPriorityTextBox.Location = new Point(fieldX, startY);
            projectPriorityTextBox.ReadOnly = true;
            projectPanel.Controls.Add(projectPriorityTextBox);
            startY += 40;
            //  Due Date
            var projectDueDateLabel = new Label();
            projectDueDateLabel.Text = "Due Date";
            projectDueDateLabel.Location = new Point(labelX, startY);
            projectPanel.Controls.Add(projectDueDateLabel);
            projectDueDateTextBox = new TextBox();
            projectDueDateTextBox.Location = new Point(fieldX, startY);
            projectDueDateTextBox.Size = new Size(200, projectDueDateTextBox.Height);
            projectDueDateTextBox.ReadOnly = true;
            projectPanel.Controls.Add(projectDueDateTextBox);
            startY += 40;
            //  Date Started
            var projectStartDateLabel = new Label();
            projectStartDateLabel.Text = "Date Started";
            projectStartDateLabel.Location = new Point(labelX, startY);
            projectPanel.Controls.Add(projectStartDateLabel);
            projectStartDateTextBox = new TextBox();
            projectStartDateTextBox.Location = new Point(fieldX, startY);
            projectStartDateTextBox.Size = new Size(200, projectStartDateTextBox.Height);
            projectStartDateTextBox.ReadOnly = true;
            projectPanel.Controls.Add(projectStartDateTextBox);
            startY += 40;
            //  Category
            var projectCategoryLabel = new Label();
            projectCategoryLabel.Text = "Category";
            projectCategoryLabel.Location = new Point(labelX, startY);
            projectPanel.Controls.Add(projectCategoryLabel);
            projectCategoryTextBox = new TextBox();
            projectCategoryTextBox.Location = new Point(fieldX, startY);
            projectCategoryTextBox.Size = new Size(200, projectCategoryTextBox.Height);
            projectCategoryTextBox.ReadOnly = true;
            projectPanel.Controls.Add(projectCategoryTextBox);
            startY += 40;
            //  Completed?
            var projectCompletedLabel = new Label();
            projectCompletedLabel.Text = "Completed?";
            projectCompletedLabel.Location = new Point(labelX, startY);
            projectPanel.Controls.Add(projectCompletedLabel);
            projectCompletedTextBox = new TextBox();
            projectCompletedTextBox.Location = new Point(fieldX, startY);
            projectCompletedTextBox.Size = new Size(200, projectCompletedTextBox.Height);
            projectCompletedTextBox.ReadOnly = true;
            projectPanel.Controls.Add(projectCompletedTextBox);
            startY += 40;
            //  Completed On
            var projectDateCompletedLabel = new Label();
            projectDateCompletedLabel.Text = "Completed On";
            projectDateCompletedLabel.Location = new Point(labelX, startY);
            projectPanel.Controls.Add(projectDateCompletedLabel);
            projectDateCompletedTextBox = new TextBox();
            projectDateCompletedTextBox.Location = new Point(fieldX, startY);
            projectDateCompletedTextBox.Size = new Size(200, projectDateCompletedTextBox.Height);
            projectDateCompletedTextBox.ReadOnly = true;
            projectPanel.Controls.Add(projectDateCompletedTextBox);
            startY += 40;
            //  Notes
            var projectNotesLabel = new Label();
            projectNotesLabel.Text = "Notes";
            projectNotesLabel.Location = new Point(labelX, startY);
            projectPanel.Controls.Add(projectNotesLabel);
            projectNotesTextBox = new TextBox();
            projectNotesTextBox.ReadOnly = true;
            projectNotesTextBox.Multiline = true;
            projectNotesTextBox.WordWrap = true;
            projectNotesTextBox.ScrollBars = ScrollBars.Vertical;
            projectNotesTextBox.Location = new Point(fieldX, startY);
            projectNotesTextBox.Size = new Size(200, 100);
            projectPanel.Controls.Add(projectNotesTextBox);
            Controls.Add(projectPanel);
            projectPanel.Visible = true;
            projectPanel.Hide();
        }

        void MakeToDoFieldPanel()
        {
            var startY = 40;
            var labelX = 20;
            var fieldX = 150;
            startY = 40;
            todoPanel = new Panel();
            todoPanel.Location = new Point(320, 10);
            todoPanel.Size = new Size(500, 500);
            //  Title
            var titleLabel = new Label();
            titleLabel.Text = "Title";
            titleLabel.Location = new Point(labelX, startY);
            todoPanel.Controls.Add(titleLabel);
            titleTextBox = new TextBox();
            titleTextBox.Location = new Point(fieldX, startY);
            titleTextBox.ReadOnly = true;
            titleTextBox.Size = new Size(200, titleTextBox.Height);
            todoPanel.Controls.Add(titleTextBox);
            startY += 40;
            //  Description
            var descriptionLabel = new Label();
            descriptionLabel.Text = "Description";
            descriptionLabel.Location = new Point(labelX, startY);
            todoPanel.Controls.Add(descriptionLabel);
            descriptionTextBox = new TextBox();
            descriptionTextBox.Location = new Point(fieldX, startY);
            descriptionTextBox.Size = new Size(200, 100);
            descriptionTextBox.ScrollBars = ScrollBars.Vertical;
            descriptionTextBox.Multiline = true;
            descriptionTextBox.WordWrap = true;
            descriptionTextBox.ReadOnly = true;
            todoPanel.Controls.Add(descriptionTextBox);
            // The description box is 100 pixels tall, so the next row moves down 110 pixels
            // instead of the usual 40.
            startY += 110;
            //  Priority
            var priorityLabel = new Label();
            priorityLabel.Text = "Priority";
            priorityLabel.Location = new Point(labelX, startY);
            todoPanel.Controls.Add(priorityLabel);
            priorityTextBox = new TextBox();
            priorityTextBox.ReadOnly = true;
            priorityTextBox.Location = new Point(fieldX, startY);
            todoPanel.Controls.Add(priorityTextBox);
            startY += 40;
            //  Start Date
            var dateStartedLabel = new Label();
            dateStartedLabel.Text = "Date Started";
            dateStartedLabel.Location = new Point(labelX, startY);
            todoPanel.Controls.Add(dateStartedLabel);
            dateStartedTextBox = new TextBox();
            dateStartedTextBox.Location = new Point(fieldX, startY);
            dateStartedTextBox.Size = new Size(200, dateStartedTextBox.Height);
            dateStartedTextBox.ReadOnly = true;
            todoPanel.Controls.Add(dateStartedTextBox);
            startY += 40;
            //  Completed?
            var completedLabel = new Label();
            completedLabel.Text = "Completed?";
            completedLabel.Location = new Point(labelX, startY);
            todoPanel.Controls.Add(completedLabel);
            completedTextBox = new TextBox();
            completedTextBox.Location = new Point(fieldX, startY);
            completedTextBox.ReadOnly = true;
            todoPanel.Controls.Add(completedTextBox);
            startY += 40;
            //  Date Completed
            var dateCompletedLabel = new Label();
            dateCompletedLabel.Text = "Completed On";
            dateCompletedLabel.Location = new Point(labelX, startY);
            todoPanel.Controls.Add(dateCompletedLabel);
            dateCompletedTextBox = new TextBox();
            dateCompletedTextBox.ReadOnly = true;
            dateCompletedTextBox.Location = new Point(fieldX, startY);
            dateCompletedTextBox.Size = new Size(200, dateCompletedTextBox.Height);
            todoPanel.Controls.Add(dateCompletedTextBox);
            startY += 40;
            //  Target Date
            var targetDateLabel = new Label();
            targetDateLabel.Text = "Target Date";
            targetDateLabel.Location = new Point(labelX, startY);
            todoPanel.Controls.Add(targetDateLabel);
            targetDateTextBox = new TextBox();
            targetDateTextBox.Location = new Point(fieldX, startY);
            targetDateTextBox.ReadOnly = true;
            targetDateTextBox.Size = new Size(200, targetDateTextBox.Height);
            todoPanel.Controls.Add(targetDateTextBox);
            startY += 40;
            //  Notes
            var notesLabel = new Label();
            notesLabel.Text = "Notes";
            notesLabel.Location = new Point(labelX, startY);
            todoPanel.Controls.Add(notesLabel);
            notesTextBox = new TextBox();
            notesTextBox.ReadOnly = true;
            notesTextBox.Multiline = true;
            notesTextBox.WordWrap = true;
            notesTextBox.ScrollBars = ScrollBars.Vertical;
            notesTextBox.Location = new Point(fieldX, startY);
            notesTextBox.Size = new Size(200, 100);
            todoPanel.Controls.Add(notesTextBox);
            Controls.Add(todoPanel);
        }
    }
}
