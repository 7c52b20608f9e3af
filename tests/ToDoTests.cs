/*
 * Runs the to-do tab of the main form through its private handlers by reflection, then checks the
 * SQLite rows and the rebuilt tree. Each test makes a new patient, and Start selects it and opens
 * the tab. The steps run inside app.Run, and message boxes raised on the way are collected and
 * checked afterwards through app.TakeDialogs. The connection, the tab and its tree are static, so
 * every test works on one shared tree that a reload rebuilds. Nodes are found by their display
 * text, so titles must be unique within a test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace ObmeLio.Tests
{
    /// <summary>
    /// Tests in one xUnit collection never run in parallel, which the shared static tree and
    /// connection need.
    /// </summary>
    [Collection("App")]
    public class ToDoTests
    {
        private readonly AppFixture app;

        public ToDoTests(AppFixture app)
        {
            this.app = app;
        }

        /// <summary>
        /// The connection and tree come from static fields, so every test sees the same database
        /// and the same TreeView.
        /// </summary>
        private static System.Data.SQLite.SQLiteConnection Conn => global::ObmeLio.ObmeLio.conn;
        private static object Tab => AppFixture.Field(typeof(global::ObmeLio.ObmeLio), "todoTabPage");
        private static TreeView Tree => (TreeView)AppFixture.Field(typeof(ToDoTabPage), "treeView");

        /// <summary>
        /// Walks the tree depth first, yielding each parent before its children, so a project with
        /// item Paint holding Roller yields the project, Paint, Roller.
        /// </summary>
        private static IEnumerable<TreeNode> All(TreeNodeCollection nodes)
        {
            foreach (TreeNode n in nodes)
            {
                yield return n;
                foreach (TreeNode d in All(n.Nodes))
                {
                    yield return d;
                }
            }
        }

        /// <summary>
        /// Single throws when no node or more than one node has the text. A reload replaces the
        /// node objects, so callers look nodes up again after each change instead of keeping them.
        /// </summary>
        private static TreeNode Node(string text) => All(Tree.Nodes).Single(n => n.Text == text);
        private static long Id(string text) => Node(text).Tag is ToDo t ? t.Id : ((ToDoProject)Node(text).Tag).Id;
        /// <summary>
        /// Takes the latest open form of the type, which is the one the last handler opened.
        /// </summary>
        private static T Opened<T>() where T : Form => Application.OpenForms.OfType<T>().Last();
        /// <summary>
        /// First throws when the form has no button with that caption, so a renamed button fails
        /// the test here.
        /// </summary>
        private static Button Button(Form f, string text) => AppFixture.AllControls(f).OfType<Button>().First(b => b.Text == text);
        /// <summary>
        /// Calls the named handler on the tab instance, with a null sender and empty event data.
        /// </summary>
        private static void Handler(string name) => AppFixture.Call(Tab, name, null, EventArgs.Empty);

        /// <summary>A click on the node, as the tree reports it.</summary>
        private static void Click(TreeNode node, string handler = "NodeClicked")
        {
            AppFixture.Call(typeof(ToDoTabPage), handler, null, new TreeNodeMouseClickEventArgs(node, MouseButtons.Left, 1, 0, 0));
        }

        /// <summary>Selects the parent node, clicks "Add ToDo item" and saves the form it opens.</summary>
        private static void AddItem(string parentText, string title)
        {
            // The add handler uses the node chosen by the last click, so the parent must be
            // clicked first. Without the click the tab refuses, as the refusal test shows.
            Click(Node(parentText));
            Handler("AddToDoButtonClicked");
            AddToDoForm f = Opened<AddToDoForm>();
            AppFixture.Field<TextBox>(f, "titleTextBox").Text = title;
            AppFixture.Click(Button(f, "Save"));
        }

        private static void Start(AppFixture app, long id)
        {
            // Setup dialogs are taken and discarded at the end, so each test's dialog checks start
            // empty.
            app.SelectPatient(id);
            app.Run(() =>
            {
                // A user made in the program gets the default categories.
                ToDoCategory.PopulateDefaultToDoCategories(Conn, id);
                ((TabControl)AppFixture.Field(typeof(global::ObmeLio.ObmeLio), "tabControl")).SelectedTab = (TabPage)Tab;
            });
            // Clears any dialogs raised during setup.
            app.TakeDialogs();
        }

        [Fact]
        public void ProjectsAndItemsAreAddedEditedCompletedMovedAndDeletedKeepingExpandedNodes()
        {
            long id = app.NewPatient("Tom", "Todo");
            Start(app, id);
            app.Run(() =>
            {
                // A project with a category made through "Manage...".
                Handler("AddProjectButtonClicked");
                // The project form opened by the handler is found among the open forms rather than
                // returned.
                AddToDoProjectForm pf = Opened<AddToDoProjectForm>();
                AppFixture.AssertInsideClientArea(pf);
                AppFixture.Call(pf, "ManageCategoriesButtonClicked", null, EventArgs.Empty);
                ToDoManageCategoriesForm mf = Opened<ToDoManageCategoriesForm>();
                AppFixture.AssertInsideClientArea(mf);
                AppFixture.Field<TextBox>(mf, "categoryNameTextBox").Text = "ERRANDS";
                AppFixture.Click(Button(mf, "Add"));
                AppFixture.Click(Button(mf, "Done"));
                // Clicking the combo box reloads its list, so the category just added can be
                // found.
                AppFixture.Call(pf, "CategoryComboBoxClicked", null, EventArgs.Empty);
                ComboBox category = AppFixture.Field<ComboBox>(pf, "categoryComboBox");
                category.SelectedIndex = category.FindStringExact("ERRANDS");
                AppFixture.Field<TextBox>(pf, "projectNameTextBox").Text = "House";
                AppFixture.Click(Button(pf, "Save"));
                // A project node reads as name, three spaces, then the category in parentheses.
                long projectId = Id("House   (ERRANDS)");

                // A double click opens the project for editing; saving changes the same row.
                Click(Node("House   (ERRANDS)"));
                // The single click comes first, as in the tree, so the double click acts on the
                // chosen node.
                Click(Node("House   (ERRANDS)"), "NodeDoubleClicked");
                AddToDoProjectForm ef = Opened<AddToDoProjectForm>();
                Assert.Equal("House", AppFixture.Field<TextBox>(ef, "projectNameTextBox").Text);
                Assert.Equal("ERRANDS", ((ToDoCategory)AppFixture.Field<ComboBox>(ef, "categoryComboBox").SelectedItem).Name);
                AppFixture.Field<TextBox>(ef, "projectNameTextBox").Text = "Home";
                AppFixture.Click(Button(ef, "Save"));
                // Single proves the edit updated the one row and inserted no second project.
                Assert.Equal(projectId, ToDoProject.GetProjectsByPatientId(Conn, id).Single().Id);
                // Collapsed here, so the next two items are added under a collapsed project before
                // it is expanded again.
                Node("Home   (ERRANDS)").Collapse();

                // Items under the project and under an item; expanded nodes stay expanded.
                AddItem("Home   (ERRANDS)", "Paint");
                AddItem("Home   (ERRANDS)", "Sweep");
                Node("Home   (ERRANDS)").Expand();
                AddItem("Paint", "Brush");
                // The project was expanded before the add and stays so after the reload. Paint was
                // never expanded, so it stays collapsed.
                Assert.True(Node("Home   (ERRANDS)").IsExpanded);
                Assert.False(Node("Paint").IsExpanded);
                Assert.Equal("Brush", Node("Paint").Nodes.Cast<TreeNode>().Single().Text);
                Node("Paint").Expand();

                // Editing an item through a double click.
                Click(Node("Brush"));
                Click(Node("Brush"), "NodeDoubleClicked");
                AddToDoForm tf = Opened<AddToDoForm>();
                AppFixture.AssertInsideClientArea(tf);
                Assert.Equal("Brush", AppFixture.Field<TextBox>(tf, "titleTextBox").Text);
                AppFixture.Field<TextBox>(tf, "titleTextBox").Text = "Roller";
                AppFixture.Click(Button(tf, "Save"));
                ToDo roller = ToDo.GetById(Conn, Id("Roller"));
                Assert.Equal(Id("Paint"), roller.ParentId);
                Assert.Equal(projectId, roller.ProjectId);
                // Paint, Sweep and Roller all carry the project id, including Roller, which sits
                // under Paint.
                Assert.Equal(3, ToDo.GetToDoListByProjectId(Conn, projectId).Count);
                Assert.True(Node("Home   (ERRANDS)").IsExpanded && Node("Paint").IsExpanded);

                // Marking an item completed marks its sub-items too.
                Click(Node("Paint"));
                Handler("CompletedMenuItemClicked");
                Assert.Equal("YES", ToDo.GetById(Conn, Id("Paint")).Completed);
                Assert.Equal("YES", ToDo.GetById(Conn, Id("Roller")).Completed);
                // Roller was never clicked, yet its node now shows image 2 along with its stored
                // YES.
                Assert.Equal(2, Node("Roller").ImageIndex);
                Assert.True(Node("Home   (ERRANDS)").IsExpanded && Node("Paint").IsExpanded);

                // Moving an item: the drop handler's steps, then a reload.
                TreeNode sweep = Node("Sweep"), paint = Node("Paint");
                // Repeats the drop handler's tree moves by hand, then lets ChangeNodeParent write
                // the new parent.
                sweep.Remove();
                paint.Nodes.Add(sweep);
                AppFixture.Call(Tab, "ChangeNodeParent", paint, sweep);
                // The reload rebuilds nodes from the database, so the parent check below proves
                // the move was stored.
                ToDoTabPage.LoadTree();
                Assert.Equal("Paint", Node("Sweep").Parent.Text);
                Assert.Equal(Id("Paint"), ToDo.GetById(Conn, Id("Sweep")).ParentId);

                // Deleting an item takes its sub-items with it.
                Click(Node("Paint"));
                // The answer is queued before the handler because the confirmation box blocks
                // until answered.
                app.Answer("Yes");
                Handler("RemoveButtonClicked");
                // Paint now holds both Roller and Sweep, so removing it empties the project.
                Assert.Empty(ToDo.GetToDoListByProjectId(Conn, projectId));
                ToDoTabPage.LoadTree();
                Assert.Empty(Node("Home   (ERRANDS)").Nodes);
            });
            // The confirmation is the only dialog raised in the whole test.
            Assert.Contains("Are you sure?", Assert.Single(app.TakeDialogs()));
        }

        [Fact]
        public void ItemMovedToAnotherProjectGoesWithItsSubItems()
        {
            long id = app.NewPatient("Moe", "Mover");
            Start(app, id);
            app.Run(() =>
            {
                foreach (string name in new[] { "Old", "New" })
                {
                    // A project id of 0 makes the form create a new project instead of loading
                    // one.
                    AddToDoProjectForm pf = new AddToDoProjectForm(id, 0);
                    AppFixture.Field<TextBox>(pf, "projectNameTextBox").Text = name;
                    AppFixture.Click(Button(pf, "Save"));
                }
                // A project without a category shows NO CATEGORY in its node text.
                AddItem("Old   (NO CATEGORY)", "Pack");
                AddItem("Pack", "Tape");

                // The drop handler's steps
                TreeNode pack = Node("Pack"), target = Node("New   (NO CATEGORY)");
                pack.Remove();
                target.Nodes.Add(pack);
                AppFixture.Call(Tab, "ChangeNodeParent", target, pack);
                long newId = Id("New   (NO CATEGORY)");
                // Tape moved only because its parent Pack did, so a sub-item's project id follows
                // its parent.
                Assert.Equal(new[] { "Pack", "Tape" }, ToDo.GetToDoListByProjectId(Conn, newId).Select(t => t.Title).OrderBy(t => t));
                Assert.Empty(ToDo.GetToDoListByProjectId(Conn, Id("Old   (NO CATEGORY)")));
                Assert.Equal(newId, ((ToDo)Node("Tape").Tag).ProjectId);
            });
            Assert.Empty(app.TakeDialogs());
        }

        [Fact]
        public void RefusalsAndAnsweringNoChangeNothing()
        {
            // Ann gets a project and a chosen node first, so that the choice can be shown not to
            // carry over to Rex.
            long other = app.NewPatient("Ann", "Other");
            long id = app.NewPatient("Rex", "Refused");
            Start(app, other);
            app.Run(() =>
            {
                AddToDoProjectForm pf = new AddToDoProjectForm(other, 0);
                AppFixture.Field<TextBox>(pf, "projectNameTextBox").Text = "Theirs";
                AppFixture.Click(Button(pf, "Save"));
                Click(Node("Theirs   (NO CATEGORY)"));
            });
            Start(app, id);
            app.Run(() =>
            {
                // After a change of user no node is chosen, so nothing is added under the
                // previous user's project.
                Handler("AddToDoButtonClicked");
                Assert.Empty(Application.OpenForms.OfType<AddToDoForm>());

                AddToDoProjectForm pf = new AddToDoProjectForm(id, 0);
                // An empty name raises the second dialog and stores nothing.
                AppFixture.Click(Button(pf, "Save"));
                Assert.Empty(ToDoProject.GetProjectsByPatientId(Conn, id));
                AppFixture.Field<TextBox>(pf, "projectNameTextBox").Text = "Mine";
                AppFixture.Click(Button(pf, "Save"));
                long projectId = Id("Mine   (NO CATEGORY)");

                // An empty title raises the third dialog and adds no item.
                AddToDoForm tf = new AddToDoForm(projectId, id, 0, projectId);
                AppFixture.Click(Button(tf, "Save"));
                Assert.Empty(ToDo.GetToDoListByProjectId(Conn, projectId));
                AddItem("Mine   (NO CATEGORY)", "Keep");

                Click(Node("Keep"));
                // Answering No raises the fourth dialog and keeps the item and its node.
                app.Answer("No");
                Handler("RemoveMenuItemClicked");
                Assert.Single(ToDo.GetToDoListByProjectId(Conn, projectId));
                Assert.Equal("Keep", Node("Keep").Text);
            });
            List<string> dialogs = app.TakeDialogs();
            // Dialogs arrive in the order the refusals happened.
            Assert.Equal(4, dialogs.Count);
            Assert.Contains("must create/select a Project", dialogs[0]);
            Assert.Contains("A Project Name is required", dialogs[1]);
            Assert.Contains("Title is required", dialogs[2]);
            Assert.Contains("Are you sure?", dialogs[3]);

            app.Run(() =>
            {
                // A save reloads the tree, so no node stays chosen.
                AddItem("Mine   (NO CATEGORY)", "Sort");
                Handler("AddToDoButtonClicked");
                Assert.Empty(Application.OpenForms.OfType<AddToDoForm>());

                // A deleted item is no parent, whichever node the tree selects next.
                Click(Node("Sort"));
                app.Answer("Yes");
                Handler("RemoveButtonClicked");
                Tree.SelectedNode = Node("Keep");
                Handler("AddToDoButtonClicked");
                Assert.Empty(Application.OpenForms.OfType<AddToDoForm>());

                // A file dragged onto the tree is refused as it enters.
                DragEventArgs drag = new DragEventArgs(new DataObject(DataFormats.FileDrop, new[] { "notes.txt" }), 0, 0, 0, DragDropEffects.All, DragDropEffects.None);
                AppFixture.Call(Tab, "treeView1_DragEnter", null, drag);
                // The enter handler leaves the effect at None for file data.
                Assert.Equal(DragDropEffects.None, drag.Effect);
            });
            dialogs = app.TakeDialogs();
            // The reload refusal, the confirmation and the refusal after the delete, in that
            // order.
            Assert.Equal(3, dialogs.Count);
            Assert.Contains("must create/select a Project", dialogs[0]);
            Assert.Contains("Are you sure?", dialogs[1]);
            Assert.Contains("must create/select a Project", dialogs[2]);
        }

        [Fact]
        public void EditsKeepTheCreationAndCompletionDatesAndTheCategory()
        {
            long id = app.NewPatient("Dee", "Dates");
            Start(app, id);
            app.Run(() =>
            {
                // The two names share a prefix, so only an exact match below selects the lowercase
                // one.
                foreach (string name in new[] { "Home repairs", "home" })
                {
                    ToDoCategory.Insert(Conn, new ToDoCategory { PatientId = id, Name = name });
                }
                // The item has no project set, so its project id keeps the type's default.
                ToDo orphan = new ToDo { PatientId = id, Completed = "NO", Title = "Lost" };
                long orphanId = ToDo.Insert(Conn, orphan);

                // Saved as complete, a new project completes no other project's items.
                AddToDoProjectForm pf = new AddToDoProjectForm(id, 0);
                AppFixture.Field<TextBox>(pf, "projectNameTextBox").Text = "Yard";
                ComboBox category = AppFixture.Field<ComboBox>(pf, "categoryComboBox");
                category.SelectedIndex = category.FindStringExact("home");
                AppFixture.Field<ComboBox>(pf, "completedComboBox").SelectedItem = "YES";
                AppFixture.Click(Button(pf, "Save"));
                // Saving a new project as complete leaves an item outside it at NO.
                Assert.Equal("NO", ToDo.GetById(Conn, orphanId).Completed);

                AddItem("Yard   (home)", "Mow");
                Click(Node("Mow"));
                Handler("CompletedMenuItemClicked");
                ToDo mow = ToDo.GetById(Conn, Id("Mow"));
                Click(Node("Mow"));
                Click(Node("Mow"), "NodeDoubleClicked");
                AppFixture.Click(Button(Opened<AddToDoForm>(), "Save"));
                ToDo saved = ToDo.GetById(Conn, Id("Mow"));
                // The dates and YES are read before the edit and compared with the row after it,
                // so the save rewrote none of them.
                Assert.Equal(new[] { mow.DateCreated, mow.DateCompleted, "YES" }, new[] { saved.DateCreated, saved.DateCompleted, saved.Completed });

                // A project completed from the menu keeps its date and category through an edit,
                // and one stored with an unknown completion value saves.
                long projectId = Id("Yard   (home)");
                Click(Node("Yard   (home)"));
                Handler("CompletedMenuItemClicked");
                // The completion date set by the menu is kept to compare after an edit through the
                // form.
                string done = ToDoProject.GetById(Conn, projectId).DateCompleted;
                AppFixture.Click(Button(new AddToDoProjectForm(id, projectId), "Save"));
                Assert.Equal(new[] { done, "home" }, new[] { ToDoProject.GetById(Conn, projectId).DateCompleted, ToDoProject.GetById(Conn, projectId).Category });
                ToDoProject yard = ToDoProject.GetById(Conn, projectId);
                // DONE is neither YES nor NO, and the form is opened on such a row to show it
                // still saves.
                yard.Completed = "DONE";
                ToDoProject.Update(Conn, yard);
                AppFixture.Click(Button(new AddToDoProjectForm(id, projectId), "Save"));
            });
            // No save in this test raises a dialog, including the one with the unknown value.
            Assert.Empty(app.TakeDialogs());
        }
    }
}
