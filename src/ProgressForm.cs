/*
 * A small window with one progress bar that a caller sizes with SetMaxSteps and advances with
 * Step; each Step call also puts its message in the title bar.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;
using System.Drawing;
using System.Windows.Forms;


namespace ObmeLio
{
    public class ProgressForm : Form
    {
        ProgressBar progress = new ProgressBar();

        private System.ComponentModel.IContainer components = null;

        public ProgressForm()
        {
            InitializeComponent();
            BuildLayout();

            ObmeLio.SetTheme(this);
        }

        private void BuildLayout()
        {
            progress.Location = new Point(50, 30);
            progress.Size = new Size(200, 10);
            // With a Minimum of 1 the bar starts at 1, and the Maximum stays 10 until SetMaxSteps
            // replaces it.
            progress.Minimum = 1;
            progress.Maximum = 10;
            progress.Step = 1;
            Controls.Add(progress);
            progress.Visible = true;
        }

        public void SetMaxSteps(int maxSteps)
        {
            progress.Maximum = maxSteps;
        }

        public void Step(string progressMessage)
        {
            try
            {
                Text = progressMessage;
                // PerformStep adds Step (1) to Value and never goes past Maximum, so extra calls
                // only change the title.
                progress.PerformStep();
            }
            catch (Exception ex)
            {
                Debug.WriteLine("Error in Progress.Step(): " + ex.Message);
            }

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
            this.SuspendLayout();
            // 
            // Progress
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(322, 62);
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Location = new System.Drawing.Point(350, 200);
            this.Name = "Progress";
            this.Text = "Progress";
            this.ResumeLayout(false);

        }
    }
}
