/*
 * Asks for an amount and checks that it parses as a number. It then passes the amount, with the
 * current time as ticks, to ExpenseBalance.Insert, which adds it to the patient's balance.
 * Afterwards ExpensesTabPage reloads the balance shown and the form closes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ObmeLio
{
    /// <summary>
    /// Takes an amount and adds it to the patient's expense balance, creating the balance row the
    /// first time.
    /// </summary>
    public class AddBalanceForm : Form
    {
        private long activePatientId;
        private TextBox amountTextBox;
        private IContainer components = null;

        public AddBalanceForm(long patientId)
        {
            activePatientId = patientId;

            InitializeComponent();

            this.Name = "AddBalanceForm";
            BuildLayout();
            ObmeLio.SetTheme(this);
        }

        private void BuildLayout()
        {
            this.Font = new Font("Microsoft Sans Serif", 10.0F, FontStyle.Regular);

            Label amountLabel = new Label();
            amountLabel.Text = "Amount";
            amountLabel.Location = new Point(30, 40);
            Controls.Add(amountLabel);

            amountTextBox = new TextBox();
            amountTextBox.Location = new Point(140, 40);
            Controls.Add(amountTextBox);

            Button saveButton = new Button();
            saveButton.Text = "Save";
            saveButton.Location = new Point(200, 100);
            saveButton.Click += SaveButtonClicked;
            // Enter in the amount box saves.
            AcceptButton = saveButton;
            Controls.Add(saveButton);

            Button cancelButton = new Button();
            cancelButton.Text = "Cancel";
            cancelButton.Location = new Point(30, 100);
            cancelButton.Click += CancelButtonClicked;
            Controls.Add(cancelButton);
        }

        private void SaveButtonClicked(object sender, EventArgs e)
        {
            // ExpenseBalance parses the stored amounts, so only a number is accepted.
            double amount;
            // TryParse uses the current culture, so the decimal separator must be that culture's.
            // For example, "12.50" parses where the period is the decimal separator.
            if (!double.TryParse(amountTextBox.Text, out amount))
            {
                MessageBox.Show("Amount must be a number");
                return;
            }

            ExpenseBalance balance = new ExpenseBalance();
            balance.PatientId = activePatientId;
            // The text is stored as typed, not the parsed double. A value such as " 12 " passes
            // TryParse and is saved with its spaces.
            balance.Balance = amountTextBox.Text;
            // The time of the addition, as DateTime ticks in text.
            balance.Date = DateTime.Now.Ticks.ToString();
            // Insert adds the amount to the patient's existing row, or creates the row.
            ExpenseBalance.Insert(ObmeLio.conn, balance);

            // Runs after Insert, so the shown balance includes this amount.
            ExpensesTabPage.LoadExpenseBalance();
            Close();
        }

        private void CancelButtonClicked(object sender, EventArgs e)
        {
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// A small 300 by 150 client area holds the single amount row and the buttons at y 100.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(300, 150);
            this.Text = "Add to Balance";
            StartPosition = FormStartPosition.Manual;
            Location = new Point(350, 150);
        }
    }
}
