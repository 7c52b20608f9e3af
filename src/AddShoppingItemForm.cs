/*
 * Collects one shopping item's date, item, quantity, cost, description and notes for the patient
 * and trip passed to the constructor. The form starts blank with the current time, or is filled
 * from the stored item. The constructor sizes the form and builds every control. It loads the
 * stored item only when the id is not zero, because the loader writes into those controls. On Save
 * the cost is checked and a ShoppingItem is filled from the controls, with the date stored as a
 * tick-count string. The item is then inserted or updated through ObmeLio.conn, the tab is
 * refreshed and the form closes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ObmeLio
{
    /// <summary>
    /// Dialog for adding an item to a shopping trip (itemId 0) or editing the stored item with that
    /// id. Saving refreshes the tab's item grid and total and closes the form.
    /// </summary>
    public class AddShoppingItemForm : Form
    {
        private long activePatientId;
        private long shoppingStoreId;
        /// <summary>
        /// 0 makes Save insert a new item; any other value is the id loaded into the controls and
        /// later overwritten.
        /// </summary>
        private long editId;

        private DateTimePicker datePicker;
        private TextBox itemTextBox;
        private TextBox quantityTextBox;
        private TextBox costTextBox;
        private TextBox descriptionTextBox;
        private TextBox notesTextBox;
        private Button saveButton;
        private Button cancelButton;
        private IContainer components = null;

        public AddShoppingItemForm(long patientId, long storeId, long itemId)
        {
            activePatientId = patientId;
            shoppingStoreId = storeId;
            editId = itemId;

            this.InitializeComponent();

            // The controls must exist before LoadDataForEditing writes into them.
            this.BuildLayout();

            if (editId != 0)
            {
                LoadDataForEditing(editId);
            }

            this.Name = "AddShoppingItemForm";
            ObmeLio.SetTheme(this);
        }

        private void BuildLayout()
        {
            // Set before any control is created, so the labels, boxes and buttons built next take
            // this form font unless they set their own.
            this.Font = new Font("Microsoft Sans Serif", 10.0F, FontStyle.Regular);

            MakeButtons();
            MakeFields();
        }

        private void MakeFields()
        {
            // Rows sit 40 pixels apart from y=40: Date 40, Item 80, Quantity 120, Cost 160,
            // Description 200 and Notes 240. The 100-pixel notes box ends at 340, above the
            // buttons at 370.
            int top = 40;

            Label dateLabel = new Label();
            dateLabel.Text = "Date";
            dateLabel.Location = new Point(50, top);
            Controls.Add(dateLabel);

            datePicker = new DateTimePicker();
            datePicker.Location = new Point(200, top);
            datePicker.Size = new Size(datePicker.Width + 40, datePicker.Height);
            datePicker.Value = DateTime.Now;
            Controls.Add(datePicker);

            top += 40;
            itemTextBox = UserInterface.AddTextRow(this, "Item", top);
            top += 40;
            quantityTextBox = UserInterface.AddTextRow(this, "Quantity", top);
            top += 40;
            costTextBox = UserInterface.AddTextRow(this, "Cost", top);
            top += 40;
            descriptionTextBox = UserInterface.AddTextRow(this, "Description", top);
            top += 40;

            Label notesLabel = new Label();
            notesLabel.Text = "Notes";
            notesLabel.Location = new Point(50, top);
            Controls.Add(notesLabel);

            notesTextBox = new TextBox();
            notesTextBox.Size = new Size(300, 100);
            notesTextBox.Location = new Point(200, top);
            notesTextBox.Multiline = true;
            notesTextBox.WordWrap = true;
            notesTextBox.ScrollBars = ScrollBars.Vertical;
            Controls.Add(notesTextBox);
        }

        private void MakeButtons()
        {
            saveButton = new Button();
            saveButton.Text = "Save";
            saveButton.Location = new Point(420, 370);
            saveButton.Click += SaveButtonClicked;
            Controls.Add(saveButton);

            cancelButton = new Button();
            cancelButton.Text = "Cancel";
            cancelButton.Location = new Point(50, 370);
            cancelButton.Click += CancelButtonClicked;
            Controls.Add(cancelButton);
        }

        private void LoadDataForEditing(long itemId)
        {
            ShoppingItem shoppingItem = ShoppingItem.GetById(ObmeLio.conn, itemId);
            // An empty date keeps the picker at the current time.
            if (!String.IsNullOrEmpty(shoppingItem.Date))
            {
                // Date must hold the tick count written by SaveButtonClicked; long.Parse throws on
                // any other text.
                datePicker.Value = new DateTime(long.Parse(shoppingItem.Date));
            }
            itemTextBox.Text = shoppingItem.Item;
            quantityTextBox.Text = shoppingItem.Quantity;
            costTextBox.Text = shoppingItem.Cost;
            descriptionTextBox.Text = shoppingItem.Description;
            notesTextBox.Text = shoppingItem.Notes;
        }

        private void SaveButtonClicked(object sender, EventArgs e)
        {
            // The tab's total parses every non-empty cost, so an empty cost is allowed but any
            // other must be a number.
            double cost;
            // Example: "12.50" passes under a culture whose decimal separator is a dot, and ""
            // passes without parsing. "twelve" shows the message and returns before anything is
            // written.
            if (costTextBox.Text != "" && !Double.TryParse(costTextBox.Text, out cost))
            {
                MessageBox.Show("Cost must be a number");
                return;
            }

            ShoppingItem shoppingItem = new ShoppingItem();
            // Update writes PATIENT_ID and SHOPPING_ID too, so both are set on every save.
            shoppingItem.PatientId = activePatientId;
            shoppingItem.ShoppingId = shoppingStoreId;
            // Ticks count 100-nanosecond units, so the same time one day later stores a value
            // 864000000000 larger; the picker's time of day is kept along with the date.
            shoppingItem.Date = datePicker.Value.Ticks.ToString();
            shoppingItem.Item = itemTextBox.Text;
            shoppingItem.Quantity = quantityTextBox.Text;
            shoppingItem.Cost = costTextBox.Text;
            shoppingItem.Description = descriptionTextBox.Text;
            shoppingItem.Notes = notesTextBox.Text;

            // Zero means a new item; any other id overwrites that stored item.
            if (editId == 0)
            {
                ShoppingItem.Insert(ObmeLio.conn, shoppingItem);
            }
            else
            {
                shoppingItem.Id = editId;
                ShoppingItem.Update(ObmeLio.conn, shoppingItem);
            }

            // Runs only after the insert or update, so the reloaded grid and total include this
            // item; the form is closed last.
            ShoppingListTabPage.LoadDataGridView();
            Close();
        }

        private void CancelButtonClicked(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Managed components are released only on an explicit Dispose (disposing true);
        /// base.Dispose then releases the form and its controls.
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
        /// Client size 520x410 leaves room for the buttons at y=370. The manual start position
        /// makes Location (350, 40) take effect instead of a position chosen by Windows.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(520, 410);
            this.Text = "Add/Edit Shopping Item";
            StartPosition = FormStartPosition.Manual;
            Location = new Point(350, 40);
        }
    }
}
