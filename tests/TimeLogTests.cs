/*
 * Exercises the time log: customers and projects made through AddTaskProjectForm, tasks nested in
 * a tree under projects, a timer, completion marks, task categories, HTML invoices and the
 * refusals each form gives for bad input. The tab keeps its tree and the last clicked node in
 * static fields of TimeLogTabPage. Tests therefore call its NodeClicked handler with a synthetic
 * mouse event, then read activeParentNodeId and activeProjectId before opening task forms. Stored
 * state is checked through the model classes' static queries on the application's connection, and
 * every dialog is collected and matched afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace ObmeLio.Tests
{
    /// <summary>
    /// Joins the shared "App" collection so it never runs alongside the other UI tests on the same
    /// application.
    /// </summary>
    [Collection("App")]
    public class TimeLogTests
    {
        private readonly AppFixture app;

        public TimeLogTests(AppFixture app)
        {
            this.app = app;
        }

        private static System.Data.SQLite.SQLiteConnection Conn => global::ObmeLio.ObmeLio.conn;
        private static object Tab => AppFixture.Field(typeof(global::ObmeLio.ObmeLio), "timeLogTabPage");
        private static TreeView Tree => (TreeView)AppFixture.Field(typeof(TimeLogTabPage), "treeView");
        /// <summary>
        /// The customer combo is a static field of AddTaskProjectForm, so all instances share it; a
        /// customer saved through AddCustomerForm shows up in it without any reference to the
        /// project form.
        /// </summary>
        private static ComboBox CustomerBox => (ComboBox)AppFixture.Field(typeof(AddTaskProjectForm), "customerComboBox");

        /// <summary>
        /// Walks the tree depth first, each node before its children, so the sequence is in display
        /// order; a project with one task yields the project, then the task.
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
        /// Titles must be unique across the whole tree, since Single throws on a duplicate or a
        /// missing node.
        /// </summary>
        private static TreeNode Node(string text) => All(Tree.Nodes).Single(n => n.Text == text);
        /// <summary>
        /// Last picks the most recently opened form of that type when several are open.
        /// </summary>
        private static T Opened<T>() where T : Form => Application.OpenForms.OfType<T>().Last();
        private static void Text(Form f, string field, string text) => AppFixture.Field<TextBox>(f, field).Text = text;
        private static void Save(Form f, string button = "Save") => AppFixture.Click(AppFixture.AllControls(f).OfType<Button>().First(b => b.Text == button));
        private static void Handler(object target, string name) => AppFixture.Call(target, name, null, EventArgs.Empty);

        /// <summary>
        /// Calls the tab's static click handler as a single left click on the node. Passing
        /// "NodeDoubleClicked" instead opens that node's edit form.
        /// </summary>
        private static void Click(TreeNode node, string handler = "NodeClicked")
        {
            AppFixture.Call(typeof(TimeLogTabPage), handler, null, new TreeNodeMouseClickEventArgs(node, MouseButtons.Left, 1, 0, 0));
        }

        /// <summary>
        /// Re-reads the task from the database by the id in its node's Tag, so the values reflect
        /// the last save rather than the node.
        /// </summary>
        private static TimeLogTask Task(string title) => TimeLogTask.GetById(Conn, ((TimeLogTask)Node(title).Tag).Id);

        /// <summary>
        /// Gives each test a new selected patient with the time log tab in front. The dialogs this
        /// raises are discarded so later counts cover only the test's own steps.
        /// </summary>
        private long Start(string first, string last)
        {
            long id = app.NewPatient(first, last);
            app.SelectPatient(id);
            app.Run(() => ((TabControl)AppFixture.Field(typeof(global::ObmeLio.ObmeLio), "tabControl")).SelectedTab = (TabPage)Tab);
            app.TakeDialogs();
            return id;
        }

        /// <summary>The project form as "Add Task Project" opens it, with a new customer added through it.</summary>
        private static AddTaskProjectForm ProjectFormWithCustomer(long id, string customer)
        {
            // The project form exists before the customer is saved; callers then check that the
            // new customer ends up selected in the shared combo.
            AddTaskProjectForm pf = new AddTaskProjectForm(id, 0);
            AddCustomerForm cf = new AddCustomerForm(id, 0);
            Text(cf, "nameTextBox", customer);
            Text(cf, "cityTextBox", "Springfield");
            Text(cf, "emailTextBox", "bill@example.com");
            Save(cf);
            return pf;
        }

        /// <summary>Selects the node and saves a new task under it, as "Add Task item" does.</summary>
        private static void AddTask(long id, string parent, string title, string hours, string minutes, string lineItem = "")
        {
            // The click must come first: it sets activeParentNodeId and activeProjectId, which
            // become the new task's parent and project. Project nodes and task nodes both work as
            // parents.
            Click(Node(parent));
            long parentId = (long)AppFixture.Field(typeof(TimeLogTabPage), "activeParentNodeId");
            long projectId = (long)AppFixture.Field(typeof(TimeLogTabPage), "activeProjectId");
            AddTaskForm f = new AddTaskForm(parentId, id, 0, projectId);
            Text(f, "titleTextBox", title);
            Text(f, "hoursTextBox", hours);
            Text(f, "minutesTextBox", minutes);
            Text(f, "lineItemTextBox", lineItem);
            Save(f);
        }

        /// <summary>
        /// Finds the project by name among the form patient's projects, so names must be unique per
        /// patient; saving an edit returns the same id as before.
        /// </summary>
        private static long SaveProject(AddTaskProjectForm pf, string name)
        {
            Text(pf, "projectNameTextBox", name);
            Save(pf);
            return TimeLogProject.GetProjectsByPatientId(Conn, (long)AppFixture.Field(pf, "activePatientId")).Single(p => p.Name == name).Id;
        }

        [Fact]
        public void CustomersAreAddedEditedAndDeletedAndProjectsAddedAndEditedForThem()
        {
            long id = Start("Cal", "Customer");
            app.Run(() =>
            {
                AddTaskProjectForm pf = ProjectFormWithCustomer(id, "Acme");
                TimeLogCustomer acme = TimeLogCustomer.GetAllByPatientId(id).Single();
                Assert.Equal("Springfield", acme.City);
                Assert.Equal(acme.Id, ((TimeLogCustomer)CustomerBox.SelectedItem).Id);

                // Editing loads the stored values and updates the same row for the same user.
                AddCustomerForm ef = new AddCustomerForm(id, acme.Id);
                Assert.Equal("bill@example.com", AppFixture.Field<TextBox>(ef, "emailTextBox").Text);
                Text(ef, "nameTextBox", "Acme Ltd");
                Text(ef, "zipTextBox", "12345");
                Save(ef);
                TimeLogCustomer edited = TimeLogCustomer.GetAllByPatientId(id).Single();
                // Compares id, owner, name, city and zip together: id and patient stay, the
                // changed fields update, and the untouched city survives.
                Assert.Equal(new object[] { acme.Id, id, "Acme Ltd", "Springfield", "12345" },
                    new object[] { edited.Id, edited.PatientId, edited.Name, edited.City, edited.Zip });
                // The shared combo shows the new name straight after the edit.
                Assert.Equal("Acme Ltd", CustomerBox.Text);

                // A second customer is deleted after Yes.
                AddCustomerForm cf = new AddCustomerForm(id, 0);
                Text(cf, "nameTextBox", "Zenith");
                Save(cf);
                Assert.Equal("Zenith", CustomerBox.Text);
                app.Answer("Yes");
                // The delete acts on the customer selected in the combo, which is the one just
                // added.
                Handler(pf, "DeleteCustomerButtonClicked");
                Assert.Equal("Acme Ltd", TimeLogCustomer.GetAllByPatientId(id).Single().Name);
                Assert.Single(CustomerBox.Items.Cast<object>());

                // A project for the customer, then edited through a double click.
                CustomerBox.SelectedIndex = 0;
                long projectId = SaveProject(pf, "Website");
                Assert.Equal(acme.Id, TimeLogProject.GetById(Conn, projectId).CustomerId);
                // A project node reads as its name, three spaces, then the customer name in
                // parentheses. A single click is sent first so the double click acts on a chosen
                // node.
                Click(Node("Website   (Acme Ltd)"));
                Click(Node("Website   (Acme Ltd)"), "NodeDoubleClicked");
                AddTaskProjectForm edit = Opened<AddTaskProjectForm>();
                AppFixture.AssertInsideClientArea(edit);
                Assert.Equal("Website", AppFixture.Field<TextBox>(edit, "projectNameTextBox").Text);
                Assert.Equal(acme.Id, ((TimeLogCustomer)CustomerBox.SelectedItem).Id);
                Text(edit, "notesTextBox", "phase two");
                // Renaming keeps the id, and the tree still shows only this project under its new
                // label.
                Assert.Equal(projectId, SaveProject(edit, "Web shop"));
                Assert.Equal("phase two", TimeLogProject.GetById(Conn, projectId).Notes);
                Assert.Equal("Web shop   (Acme Ltd)", Tree.Nodes.Cast<TreeNode>().Single().Text);
            });
            // The only dialog is the customer delete question.
            Assert.Contains("Are you sure?", Assert.Single(app.TakeDialogs()));
        }

        [Fact]
        public void TasksWithTimeAreAddedEditedCompletedAndTimedKeepingExpandedNodes()
        {
            long id = Start("Tia", "Tasker");
            app.Run(() =>
            {
                SaveProject(ProjectFormWithCustomer(id, "Bolt"), "App");
                AddTask(id, "App   (Bolt)", "Design", "1", "30");
                // Expanded by hand so the test can check that saves, which rebuild the tree, keep
                // the node open.
                Node("App   (Bolt)").Expand();
                // A task under the first task, giving two levels below the project.
                AddTask(id, "Design", "Mockups", "0", "45");
                Assert.True(Node("App   (Bolt)").IsExpanded);
                Assert.Equal("Design", Node("Mockups").Parent.Text);
                Assert.Equal(new long[] { 1, 30, 0, 45 }, new[] { Task("Design").Hours, Task("Design").Minutes, Task("Mockups").Hours, Task("Mockups").Minutes });
                Node("Design").Expand();

                // Editing through a double click changes the same task.
                Click(Node("Mockups"));
                Click(Node("Mockups"), "NodeDoubleClicked");
                AddTaskForm ef = Opened<AddTaskForm>();
                AppFixture.AssertInsideClientArea(ef);
                Assert.Equal("45", AppFixture.Field<TextBox>(ef, "minutesTextBox").Text);
                Text(ef, "titleTextBox", "Wireframes");
                // Hours go from 0 to 2 while minutes keep 45, giving 2:45 before the timer runs.
                Text(ef, "hoursTextBox", "2");
                Save(ef);
                Assert.Equal(2, Task("Wireframes").Hours);
                // Still two tasks in the project: the edit changed the row in place.
                Assert.Equal(2, TimeLogTask.GetTaskListByProjectId(Conn, Task("Design").ProjectId).Count);
                Assert.True(Node("App   (Bolt)").IsExpanded && Node("Design").IsExpanded);

                // The timer runs on from the stored time and saves what it ran to.
                Click(Node("Wireframes"));
                Click(Node("Wireframes"), "NodeDoubleClicked");
                AddTaskForm tf = Opened<AddTaskForm>();
                Handler(tf, "TimerButtonClicked");
                // The timer form is held in a field of the task form; "Start" and "Stop" are its
                // button captions.
                TimerForm timer = AppFixture.Field<TimerForm>(tf, "timerForm");
                Save(timer, "Start");
                // 900 ticks add 15 minutes to the stored 2:45, so the asserts below expect exactly
                // 3:00 after Stop.
                for (int i = 0; i < 15 * 60; i++)
                {
                    AppFixture.Call(timer, "TimerTick", null, EventArgs.Empty);
                }
                Save(timer, "Stop");
                Assert.Equal(new long[] { 3, 0 }, new[] { Task("Wireframes").Hours, Task("Wireframes").Minutes });
                // Stopping also writes the new time back into the open task form's boxes.
                Assert.Equal("3", AppFixture.Field<TextBox>(tf, "hoursTextBox").Text);
                Assert.Equal("0", AppFixture.Field<TextBox>(tf, "minutesTextBox").Text);
                // The timer's result is already stored, so Cancel closes the task form without
                // another save.
                Save(tf, "Cancel");

                // Marking a task completed marks the tasks under it too.
                Click(Node("Design"));
                // Completion acts on the clicked node and reaches every task below it, while the
                // tree keeps its expanded nodes.
                Handler(Tab, "CompletedMenuItemClicked");
                Assert.Equal("YES", Task("Design").Completed);
                Assert.Equal("YES", Task("Wireframes").Completed);
                Assert.True(Node("App   (Bolt)").IsExpanded && Node("Design").IsExpanded);
            });
            Assert.Empty(app.TakeDialogs());
        }

        [Fact]
        public void DeleteButtonAndMenuRemoveTheSelectedTaskAfterYesOnly()
        {
            long id = Start("Del", "Button");
            app.Run(() =>
            {
                long projectId = SaveProject(new AddTaskProjectForm(id, 0), "Chores");
                // Dishes gets Dry as a child, and Laundry sits beside Dishes under the project.
                AddTask(id, "Chores", "Dishes", "0", "20");
                AddTask(id, "Dishes", "Dry", "0", "5");
                AddTask(id, "Chores", "Laundry", "1", "0");

                Click(Node("Dishes"));
                app.Answer("No");
                Handler(Tab, "RemoveButtonClicked");
                // No leaves all three tasks.
                Assert.Equal(3, TimeLogTask.GetTaskListByProjectId(Conn, projectId).Count);

                app.Answer("Yes");
                Handler(Tab, "RemoveButtonClicked");
                // Removing Dishes takes its child Dry with it, leaving only Laundry in the
                // database and in the tree.
                Assert.Equal("Laundry", TimeLogTask.GetTaskListByProjectId(Conn, projectId).Single().Title);
                Assert.Equal(new[] { "Chores", "Laundry" }, All(Tree.Nodes).Select(n => n.Text));

                Click(Node("Laundry"));
                app.Answer("Yes");
                Handler(Tab, "RemoveMenuItemClicked");
                Assert.Empty(TimeLogTask.GetTaskListByProjectId(Conn, projectId));
                // The menu delete is checked in the database first, then the tree is rebuilt from
                // it before being checked.
                TimeLogTabPage.LoadTree();
                Assert.Empty(Node("Chores").Nodes);
            });
            // Counts only the confirmation questions: one answered No and two answered Yes.
            Assert.Equal(3, app.TakeDialogs().Count(d => d.Contains("Are you sure?")));
        }

        [Fact]
        public void TaskCategoriesAreManagedFromTheTaskForm()
        {
            long id = Start("Cat", "Egory");
            app.Run(() =>
            {
                long projectId = SaveProject(new AddTaskProjectForm(id, 0), "Garden");
                // The project id doubles as the parent id, so the task sits directly under the
                // project.
                AddTaskForm f = new AddTaskForm(projectId, id, 0, projectId);
                Handler(f, "ManageCategoriesButtonClicked");
                TimeLogTaskManageCategoriesForm mf = Opened<TimeLogTaskManageCategoriesForm>();
                AppFixture.AssertInsideClientArea(mf);
                Text(mf, "categoryNameTextBox", "Digging");
                Save(mf, "Add");
                Text(mf, "categoryNameTextBox", "Planting");
                Save(mf, "Add");
                ListBox list = AppFixture.Field<ListBox>(mf, "categoryListBox");
                // Index 0 is the first category added, which the Yes answer removes, leaving
                // Planting.
                list.SelectedIndex = 0;
                app.Answer("Yes");
                Save(mf, "Remove");
                Assert.Equal("Planting", TimeLogTaskCategory.GetCategoriesByPatientId(Conn, id).Single().Name);
                Save(mf, "Done");

                // The click handler refills the combo from the database, with NO CATEGORY first.
                Handler(f, "CategoryComboBoxClicked");
                ComboBox box = AppFixture.Field<ComboBox>(f, "categoryComboBox");
                Assert.Equal(new[] { "NO CATEGORY", "Planting" }, box.Items.Cast<string>());
                box.SelectedItem = "Planting";
                Text(f, "titleTextBox", "Roses");
                Save(f);
                Assert.Equal("Planting", Task("Roses").Category);

                // A category that another listed before it begins with stays through an edit.
                TimeLogTaskCategory.Insert(Conn, new TimeLogTaskCategory { PatientId = id, Name = "plant" });
                AddTaskForm g = new AddTaskForm(projectId, id, 0, projectId);
                AppFixture.Field<ComboBox>(g, "categoryComboBox").SelectedItem = "plant";
                Text(g, "titleTextBox", "Tulips");
                Save(g);
                // Opens the saved task's edit form and saves it without changing a field.
                Save(new AddTaskForm(projectId, id, Task("Tulips").Id, projectId));
                Assert.Equal("plant", Task("Tulips").Category);
            });
            Assert.Single(app.TakeDialogs());
        }

        [Fact]
        public void InvoiceFileHoldsSenderCustomerLinesAndTotalAtHourlyAndFlatRate()
        {
            long id = Start("Ivy", "Invoicer");
            // Generated invoices are written to this folder under the fixture's desktop directory.
            string folder = Path.Combine(app.DataDir, "Desktop", "ObmeLioInvoice");
            app.Run(() =>
            {
                AddTaskProjectForm pf = ProjectFormWithCustomer(id, "Globex");
                long projectId = SaveProject(pf, "Audit");
                // The last argument is each task's invoice line text.
                AddTask(id, "Audit   (Globex)", "Plan", "1", "30", "Planning");
                AddTask(id, "Plan", "Review", "0", "45", "Review of books");

                // The project form opens the invoice form for its project and customer.
                new AddTaskProjectForm(id, projectId);
                TimeLogCustomer customer = (TimeLogCustomer)CustomerBox.SelectedItem;
                GenerateInvoiceForm gf = new GenerateInvoiceForm(id, projectId, customer.Id);
                AppFixture.AssertInsideClientArea(gf);
                // The sender box is a static field and starts with the patient's full name.
                Assert.StartsWith("Ivy Invoicer", AppFixture.Field<TextBox>(typeof(GenerateInvoiceForm), "fromTextBox").Text);
                Text(gf, "invoiceNumberTextBox", "1001");
                Text(gf, "rateTextBox", "40");
                // At 40 an hour, 1:30 prices at 60.00 and 0:45 at 30.00, for 2:15 and $90.00 in
                // all.
                Save(gf, "Generate");
                Text(gf, "invoiceNumberTextBox", "1002");
                // A flat rate puts 0.00 on each line and the whole 500 on the total.
                AppFixture.Field<ComboBox>(gf, "rateComboBox").SelectedItem = "Flat";
                Text(gf, "rateTextBox", "500");
                Save(gf, "Generate");
            });
            // Only opening the written file may fail, on a machine without a handler for .html.
            Assert.All(app.TakeDialogs(), d => Assert.Contains("Invoice.WriteHtml", d));

            string hourly = File.ReadAllText(Path.Combine(folder, "Invoice_1001.html"));
            Assert.Contains("From: Ivy Invoicer<br>", hourly);
            Assert.Contains("Bill To:Globex<br>", hourly);
            Assert.Contains("Springfield", hourly);
            // Each row holds line number, line text, hours:minutes and amount.
            Assert.Contains("<td>1</td><td>Planning</td><td>1:30</td><td>60.00</td>", hourly);
            Assert.Contains("<td>2</td><td>Review of books</td><td>0:45</td><td>30.00</td>", hourly);
            Assert.Contains("<td>2:15</td><td><b>$90.00</b>", hourly);
            Assert.Contains("Hourly Rate: $40.00", hourly);

            string flat = File.ReadAllText(Path.Combine(folder, "Invoice_1002.html"));
            Assert.Contains("<td>1</td><td>Planning</td><td>1:30</td><td>0.00</td>", flat);
            Assert.Contains("<td>2:15</td><td><b>$500.00</b>", flat);
            Assert.Contains("Flat Rate Amount: $500.00", flat);
        }

        [Fact]
        public void CancelledInvoiceFormLeavesTheProjectFormAndMainWindowEnabled()
        {
            long id = Start("Can", "Celled");
            // Enables the main window first so the later check reflects only what the invoice
            // attempt does.
            app.Run(() => app.Main.Enabled = true);
            app.Run(() =>
            {
                AddTaskProjectForm pf = ProjectFormWithCustomer(id, "Initech");
                // Shown with Show, which returns at once, so the form's Enabled state can be read
                // after the handler returns.
                pf.Show();
                app.Answer("Cancel");
                // The Cancel answer goes to the dialog the invoice button raises; afterwards
                // neither window may stay disabled.
                Handler(pf, "GenerateInvoiceButtonClicked");
                Assert.True(pf.Enabled);
                Assert.True(app.Main.Enabled);
                Save(pf, "Cancel");
                Assert.True(pf.IsDisposed);
            });
            // The one dialog begins with the invoice form's name.
            Assert.StartsWith("GenerateInvoiceForm", Assert.Single(app.TakeDialogs()));
        }

        [Fact]
        public void RefusalsWriteNothing()
        {
            // Another patient clicks one of their own nodes, leaving a chosen node in the tab's
            // static state before the patient changes.
            long other = Start("Ann", "Other");
            app.Run(() =>
            {
                SaveProject(new AddTaskProjectForm(other, 0), "Theirs");
                Click(Node("Theirs"));
            });
            long id = Start("Ref", "Used");
            app.Run(() =>
            {
                // Each refused step below raises exactly one message, in the order of the expected
                // list further down.
                AddTaskProjectForm pf = new AddTaskProjectForm(id, 0);
                Save(pf);
                Handler(pf, "GenerateInvoiceButtonClicked");
                // A project without a customer still saves, and adds no message.
                long projectId = SaveProject(pf, "Empty");
                Assert.Empty(TimeLogCustomer.GetAllByPatientId(id));

                // After a change of user no node is chosen, so no task form opens.
                Handler(Tab, "AddTaskButtonClicked");
                AddTaskForm f = new AddTaskForm(projectId, id, 0, projectId);
                Save(f);
                Text(f, "titleTextBox", "Bad time");
                Text(f, "hoursTextBox", "one");
                Save(f);
                Handler(f, "TimerButtonClicked");
                Assert.Empty(TimeLogTask.GetTaskListByProjectId(Conn, projectId));

                // Customer id 0. The first Generate stops at the missing invoice number, and the
                // second at the non-numeric rate.
                GenerateInvoiceForm gf = new GenerateInvoiceForm(id, projectId, 0);
                Text(gf, "rateTextBox", "40");
                Save(gf, "Generate");
                Text(gf, "invoiceNumberTextBox", "2001");
                Text(gf, "rateTextBox", "forty");
                Save(gf, "Generate");
            });
            // Neither refused Generate wrote a file.
            Assert.False(File.Exists(Path.Combine(app.DataDir, "Desktop", "ObmeLioInvoice", "Invoice_2001.html")));
            List<string> dialogs = app.TakeDialogs();
            string[] expected = { "A Project Name is required", "You must select a Customer", "You must select a Project, or Task item",
                "Title is required", "Both Hours and Minutes must be Numeric", "You can only use the timer for existing tasks.",
                "Invoice Number is required", "Rate must be Numerical" };
            // Equal counts plus in-order matching show that no message is missing or extra.
            Assert.Equal(expected.Length, dialogs.Count);
            for (int i = 0; i < expected.Length; i++)
            {
                Assert.Contains(expected[i], dialogs[i]);
            }

            app.Run(() =>
            {
                // A save reloads the tree, so no node stays chosen.
                AddTask(id, "Empty", "Sort", "0", "5");
                Handler(Tab, "AddTaskButtonClicked");

                // A deleted task is no parent, whichever node the tree selects next.
                AddTask(id, "Empty", "File", "0", "5");
                Click(Node("Sort"));
                app.Answer("Yes");
                Handler(Tab, "RemoveButtonClicked");
                // Setting SelectedNode sends no mouse click, so File is not the tab's chosen node
                // and the add is still refused.
                Tree.SelectedNode = Node("File");
                Handler(Tab, "AddTaskButtonClicked");

                // A file dragged onto the tree is refused as it enters.
                DragEventArgs drag = new DragEventArgs(new DataObject(DataFormats.FileDrop, new[] { "notes.txt" }), 0, 0, 0, DragDropEffects.All, DragDropEffects.None);
                // Calls the drag-enter handler directly; a file drop must leave Effect at None.
                AppFixture.Call(Tab, "treeView1_DragEnter", null, drag);
                Assert.Equal(DragDropEffects.None, drag.Effect);
            });
            dialogs = app.TakeDialogs();
            // The refused add after the reload, the delete question, and the refused add after the
            // delete.
            Assert.Equal(3, dialogs.Count);
            Assert.Contains("You must select a Project, or Task item", dialogs[0]);
            Assert.Contains("Are you sure?", dialogs[1]);
            Assert.Contains("You must select a Project, or Task item", dialogs[2]);
        }

        [Fact]
        public void EditsKeepTheCreationAndCompletionDatesOfTasksAndProjects()
        {
            long id = Start("Eda", "Edits");
            app.Run(() =>
            {
                // A task with no project, inserted directly, to catch a project save that
                // completes tasks beyond its own.
                int orphanId = TimeLogTask.Insert(Conn, new TimeLogTask { PatientId = id, Completed = "NO", Title = "Lost" });

                // Saved as complete, a new project completes no other project's tasks.
                AddTaskProjectForm pf = new AddTaskProjectForm(id, 0);
                AppFixture.Field<ComboBox>(pf, "completedComboBox").SelectedItem = "YES";
                long projectId = SaveProject(pf, "Roof");
                Assert.Equal("NO", TimeLogTask.GetById(Conn, orphanId).Completed);

                AddTask(id, "Roof", "Tiles", "1", "0");
                Click(Node("Tiles"));
                // Completing Tiles stamps its completion date; the copy read next is the baseline
                // for the edit.
                Handler(Tab, "CompletedMenuItemClicked");
                TimeLogTask tiles = Task("Tiles");
                Click(Node("Tiles"));
                Click(Node("Tiles"), "NodeDoubleClicked");
                // Saving the edit form unchanged must keep both dates and the YES flag.
                Save(Opened<AddTaskForm>());
                TimeLogTask saved = Task("Tiles");
                Assert.Equal(new[] { tiles.DateCreated, tiles.DateCompleted, "YES" }, new[] { saved.DateCreated, saved.DateCompleted, saved.Completed });

                // A project completed from the menu keeps its date through an edit, and one stored
                // with an unknown completion value saves.
                Click(Node("Roof"));
                Handler(Tab, "CompletedMenuItemClicked");
                string done = TimeLogProject.GetById(Conn, projectId).DateCompleted;
                SaveProject(new AddTaskProjectForm(id, projectId), "Roof");
                // Saving the project's edit form unchanged keeps the completion date set from the
                // menu.
                Assert.Equal(done, TimeLogProject.GetById(Conn, projectId).DateCompleted);
                TimeLogProject roof = TimeLogProject.GetById(Conn, projectId);
                // An unrecognised completion value is written straight to the row; opening and
                // saving the form must still work without a dialog.
                roof.Completed = "DONE";
                TimeLogProject.Update(Conn, roof);
                SaveProject(new AddTaskProjectForm(id, projectId), "Roof");
            });
            Assert.Empty(app.TakeDialogs());
        }
    }
}
