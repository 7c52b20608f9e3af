/*
 * Persists calendar appointments in the CALENDAR_APPOINTMENT SQLite table and maps its rows to
 * CalendarAppointment objects. The date is kept as four separate text columns (day of week, day
 * number, month, year) and the times as text, so lookups and sorting compare strings, not dates.
 * Insert and Update bind every text field as a parameter and turn null into "", which keeps the
 * (string) casts in the readers working on rows written here. GetById, DeleteById, Insert and
 * Update use the connection passed in, while both list queries read through the shared
 * ObmeLio.conn. Failures go to Util.Error, and each method then returns what it had without
 * rethrowing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using System.Data.SQLite;

namespace ObmeLio
{
    /// <summary>
    /// One appointment row. The properties wrap their fields directly, so a new instance has Id 0,
    /// PatientId 0 and every string null.
    /// </summary>
    class CalendarAppointment
    {
        private long id;
        private long patientId;
        private String title;
        private string dayOfWeek;
        private string dayNumber;
        private string month;
        private string year;
        private string notes;
        private string fromTime;
        private string toTime;
        private string type;

        public CalendarAppointment()
        {
        }

        public long Id { get => id; set => id = value; }
        public string Title { get => title; set => title = value; }
        public long PatientId { get => patientId; set => patientId = value; }
        public string DayOfWeek { get => dayOfWeek; set => dayOfWeek = value; }
        public string DayNumber { get => dayNumber; set => dayNumber = value; }
        public string Month { get => month; set => month = value; }
        public string Year { get => year; set => year = value; }
        public string Notes { get => notes; set => notes = value; }
        public string FromTime { get => fromTime; set => fromTime = value; }
        public string ToTime { get => toTime; set => toTime = value; }
        public string Type { get => type; set => type = value; }

        /// <summary>
        /// Logs only ID, PatientID and Title; the date, time, notes and type fields are not
        /// written.
        /// </summary>
        public void Dump()
        {
            string s = "CalendarAppointment object ";
            s += "\n ID: " + Id.ToString();
            s += "\n PatientID: " + PatientId.ToString();
            s += "\n Title: " + Title;
            Debug.WriteLine(s);
        }
        public static void CreateTable(SQLiteConnection conn)
        {
            try
            {
                // Only ID and PATIENT_ID are integers. Every other column is TEXT, and none of
                // them has a NOT NULL constraint.
                string sql = "CREATE TABLE IF NOT EXISTS CALENDAR_APPOINTMENT ";
                sql += "(";
                sql += "ID INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, ";
                sql += "PATIENT_ID INTEGER, ";
                sql += "TITLE TEXT, ";
                sql += "DAY_OF_WEEK TEXT, ";
                sql += "DAY_NUMBER TEXT, ";
                sql += "MONTH TEXT, ";
                sql += "YEAR TEXT, ";
                sql += "NOTES TEXT, ";
                sql += "FROM_TIME TEXT, ";
                sql += "TO_TIME TEXT, ";
                sql += "TYPE TEXT ";
                sql += ")";
                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                cmd.ExecuteNonQuery();

                Debug.WriteLine("CALENDAR_APPOINTMENT TABLE CREATED");

            }
            catch (Exception e)
            {
                Util.Error(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, e);
            }
        }

        public static void DropTable(SQLiteConnection conn)
        {
            try
            {
                string sql = "DROP TABLE IF EXISTS CALENDAR_APPOINTMENT ";
                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                cmd.ExecuteNonQuery();

                Debug.WriteLine("CALENDAR_APPOINTMENT TABLE DROPPED");

            }
            catch (Exception e)
            {
                Util.Error(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, e);
            }
        }

        /// <summary>
        /// When no row has this id, the returned object keeps its defaults (Id 0, null strings),
        /// and callers must check Id to tell. Id is assigned only inside the loop, so it stays 0 on
        /// a miss. A NULL in any text column makes its (string) cast throw, which lands in the
        /// catch and returns the fields read so far.
        /// </summary>
        public static CalendarAppointment GetById(SQLiteConnection conn, long id)
        {
            CalendarAppointment j = new CalendarAppointment();
            try
            {
                string sql = "SELECT * FROM CALENDAR_APPOINTMENT WHERE ID = " + id.ToString();
                using SQLiteCommand cmd = new SQLiteCommand(sql, conn);

                using SQLiteDataReader rdr = cmd.ExecuteReader();
                while (rdr.Read())
                {
                    j.Id = id;
                    j.PatientId = (long)rdr["PATIENT_ID"];
                    j.Title = (string)rdr["TITLE"];
                    j.DayOfWeek = (string)rdr["DAY_OF_WEEK"];
                    j.DayNumber = (string)rdr["DAY_NUMBER"];
                    j.Month = (string)rdr["MONTH"];
                    j.Year = (string)rdr["YEAR"];
                    j.Notes = (string)rdr["NOTES"];
                    j.FromTime = (string)rdr["FROM_TIME"];
                    j.ToTime = (string)rdr["TO_TIME"];
                    j.Type = (string)rdr["TYPE"];
                }


            }
            catch (Exception e)
            {
                Util.Error(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, e);
            }

            return j;

        }

        /// <summary>
        /// Deleting an id that has no row affects nothing and raises no error.
        /// </summary>
        public static void DeleteById(SQLiteConnection conn, long id)
        {
            try
            {
                string sql = "DELETE FROM CALENDAR_APPOINTMENT WHERE ID = " + id.ToString();
                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                cmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                Util.Error(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, e);
            }
        }

        /// <summary>
        /// Returns the new row's id, or 0 when the insert or the id lookup fails.
        /// </summary>
        public static int Insert(SQLiteConnection conn, CalendarAppointment j)
        {
            long retval = 0;
            try
            {

                string sql = "INSERT INTO CALENDAR_APPOINTMENT ( ";
                sql += "ID, PATIENT_ID, TITLE, DAY_OF_WEEK, DAY_NUMBER, MONTH, YEAR, FROM_TIME, TO_TIME, NOTES, TYPE) ";
                sql += "VALUES ( ";
                // A null ID lets AUTOINCREMENT pick an id above every id the table has used, and
                // the MAX(ID) read below relies on this.
                sql += "null, ";
                sql += j.PatientId.ToString() + ", ";
                // Placeholder order must follow the column list above, where NOTES comes after
                // FROM_TIME and TO_TIME, unlike the order in CreateTable.
                sql += "@title, ";
                sql += "@dayOfWeek, ";
                sql += "@dayNumber, ";
                sql += "@month, ";
                sql += "@year, ";
                sql += "@fromTime, ";
                sql += "@toTime, ";
                sql += "@notes, ";
                sql += "@type ";
                sql += ")";
                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                // ?? "" stores empty text instead of NULL, so later reads that cast each column to
                // string do not fail on this row.
                cmd.Parameters.AddWithValue("@title", j.Title ?? "");
                cmd.Parameters.AddWithValue("@dayOfWeek", j.DayOfWeek ?? "");
                cmd.Parameters.AddWithValue("@dayNumber", j.DayNumber ?? "");
                cmd.Parameters.AddWithValue("@month", j.Month ?? "");
                cmd.Parameters.AddWithValue("@year", j.Year ?? "");
                cmd.Parameters.AddWithValue("@fromTime", j.FromTime ?? "");
                cmd.Parameters.AddWithValue("@toTime", j.ToTime ?? "");
                cmd.Parameters.AddWithValue("@notes", j.Notes ?? "");
                cmd.Parameters.AddWithValue("@type", j.Type ?? "");
                cmd.ExecuteNonQuery();

                // The highest ID in the table is taken as the id of the row just inserted. The
                // table is never empty here, because the insert above succeeded, so MAX(ID) is not
                // NULL.
                sql = "SELECT MAX(ID) AS MAX_ID FROM CALENDAR_APPOINTMENT";
                cmd = new SQLiteCommand(sql, conn);

                SQLiteDataReader rdr = cmd.ExecuteReader();
                while (rdr.Read())
                {
                    retval = (long)rdr["MAX_ID"];
                }






            }
            catch (Exception e)
            {
                Util.Error(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, e);
            }
            // The long id is narrowed to int for the return value.
            return (int)retval;
        }

        /// <summary>
        /// Rewrites every column, PATIENT_ID included, of the row whose ID equals j.Id. An object
        /// with Id 0 from a missed GetById matches no row, and nothing changes.
        /// </summary>
        public static void Update(SQLiteConnection conn, CalendarAppointment j)
        {


            try
            {
                string sql = "UPDATE CALENDAR_APPOINTMENT SET ";
                sql += "TITLE = @title,";
                sql += "DAY_OF_WEEK = @dayOfWeek, ";
                sql += "DAY_NUMBER = @dayNumber, ";
                // PatientId and Id are longs and are concatenated as numeric literals, while the
                // text fields go through parameters.
                sql += "PATIENT_ID = " + j.PatientId.ToString() + ", ";
                sql += "MONTH= @month, ";
                sql += "YEAR = @year, ";
                sql += "FROM_TIME = @fromTime, ";
                sql += "TO_TIME = @toTime,";
                sql += "NOTES = @notes, ";
                sql += "TYPE = @type ";
                sql += " WHERE ID = " + j.Id.ToString();
                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                cmd.Parameters.AddWithValue("@title", j.Title ?? "");
                cmd.Parameters.AddWithValue("@dayOfWeek", j.DayOfWeek ?? "");
                cmd.Parameters.AddWithValue("@dayNumber", j.DayNumber ?? "");
                cmd.Parameters.AddWithValue("@month", j.Month ?? "");
                cmd.Parameters.AddWithValue("@year", j.Year ?? "");
                cmd.Parameters.AddWithValue("@fromTime", j.FromTime ?? "");
                cmd.Parameters.AddWithValue("@toTime", j.ToTime ?? "");
                cmd.Parameters.AddWithValue("@notes", j.Notes ?? "");
                cmd.Parameters.AddWithValue("@type", j.Type ?? "");
                cmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                Util.Error(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, e);
            }
        }

        /// <summary>
        /// This uses the shared ObmeLio.conn rather than a passed connection. A null or empty
        /// searchText returns all of the patient's appointments. Results are ordered by TYPE only,
        /// so order within one type is not fixed. On an error, the rows read so far are returned.
        /// </summary>
        public static List<CalendarAppointment> GetAllByPatientIdAndSearchString(long patientId, string searchText)
        {
            List<CalendarAppointment> appointments = new List<CalendarAppointment>();
            String sql = String.Format("SELECT * FROM CALENDAR_APPOINTMENT WHERE PATIENT_ID = {0} ", patientId);
            // The LIKE clause here and its parameter below are added under the same test, so the
            // placeholder exists only when a value is bound to it.
            if (!String.IsNullOrEmpty(searchText))
            {
                sql += " AND TITLE LIKE @searchText ";
            }
            sql += " ORDER BY TYPE ";

            try
            {
                SQLiteCommand command = new SQLiteCommand(sql, ObmeLio.conn);
                if (!String.IsNullOrEmpty(searchText))
                {
                    // Wrapping the text in % matches it anywhere in TITLE. "dent" matches "Dentist
                    // visit" because SQLite LIKE ignores ASCII case by default.
                    command.Parameters.AddWithValue("@searchText", "%" + searchText + "%");
                }
                SQLiteDataReader dr = command.ExecuteReader();
                while (dr.Read())
                {
                    CalendarAppointment j = new CalendarAppointment();
                    // The schema allows NULL in these text columns. Insert and Update never write
                    // one, and a NULL here would make the cast throw.
                    j.Id = (long)dr["ID"];
                    j.PatientId = (long)dr["PATIENT_ID"];
                    j.Title = (string)dr["TITLE"];
                    j.DayOfWeek = (string)dr["DAY_OF_WEEK"];
                    j.DayNumber = (string)dr["DAY_NUMBER"];
                    j.Month = (string)dr["MONTH"];
                    j.Year = (string)dr["YEAR"];
                    j.Notes = (string)dr["NOTES"];
                    j.FromTime = (string)dr["FROM_TIME"];
                    j.ToTime = (string)dr["TO_TIME"];
                    j.Type = (string)dr["TYPE"];
                    appointments.Add(j);
                }
            }
            catch (Exception e)
            {
                Util.Error(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, e);
            }
            return appointments;

        }

        /// <summary>
        /// Matches day, month and year as exact strings, so callers must pass them in the same form
        /// they were stored: "03" does not find a row saved with day "3". A null argument becomes
        /// "" and finds only rows stored with empty text. Reads through ObmeLio.conn, and on an
        /// error the rows read so far are returned.
        /// </summary>
        public static List<CalendarAppointment> GetAllByPatientIdAndDayAndMonthAndYear(long patientId, string dayNumber, string month, string year)
        {
            List<CalendarAppointment> appointments = new List<CalendarAppointment>();
            String sql = String.Format("SELECT * FROM CALENDAR_APPOINTMENT WHERE PATIENT_ID = {0} ", patientId);
            sql += " AND DAY_NUMBER = @dayNumber ";
            sql += " AND MONTH = @month ";
            sql += " AND YEAR = @year ";
            // FROM_TIME is TEXT and sorts character by character, so "10:00" comes before "9:00".
            // Within one TYPE, times are in clock order only when written with equal width.
            sql += " ORDER BY TYPE, FROM_TIME ";
            try
            {
                SQLiteCommand command = new SQLiteCommand(sql, ObmeLio.conn);
                command.Parameters.AddWithValue("@dayNumber", dayNumber ?? "");
                command.Parameters.AddWithValue("@month", month ?? "");
                command.Parameters.AddWithValue("@year", year ?? "");
                SQLiteDataReader dr = command.ExecuteReader();
                while (dr.Read())
                {
                    CalendarAppointment j = new CalendarAppointment();
                    j.Id = (long)dr["ID"];
                    j.PatientId = (long)dr["PATIENT_ID"];
                    j.Title = (string)dr["TITLE"];
                    j.DayOfWeek = (string)dr["DAY_OF_WEEK"];
                    j.DayNumber = (string)dr["DAY_NUMBER"];
                    j.Month = (string)dr["MONTH"];
                    j.Year = (string)dr["YEAR"];
                    j.Notes = (string)dr["NOTES"];
                    j.FromTime = (string)dr["FROM_TIME"];
                    j.ToTime = (string)dr["TO_TIME"];
                    j.Type = (string)dr["TYPE"];
                    appointments.Add(j);
                }
            }
            catch (Exception e)
            {
                Util.Error(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, e);
            }
            return appointments;

        }
    }
}
