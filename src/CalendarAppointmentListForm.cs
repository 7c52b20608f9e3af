/*
 * Lists one patient's appointments for one calendar day in a grid and lets the user add, edit or
 * remove them. The constructor stores the patient id and Day in static fields, builds the buttons,
 * the grid and a date heading, then fills the grid with LoadList. LoadList queries by day, month
 * and year and keeps each CalendarAppointment object in the hidden first column. Edit,
 * double-click and Remove read the appointment back from that column, while Add and Edit open
 * AddCalendarAppointmentForm modally. Done needs SetCalendar to have been called, because it
 * resets and repaints that calendar before closing.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using System.Reflection;

namespace ObmeLio
{
	public class CalendarAppointmentListForm : Form
    {
        /// <summary>
        /// These are static so the public static LoadList can refill the grid without an instance.
        /// Every instance shares them, so the grid, patient and day of the most recently
        /// constructed form are the ones used.
        /// </summary>
        private static DataGridView dataGridView;
        private static long activePatientId;
        private static Day day;
        /// <summary>
        /// Set only through SetCalendar; DoneButtonClicked dereferences it, so it must be set
        /// before Done is pressed.
        /// </summary>
        public BigCalendar calendar;

        private System.ComponentModel.IContainer components = null;

        public CalendarAppointmentListForm(long patientId, Day d)
        {
        	InitializeComponent();
            
        	activePatientId = patientId;
            // Both static fields must be set before BuildLayout, because ShowDate reads day, and
            // before LoadList, which queries with both.
            day = d;

        	BuildLayout();
            LoadList();

            ObmeLio.SetTheme(this);
        }
        
        public void SetCalendar( BigCalendar cal )
        {
            calendar = cal;
        }

        private void BuildLayout()
        {
            this.Font = new Font("Microsoft Sans Serif", 10, FontStyle.Regular);
            
            MakeButtons();

            MakeGridView();
            
            ShowDate();
        }
        
        /// <summary>
        /// The heading joins the day name, day number, month name and year with spaces, in 14 point
        /// text across the window width less 20 pixels.
        /// </summary>
        private void ShowDate()
        {
        	Label l = new Label();
			l.Font = new Font("Microsoft Sans Serif", 14, FontStyle.Regular);
        	l.Location = new Point( 10, 20 );
        	l.Width = (this.Width - 20);

        	string text = day.DayOfWeekAsString + " "
        	  + day.DayNumber + " " + day.MonthAsString + " " + day.Year;
        	
        	l.Text = text;
        	
        	this.Controls.Add( l );
        }
        
        /// <summary>
        /// Asks for confirmation only when a row is selected and takes the appointment from the
        /// current row's hidden cell. After deleting by id, LoadList clears the grid and rebuilds
        /// it from the database. Errors appear in a message box rather than going through
        /// Util.Error.
        /// </summary>
        private void DeleteButtonClicked( Object sender, EventArgs evt )
        {
						
			try
			{
        	if ( dataGridView.SelectedRows.Count > 0 )
				{
        		if ( Util.AreYouSure() )
				{
				// get the selected appointment
				CalendarAppointment selectedEntry;
				selectedEntry = (CalendarAppointment)dataGridView.Rows[dataGridView.CurrentRow.Index].Cells[0].Value;
				
				
				if ( selectedEntry != null )
				{
					// remove the appointment
					CalendarAppointment.DeleteById( ObmeLio.conn, selectedEntry.Id );
					
					// remove the row from the DataGridView
					dataGridView.Rows.RemoveAt( dataGridView.SelectedRows[0].Index );
					//  re-load the list
					LoadList();
				}
				
				}
				}
			
			} // try
			catch ( Exception e )
			{
				MessageBox.Show( "Error in CalendarAppointmentListForm.DeleteButtonClicked(): " + e.Message );
			}
        }

        private void MakeButtons()
        {
        	// Done button
        	Button doneButton = new Button();
			doneButton.Text = "Done";
			
			// All buttons share the row 70 pixels above the window's bottom edge. Done, Remove and
			// Edit sit at x 20, 110 and 200, and the widened Add button sits 200 pixels from the
			// right edge.
			doneButton.Location = new Point( 20, this.Height - 70 );
			
			doneButton.Click += new EventHandler( DoneButtonClicked );
			this.Controls.Add( doneButton );
						
			// Delete button
			Button deleteButton = new Button();
        	deleteButton.Text = "Remove";

			deleteButton.Location = new Point( 110, this.Height - 70 );
        	
        	deleteButton.Click += new EventHandler( DeleteButtonClicked);
			this.Controls.Add( deleteButton );
			
			// "Edit" button
			Button editButton = new Button();
			editButton.Text = "Edit";
			
			editButton.Location = new Point( 200, this.Height - 70 );
			
			editButton.Click += new EventHandler( EditButtonClicked );
			this.Controls.Add( editButton );
			
			// "Add Appointment" button
			Button addAppointmentButton = new Button();
			addAppointmentButton.Text = "Add Appointment";
			addAppointmentButton.Width += 80;
			
			addAppointmentButton.Click += new EventHandler( AddAppointmentButtonClicked );
			
			addAppointmentButton.Location = new Point( this.Width - 200, this.Height - 70 );
			
			this.Controls.Add( addAppointmentButton );
        }
        
        
        private void AddAppointmentButtonClicked( Object sender, EventArgs evt )
        {
        	// Passes 0 where Edit passes the selected appointment's id. ShowDialog blocks until
        	// that form closes, and Dispose is needed afterward because a form shown modally is
        	// not disposed when it closes.
        	AddCalendarAppointmentForm addForm = new AddCalendarAppointmentForm( activePatientId, day, 0 );
        	addForm.ShowDialog();
        	addForm.Dispose();
        }
        
        private void EditButtonClicked(Object sender, EventArgs evt )
        {
			// get the id of the selected appointment
			// and pass it to the AddCalendarAppointmentForm form for editing

        	try
			{
		        	if ( dataGridView.SelectedRows.Count > 0 )
					{
		        		CalendarAppointment selectedAppointment;
		        		selectedAppointment = (CalendarAppointment)dataGridView.Rows[dataGridView.CurrentRow.Index].Cells[0].Value;
		        		
		        		if ( selectedAppointment != null )
					       {
		        			// open edit form with the appointment
		        			AddCalendarAppointmentForm editForm = new AddCalendarAppointmentForm( activePatientId, day, selectedAppointment.Id );
		        			
		        			editForm.ShowDialog();
		        			editForm.Dispose();
		        		}
					}
        	}
			catch (Exception e )
			{
				Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e );
			}
        }
        
		private void DoneButtonClicked(Object sender, EventArgs evt )
		{
        	// ResetAlreadyDrawn is called on the calendar before Invalidate queues its repaint.
        	calendar.ResetAlreadyDrawn();
        	
        	// calendar entries may have changed so we need to repaint and persent the existing entries
			calendar.Invalidate();

        	this.Close();
		}
        
        private void ListDoubleClicked( Object sender, EventArgs evt )
        {
			// Does the same as Edit but checks CurrentRow instead of SelectedRows and has no
			// exception handler of its own.
			if ( dataGridView.CurrentRow != null )
			{

			// get the id of the selected appointment
			// and pass it to the AddCalendarAppointmentForm form for editing
			CalendarAppointment selectedAppointment;
			selectedAppointment = ( CalendarAppointment )dataGridView.Rows[dataGridView.CurrentRow.Index].Cells[0].Value;

			if ( selectedAppointment != null )
			{
				// open edit form with the appointment
				AddCalendarAppointmentForm editForm = new AddCalendarAppointmentForm( activePatientId, day, selectedAppointment.Id );
				
				editForm.ShowDialog();
				editForm.Dispose();
			}
			}
        }
        
        /// <summary>
        /// Each row is added as five strings, and then cell 0's value is replaced by the
        /// appointment object itself, which the handlers cast back. index equals the new row's
        /// position because Rows.Clear empties the grid first and AllowUserToAddRows is false.
        /// </summary>
        public static void LoadList()
        {
        	// loads a list from the DB
			try
			{
        	dataGridView.Rows.Clear();
			
			// The day number is passed as a string, while the month and year are passed as the Day
			// gives them.
			List<CalendarAppointment> appointments = CalendarAppointment.GetAllByPatientIdAndDayAndMonthAndYear( activePatientId, day.DayNumber.ToString(), day.Month, day.Year );
	
			int index = 0;
			foreach( CalendarAppointment appointment in appointments )
        	{
				string[] row = { appointment.Id.ToString(), appointment.Type, appointment.Title, appointment.FromTime, appointment.ToTime };
				dataGridView.Rows.Add( row );
        		dataGridView.Rows[index].Cells[0].Value = appointment;
        		// make each row read only
				dataGridView.Rows[index].ReadOnly = true;
				
				// Styles columns 1 to 4 only, skipping the hidden id column 0.
				for ( int i = 1; i < 5; i++ )
				{
					// THEME_BLACK is a separate check, not part of the else-if chain below.
					// THEME_BLACK and THEME_SUBMARINE give black cells, THEME_WHITE white,
					// THEME_CLASSIC system colors, and any other value leaves default styling.
					if ( ObmeLio.GetCurrentTheme( activePatientId ) == ObmeLio.THEME_BLACK )
					{
						// reset the Backgorund and foreground colors
						dataGridView.BackgroundColor = Color.Black;
						dataGridView.Rows[index].Cells[i].Style.BackColor = Color.Black;
						dataGridView.Rows[index].Cells[i].Style.ForeColor = Color.GreenYellow;
						
						// reset the selection colors
						dataGridView.Rows[index].Cells[i].Style.SelectionBackColor = Color.Black;
						dataGridView.Rows[index].Cells[i].Style.SelectionForeColor = Color.Magenta;
						
						dataGridView.GridColor = Color.White;
					}
					
					if ( ObmeLio.GetCurrentTheme( activePatientId ) == ObmeLio.THEME_SUBMARINE )
					{
						//  Black background with Orange text
						
						// reset the Backgorund and foreground colors
						dataGridView.Rows[index].Cells[i].Style.BackColor = Color.Black;
						dataGridView.Rows[index].Cells[i].Style.ForeColor = Color.OrangeRed;
						
						// reset the selection colors
						dataGridView.Rows[index].Cells[i].Style.SelectionBackColor = Color.Black;
						dataGridView.Rows[index].Cells[i].Style.SelectionForeColor = Color.Magenta;
						
						// headers
						dataGridView.RowHeadersDefaultCellStyle.BackColor = Color.Black;
						
						dataGridView.GridColor = Color.White;
					}
					else if ( ObmeLio.GetCurrentTheme( activePatientId ) == ObmeLio.THEME_WHITE )
					{
						//  White background with Black text
						
						// reset the Backgorund and foreground colors
						dataGridView.BackgroundColor = Color.White;
						dataGridView.Rows[index].Cells[i].Style.BackColor = Color.White;
						dataGridView.Rows[index].Cells[i].Style.ForeColor = Color.Black;
						
						dataGridView.GridColor = Color.Black;
					}
					else if ( ObmeLio.GetCurrentTheme( activePatientId ) == ObmeLio.THEME_CLASSIC )
					{
						// reset the Backgorund and foreground colors
						dataGridView.BackgroundColor = SystemColors.Control;
						dataGridView.Rows[index].Cells[i].Style.BackColor = SystemColors.Control;
						dataGridView.Rows[index].Cells[i].Style.ForeColor = SystemColors.ControlText;
						
						dataGridView.GridColor = Color.Black;
					}

				}

        		
				index++;
        	}
			
			dataGridView.ScrollBars = ScrollBars.Both;
			} // try
			catch (Exception e )
			{
				Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e );
			}
        }
        
        /// <summary>
        /// The grid starts at y 50, below the date heading, and is 145 pixels shorter than the
        /// window to leave room for the bottom buttons. Editing happens only in code, and LoadList
        /// also marks each row read-only.
        /// </summary>
        private void MakeGridView()
        {
        	try
        	{
        	// create a data grid view to display the list
			dataGridView = new DataGridView();
			// Column headers use the grid's font in bold.
			dataGridView.ColumnHeadersDefaultCellStyle.Font = new Font( dataGridView.Font , FontStyle.Bold );
			
			dataGridView.Location = new Point( 0, 50 );
			
			dataGridView.AllowUserToAddRows = false;
			dataGridView.SelectionMode = DataGridViewSelectionMode.FullRowSelect;

			dataGridView.Size = new Size( this.Width - 20, this.Height - 145 );
			
			dataGridView.EditMode = DataGridViewEditMode.EditProgrammatically;
			dataGridView.ScrollBars = ScrollBars.Both;
			
			dataGridView.DoubleClick += new EventHandler( ListDoubleClicked );
			
        	dataGridView.ColumnCount = 5;
        	// Column 0 holds the CalendarAppointment object set by LoadList, so it stays hidden.
        	dataGridView.Columns[0].Visible = false;
        	dataGridView.GridColor = System.Drawing.Color.Black;
        	
        	dataGridView.Columns[0].Name = "Id";
        	dataGridView.Columns[1].Name = "Type";
        	dataGridView.Columns[2].Name = "Title";
        	dataGridView.Columns[3].Name = "From Time";
        	dataGridView.Columns[4].Name = "To Time";

        	// single row selection
			dataGridView.MultiSelect = false;
			
			// column widths
			dataGridView.Columns[2].Width = 250;    // title
			dataGridView.Columns[3].Width = 80;
			dataGridView.Columns[4].Width = 80;
					
        	// no columns are frozen
        	for ( int i = 0; i < dataGridView.ColumnCount; i++ )
        	{
        		dataGridView.Columns[i].Frozen = false;
        	}
			
			// attach to the form
			this.Controls.Add( dataGridView );
        	} // try
        	catch (Exception e )
			{
				Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e );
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

        /// <summary>
        /// Sets a 433x250 client area; MakeGridView and MakeButtons size and place their controls
        /// from the resulting window Width and Height.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(433, 250);
            this.Text = "Calendar Appointment List";
            this.Name = "CalendarAppointmentListForm";
            this.StartPosition = FormStartPosition.Manual;
            this.Location = new Point(350, 40);
        }
    }
}
