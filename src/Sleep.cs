/*
 * Stores and reads sleep entries in an SQLite SLEEP table, one row per entry, through static
 * methods that each take an open connection. CreateTable must have run on the connection before
 * the other methods are used. GetById and GetAllByPatientId both pass each result row to Read,
 * which builds a Sleep and its list text. Insert and Update share AddParameters, so both write the
 * same columns with null texts turned into "". Every method catches its own exceptions, reports
 * them to Util.Error under "Sleep." plus its own name, and then returns a default instead of
 * throwing.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.Reflection;

namespace ObmeLio
{
    /// <summary>
    /// One night's sleep of a patient, a row of the SLEEP table. Date holds DateTime ticks as text;
    /// FromTime and ToTime hold the texts of AddSleepForm's time lists.
    /// </summary>
    class Sleep
    {
        /// <summary>
        /// Backing fields for the properties below. Read fills all of them from one row, and
        /// nothing else sets listDisplayMember, so a Sleep made with new keeps it null until it is
        /// read back from the table.
        /// </summary>
        private long id;
        private long patientId;
        private string date;
        private string fromTime;
        private string toTime;
        private string awakenings;
        private string notes;
        private string listDisplayMember;

        public long Id { get => id; set => id = value; }
        public long PatientId { get => patientId; set => patientId = value; }
        public string Date { get => date; set => date = value; }
        public string FromTime { get => fromTime; set => fromTime = value; }
        public string ToTime { get => toTime; set => toTime = value; }
        public string Awakenings { get => awakenings; set => awakenings = value; }
        public string Notes { get => notes; set => notes = value; }
        // The text the tab's list shows: the date with the from and to times.
        public string ListDisplayMember { get => listDisplayMember; set => listDisplayMember = value; }

        public Sleep()
        {
        }

        public static void CreateTable(SQLiteConnection conn)
        {
            try
            {
                // IF NOT EXISTS leaves an existing table and its rows untouched, so this can run
                // on every start.
                string sql = "CREATE TABLE IF NOT EXISTS SLEEP ";
                sql += "(";
                // AUTOINCREMENT makes SQLite hand out ids that only grow, which Insert relies on
                // when it reads MAX(ID) back as the new row's id.
                sql += "ID INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, ";
                sql += "PATIENT_ID INTEGER, ";
                sql += "DATE TEXT, ";
                sql += "FROM_TIME TEXT, ";
                sql += "TO_TIME TEXT, ";
                sql += "AWAKENINGS TEXT, ";
                sql += "NOTES TEXT ";
                sql += ")";
                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                cmd.ExecuteNonQuery();
                Debug.WriteLine("SLEEP TABLE CREATED");
            }
            catch (Exception ex)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Expects a reader positioned on a SLEEP row. The direct casts throw on NULL, but rows
        /// written through AddParameters hold "" in every text column, so they always cast. With
        /// FromTime "22:00" and ToTime "06:30", the list text is the short date, two spaces, then
        /// "22:00 - 06:30".
        /// </summary>
        private static Sleep Read(SQLiteDataReader reader)
        {
            Sleep sleep = new Sleep();
            sleep.Id = (long)reader["ID"];
            sleep.PatientId = (long)reader["PATIENT_ID"];
            sleep.Date = (string)reader["DATE"];
            sleep.FromTime = (string)reader["FROM_TIME"];
            sleep.ToTime = (string)reader["TO_TIME"];
            sleep.Awakenings = (string)reader["AWAKENINGS"];
            sleep.Notes = (string)reader["NOTES"];
            sleep.ListDisplayMember = Database.FormatShortDate(sleep.Date) + "  " + sleep.FromTime + " - " + sleep.ToTime;
            return sleep;
        }

        /// <summary>
        /// Returns null when no row has this id or the read fails.
        /// </summary>
        public static Sleep GetById(SQLiteConnection conn, long id)
        {
            Sleep sleep = null;
            try
            {
                string sql = "SELECT * FROM SLEEP WHERE ID = @id";
                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                cmd.Parameters.AddWithValue("@id", id);
                SQLiteDataReader reader = cmd.ExecuteReader();
                // ID is the primary key, so this loop runs at most once; when no row matches,
                // sleep stays null.
                while (reader.Read())
                {
                    sleep = Read(reader);
                }
            }
            catch (Exception ex)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex);
            }
            return sleep;
        }

        /// <summary>
        /// The patient's entries, newest date first.
        /// </summary>
        public static List<Sleep> GetAllByPatientId(SQLiteConnection conn, long patientId)
        {
            // Created before the try, so a failure still returns a list: either empty or holding
            // the rows read before the error.
            List<Sleep> list = new List<Sleep>();
            try
            {
                // Tick strings of present-day dates have the same length, so text order is date
                // order.
                string sql = "SELECT * FROM SLEEP WHERE PATIENT_ID = @patientId ORDER BY DATE DESC";
                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                cmd.Parameters.AddWithValue("@patientId", patientId);
                SQLiteDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    list.Add(Read(reader));
                }
            }
            catch (Exception ex)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex);
            }
            return list;
        }

        public static void DeleteById(SQLiteConnection conn, long id)
        {
            try
            {
                // An id with no row deletes nothing and raises no error.
                string sql = "DELETE FROM SLEEP WHERE ID = @id";
                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                cmd.Parameters.AddWithValue("@id", id);
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Returns the new row's id, or 0 when the insert fails. Null texts are stored as "".
        /// </summary>
        public static int Insert(SQLiteConnection conn, Sleep s)
        {
            // Stays 0 unless the id read below succeeds, which gives the failure value the summary
            // describes.
            long id = 0;
            try
            {
                string sql = "INSERT INTO SLEEP ( ";
                sql += "ID, PATIENT_ID, DATE, FROM_TIME, TO_TIME, AWAKENINGS, NOTES ) ";
                // Passing null for the INTEGER PRIMARY KEY makes SQLite assign the next id itself.
                sql += "VALUES ( null, @patientId, @date, @fromTime, @toTime, @awakenings, @notes )";
                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                AddParameters(cmd, s);
                cmd.ExecuteNonQuery();

                // Runs only after a successful insert, so the table has at least one row and MAX
                // is never NULL here; the highest id is taken as the new row's.
                sql = "SELECT MAX(ID) AS MAX_ID FROM SLEEP";
                cmd = new SQLiteCommand(sql, conn);
                SQLiteDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    id = (long)reader["MAX_ID"];
                }
            }
            catch (Exception ex)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex);
            }
            return (int)id;
        }

        /// <summary>
        /// Overwrites every column, PATIENT_ID included, of the row with s.Id.
        /// </summary>
        public static void Update(SQLiteConnection conn, Sleep s)
        {
            try
            {
                string sql = "UPDATE SLEEP SET ";
                sql += "PATIENT_ID = @patientId, ";
                sql += "DATE = @date, ";
                sql += "FROM_TIME = @fromTime, ";
                sql += "TO_TIME = @toTime, ";
                sql += "AWAKENINGS = @awakenings, ";
                sql += "NOTES = @notes ";
                sql += "WHERE ID = @id";
                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                AddParameters(cmd, s);
                // @id is added after the shared parameters; values bind to placeholders by name,
                // so the order of the calls doesn't matter.
                cmd.Parameters.AddWithValue("@id", s.Id);
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Fills the six value parameters that both Insert and Update use. Each text falls back to
        /// "", so no text column written here ever holds NULL.
        /// </summary>
        private static void AddParameters(SQLiteCommand cmd, Sleep s)
        {
            cmd.Parameters.AddWithValue("@patientId", s.PatientId);
            cmd.Parameters.AddWithValue("@date", s.Date ?? "");
            cmd.Parameters.AddWithValue("@fromTime", s.FromTime ?? "");
            cmd.Parameters.AddWithValue("@toTime", s.ToTime ?? "");
            cmd.Parameters.AddWithValue("@awakenings", s.Awakenings ?? "");
            cmd.Parameters.AddWithValue("@notes", s.Notes ?? "");
        }
    }
}
