/*
 * Holds one drawn calendar cell: its column, screen rectangle, day number, and month and year as
 * text. BigCalendar.Draw fills one per day of the month, and clicks are matched against DayRect.
 */
using System;
using System.Drawing;

namespace ObmeLio
{
    public class Day
    {
        /// <summary>
        /// These values match the grid column in BigCalendar.Draw, whose week starts on Sunday in
        /// column 0.
        /// </summary>
        public const int SUNDAY = 0;
        public const int MONDAY = 1;
        public const int TUESDAY = 2;
        public const int WEDNESDAY = 3;
        public const int THURSDAY = 4;
        public const int FRIDAY = 5;
        public const int SATURDAY = 6;
        private int dayOfWeek;
        private Rectangle dayRect;
        private int dayNumber;
        private string dayOfWeekAsString;
        private string monthAsString;
        private string month;
        private string year;

        public int DayOfWeek {
            get { return dayOfWeek; }
            set { dayOfWeek = value; }
        }

        public Rectangle DayRect {
            get { return dayRect; }
            set { dayRect = value; }
        }

        public int DayNumber {
            get { return dayNumber; }
            set { dayNumber = value; }
        }

        public string DayOfWeekAsString {
            get { return dayOfWeekAsString; }
            set { dayOfWeekAsString = value; }
        }

        /// <summary>
        /// The month number as text, such as "3" for March, which Draw parses back with
        /// Int32.Parse.
        /// </summary>
        public string Month {
            get { return month; }
            set { month = value; }
        }

        public string Year {
            get { return year; }
            set { year = value; }
        }

        /// <summary>
        /// The full month name in the current culture, unlike the English names in the month combo
        /// box.
        /// </summary>
        public string MonthAsString {
            get { return monthAsString; }
            set { monthAsString = value; }
        }
    }
}
