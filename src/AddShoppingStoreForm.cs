/*
 * Collects a shopping trip's store, title and date for the patient passed in. The form starts
 * blank with the current time, or is filled from the stored trip when the id is not zero. The
 * constructor builds the controls before loading into them. Save fills a ShoppingStore from the
 * controls and stores the date as DateTime ticks in text. It then inserts or updates the trip
 * through ObmeLio.conn, reloads the tab's store list and closes the form.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ObmeLio
{
    /// <summary>
    /// Dialog for adding a shopping trip (storeId 0) or editing the stored trip with that id.
    /// Saving refreshes the tab's store list and closes the form.
    /// </summary>
    public class AddShoppingStoreForm : Form
    {
        private long activePatientId;
        /// <summary>
        /// 0 makes Save insert a new trip; any other value is the trip id loaded into the controls
        /// and later overwritten.
        /// </summary>
        private long editId;

        private TextBox storeTextBox;
        private TextBox titleTextBox;
        private DateTimePicker datePicker;
        private Button saveButton;
        private Button cancelButton;
        private IContainer components = null;

        public AddShoppingStoreForm(long patientId, long storeId)
        {
            activePatientId = patientId;
            editId = storeId;

            this.InitializeComponent();

            // The controls must exist before LoadDataForEditing writes into them.
            this.BuildLayout();

            if (editId != 0)
            {
                LoadDataForEditing(editId);
            }

            this.Name = "AddShoppingStoreForm";
            ObmeLio.SetTheme(this);
        }

        private void BuildLayout()
        {
            this.Font = new Font("Microsoft Sans Serif", 10.0F, FontStyle.Regular);

            MakeButtons();
            MakeFields();
        }

        private void MakeFields()
        {
            // Rows sit 40 pixels apart from y=40: Store 40, Title 80, Date 120. The buttons at
            // y=180 fit inside the 230-pixel client height.
            int top = 40;

            Label storeLabel = new Label();
            storeLabel.Text = "Store";
            storeLabel.Location = new Point(50, top);
            Controls.Add(storeLabel);

            storeTextBox = new TextBox();
            storeTextBox.Location = new Point(200, top);
            storeTextBox.Size = new Size(storeTextBox.Width + 100, storeTextBox.Height);
            Controls.Add(storeTextBox);

            top += 40;

            Label titleLabel = new Label();
            titleLabel.Text = "Title";
            titleLabel.Location = new Point(50, top);
            Controls.Add(titleLabel);

            titleTextBox = new TextBox();
            titleTextBox.Location = new Point(200, top);
            titleTextBox.Size = new Size(titleTextBox.Width + 100, titleTextBox.Height);
            Controls.Add(titleTextBox);

            top += 40;

            Label dateLabel = new Label();
            dateLabel.Text = "Date";
            dateLabel.Location = new Point(50, top);
            Controls.Add(dateLabel);

            datePicker = new DateTimePicker();
            datePicker.Location = new Point(200, top);
            datePicker.Size = new Size(datePicker.Width + 40, datePicker.Height);
            datePicker.Value = DateTime.Now;
            Controls.Add(datePicker);
        }

        private void MakeButtons()
        {
            saveButton = new Button();
            saveButton.Text = "Save";
            saveButton.Location = new Point(320, 180);
            saveButton.Click += SaveButtonClicked;
            Controls.Add(saveButton);

            cancelButton = new Button();
            cancelButton.Text = "Cancel";
            cancelButton.Location = new Point(50, 180);
            cancelButton.Click += CancelButtonClicked;
            Controls.Add(cancelButton);
        }

        private void LoadDataForEditing(long storeId)
        {
            ShoppingStore shoppingStore = ShoppingStore.GetById(ObmeLio.conn, storeId);
            storeTextBox.Text = shoppingStore.Store;
            titleTextBox.Text = shoppingStore.Title;
            // An empty date keeps the picker at the current time.
            if (!String.IsNullOrEmpty(shoppingStore.Date))
            {
                // Reads back the tick count written by SaveButtonClicked; long.Parse throws on any
                // other text.
                datePicker.Value = new DateTime(long.Parse(shoppingStore.Date));
            }
        }

        private void SaveButtonClicked(object sender, EventArgs e)
        {
            ShoppingStore shoppingStore = new ShoppingStore();
            // No field is validated here, so store and title may be saved empty.
            shoppingStore.PatientId = activePatientId;
            shoppingStore.Store = storeTextBox.Text;
            shoppingStore.Title = titleTextBox.Text;
            // Keeps the picker's time of day as well as its date, as a count of 100-nanosecond
            // ticks.
            shoppingStore.Date = datePicker.Value.Ticks.ToString();

            // Zero means a new trip; any other id overwrites that stored trip.
            if (editId == 0)
            {
                ShoppingStore.Insert(ObmeLio.conn, shoppingStore);
            }
            else
            {
                shoppingStore.Id = editId;
                ShoppingStore.Update(ObmeLio.conn, shoppingStore);
            }

            // Called after the write so the reloaded list includes the new or changed trip.
            ShoppingListTabPage.LoadShoppingStoreList();
            Close();
        }

        private void CancelButtonClicked(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Managed components are released only when disposing is true; base.Dispose handles the
        /// form and its controls.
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
        /// Client size 420x230; with a manual start position, Location (350, 40) is used as given.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(420, 230);
            this.Text = "Add/Edit Shopping Trip";
            StartPosition = FormStartPosition.Manual;
            Location = new Point(350, 40);
        }
    }
}
