/*
 * Wraps a BigCalendar in a tab page named Calendar and forwards the active patient id and redraw
 * resets to it. BuildLayout must run first, as the constructor ensures, because SetActivePatientId
 * and ResetAlreadyDrawn both use the calendar field it sets.
 */
using System.Drawing;
using System.Windows.Forms;

namespace ObmeLio
{
    class CalendarTabPage : TabPage
    {
        private long activePatientId;
        private BigCalendar calendar;

        public CalendarTabPage()
        {

            this.Name = "Calendar";
            this.Text = "Calendar";
            BuildLayout();
            ObmeLio.SetTheme(this);
        }

        /// <summary>
        /// Hands the id on to the BigCalendar built in BuildLayout and redraws it.
        /// </summary>
        public void SetActivePatientId(long id)
        {
            activePatientId = id;
            calendar.SetActivePatientId(id);
        }

        private void BuildLayout()
        {
            // activePatientId is still 0 here; the real id arrives later through
            // SetActivePatientId.
            calendar = new BigCalendar(activePatientId);
            Controls.Add(calendar);






            MonthCalendar monthCalendar1 = new MonthCalendar();
            monthCalendar1.Location = new Point(0, 0);
            monthCalendar1.Size = new Size(100, 100);

        }

        public void ResetAlreadyDrawn() {
            calendar.ResetAlreadyDrawn();

        }

        public void PaintEvent(object sender, PaintEventArgs evt)
        {

        }

    }
}
