/*
 * Shows a patient's shopping trips in a list box, with the items of the selected trip in a grid
 * below, a running cost total and read-only trip details. SetActivePatientId stores the patient id
 * and reloads the list. Selecting a list entry reloads the grid and the detail boxes. The buttons
 * open add or edit forms, or delete records through the ShoppingStore and ShoppingItem helpers on
 * ObmeLio.conn. The grid, list box, total box and patient id are static, so the two public static
 * loaders can refresh the page without an instance. They work only after a page has been
 * constructed, because the list box is created in the constructor.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SQLite;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;

namespace ObmeLio
{
    class ShoppingListTabPage : TabPage
    {
        /// <summary>
        /// Number of grid columns, in the order Id, Date, Item, Cost, Qty, Description, Notes. Both
        /// the row arrays built in LoadDataGridView and the column names set in MakeDataGridView
        /// rely on this count.
        /// </summary>
        const int NUM_COLS = 7;

        /// <summary>
        /// Static, so every instance of the page shares this one grid; it is created when the class
        /// is first used and configured in MakeDataGridView.
        /// </summary>
        private static DataGridView dataGridView = new DataGridView();  // shopping items
        private static ListBox shoppingStoreListBox = null;      // each shopping entry, which is a group of shopping items, is shown in this list
        /// <summary>
        /// Id of the patient whose trips are shown. It is 0 until SetActivePatientId is called, and
        /// it is passed to the list and item queries and to every form opened here.
        /// </summary>
        private static long activePatientId = 0;
        /// <summary>
        /// Static like the grid, so the static LoadDataGridView can write the sum of the selected
        /// trip's costs into it; it is positioned in MakeFields.
        /// </summary>
        private static TextBox totalTextBox = new TextBox();
        /// <summary>
        /// Read-only detail box, filled from the selected ShoppingStore by the selection handler
        /// and cleared when nothing is selected.
        /// </summary>
        private TextBox storeTextBox;
        private TextBox titleTextBox;
        private TextBox dateTextBox;

        public ShoppingListTabPage()
        {
            Text = "Shopping-List";
            BuildLayout();
        }

        /// <summary>
        /// The constructor loads nothing, so the list stays empty until this is called. It replaces
        /// the shared patient id and rebuilds the list for that patient.
        /// </summary>
        public void SetActivePatientId(long id)
        {
            activePatientId = id;
            LoadShoppingStoreList();
        }

        private void BuildLayout()
        {
            // The grid sits at a fixed position at y 280, and the other controls are laid out
            // around it: store buttons at y 210, item buttons and total at y 500.
            MakeDataGridView();
            MakeShoppingStoreListBox();
            MakeButtons();
            MakeFields();
        }

        private void MakeShoppingStoreListBox()
        {
            shoppingStoreListBox = new ListBox();
            shoppingStoreListBox.Location = new Point(10, 10);
            shoppingStoreListBox.Size = new Size(230, 200);
            // Items are ShoppingStore objects; the list shows their Store property.
            shoppingStoreListBox.DisplayMember = "Store";
            shoppingStoreListBox.SelectedIndexChanged += new EventHandler(ShoppingStoreListBoxSelectedIndexChanged);
            shoppingStoreListBox.MouseDoubleClick += new MouseEventHandler(ShoppingStoreListBoxDoubleClicked);
            shoppingStoreListBox.Font = new Font("Microsoft Sans Serif", 12);
            Controls.Add(shoppingStoreListBox);
        }

        private void ShoppingStoreListBoxSelectedIndexChanged(object sender, EventArgs evt)
        {
            // The grid is reloaded first for any selection, including none. With no selection,
            // LoadDataGridView returns early and leaves the total alone, which is why the -1
            // branch below clears it.
            LoadDataGridView();
            int index = shoppingStoreListBox.SelectedIndex;

            if (index == -1)
            {
                // No trip selected, so none of its details or total is shown.
                storeTextBox.Text = titleTextBox.Text = dateTextBox.Text = totalTextBox.Text = "";
                return;
            }

            ShoppingStore shoppingStore = (ShoppingStore)shoppingStoreListBox.SelectedItem;

            if (shoppingStore != null)
            {
                storeTextBox.Text = shoppingStore.Store;
                // Date may be null, so an empty string is passed to the formatter instead.
                dateTextBox.Text = Database.FormatDate(shoppingStore.Date ?? "");
                titleTextBox.Text = shoppingStore.Title;
            }
        }

        private void ShoppingStoreListBoxDoubleClicked(object sender, EventArgs e)
        {
            // Double-clicking opens the same edit form as the Edit button for the selected trip;
            // with nothing selected SelectedItem is null and nothing happens.
            ShoppingStore shoppingStore = (ShoppingStore)shoppingStoreListBox.SelectedItem;
            if (shoppingStore != null)
            {
                AddShoppingStoreForm form = new AddShoppingStoreForm(activePatientId, shoppingStore.Id);
                // The form is modal, so it is disposed right after it closes; the list is not
                // reloaded here.
                form.ShowDialog();
                form.Dispose();
            }
        }

        private void AddShoppingStoreButtonClicked(object sender, EventArgs evt)
        {
            // Passes 0 as the trip id, where the edit paths pass the selected trip's id.
            AddShoppingStoreForm form = new AddShoppingStoreForm(activePatientId, 0);
            form.ShowDialog();
            form.Dispose();
        }

        private void RemoveShoppingStoreButtonClicked(object sender, EventArgs evt)
        {
            int index = shoppingStoreListBox.SelectedIndex;

            if (index == -1)
                return;

            // The confirmation comes after the selection check, so nothing is asked when no trip
            // is selected.
            if (Util.AreYouSure())
            {
                ShoppingStore shoppingStore = (ShoppingStore)shoppingStoreListBox.SelectedItem;
                if (shoppingStore != null)
                {
                    // The trip record is deleted, then all its items. Only the list entry is
                    // removed afterwards; the database is not re-read.
                    ShoppingStore.DeleteById(ObmeLio.conn, shoppingStore.Id);
                    ShoppingItem.DeleteByShoppingStoreId(ObmeLio.conn, shoppingStore.Id);
                    shoppingStoreListBox.Items.RemoveAt(index);
                }
            }
        }

        private void EditShoppingStoreButtonClicked(object sender, EventArgs evt)
        {
            int index = shoppingStoreListBox.SelectedIndex;

            if (index == -1)
                return;

            ShoppingStore shoppingStore = (ShoppingStore)shoppingStoreListBox.SelectedItem;

            if (shoppingStore != null)
            {
                AddShoppingStoreForm form = new AddShoppingStoreForm(activePatientId, shoppingStore.Id);
                form.ShowDialog();
                form.Dispose();
            }
        }

        private void MakeButtons()
        {
            // All three store buttons share y 210, just under the list box, which spans y 10 to
            // 210.
            Button addButton = UserInterface.GetIconizedButton((int)UserInterface.ButtonType.Add, "Add New Store");
            addButton.Location = new Point(20, 210);
            addButton.Click += new EventHandler(AddShoppingStoreButtonClicked);
            Controls.Add(addButton);

            Button deleteButton = UserInterface.GetIconizedButton((int)UserInterface.ButtonType.Delete, "Delete");
            deleteButton.Location = new Point(100, 210);
            deleteButton.Click += new EventHandler(RemoveShoppingStoreButtonClicked);
            Controls.Add(deleteButton);

            Button editButton = UserInterface.GetIconizedButton((int)UserInterface.ButtonType.Edit, "Edit");
            editButton.Location = new Point(180, 210);
            editButton.Click += new EventHandler(EditShoppingStoreButtonClicked);
            Controls.Add(editButton);

            //
            // Let's now add the buttons that operate on the datagridview
            //
            Button addShoppingListItemButton = UserInterface.GetIconizedButton((int)UserInterface.ButtonType.Add, "Add Shopping item");
            addShoppingListItemButton.Location = new Point(10, 500);   // small x because dgv hasnt been rendered yet
            addShoppingListItemButton.Click += new EventHandler(AddNewShoppingListItem);
            Controls.Add(addShoppingListItemButton);

            Button editRowButton = UserInterface.GetIconizedButton((int)UserInterface.ButtonType.Edit, "Edit");
            editRowButton.Location = new Point(90, 500);
            editRowButton.Click += new EventHandler(DataGridViewEditButtonClicked);
            Controls.Add(editRowButton);

            Button deleteRowButton = UserInterface.GetIconizedButton((int)UserInterface.ButtonType.Delete, "Delete");
            deleteRowButton.Location = new Point(170, 500);
            deleteRowButton.Click += new EventHandler(DataGridViewDeleteRowButtonClicked);
            Controls.Add(deleteRowButton);

            Button exportButton = UserInterface.GetIconizedButton((int)UserInterface.ButtonType.Export, "Export to Desktop");
            exportButton.Location = new Point(250, 500);
            exportButton.Click += new EventHandler(ExportButtonClicked);
            Controls.Add(exportButton);

            // A plain button rather than an iconized one, widened by 90 pixels from its default
            // width.
            Button totalByDateRangeButton = new Button();
            totalByDateRangeButton.Text = "$ Spent By Date Range";
            totalByDateRangeButton.Width += 90;
            totalByDateRangeButton.Click += new EventHandler(SpentByDateRangeButtonClicked);
            totalByDateRangeButton.Location = new Point(480, 500);
            Controls.Add(totalByDateRangeButton);
        }

        private void ExportButtonClicked(object sender, EventArgs evt)
        {
            if (Util.AreYouSure("Are you sure?  The export will create a folder named \"Shopping_List_###\" on the Desktop. You may have to refresh the Desktop to see the folder"))
            {
                try
                {
                    // The confirmation is asked first. If no trip is selected after the user
                    // agrees, the method returns without any message.
                    int index = shoppingStoreListBox.SelectedIndex;
                    if (index == -1)
                        return;

                    ShoppingStore shoppingStore = (ShoppingStore)shoppingStoreListBox.SelectedItem;
                    if (shoppingStore == null)
                        return;

                    // Items are re-read from the database for this patient and trip, not taken
                    // from the grid.
                    List<ShoppingItem> items = ShoppingItem.GetByPatientIdAndStoreId(ObmeLio.conn, activePatientId, shoppingStore.Id);
                    if (items != null && items.Count > 0)
                    {
                        //
                        // We need to construct an HTML document with (pseudo) checkboxes, and a table of shopping items
                        //
                        string html = "<html><head><meta charset=\"utf-8\"><title>Shopping List</title>";
                        //
                        // Output the CSS styling lines that will make the table readable
                        //
                        html += "<style>";
                        html += "table, th, td {";
                        html += "border: 1px solid black;";
                        html += "border-collapse: collapse;";
                        html += "}";
                        html += "th, td {";
                        html += "padding: 15px;";
                        html += "}";
                        html += "</style>";

                        html += "</head><body>";
                        html += "<table>";
                        // Each item becomes one row: an unchecked checkbox, then item, quantity
                        // and description cells. Cost, date and notes are not exported.
                        foreach (ShoppingItem item in items)
                        {
                            html += "<tr>";
                            html += "<td><input type=\"checkbox\"></td>";
                            html += "<td>" + item.Item + "</td><td>" + item.Quantity + "</td><td>" + item.Description + "</td></tr>";
                            html += "</tr>";
                        }
                        html += "</table>";
                        html += "</body></html>";

                        //
                        // Create the new folder on the desktop
                        //
                        Random random = new Random();
                        // Next(10000) gives 0 to 9999, so the folder is Shopping_List_0 up to
                        // Shopping_List_9999. If that folder already exists, CreateDirectory
                        // succeeds and WriteAllBytes overwrites the file inside it.
                        int random_num = random.Next(10000);
                        string userProfile = Environment.GetEnvironmentVariable("USERPROFILE");
                        string destination = userProfile + "/Desktop/Shopping_List_" + random_num.ToString();
                        Directory.CreateDirectory(destination);
                        //
                        // Write the html to a file in the new folder
                        //
                        byte[] bytes = Encoding.UTF8.GetBytes(html);
                        // The bytes are UTF-8, matching the meta charset written in the head.
                        File.WriteAllBytes(destination + "/shopping_list.html", bytes);
                        //
                        // Make the html file open in the user's default browser
                        //
                        System.Diagnostics.Process.Start(destination + "/shopping_list.html");
                    }
                    else
                    {
                        MessageBox.Show("The Shopping List is empty");
                    }
                }
                catch (Exception e)
                {
                    // Any exception while building, writing or opening the file is reported with
                    // the Class.Method name instead of propagating to the click event.
                    Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
                }
            }
        }

        private void SpentByDateRangeButtonClicked(object sender, EventArgs evt)
        {
            ShoppingListTotalSpentByDateRangeForm form = new ShoppingListTotalSpentByDateRangeForm(activePatientId);
            // Shown non-modally, so the tab page stays usable while the form is open, and each
            // click opens another window.
            form.Show();
        }

        private void MakeFields()
        {
            // Rows are 40 pixels apart: Store at y 50, Title at 90, Date at 130, with labels at x
            // 300 and boxes at x 400.
            int labelY = 50;

            //
            // Store
            //
            Label storeLabel = new Label();
            storeLabel.Text = "Store";
            storeLabel.Location = new Point(300, labelY);
            Controls.Add(storeLabel);
            storeTextBox = new TextBox();
            storeTextBox.Location = new Point(400, labelY);
            storeTextBox.ReadOnly = true;
            storeTextBox.Width += 80;
            Controls.Add(storeTextBox);
            //
            // Title
            //
            labelY += 40;
            Label titleLabel = new Label();
            titleLabel.Text = "Title";
            titleLabel.Location = new Point(300, labelY);
            Controls.Add(titleLabel);
            titleTextBox = new TextBox();
            titleTextBox.ReadOnly = true;
            titleTextBox.Location = new Point(400, labelY);
            titleTextBox.Width += 80;
            Controls.Add(titleTextBox);
            //
            // Date
            //
            labelY += 40;
            Label dateLabel = new Label();
            dateLabel.Text = "Date";
            dateLabel.Location = new Point(300, labelY);
            Controls.Add(dateLabel);
            dateTextBox = new TextBox();
            dateTextBox.ReadOnly = true;
            dateTextBox.Location = new Point(400, labelY);
            dateTextBox.Width += 70;
            Controls.Add(dateTextBox);

            //
            // Calculate Totals
            //
            Label totalLabel = new Label();
            totalLabel.Text = "Total:";
            totalLabel.Width = 50;
            totalLabel.Location = new Point(300, 500);
            totalLabel.Font = new Font("Microsoft Sans Serif", 10, FontStyle.Bold);
            Controls.Add(totalLabel);
            // The total box is created in the static field initializer, so here it is only
            // positioned and styled, on the y 500 row with the item buttons. It is not set
            // read-only.
            totalTextBox.Location = new Point(360, 500);
            totalTextBox.TextAlign = HorizontalAlignment.Right;
            totalTextBox.Font = new Font("Microsoft Sans Serif", 10, FontStyle.Bold);
            Controls.Add(totalTextBox);
        }

        private void DataGridViewEditButtonClicked(object sender, EventArgs evt)
        {
            int index = shoppingStoreListBox.SelectedIndex;

            if (index == -1)
                return;

            ShoppingStore shoppingStore = (ShoppingStore)shoppingStoreListBox.SelectedItem;

            if (shoppingStore != null)
            {
                if (dataGridView.SelectedRows.Count > 0)
                {
                    // The unboxing cast needs the cell to hold a boxed long exactly; any other
                    // numeric type throws InvalidCastException. The Id cell is filled from item.Id in
                    // LoadDataGridView.
                    long id = (long)dataGridView.SelectedRows[0].Cells[0].Value;
                    // Unlike adding an item, editing opens a non-modal form, and this handler does
                    // not reload the grid.
                    AddShoppingItemForm form = new AddShoppingItemForm(activePatientId, shoppingStore.Id, id);
                    form.Show();
                }
            }
        }

        public static void LoadShoppingStoreList()
        {
            try
            {
                // Clearing the selection first empties the grid, details and total; Items.Clear
                // alone does not raise SelectedIndexChanged everywhere.
                shoppingStoreListBox.SelectedIndex = -1;
                shoppingStoreListBox.Items.Clear();
                // Each ShoppingStore of the active patient becomes one entry, in the order the
                // query returns them.
                List<ShoppingStore> shoppingStores = ShoppingStore.GetAllByPatientId(ObmeLio.conn, activePatientId);

                foreach (ShoppingStore shoppingStore in shoppingStores)
                {
                    shoppingStoreListBox.Items.Add(shoppingStore);
                }
            }
            catch (Exception e)
            {
                // Failures are reported through Util.Error with the Class.Method name instead of
                // propagating to the caller.
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
            }
        }

        public static void LoadDataGridView()
        {
            try
            {
                // Rows are cleared before any check, so with no selected trip the grid ends up
                // empty. Scroll bars stay off while rows are added and are turned back on at the
                // end.
                dataGridView.Rows.Clear();
                dataGridView.ScrollBars = ScrollBars.None;

                int index = shoppingStoreListBox.SelectedIndex;
                if (index == -1)
                    return;

                ShoppingStore shoppingStore = (ShoppingStore)shoppingStoreListBox.SelectedItem;
                if (shoppingStore == null) 
                    return;

                // Items are filtered by both patient id and trip id.
                List<ShoppingItem> shoppingItems = ShoppingItem.GetByPatientIdAndStoreId(ObmeLio.conn, activePatientId, shoppingStore.Id);

                double total = 0.0;
                // The grid was just cleared, so i matches the index of the row each iteration
                // adds.
                int i = 0;
                foreach (ShoppingItem item in shoppingItems)
                {
                    // The array order must match the column names set in MakeDataGridView. The Id
                    // goes into hidden column 0 as a long, which the edit and delete handlers
                    // unbox. A null Date is formatted from an empty string.
                    var columns = new object[NUM_COLS] { item.Id, Database.FormatShortDate(item.Date ?? ""),
                        item.Item, item.Cost, item.Quantity, item.Description, item.Notes};
                    dataGridView.Rows.Add(columns);
                    // Rows are made read-only in addition to the grid's EditProgrammatically mode.
                    dataGridView.Rows[i].ReadOnly = true;

                    // The theme is looked up for every cell. Each branch sets per-cell styles and
                    // also grid-wide colors.
                    for (int j = 1; j < NUM_COLS; j++)      // start at 1 because don't style the 'id' col
                    {
                        if (ObmeLio.GetCurrentTheme(activePatientId) == ObmeLio.THEME_BLACK)
                        {
                            dataGridView.BackgroundColor = Color.Black;
                            dataGridView.Rows[i].Cells[j].Style.BackColor = Color.Black;
                            dataGridView.Rows[i].Cells[j].Style.ForeColor = Color.GreenYellow;
                            dataGridView.Rows[i].Cells[j].Style.SelectionBackColor = Color.Black;
                            dataGridView.Rows[i].Cells[j].Style.SelectionForeColor = Color.Magenta;

                            dataGridView.GridColor = Color.White;
                        }
                        if (ObmeLio.GetCurrentTheme(activePatientId) == ObmeLio.THEME_SUBMARINE)
                        {
                            dataGridView.Rows[i].Cells[j].Style.BackColor = Color.Black;
                            dataGridView.Rows[i].Cells[j].Style.ForeColor = Color.OrangeRed;
                            dataGridView.Rows[i].Cells[j].Style.SelectionBackColor = Color.Black;
                            dataGridView.Rows[i].Cells[j].Style.SelectionForeColor = Color.Magenta;
                            dataGridView.RowHeadersDefaultCellStyle.BackColor = Color.Black;

                            dataGridView.GridColor = Color.White;
                        }
                        else if (ObmeLio.GetCurrentTheme(activePatientId) == ObmeLio.THEME_WHITE)
                        {
                            dataGridView.BackgroundColor = Color.White;
                            dataGridView.Rows[i].Cells[j].Style.BackColor = Color.White;
                            dataGridView.Rows[i].Cells[j].Style.ForeColor = Color.Black;
                            dataGridView.GridColor = Color.Black;
                        }
                        else if (ObmeLio.GetCurrentTheme(activePatientId) == ObmeLio.THEME_CLASSIC)
                        {
                            dataGridView.BackgroundColor = SystemColors.Control;
                            dataGridView.Rows[i].Cells[j].Style.BackColor = SystemColors.Control;
                            dataGridView.Rows[i].Cells[j].Style.ForeColor = SystemColors.ControlText;
                            dataGridView.GridColor = Color.Black;
                        }
                    }
                    i++;

                    // Cost is a string, and empty or null costs add nothing. Double.Parse uses the
                    // current culture, and a value it cannot parse throws. The catch below then
                    // takes over, so only the rows added so far remain, and the total box and
                    // scroll bars are left unchanged. For costs "2.50", "" and "3" the total is
                    // 5.5.
                    if (!String.IsNullOrEmpty(item.Cost))
                    {
                        total += Double.Parse(item.Cost);
                    }
                }
                // double.ToString prints the shortest form, so 5.5 shows as 5.5 and 5.0 as 5, with
                // no currency rounding.
                totalTextBox.Text = total.ToString();

                dataGridView.ScrollBars = ScrollBars.Both;  // turn scroll bars back on
            }
            catch (Exception e)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
            }
        }

        private void DataGridViewDoubleClicked(object sender, EventArgs evt)
        {
            // Get currently-selected row
            if (dataGridView.CurrentRow != null)
            {

                // Needs both a current grid row and a selected trip. It opens the same non-modal
                // item form as the Edit button, for the first selected row's id.
                int index = shoppingStoreListBox.SelectedIndex;

                if (index == -1)
                    return;

                ShoppingStore shoppingStore = (ShoppingStore)shoppingStoreListBox.SelectedItem;

                if (shoppingStore != null)
                {
                    if (dataGridView.SelectedRows.Count > 0)
                    {
                        long id = (long)dataGridView.SelectedRows[0].Cells[0].Value;
                        long storeId = shoppingStore != null ? shoppingStore.Id : 0;
                        AddShoppingItemForm form = new AddShoppingItemForm(activePatientId, storeId, id);
                        form.Show();
                    }
                }
            }
        }
        private void MakeDataGridView()
        {
            // The grid spans y 280 to 482, leaving room for the item buttons placed at y 500 in
            // MakeButtons.
            dataGridView.Location = new Point(10, 280);
            dataGridView.AllowUserToAddRows = false;
            // Setting ColumnCount creates the seven text columns that are named and sized below.
            dataGridView.ColumnCount = NUM_COLS;
            dataGridView.Size = new Size(680, 202);
            dataGridView.ColumnHeadersDefaultCellStyle.Font = new Font(dataGridView.Font, FontStyle.Bold);
            dataGridView.GridColor = Color.Black;
            
            // Set the column header names
            dataGridView.Columns[0].Name = "Id";
            dataGridView.Columns[1].Name = "Date";
            dataGridView.Columns[2].Name = "Item";
            dataGridView.Columns[3].Name = "Cost";
            dataGridView.Columns[4].Name = "Qty";
            dataGridView.Columns[5].Name = "Description";
            dataGridView.Columns[6].Name = "Notes";

            // At most one row can be selected, which the edit and delete handlers rely on when
            // they read the first selected row.
            dataGridView.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            dataGridView.MultiSelect = false;
            dataGridView.Columns[4].Width = 40;     // qty
            dataGridView.Columns[5].Width = 140;    // description
            dataGridView.Columns[6].Width = 160;    // notes

            for (int i = 0; i < NUM_COLS; ++i)
            {
                // No column stays fixed when the grid is scrolled horizontally.
                dataGridView.Columns[i].Frozen = false;
            }

            // hide the 'id' col
            dataGridView.Columns[0].Visible = false;

            // Double-clicking opens the item form. Editing in the grid itself happens only through
            // code, and the rows are also read-only.
            dataGridView.DoubleClick += new EventHandler(DataGridViewDoubleClicked);
            dataGridView.EditMode = DataGridViewEditMode.EditProgrammatically;
            Controls.Add(dataGridView);
        }

        private void DataGridViewSelectionChanged(object sender, EventArgs e)
        {
            if (dataGridView.CurrentRow != null)
            {
            }
        }

        private void DataGridViewDeleteRowButtonClicked(object sender, EventArgs evt)
        {
            try
            {
                // Get currently-selected row
                if (dataGridView.SelectedRows.Count > 0)
                {
                    if (Util.AreYouSure())
                    {
                        // The hidden Id cell of the selected row names the item to delete; this
                        // handler does not require a trip to be selected.
                        long id = (long)dataGridView.SelectedRows[0].Cells[0].Value;
                        ShoppingItem.DeleteById(ObmeLio.conn, id);
                        // The row is removed, then the whole grid is reloaded from the database,
                        // which also recomputes the total.
                        dataGridView.Rows.RemoveAt(dataGridView.SelectedRows[0].Index);

                        LoadDataGridView();
                    }
                }
            }
            catch (Exception e)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
            }
        }

        private void AddNewShoppingListItem(object sender, EventArgs evt)
        {
            int index = shoppingStoreListBox.SelectedIndex;

            if (index == -1)
                return;

            ShoppingStore shoppingStore = (ShoppingStore)shoppingStoreListBox.SelectedItem;

            if (shoppingStore != null)
            {
                // Passes 0 as the item id, where the edit paths pass the selected row's id. The
                // form is modal and is disposed once closed.
                AddShoppingItemForm form = new AddShoppingItemForm(activePatientId, shoppingStore.Id, 0);
                form.ShowDialog();
                form.Dispose();
            }
        }
    }
}
