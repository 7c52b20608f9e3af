/*
 * Shows a fixed-size About dialog with the version string, a read-only contact text box, an OK
 * button that closes it and a button that opens the project site. The constructor sizes the form
 * first, then builds the controls from that size, then applies the shared theme, and last moves
 * the text box caret to the end.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;


/*
 * AboutBoxForm
 *
 * User interface to display "about" box.
 */
namespace ObmeLio
{
    public class AboutBoxForm : Form
    {
        private TextBox aboutTextBox;
        private System.ComponentModel.IContainer components = null;



        /* Constructor 
         */
        public AboutBoxForm()
        {
            // Must run before BuildLayout: it sets ClientSize to 300 by 300, and BuildLayout
            // derives the label width and both bottom button positions from this.Width and
            // this.Height.
            InitializeComponent();
            BuildLayout();
            // Runs after BuildLayout, so every control is already in the form's Controls
            // collection when the theme is applied.
            ObmeLio.SetTheme(this);
            // Places the caret after the last character of the contact text, with no characters
            // selected.
            aboutTextBox.SelectionStart = aboutTextBox.TextLength;
        }


        /* Build layout.
         */
        private void BuildLayout()
        {
            /* Label containing version info.
             */
            Label label = new Label();
            label.Font = new Font("Microsoft Sans Serif", 12, FontStyle.Regular);
            label.Text = ObmeLio.VERSION;
            label.Location = new Point(20, 30);
            label.Width = this.Width - 20;
            this.Controls.Add(label);

            aboutTextBox = new TextBox();
            aboutTextBox.Size = new Size(260, 180);
            aboutTextBox.Multiline = true;
            aboutTextBox.ReadOnly = true;
            aboutTextBox.Enabled = true;
            aboutTextBox.ScrollBars = ScrollBars.Vertical;
            aboutTextBox.WordWrap = true;
            aboutTextBox.Location = new Point(20, 80);

            // Each entry is followed by two line breaks, which leaves a blank line between entries
            // in the multiline box.
            String text = "Contact:  info@clinic-app.example" + Environment.NewLine + Environment.NewLine;
            text = text + "www.clinic-app.example" + Environment.NewLine + Environment.NewLine;
            aboutTextBox.Text = text;

            this.Controls.Add(aboutTextBox);


            /* Button to dismiss form.
             */
            Button button = new Button();
            button.Text = "OK";
            button.Click += new EventHandler(OkButtonClicked);
            // Placed 120 pixels left of the form's outer right edge and 65 pixels above its outer
            // bottom edge. With a 300 by 300 client area plus borders, this puts the button in the
            // lower right corner.
            button.Location = new Point(this.Width - 120, this.Height - 65);
            this.Controls.Add(button);

            /* Button to visit web site.
             */
            Button visitButton = new Button();
            visitButton.Text = "Visit Site";
            visitButton.Location = new Point(20, this.Height - 65);
            // Widened by 50 pixels past the default button width.
            visitButton.Width = visitButton.Width + 50;
            visitButton.Click += new EventHandler(VisitButtonClicked);
            this.Controls.Add(visitButton);
        }


        /* Visit button clicked.
         */
        private void VisitButtonClicked(object sender, EventArgs evt)
        {
            System.Diagnostics.Process.Start(@"http://www.clinic-app.example");
        }


        /* OK button clicked.
         */
        private void OkButtonClicked(object sender, EventArgs evt)
        {
            this.Close();
        }


        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }


        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(300, 300);
            this.Text = "About";
            this.Name = "AboutBoxForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Location = new System.Drawing.Point(350, 150);
        }
    }
}
