/*
 * Shows a window for creating or editing one time-log task. The constructor stores the node,
 * patient, task and project ids, builds buttons and labeled fields at fixed pixel positions, and
 * fills the fields from the stored task when the task id is non-zero. Save checks the title and
 * the numeric time fields, copies every field into a new TimeLogTask, and either inserts it or
 * updates the stored row while keeping that row's project id and creation time. It then reloads
 * the time-log tree and closes. Dates are kept as DateTime tick counts written as strings, and the
 * Timer button opens at most one TimerForm per window for an existing task.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SQLite;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace ObmeLio
{
    public class AddTaskForm : Form
    {
		/// <summary>
		/// Written to the task only on insert; an update takes the project id from the stored row
		/// instead.
		/// </summary>
		private long projectId;
		private long parentNodeId;
		private long activePatientId;
		/// <summary>
		/// 0 selects insert mode in the constructor and on save; the Timer button needs a value
		/// above 0.
		/// </summary>
		private long editTaskId;
		private Button saveButton;
		private Button cancelButton;
		private ComboBox completedComboBox;
		private TextBox titleTextBox;
		private TextBox descriptionTextBox;
		private ComboBox priorityComboBox;
		private DateTimePicker targetDatePicker;
		private TextBox notesTextBox;
		private DateTimePicker startDatePicker;
		private TextBox hoursTextBox;
		private TextBox minutesTextBox;
		private ComboBox billableComboBox;
		private TextBox lineItemTextBox;
		private ComboBox categoryComboBox;
		/// <summary>
		/// Set when the Timer button opens a TimerForm and cleared by UpdateHoursAndMinutes, so a
		/// second click brings the open one forward instead of creating another.
		/// </summary>
		TimerForm timerForm = null;

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Runs only InitializeComponent and the theme; BuildLayout is not called, so the field and
        /// button members stay null and every id stays 0.
        /// </summary>
        public AddTaskForm()
        {
            InitializeComponent();

            ObmeLio.SetTheme(this);
        }

        public AddTaskForm(long nodeId, long activePatientId, long edTaskId, long activeProjectId)
        {
            // InitializeComponent comes first so the 550x620 client size is in place before
            // MakeButtons reads this.Height to place the buttons.
            InitializeComponent();
			projectId = activeProjectId;
            parentNodeId = nodeId;
			this.activePatientId = activePatientId;
			editTaskId = edTaskId;

            // BuildLayout must follow the id assignments because MakeFields loads categories for
            // activePatientId, and it must precede LoadDataForEditing, which writes into the
            // controls it creates.
            BuildLayout();
			
			if ( editTaskId != 0 )
			{
				// editing an existing task
				LoadDataForEditing( editTaskId );
			}

            ObmeLio.SetTheme(this);
        }
        
        private void BuildLayout()
        {
            this.Font = new Font("Microsoft Sans Serif", 10, FontStyle.Regular);
            
            MakeButtons();

            MakeFields();
        }

        /// <summary>
        /// Lays out rows top to bottom, with labels at x 50 and inputs at x 200. yPos grows by 40
        /// per row, or by 60 after the tall description and line item boxes, so starting at 30 the
        /// rows land at 30, 70, 110, 150, 190, 230, 290, 330, 370, 410 and 470.
        /// </summary>
        private void MakeFields()
        {
			// draw all the edit fields, etc. for the form
        	
        	// title
        	int yPos = 30;
        	int leftMargin = 50;
        	
        	Label t = new Label();
        	t.Text = "Title";
        	t.Location = new Point(leftMargin, yPos);
        	Controls.Add( t );
        	
        	titleTextBox = new TextBox();
        	titleTextBox.Location = new Point(200, yPos);
        	// Widens the box by 80 pixels over its default width.
        	titleTextBox.Size = new Size(titleTextBox.Width + 80, titleTextBox.Height );
        	
        	this.Controls.Add( titleTextBox );
			// entry field should receive focus right away
			this.ActiveControl = titleTextBox;
			
			// priority
			yPos += 40;
			
			Label p = new Label();
			p.Text = "Priority";
			p.Location = new Point( leftMargin, yPos );
			Controls.Add( p );
			
			priorityComboBox = new ComboBox();
			string[] priorityTypes = { "Low", "Medium", "High" };
			
			// DropDownList allows no typed text, so only the three listed strings can be picked.
			priorityComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			priorityComboBox.Items.AddRange(priorityTypes);
			
			priorityComboBox.Location = new Point(200, yPos);
			priorityComboBox.SelectedItem = "Low";
			Controls.Add(priorityComboBox);

			// target date
			yPos += 40;
			
			Label l = new Label();
			l.Text = "Target Date/Due Date";
			l.Location = new Point( leftMargin, yPos );
			Controls.Add( l );
			
			targetDatePicker = new DateTimePicker();
			targetDatePicker.Location = new Point( 200, yPos );
			targetDatePicker.Size = new Size( targetDatePicker.Width + 40, targetDatePicker.Height );
			
			// On a new task both pickers start at the current time, and Save stores them as
			// today's ticks unless the user changes them.
			targetDatePicker.Value = DateTime.Now;
			Controls.Add( targetDatePicker );

			// start date
			yPos += 40;
			
			Label s = new Label();
			s.Text = "Start Date";
			s.Location = new Point( leftMargin, yPos );
			Controls.Add( s );
			
			startDatePicker = new DateTimePicker();
			startDatePicker.Location = new Point( 200, yPos );
			startDatePicker.Size = new Size( startDatePicker.Width + 40, startDatePicker.Height );
			
			startDatePicker.Value = DateTime.Now;
			Controls.Add( startDatePicker );
        	
        	// mark as completed
        	yPos += 40;
			
        	Label com = new Label();
			com.Text = "Completed";
			com.Location = new Point( leftMargin, yPos );
			Controls.Add( com );
        	
        	completedComboBox = new ComboBox();
			completedComboBox.Location = new Point( 200, yPos );
        	completedComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			// The literal "YES" is the value SaveButtonClicked compares against when it decides
			// DateCompleted.
			string[] completed = { "NO", "YES" };
			completedComboBox.Items.AddRange( completed );
        	
			completedComboBox.SelectedItem = "NO";
			this.Controls.Add( completedComboBox );			

			// description
        	yPos += 40;
			
			Label d = new Label();
			d.Text = "Description";
			d.Location = new Point( leftMargin, yPos );
			Controls.Add( d );
		
			descriptionTextBox = new TextBox();
			descriptionTextBox.Location = new Point( 200, yPos );
			descriptionTextBox.Size = new Size(300, 50);
			descriptionTextBox.Multiline = true;
			descriptionTextBox.WordWrap = true;
			descriptionTextBox.ScrollBars = ScrollBars.Vertical;

			Controls.Add( descriptionTextBox );
			
			// billable
			
        	yPos += 60;
			
			Label bil = new Label();
			bil.Text = "Billable";
			bil.Location = new Point( leftMargin, yPos );
			Controls.Add( bil );
		
			billableComboBox = new ComboBox();
			billableComboBox.Location = new Point( 200, yPos );
        	billableComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			string[] billable = { "NO", "YES" };
			billableComboBox.Items.AddRange( billable );
        	
			billableComboBox.SelectedItem = "NO";
			this.Controls.Add( billableComboBox );
			
			// Timer button
			Button timerButton = new Button();
			timerButton.Text = "Timer";
			
			// The Timer button sits on the Billable row, to the right of the combo box.
			timerButton.Location = new Point( 420, yPos );
			
			timerButton.Click += new EventHandler( TimerButtonClicked );
			Controls.Add( timerButton );

			// hours
			yPos += 40;
			
			Label h = new Label();
			h.Text = "Hours";
			h.Location = new Point( leftMargin, yPos );
			Controls.Add( h );
		
			hoursTextBox = new TextBox();
			hoursTextBox.Location = new Point( 200, yPos );
			Controls.Add( hoursTextBox );
			
			// minutes
			Label minutes = new Label();
			minutes.Text = "Minutes";
			minutes.Location = new Point( 330, yPos );
			Controls.Add( minutes );
			
			// minutes
			minutesTextBox = new TextBox();
			minutesTextBox.Width = 40;
			
			// Minutes shares the Hours row, with its label at x 330 and a 40-pixel box at x 430.
			minutesTextBox.Location = new Point( 430, yPos );
			Controls.Add( minutesTextBox );
			
			// category
			yPos += 40;
			
			Label cat = new Label();
			cat.Text = "Category";
			cat.Location = new Point( leftMargin, yPos );
			Controls.Add( cat );
		
			categoryComboBox = new ComboBox();
			categoryComboBox.Location = new Point( 200, yPos );
        	categoryComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			
			// NO CATEGORY is an ordinary item, so when it is selected it is saved as the category
			// text like any other name.
			categoryComboBox.Items.Add( "NO CATEGORY" );
			
			// Each click reloads the items, which picks up categories added through the Manage
			// form.
			categoryComboBox.Click += new EventHandler( CategoryComboBoxClicked );
			
			List<TimeLogTaskCategory> categories = new List<TimeLogTaskCategory>();
        	
        	categories = TimeLogTaskCategory.GetCategoriesByPatientId( ObmeLio.conn, activePatientId );
        	
        	foreach (TimeLogTaskCategory category in categories )
        	{
        		categoryComboBox.Items.Add( category.Name );
        	}
        	
        	if ( categoryComboBox.Items.Count > 0 )
        	{
        		// FindString matches by prefix, and NO CATEGORY is item 0, so the search returns
        		// index 0.
        		categoryComboBox.SelectedIndex = categoryComboBox.FindString( "NO CATEGORY" );
        	}
			
			Controls.Add( categoryComboBox );
			
			// manage button
			Button manageButton = new Button();
			manageButton.Text = "Manage";
			
			manageButton.Location = new Point( 340, yPos );
			
			manageButton.Click += new EventHandler( ManageCategoriesButtonClicked );
			Controls.Add( manageButton );
			
			// invoice line item
			
			yPos += 40;
			
			Label invLineItem = new Label();
			invLineItem.Text = "Invoice Line Item";
			invLineItem.Location = new Point( leftMargin, yPos );
			invLineItem.Width += 20;
			
			Controls.Add( invLineItem );
			
			lineItemTextBox = new TextBox();
			lineItemTextBox.Location = new Point( 200, yPos );
			lineItemTextBox.Size = new Size(300, 50);
			
			lineItemTextBox.ScrollBars = ScrollBars.Vertical;
			lineItemTextBox.WordWrap = true;
			lineItemTextBox.Multiline = true;

			Controls.Add( lineItemTextBox );
			
			// notes
			
			yPos += 60;
			
        	Label n = new Label();
        	n.Location = new Point( leftMargin, yPos );
        	n.Text = "Notes";
        	Controls.Add( n );
        	
        	notesTextBox = new TextBox();
        	notesTextBox.Size = new Size(300, 80);
        	notesTextBox.Location = new Point(200, yPos);
        	notesTextBox.Multiline = true;
        	notesTextBox.WordWrap = true;
        	notesTextBox.ScrollBars = ScrollBars.Vertical;

        	Controls.Add( notesTextBox );
		}
        
        
        /// <summary>
        /// Show opens the manager without blocking, so this form stays usable; new categories
        /// appear here on the next click of the category box.
        /// </summary>
        private void ManageCategoriesButtonClicked( object sender, EventArgs e )
        {
        	TimeLogTaskManageCategoriesForm form = new TimeLogTaskManageCategoriesForm( activePatientId );
        	
        	form.Show();
        }
        
        /// <summary>
        /// Rebuilds the items from the database on every click and selects NO CATEGORY again. Any
        /// category picked earlier, or loaded for editing, is therefore replaced by NO CATEGORY
        /// whenever the box is clicked.
        /// </summary>
        private void CategoryComboBoxClicked( object sender, EventArgs e )
        {
        	categoryComboBox.Items.Clear();
        	
        	categoryComboBox.Items.Add( "NO CATEGORY" );
			
        	List<TimeLogTaskCategory> categories = new List<TimeLogTaskCategory>();
        	
        	categories = TimeLogTaskCategory.GetCategoriesByPatientId( ObmeLio.conn, activePatientId );
        	
        	foreach (TimeLogTaskCategory category in categories )
        	{
        		categoryComboBox.Items.Add( category.Name );
        	}
        	
        	if ( categoryComboBox.Items.Count > 0 )
        	{
        		categoryComboBox.SelectedIndex = categoryComboBox.FindString( "NO CATEGORY" );
        	}
        }
        
        /// <summary>
        /// Only fills the two text boxes, so the values are stored only if Save is pressed later.
        /// Clearing timerForm lets the next Timer click open a fresh TimerForm.
        /// </summary>
        public void UpdateHoursAndMinutes( long hours, long minutes )
        {
        	hoursTextBox.Text = hours.ToString();
        	minutesTextBox.Text = minutes.ToString();
        	
        	timerForm = null;
        }

        private void TimerButtonClicked( Object sender, EventArgs evt )
        {
			// starting a timer session
			
			// we should have a valid editTaskId
			if ( editTaskId > 0 )
			{
				if ( timerForm == null  )
				{
					timerForm = new TimerForm( this, editTaskId );
					
					timerForm.Show();
				}
				else
				{
					timerForm.BringToFront();
				}
			}
			else
			{
				MessageBox.Show( "You can only use the timer for existing tasks." );
			}
        }
        
        /// <summary>
        /// Both buttons sit 80 pixels above the window's bottom edge. this.Height includes the
        /// border and title bar, so it must be read after InitializeComponent sets ClientSize.
        /// </summary>
        private void MakeButtons()
        {
        	// save button
			saveButton = new Button();
			saveButton.Text = "Save";
			
			saveButton.Location = new Point( 450, this.Height - 80 );
			
			saveButton.Click += new EventHandler( SaveButtonClicked );
			this.Controls.Add( saveButton );

			// cancel button
			cancelButton = new Button();
			cancelButton.Text = "Cancel";
			
			cancelButton.Location = new Point( 50, this.Height - 80 );
			
			cancelButton.Click += new EventHandler( CancelButtonClicked );
			
			this.Controls.Add(cancelButton);

        }
        
        /// <summary>
        /// A null result from GetById leaves every field at its default. Stored dates are DateTime
        /// tick counts of 100 nanoseconds each, so 864000000000 ticks is one day; they are parsed
        /// back into DateTime values here.
        /// </summary>
        private void LoadDataForEditing(long taskId )
        {
        	// get the task from the database with taskId and fill in the
        	// fields ready for editing
        	
        	TimeLogTask tlt = TimeLogTask.GetById( ObmeLio.conn, taskId );
        	
        	if ( tlt != null)
        	{
        		completedComboBox.SelectedItem = tlt.Completed;
        		// FindStringExact ignores case but not the rest of the name, and -1 (no match)
        		// clears the selection.
        		categoryComboBox.SelectedIndex = categoryComboBox.FindStringExact( tlt.Category ); 

        		titleTextBox.Text = tlt.Title;
        		descriptionTextBox.Text = tlt.Description;
        		
        		priorityComboBox.SelectedItem = tlt.Priority;
        		
        		if ( !string.IsNullOrEmpty( tlt.TargetDate ) )
        		{
        			targetDatePicker.Value = new DateTime( Int64.Parse( tlt.TargetDate ) );
        		}
        		
        		if ( !string.IsNullOrEmpty( tlt.DateStarted ) )
        		{
        			startDatePicker.Value = new DateTime( Int64.Parse( tlt.DateStarted ) );
        		}
        		
        		notesTextBox.Text = tlt.Notes;
        		// Hours and minutes are shown as plain numbers, and Save parses them back with
        		// Int64.Parse.
        		hoursTextBox.Text = tlt.Hours.ToString();
        		minutesTextBox.Text = tlt.Minutes.ToString();
        		lineItemTextBox.Text = tlt.LineItem;
        		billableComboBox.SelectedItem = tlt.Billable;
        	}
        }
        
        /// <summary>
        /// Builds a fresh TimeLogTask from the fields for both insert and update, so on update
        /// every field shown replaces the stored value except the ones copied back from the stored
        /// row.
        /// </summary>
        private void SaveButtonClicked( Object sender, EventArgs evt )
        {
        	// save the new entry
        	
        	// validate this form
        	// title is required
        	if ( titleTextBox.Text.Equals( "" ) == true )
        	{
        		MessageBox.Show( "Title is required");
        	}
        	else
        	{
        		// Create a new TimeLogTask and save it to the DB
        		// if we are editing an existing task, pull the existing 
        		// task from the DB and update it
        		
        		TimeLogTask tlt = new TimeLogTask();
        		
        		tlt.ParentId = parentNodeId;
        		tlt.PatientId = activePatientId;
        		tlt.ProjectId = this.projectId;
        		
        		tlt.Title = titleTextBox.Text;
        		// DateCreated gets the current time here; an edit keeps the stored one below.
        		tlt.DateCreated = DateTime.Now.Ticks.ToString();
        		tlt.Description = descriptionTextBox.Text;
        		tlt.Priority = (string)priorityComboBox.SelectedItem;
        		tlt.Completed = (string)completedComboBox.SelectedItem;
				// The selection is null when an edited task's stored category matched no item, and
				// Category is then left unset.
				if ( categoryComboBox.SelectedItem != null )
				{
					tlt.Category = (string)categoryComboBox.SelectedItem;
				}
				tlt.LineItem = lineItemTextBox.Text;
        		
        		
        		// DateCompleted is set to the current time on a save marked YES; an edit of a task
        		// already completed keeps the stored one below.
        		if ( tlt.Completed == "YES" )
        		{
        			tlt.DateCompleted = DateTime.Now.Ticks.ToString();
        		}
        		else
        		{
        			tlt.DateCompleted = "";
        		}
        		
        		// Both pickers are saved as tick counts written as strings, matching the parsing
        		// in LoadDataForEditing.
        		tlt.TargetDate = targetDatePicker.Value.Ticks.ToString();
        		tlt.Notes = notesTextBox.Text;
        		tlt.DateStarted = startDatePicker.Value.Ticks.ToString();
  
        		try
        		{
        			// An empty box is skipped and leaves the value TimeLogTask starts with. Text
        			// such as "1.5" or "abc" makes Int64.Parse throw, and the return keeps the
        			// form open with nothing saved; "-2" parses and is accepted.
        			if ( hoursTextBox.Text != "" )
        			{
        				tlt.Hours = Int64.Parse(hoursTextBox.Text);
        			}
        			
        			if ( minutesTextBox.Text != "" )
        			{
        				tlt.Minutes = Int64.Parse(minutesTextBox.Text);
        			}
        		}
        		catch (Exception)
        		{
        			MessageBox.Show("Both Hours and Minutes must be Numeric" );
        			return;
        		}

        		tlt.Billable = (string)billableComboBox.SelectedItem;
        		
        		if ( editTaskId == 0 )
        		{
        			// new task
        			TimeLogTask.Insert( ObmeLio.conn, tlt );
        		}
        		else
        		{
        			// existing task - set the id for update
        			tlt.Id = editTaskId;
        			
        			// we need to ensure the ProjectId is not changeable
        			TimeLogTask oTLT = TimeLogTask.GetById( ObmeLio.conn, tlt.Id );
        			// The project id and creation time come from the stored row, overriding the
        			// values set above; ParentId and PatientId still come from this form.
        			tlt.ProjectId = oTLT.ProjectId;
        			tlt.DateCreated = oTLT.DateCreated;
        			// If the stored task is NO and it is saved as YES, the completion time is the
        			// current time set above. If both are YES, the stored time is kept. Saving NO
        			// stores an empty string.
        			if ( tlt.Completed == "YES" && oTLT.Completed == "YES" )
        			{
        				tlt.DateCompleted = oTLT.DateCompleted;
        			}
        			
        			TimeLogTask.Update( ObmeLio.conn, tlt );
        		}
		
				// we need to update the TimeLogTabPage data
				TimeLogTabPage.LoadTree();
				
				// dispose of the Add Task form
        		this.Close();
        	}
        }

        /// <summary>
        /// Closes without touching the database.
        /// </summary>
        private void CancelButtonClicked( Object sender, EventArgs e )
        {
        	// dispose of the form
           	this.Close();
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
        /// The manual start position places the window at screen point 350,40, and the 550x620
        /// client area is what MakeButtons relies on.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(550, 620);
            this.Text = "Add Task Item";
            this.StartPosition = FormStartPosition.Manual;
            this.Location = new Point(350, 40);
        }
    }
}
