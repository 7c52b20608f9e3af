/*
 * Collects what an invoice for one task project needs: a read-only Bill To block built from a
 * TimeLogCustomer, a From block built from the active Patient, an invoice number, terms defaulting
 * to Net 30, and an Hourly or Flat rate. Generate validates the number and rate, then hands
 * everything to a new Invoice and calls Generate on it. activePatientId and fromTextBox are
 * static, so the public static LoadInvoiceFromAddress can rebuild the From block without a form
 * instance. Opening another form replaces both. Edit opens AddPatientForm for the same patient.
 */
using System;
using System.Data.SQLite;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace ObmeLio
{
	public class GenerateInvoiceForm : System.Windows.Forms.Form
	{
        System.ComponentModel.IContainer components = null;
		
		static long activePatientId;
		long taskProjectId;
		long customerId;
		TextBox termsTextBox;
        
        TextBox invoiceNumberTextBox;
        static TextBox fromTextBox;
		ComboBox rateComboBox;
		TextBox rateTextBox;
		
		/// <summary>
		/// InitializeComponent sets ClientSize before MakeButtons places buttons from this.Width
		/// and this.Height. activePatientId is stored before BuildLayout because MakeFields loads
		/// the From address from it.
		/// </summary>
		public GenerateInvoiceForm(long patientId, long taskProjId, long custId)
		{
			InitializeComponent();
			activePatientId = patientId;
			taskProjectId = taskProjId;
			customerId = custId;
			BuildLayout();
			
			ObmeLio.SetTheme(this);			
		}
		
		void BuildLayout()
		{
			this.Font = new System.Drawing.Font("Microsoft Sans Serif", 10, FontStyle.Regular);
			
			MakeFields();
			MakeButtons();
		}
		
		void MakeFields()
		{
			Label billLabel = new Label();
			billLabel.Text = "Bill To";
			billLabel.Location = new Point(20, 20);
			this.Controls.Add(billLabel);
			
			TextBox billTextBox = new TextBox();
			billTextBox.Multiline = true;
			billTextBox.Location = new Point(130, 20);
			billTextBox.Size = new System.Drawing.Size(220, 130);
			// Disabled, so the block is for display only.
			billTextBox.Enabled = false;
			this.Controls.Add(billTextBox);
			// Bill To stays empty when no customer with that id is found.
			TimeLogCustomer tlc = TimeLogCustomer.GetById(ObmeLio.conn, customerId);
			if (tlc != null) {
				string input = tlc.Name + System.Environment.NewLine;
				input += tlc.Addr1 + System.Environment.NewLine;
				input += tlc.Addr2 + System.Environment.NewLine;
				input += tlc.City + ", " + tlc.State + System.Environment.NewLine;
				input += tlc.Zip + System.Environment.NewLine;
				input += tlc.ContactName + System.Environment.NewLine;
				input += tlc.Email;
				
				billTextBox.Text = input;
			}
		
			Label fromLabel = new Label();
			fromLabel.Text = "From";
			fromLabel.Location = new Point(20, 190);
			this.Controls.Add(fromLabel);
			
			fromTextBox = new TextBox();
			fromTextBox.Multiline = true;
			fromTextBox.Location = new Point(130, 190);
			fromTextBox.Size = new System.Drawing.Size(220, 130);
			fromTextBox.Enabled = false;
			this.Controls.Add(fromTextBox);
			LoadInvoiceFromAddress();
			
			Button fromButton = new Button();
			fromButton.Text = "Edit";
			fromButton.Location = new Point(370, 190);
			fromButton.Click += new EventHandler(EditFromAddressButtonClicked);
			this.Controls.Add(fromButton);
			
			Label invLabel = new Label();
			invLabel.Text = "Invoice #";
			invLabel.Location = new Point(20, 330);
			this.Controls.Add(invLabel);
			
			invoiceNumberTextBox = new TextBox();
			invoiceNumberTextBox.Location = new Point(130, 330);
			this.Controls.Add(invoiceNumberTextBox);
			
			Label termsLabel = new Label();
			termsLabel.Text = "Terms";
			termsLabel.Location = new Point(20, 370);
			this.Controls.Add(termsLabel);
			
			termsTextBox = new TextBox();
			termsTextBox.Location = new Point(130, 370);
			termsTextBox.Width += 100;
			termsTextBox.Text = "Net 30";
			this.Controls.Add(termsTextBox);
			
			Label rateLabel = new Label();
			rateLabel.Text = "Rate";
			rateLabel.Location = new Point(20, 410);
			this.Controls.Add(rateLabel);
			
			rateComboBox = new ComboBox();
			// DropDownList stops free typing and index 0 is preset, so SelectedItem is always
			// "Hourly" or "Flat".
			rateComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			rateComboBox.Width -= 50;
			rateComboBox.Location = new Point(130, 410);
			rateComboBox.Items.Add("Hourly");
			rateComboBox.Items.Add("Flat");
			rateComboBox.SelectedIndex = 0;
			this.Controls.Add(rateComboBox);
			
			rateTextBox = new TextBox();
			rateTextBox.Location = new Point(230, 410);
			this.Controls.Add(rateTextBox);
		}
		
		/// <summary>
		/// The lines are name, two address lines, "City, State", zip, a blank line, email and
		/// mobile phone.
		/// </summary>
		public static void LoadInvoiceFromAddress()
		{
			Patient p = Patient.GetById(ObmeLio.conn, activePatientId);
			string input = p.FirstName + " " + p.LastName + System.Environment.NewLine;
			input += p.Addr1 + System.Environment.NewLine;
			input += p.Addr2 + System.Environment.NewLine;
			input += p.City + ", " + p.State + System.Environment.NewLine;
			input += p.Zip + System.Environment.NewLine + System.Environment.NewLine;
			input += p.Email + System.Environment.NewLine;
			input += p.MobilePhoneNumber;
			
			fromTextBox.Text = input;
		}
		
		private void EditFromAddressButtonClicked(Object sender, EventArgs evt)
		{
			AddPatientForm patientForm = new AddPatientForm(activePatientId, true);
			patientForm.Show();
		}
		
		void MakeButtons()
		{
			Button genButton =  new Button();
			genButton.Text = "Generate";
			genButton.Click += new EventHandler(GenerateButtonClicked);
			genButton.Width += 20;
			// Generate sits 130 pixels from the form's right edge and Cancel at the left, both 80
			// pixels above the bottom.
			genButton.Location = new Point(this.Width - 130, this.Height - 80);
			this.Controls.Add(genButton);
			
			Button cancelButton = new Button();
			cancelButton.Text = "Cancel";
			cancelButton.Location = new Point(20, this.Height - 80);
			cancelButton.Click += new EventHandler(CancelButtonClicked);
			this.Controls.Add(cancelButton);
		}
		
		void GenerateButtonClicked(Object sender, EventArgs evt)
		{
			// Only the invoice number is required; terms may be left empty.
			if (String.IsNullOrEmpty(invoiceNumberTextBox.Text)) {
				MessageBox.Show("Invoice Number is required");
				return;
			}
			
			string rateSelected = (string)rateComboBox.SelectedItem;
			float rateAmt = 0;
			try {
				// An empty or non-numeric rate fails here and stops generation; float.Parse reads
				// the text with the current culture.
				rateAmt = float.Parse(rateTextBox.Text);
			}
			catch(Exception) {
				MessageBox.Show("Rate must be Numerical");
				return;
			}
			
			// make the invoice here using selected task project
			Invoice invoice = new Invoice(taskProjectId, customerId, invoiceNumberTextBox.Text, termsTextBox.Text, rateSelected, rateAmt);
			// The form stays open after generation.
			invoice.Generate();
		}
		
		void CancelButtonClicked(Object sender, EventArgs evt)
		{
			Close();
		}
		
		/// <summary>
		/// Frees the container only on explicit disposal; base.Dispose runs in both cases.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		
		void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(470, 500);
			this.Text = "Generate Invoice";
			this.Name = "GenerateInvoiceForm";
			this.StartPosition = FormStartPosition.Manual;
			this.Location = new System.Drawing.Point(350, 100);
		}
	}
}
