/*
 * Sums the recorded costs of a patient's shopping items whose dates fall within a chosen range of
 * whole days. The constructor runs InitializeComponent, stores the patient id, adds two date
 * pickers, a total box and two buttons, then applies the theme. Calculate passes tick bounds to
 * ShoppingItem.GetByDateRangeAndPatientId and writes the sum of the returned costs.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using System.ComponentModel;

namespace ObmeLio
{
    public class ShoppingListTotalSpentByDateRangeForm : Form
    {
        private DateTimePicker fromDatePicker;
        private DateTimePicker toDatePicker;
        private TextBox totalTextBox;
        private long activePatientId;
        private IContainer components = null;

        public ShoppingListTotalSpentByDateRangeForm(long patientId)
        {
            InitializeComponent();

            activePatientId = patientId;

            BuildLayout();
            // Applied after BuildLayout has added all the controls.
            ObmeLio.SetTheme(this);
        }

        private void BuildLayout()
        {
            Font = new Font("Microsoft Sans Serif", 10);
            MakeFields();
            MakeButtons();
        }

        private void MakeFields()
        {
            int labelY = 40;

            Label fromDateLabel = new Label();
            fromDateLabel.Text = "From Date";
            fromDateLabel.Location = new Point(50, labelY);
            Controls.Add(fromDateLabel);
            fromDatePicker = new DateTimePicker();
            // Both pickers start at the current date and time; only the date part is used when
            // calculating.
            fromDatePicker.Value = new DateTime(DateTime.Now.Ticks);
            fromDatePicker.Location = new Point(150, labelY);
            Controls.Add(fromDatePicker);

            labelY += 40;
            Label toDateLabel = new Label();
            toDateLabel.Text = "To Date";
            toDateLabel.Location = new Point(50, labelY);
            Controls.Add(toDateLabel);
            toDatePicker = new DateTimePicker();
            toDatePicker.Value = new DateTime(DateTime.Now.Ticks);
            toDatePicker.Location = new Point(150, labelY);
            Controls.Add(toDatePicker);

            labelY += 40;
            Label totalLabel = new Label();
            totalLabel.Text = "Total";
            totalLabel.Location = new Point(50, labelY);
            Controls.Add(totalLabel);
            totalTextBox = new TextBox();
            totalTextBox.Location = new Point(150, labelY);
            totalTextBox.TextAlign = HorizontalAlignment.Right;
            Controls.Add(totalTextBox);
        }

        private void MakeButtons()
        {
            Button doneButton = new Button();
            doneButton.Text = "Done";
            doneButton.Location = new Point(20, 200);
            doneButton.Click += new EventHandler(DoneButtonClicked);
            Controls.Add(doneButton);

            Button calcButton = new Button();
            calcButton.Text = "Calculate";
            calcButton.Location = new Point(340, 200);
            calcButton.Click += new EventHandler(CalculateButtonClicked);
            Controls.Add(calcButton);
        }

        private void CalculateButtonClicked(object sender, EventArgs evt)
        {
            // Whole days: from the start of the first day to the last tick of the last day.
            long fromTS = fromDatePicker.Value.Date.Ticks;
            // For a From Date of the 3rd, the lower bound is midnight of the 3rd. For a To Date of
            // the 5th, the upper bound is midnight of the 6th minus one tick, so items at any time
            // on the 5th fall inside.
            long toTS = toDatePicker.Value.Date.AddDays(1).Ticks - 1;
            double total = 0;

            List <ShoppingItem> items = ShoppingItem.GetByDateRangeAndPatientId(ObmeLio.conn, activePatientId, fromTS, toTS);
            foreach (ShoppingItem item in items)
            {
                try
                {
                    // A cost that Double.Parse rejects is skipped, so it counts as 0 and the other
                    // items still add up.
                    if (!String.IsNullOrEmpty(item.Cost))
                    {
                        total += Double.Parse(item.Cost);
                    }
                }
                catch (Exception) { }
            }
            // Shown with double.ToString, so a total of 12.0 appears as 12.
            totalTextBox.Text = total.ToString();
        }

        private void DoneButtonClicked(object sender, EventArgs evt)
        {
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            SuspendLayout();
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(330, 200);
            Name = "ShoppingListTotalSpentByDateRangeForm";
            Text = "Total Spent By Date Range";
            ResumeLayout(false);
        }
    }
}
