/*
 * Lets the user add and remove task categories for one patient in a fixed-layout dialog. The
 * constructor stores the patient id, then BuildLayout creates the list box, text field and buttons
 * and fills the list. Add and Remove write through TimeLogTaskCategory on ObmeLio.conn, then
 * reload the whole list from the database, so the box shows the stored rows in name order. The
 * seeded 'NO CATEGORY' row is filtered out, so it cannot be selected or removed here.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace ObmeLio
{
    public class TimeLogTaskManageCategoriesForm : Form
    {
        /// <summary>
        /// Set once in the constructor; every load and insert in this form is scoped to this
        /// patient.
        /// </summary>
        private long activePatientId;
        private TextBox categoryNameTextBox;
        private ListBox categoryListBox;
        private Button addButton;
        private Button removeButton;
        private Button doneButton;

        private void BuildLayout()
        {
            Font = new Font( "Microsoft Sans Serif", 10, FontStyle.Regular );

            categoryListBox = new ListBox();
            // Items are TimeLogTaskCategory objects, so the box shows each one's Name while
            // SelectedItem still yields the whole object with its Id.
            categoryListBox.DisplayMember = "Name";
            categoryListBox.Size = new Size( 200, 300 );
            categoryListBox.Location = new Point( 20, 20 );
            this.Controls.Add( categoryListBox );


            MakeFields();
            MakeButtons();

            // Runs last because it fills categoryListBox, which must already exist.
            LoadList();
        }

        private void MakeFields()
        {
            Label lbl = new Label();
            lbl.Text = "Add Category";
            lbl.Location = new Point( 240, 30 );
            this.Controls.Add( lbl );

            categoryNameTextBox = new TextBox();
            // Widens the text box by 50 pixels beyond its default width and keeps its default
            // height.
            categoryNameTextBox.Size = new Size( categoryNameTextBox.Width+50, categoryNameTextBox.Height );
            categoryNameTextBox.Location = new Point( 400, 30 );
            this.Controls.Add( categoryNameTextBox );
        }

        private void MakeButtons()
        {
            addButton = new Button();
            addButton.Text = "Add";
            addButton.Location = new Point( 560, 30 );
            addButton.Click += new EventHandler( AddButtonClicked );
            this.Controls.Add( addButton );

            removeButton = new Button();
            removeButton.Text = "Remove";
            removeButton.Location = new Point( 80, 330 );
            removeButton.Click += new EventHandler( RemoveButtonClicked );
            this.Controls.Add( removeButton );

            doneButton = new Button();
            doneButton.Text = "Done";
            doneButton.Location = new Point( 560, 330 );
            doneButton.Click += new EventHandler( DoneButtonClicked );
            this.Controls.Add( doneButton );

            // Make this the default button:
            this.AcceptButton = addButton;
        }

        private void AddButtonClicked( object sender, EventArgs e )
        {
            // IsNullOrEmpty rejects only an empty box; a name made of spaces passes and is stored.
            if( string.IsNullOrEmpty( categoryNameTextBox.Text ) )
            {
                MessageBox.Show( "A Category Name is required" );
                return;
            }
            var c = new TimeLogTaskCategory();
            c.PatientId = activePatientId;
            c.Name = categoryNameTextBox.Text;
            // The returned ID is not used, because LoadList rereads all rows right after.
            TimeLogTaskCategory.Insert( ObmeLio.conn, c );
            categoryNameTextBox.Text = "";
            LoadList();
        }

        private void DoneButtonClicked( object sender, EventArgs e )
        {
            this.Close();
        }

        private void RemoveButtonClicked( object sender, EventArgs e )
        {
            // SelectedIndex is -1 when nothing is selected.
            int idx = categoryListBox.SelectedIndex;
            if( idx == -1 )
            {
                MessageBox.Show( "Select the category you wish to delete" );
                return;
            }

            if( !Util.AreYouSure() )
            {
                return;
            }

            // The cast holds because LoadList adds only TimeLogTaskCategory objects.
            var category = (TimeLogTaskCategory)categoryListBox.SelectedItem;
            if( category != null )
            {
                TimeLogTaskCategory.DeleteById( ObmeLio.conn, category.Id );
                categoryListBox.Items.RemoveAt( idx );
            }
            // Rebuilds the list from the database, so the box matches the table after the local
            // RemoveAt.
            LoadList();
        }

        private void LoadList()
        {
            categoryListBox.Items.Clear();
            List<TimeLogTaskCategory> categoryList = TimeLogTaskCategory.GetCategoriesByPatientId( ObmeLio.conn, activePatientId );
            foreach( var c in categoryList )
            {
                // Equals is case-sensitive, so only the exact seeded name is hidden; a user
                // category named 'No Category' still shows and can be removed.
                if( c.Name.Equals( "NO CATEGORY" ) )
                {
                    continue;
                }

                categoryListBox.Items.Add( c );
            }
        }

        private System.ComponentModel.IContainer components = null;

        public TimeLogTaskManageCategoriesForm( long patientId )
        {
            // Assigned before BuildLayout, whose LoadList queries by this id.
            activePatientId = patientId;

            InitializeComponent();

            BuildLayout();

            ObmeLio.SetTheme( this );
        }

        protected override void Dispose( bool disposing )
        {
            if( disposing && (components != null) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size( 660, 375 );
            this.Text = "Manage Task Categories";
            this.Name = "ManageTaskCategories";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Location = new System.Drawing.Point( 350, 150 );
        }
    }
}
