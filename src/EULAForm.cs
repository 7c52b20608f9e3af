/*
 * Shows a small license-agreement dialog with a read-only text box and two buttons, and records
 * the user's choice through ObmeLio.SetEulaAgreed. InitializeComponent must run before the
 * controls are built, because the button positions are computed from the form's Width and Height,
 * which follow from the 300 by 200 client size it sets. Only the Agree path also stores the
 * acceptance in the database, through Database.SetEulaAgreedToTrue on the shared ObmeLio.conn
 * connection.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Linq;
using System.Windows.Forms;

namespace ObmeLio
{
    public class EULAForm : Form
    {
        private System.ComponentModel.IContainer components = null;

        public EULAForm()
        {
            InitializeComponent();
            // Turning off the control box removes the title-bar buttons, including close, so the
            // two buttons below are the visible way out of the form.
            ControlBox = false;
            MakeFields();
            MakeButtons();
        }

        private void MakeFields()
        {
            TextBox tb = new TextBox();
            tb.Size = new System.Drawing.Size(250, 100);
            tb.Multiline = true;
            tb.ReadOnly = true;
            tb.WordWrap = true;
            tb.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            tb.Location = new System.Drawing.Point(20, 20);

            String s = "By using this software, you agree to use it at your own risk, and that the author will not be held accountable for lost or corrupt data, in any event.";
            tb.Text = s;
            // Putting the selection start at the end of the text leaves nothing highlighted when
            // the box takes focus.
            tb.Select(s.Length, s.Length);
            this.Controls.Add(tb);
        }

        private void MakeButtons()
        {
            Button agreeButton = new Button();
            agreeButton.Text = "Agree";
            agreeButton.Click += new System.EventHandler(AgreeButtonClicked);
            // Positions come from the outer window size, which includes the borders, so the Agree
            // button stays near the lower right and Disagree near the lower left.
            agreeButton.Location = new System.Drawing.Point(this.Width - 140, this.Height - 80);
            this.Controls.Add(agreeButton);

            Button disagreeButton = new Button();
            disagreeButton.Text = "Disagree";
            disagreeButton.Location = new System.Drawing.Point(40, this.Height - 80);
            disagreeButton.Click += new System.EventHandler(DisagreeButtonClicked);
            this.Controls.Add(disagreeButton);
        }

        private void DisagreeButtonClicked(Object sender, System.EventArgs evt)
        {
            // Disagree sets the flag to false in memory only, while Agree below also writes it to
            // the database before closing.
            ObmeLio.SetEulaAgreed(false);
            Close();
        }

        private void AgreeButtonClicked(Object sender, System.EventArgs evt)
        {
            ObmeLio.SetEulaAgreed(true);
            Database.SetEulaAgreedToTrue(ObmeLio.conn);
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

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(300, 200);
            this.Text = "End User License Agreement";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Location = new System.Drawing.Point(450, 200);
        }
    }
}
