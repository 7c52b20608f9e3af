/*
 * Times work on one stored task in a small dialog. The constructor loads the task by id and seeds
 * the counters with the hours and minutes it already holds. Start runs a one-second Windows Forms
 * timer whose ticks advance an h:mm:ss display. Stop saves the new hours and minutes back to the
 * task, passes them to the AddTaskForm given to the constructor if there is one, and closes the
 * form.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace ObmeLio
{
    public class TimerForm : Form
    {
        /// <summary>
        /// May be null; Stop then only saves and closes.
        /// </summary>
        private AddTaskForm taskForm;
        private long taskId;
        private Label totalTimeLabel;
        private Label titleLabel;

        private TimeLogTask task;
        /// <summary>
        /// The counters start from the task's stored values, and seconds always starts at 0.
        /// </summary>
        private long hours;
        private long minutes;
        private long seconds;
        /// <summary>
        /// This is a System.Windows.Forms.Timer, so Tick runs on the UI thread and can set label
        /// text directly.
        /// </summary>
        Timer timer = new Timer();

        private void BuildLayout()
        {
            titleLabel = new Label();
            titleLabel.Text = "Task Title: " + task.Title;
            titleLabel.Location = new Point( 50, 15 );
            titleLabel.Font = new Font( "Microsoft Sans Serif", 14, FontStyle.Bold );
            titleLabel.Width = 300;
            this.Controls.Add( titleLabel );


            totalTimeLabel = new Label();
            totalTimeLabel.Location = new Point( 100, 45 );
            totalTimeLabel.Height = 60;
            totalTimeLabel.Width = 300;
            totalTimeLabel.Font = new Font( "Microsoft Sans Serif", 32, FontStyle.Bold );
            this.Controls.Add( totalTimeLabel );

            // Hides the title bar's close, minimize and maximize buttons, which leaves Stop as the
            // on-form way to close.
            this.ControlBox = false;
            InitTimer();
        }

        private void MakeButtons()
        {
            Button startButton = new Button();
            startButton.Text = "Start";
            // Height is the whole form height set by InitializeComponent, so this must run after
            // it; it places both buttons 80 pixels above the bottom edge.
            startButton.Location = new Point( 30, this.Height - 80 );
            startButton.Click += new EventHandler( StartButtonClicked );
            this.Controls.Add( startButton );

            Button stopButton = new Button();
            stopButton.Text = "Stop";
            stopButton.Location = new Point( 280, this.Height - 80 );
            stopButton.Click += new EventHandler( StopButtonClicked );
            this.Controls.Add( stopButton );
        }

        private void StartButtonClicked( object sender, EventArgs evt )
        {
            timer.Start();
        }

        private void StopButtonClicked( object sender, EventArgs evt )
        {
            timer.Stop();

            // Only hours and minutes are stored and leftover seconds are dropped, so stopping at
            // 0:12:45 saves 0 hours 12 minutes.
            task.Hours = hours;
            task.Minutes = minutes;
            TimeLogTask.Update( ObmeLio.conn, task );

            if( taskForm != null )
            {
                taskForm.UpdateHoursAndMinutes( hours, minutes );
            }

            this.Close();
        }

        private void TimerTick( object sender, EventArgs e )
        {
            // Carries in two steps: from 1:59:59 one tick makes seconds 60, which resets to 0 and
            // raises minutes to 60, which resets to 0 and raises hours, giving 2:00:00.
            seconds++;
            if( seconds >= 60 ) // seconds
            {
                minutes++;
                seconds = 0;
            }
            if( minutes >= 60 ) // minutes
            {
                hours++;
                minutes = 0;
            }

            String s = seconds.ToString();
            String m = minutes.ToString();
            // Minutes and seconds below 10 get a leading zero and hours never do, so 3 hours 5
            // minutes 7 seconds shows as 3:05:07.
            if( seconds < 10 )
            {
                s = "0" + seconds.ToString();
            }
            if( minutes < 10 )
            {
                m = "0" + minutes.ToString();
            }

            totalTimeLabel.Text = hours.ToString() + ":" + m + ":" + s;
        }

        private void InitTimer()
        {
            String m = minutes.ToString();
            if( minutes < 10 )
            {
                m = "0" + minutes.ToString();
            }

            // Shows the starting value before any tick with seconds fixed at :00, so a stored 1
            // hour 4 minutes shows 1:04:00; the timer is not started here.
            totalTimeLabel.Text = hours.ToString() + ":" + m + ":00";
        }

        private System.ComponentModel.IContainer components = null;

        public TimerForm( AddTaskForm addTaskForm, long tId )
        {
            taskForm = addTaskForm;
            taskId = tId;

            InitializeComponent();
            timer.Interval = 1000; // 1 second
            timer.Tick += new EventHandler( TimerTick );

            // Loaded before BuildLayout, which reads task.Title and, through InitTimer, the hours
            // and minutes.
            task = TimeLogTask.GetById( ObmeLio.conn, taskId );
            hours = task.Hours;
            minutes = task.Minutes;
            seconds = 0;

            BuildLayout();
            MakeButtons();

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
            this.ClientSize = new System.Drawing.Size( 390, 150 );
            this.Text = "Task Timer";
            this.Name = "TaskTimerForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Location = new System.Drawing.Point( 350, 40 );
        }
    }
}
