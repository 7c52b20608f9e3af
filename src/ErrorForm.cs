/*
 * Displays an error report in a read-only multiline text box, built from a caller's message plus
 * the exception's message and stack trace, with one button that copies the text to the clipboard
 * and one that closes the form. The constructor order matters: InitializeComponent sets the 400 by
 * 380 client size that BuildLayout uses to size and place the controls, and ShowError writes into
 * errorTextBox, which only exists after BuildLayout has run.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ObmeLio
{
    public class ErrorForm : Form
    {
        private System.ComponentModel.IContainer components = null;
        TextBox errorTextBox;

        public ErrorForm(String msg, Exception e)
        {
            InitializeComponent();
            BuildLayout();
            ShowError(msg, e);
        }

        private void BuildLayout()
        {
            Label label1 = new System.Windows.Forms.Label();
            label1.Text = "ObmeLio Error";
            // The heading label spans the full outer width of the form.
            label1.Width = this.Width;

            label1.Font = new Font("Microsoft Sans Serif", 16, FontStyle.Regular);
            label1.Location = new System.Drawing.Point(10, 10);
            this.Controls.Add(label1);

            // Sets the form's font to 10 point. The heading keeps the 16-point font assigned to it
            // directly.
            this.Font = new Font("Microsoft Sans Serif", 10, FontStyle.Regular);

            errorTextBox = new TextBox();
            errorTextBox.Location = new System.Drawing.Point(10, 80);
            // Sized from the outer window: Width - 30 leaves a margin at the sides, and Height -
            // 220 leaves room for the heading above and the buttons below.
            errorTextBox.Size = new System.Drawing.Size(this.Width - 30, this.Height - 220);
            errorTextBox.Multiline = true;
            errorTextBox.WordWrap = true;
            errorTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            errorTextBox.ReadOnly = true;
            this.Controls.Add(errorTextBox);

            Button doneButton = new Button();
            doneButton.Text = "Done";
            doneButton.Location = new System.Drawing.Point(this.Width - 130, this.Height - 80);
            doneButton.Click += new System.EventHandler(DoneButtonClicked);
            this.Controls.Add(doneButton);

            Button copyButton = new Button();
            copyButton.Text = "Copy Error";
            copyButton.Width = copyButton.Width + 30;
            copyButton.Click += new System.EventHandler(CopyButtonClicked);
            copyButton.Location = new System.Drawing.Point(40, this.Height - 80);
            this.Controls.Add(copyButton);
        }

        private void CopyButtonClicked(Object sender, System.EventArgs evt)
        {
            // Copy only copies the current selection, so SelectAll must run first.
            errorTextBox.SelectAll();
            errorTextBox.Copy();
        }

        private void DoneButtonClicked(Object sender, System.EventArgs evt)
        {
            this.Close();
        }

        private void ShowError(String msg, Exception e)
        {
            // The report is a fixed request line, three line breaks, the caller's msg, then
            // e.Message and e.StackTrace, each followed by a blank line. Because e.Message is read
            // without a check, a null e throws a NullReferenceException here.
            String message = "Please Copy this Error message and mail to support@journal-app.example" + System.Environment.NewLine + System.Environment.NewLine + System.Environment.NewLine;
            message = message + msg + System.Environment.NewLine + System.Environment.NewLine;
            message = message + e.Message + System.Environment.NewLine + System.Environment.NewLine;
            message = message + e.StackTrace;
            errorTextBox.Text = message;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(400, 380);
            this.Text = "Error";
            this.Name = "ErrorForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Location = new System.Drawing.Point(350, 40);
        }
    }
}
