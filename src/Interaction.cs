/*
 * Holds one row of the INTERACTION table and maps it to and from SQLite with static methods:
 * create and drop the table, fetch by id, insert, update, delete, and list by patient. A patient
 * listing can also be filtered by a title match or by a match on INTERACTION_CONTACT names. Each
 * method catches its own exceptions, reports them to Util.Error under the name Type.Method, and
 * returns what it has (an empty object, 0, or a partial list). The fetch, insert, update and
 * delete methods use the connection passed in, while the two listing methods use ObmeLio.conn.
 * Text values go into the SQL through Database.EscapeQuotes, and the contact search binds its
 * pattern as a parameter.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Forms;
using System.Data.SQLite;

namespace ObmeLio
{
    /// <summary>
    /// Plain storage behind properties. The static methods map each property to the column of the
    /// matching name, for example PatientId to PATIENT_ID.
    /// </summary>
    class Interaction
    {
        // keep track of the ID
        private long id;
		private long patientId;
        private string title;
        private string type;
        private string date;
		private string time;
        private string duration;
        private string discussion;
        private string direction;
        private string notes;
        
        public long Id { get => id; set => id = value; }
        public long PatientId { get => patientId; set => patientId = value; }
        public string Title { get => title; set => title = value; }
        public string Type { get => type; set => type = value; }
        public string Date { get => date; set => date = value; }
        public string Time { get => time; set => time = value; }
        public string Duration { get => duration; set => duration = value; }
        public string Discussion { get => discussion; set => discussion = value; }
        public string Direction { get => direction; set => direction = value; }
        public string Notes { get => notes; set => notes = value; }

        public Interaction()
        {
        }
        /// <summary>
        /// Writes only Id, PatientId and Title to the debug output, one per line.
        /// </summary>
        public void Dump()
        {
            string s = "Interaction object ";
            s += "\n ID: " + this.Id.ToString();
            s += "\n PatientID: " + this.PatientId.ToString();
            s += "\n Title: " + this.Title;
			
            Debug.WriteLine(s);
        }
        public static void CreateTable( SQLiteConnection conn)
        {
            try
            {
                // IF NOT EXISTS leaves an existing table and its rows untouched, so this can run
                // on every start.
                string sql = "CREATE TABLE IF NOT EXISTS INTERACTION ";
                sql += "(";
                // AUTOINCREMENT gives each new row an id above every existing one, which Insert
                // depends on when it reads MAX(ID).
                sql += "ID INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, ";
                sql += "PATIENT_ID INTEGER, ";
                sql += "TITLE TEXT, ";
                sql += "TYPE TEXT, ";
                sql += "DATE TEXT, ";
                sql += "TIME TEXT, ";
                sql += "DURATION TEXT, ";
                sql += "DIRECTION TEXT, ";
                sql += "DISCUSSION TEXT, ";
                sql += "NOTES TEXT ";
                sql += ")";

                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                cmd.ExecuteNonQuery();

                Debug.WriteLine("INTERACTION TABLE CREATED");
            }
            catch (Exception e)
            {
                // Failures are reported to Util.Error as Interaction.CreateTable and are not
                // rethrown.
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
            }
        }
        public static void DropTable( SQLiteConnection conn)
        {
            try
            {

                // Dropping removes every stored interaction. INTERACTION_CONTACT rows are not
                // touched here.
                string sql = "DROP TABLE IF EXISTS INTERACTION ";

                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                cmd.ExecuteNonQuery();

                Debug.WriteLine("INTERACTION TABLE DROPPED");
            }
            catch (Exception e)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
            }
        }
        public static Interaction GetById( SQLiteConnection conn, long id)
        {
            Interaction j = new Interaction();

            try
            {
                String tsql = "SELECT * FROM INTERACTION WHERE ID = " + id.ToString();

                using SQLiteCommand cmd = new SQLiteCommand(tsql, conn);

                using SQLiteDataReader reader = cmd.ExecuteReader();

                // ID is the primary key, so the loop runs at most once. When no row matches, the
                // returned object keeps Id 0 and null text fields.
                while (reader.Read())
                {
                    // Id comes from the argument, not from the row.
                    j.Id = id;
                    j.PatientId = (long)reader["PATIENT_ID"];
                    // A NULL in a text column makes its cast throw. The catch reports it, and the
                    // partly filled object is still returned.
                    j.Title = (string)reader["TITLE"];
                    j.Type = (string)reader["TYPE"];
                    j.Date = (string)reader["DATE"];
                    j.Time = (string)reader["TIME"];
                    j.Duration = (string)reader["DURATION"];
                    j.Discussion = (string)reader["DISCUSSION"];
                    j.Direction = (string)reader["DIRECTION"];
                    j.Notes = (string)reader["NOTES"];
                }
            }
            catch (Exception e)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
            }
            return j;
        }
        public static void DeleteById( SQLiteConnection conn, long id)
        {
            try
            {
                // The interaction row is deleted first, then its INTERACTION_CONTACT rows. An
                // exception in the first statement skips the second.
                string tsql = "DELETE FROM INTERACTION WHERE ID = " + id.ToString();
                SQLiteCommand cmd = new SQLiteCommand(tsql, conn);
                cmd.ExecuteNonQuery();

                // also delete any associated Interaction contacts
                tsql = "DELETE FROM INTERACTION_CONTACT WHERE INTERACTION_ID = " + id.ToString();
                cmd = new SQLiteCommand(tsql, conn);
                cmd.ExecuteNonQuery();

            }
            catch (Exception e)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
            }
        }
        public static int Insert( SQLiteConnection conn, Interaction j)
        {
			long id = 0;
            try
            {
                string tsql = "INSERT INTO INTERACTION ( ";
                tsql += "ID, PATIENT_ID, TITLE, TYPE, DATE, TIME, DURATION, DISCUSSION, DIRECTION, NOTES ) ";
                tsql += "VALUES ( ";
                // A null ID lets SQLite assign the next AUTOINCREMENT value.
                tsql += "null, ";
                tsql += j.PatientId.ToString() + ", ";
                tsql += "'" + Database.EscapeQuotes( j.Title) + "', ";
                tsql += "'" + Database.EscapeQuotes( j.Type) + "', ";
                tsql += "'" + Database.EscapeQuotes( j.Date) + "', ";
                tsql += "'" + Database.EscapeQuotes( j.Time) + "', ";
                tsql += "'" + Database.EscapeQuotes( j.Duration) + "', ";
                tsql += "'" + Database.EscapeQuotes( j.Discussion) + "', ";
                tsql += "'" + Database.EscapeQuotes( j.Direction) + "', ";
                tsql += "'" + Database.EscapeQuotes( j.Notes) + "' ";
                tsql += ")";


                SQLiteCommand cmd = new SQLiteCommand(tsql, conn);
                cmd.ExecuteNonQuery();

                // Get ID of new row INsert if there is one
                tsql = "SELECT MAX(ID) AS MAX_ID FROM INTERACTION";
                // The largest ID is read back as the new row's id. Example: with rows 1 to 7
                // present, the insert creates row 8 and MAX(ID) reads back 8.
                cmd = new SQLiteCommand(tsql, conn);

                SQLiteDataReader reader = cmd.ExecuteReader();

                while (reader.Read())
                {
                    id = (long)reader["MAX_ID"];
                }
            }
            catch (Exception e)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
            }
			
			// Narrowed to int. Returns 0 when anything above throws.
			return (int)id;
        }

        public static void Update( SQLiteConnection conn, Interaction j)
        {
            try
            {
                // PatientId is not in the SET list, so an update never moves an interaction to
                // another patient.
                string tsql = "UPDATE INTERACTION SET ";
                tsql += "TITLE = '" + Database.EscapeQuotes( j.Title) + "',";
                tsql += "TYPE = '" + Database.EscapeQuotes( j.Type) + "', ";

                tsql += "DATE = '" + Database.EscapeQuotes( j.Date) + "', ";
                tsql += "TIME = '" + Database.EscapeQuotes( j.Time) +"', ";
                tsql += "DURATION = '" + Database.EscapeQuotes( j.Duration) + "', ";
                tsql += "DISCUSSION = '" + Database.EscapeQuotes(j.Discussion) + "', ";
                tsql += "DIRECTION = '" + Database.EscapeQuotes( j.Direction) + "', ";
                tsql += "NOTES = '" + Database.EscapeQuotes( j.Notes) + "' ";
                // Rows are matched by j.Id alone. Every other column listed above is overwritten.
                tsql += " WHERE ID = " + j.Id.ToString();

                SQLiteCommand cmd = new SQLiteCommand(tsql, conn);
                cmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
            }
        }

        public static List<Interaction> GetAllByPatientIdAndSearchString(long patientId, string searchText)
        {
            /*
             * The results are sorted by date
             */

            List<Interaction> interactions = new List<Interaction>();
            // Uses ObmeLio.conn rather than a connection passed in.
            string sql = string.Format("SELECT * FROM INTERACTION WHERE PATIENT_ID = {0} ", patientId);

            if (!string.IsNullOrEmpty(searchText))
            {
                // With empty or null search text, the title filter is dropped and every
                // interaction of the patient is returned.
                sql += " AND TITLE LIKE '%" + Database.EscapeQuotes(searchText) + "%' ";
            }
            
            // DATE is TEXT, so rows sort by string comparison of the stored dates.
            sql += " ORDER BY DATE ";


            try
            {
                SQLiteCommand cmd = new SQLiteCommand(sql, ObmeLio.conn);
                SQLiteDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    Interaction j = new Interaction();
                    j.Id              = (long)reader["ID"];
                    j.PatientId       = (long)reader["PATIENT_ID"];
                    j.Title           = (string)reader["TITLE"];
                    j.Type            = (string)reader["TYPE"];
                    j.Date            = (string)reader["DATE"];
                    j.Time            = (string)reader["TIME"];
                    j.Duration        = (string)reader["DURATION"];
                    j.Discussion      = (string)reader["DISCUSSION"];
                    j.Direction       = (string)reader["DIRECTION"];
                    j.Notes           = (string)reader["NOTES"];
                    interactions.Add(j);
                }

                // Now check to see if search string is in the associated contacts under this Interaction
                sql = "SELECT INTERACTION_ID FROM INTERACTION_CONTACT WHERE CONTACT_NAME LIKE @searchText ";
                // The subquery limits contact matches to this patient's interactions.
                sql += " AND INTERACTION_ID IN (SELECT ID FROM INTERACTION WHERE PATIENT_ID = " + patientId.ToString() + ") ";
                cmd = new SQLiteCommand(sql, ObmeLio.conn);
                // Example: empty or null search text gives the pattern "%%", which matches every
                // non-null contact name. Those interactions are already in the list and are
                // skipped below.
                cmd.Parameters.AddWithValue("@searchText", "%" + searchText + "%");
                reader = cmd.ExecuteReader();

                while (reader.Read())
                {
                    // Each contact match costs one more query to load the full interaction.
                    Interaction interaction = Interaction.GetById( ObmeLio.conn, (long)reader["INTERACTION_ID"] );

                    // dont add it if it's been added already
                    Boolean found = false;
                    // Linear scan by Id. Contact matches are appended after the date-sorted title
                    // matches, so the final list is not wholly in date order. Example: titles
                    // match ids 3 and 5 and contacts match 5 and 9; the result is 3, 5, 9.
                    for (int i = 0; i < interactions.Count; i++)
                    {
                        if (interactions[i].Id == interaction.Id)
                        {
                            found = true;
                        }
                    }
                    if (!found)
                    {
                        interactions.Add(interaction);
                    }
                }


            }
            catch (Exception e)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
            }
            return interactions;
        }

        /// <summary>
        /// Same query and mapping as the search method without any filter, ordered by DATE.
        /// </summary>
        public static List<Interaction> GetAllByPatientId(long patientId)
        {
            List<Interaction> interactions = new List<Interaction>();
            string sql = string.Format("SELECT * FROM INTERACTION WHERE PATIENT_ID = {0} ", patientId);

            sql += " ORDER BY DATE ";

            try
            {
                SQLiteCommand cmd = new SQLiteCommand(sql, ObmeLio.conn);
                SQLiteDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    Interaction j = new Interaction();
                    j.Id = (long)reader["ID"];
                    j.PatientId = (long)reader["PATIENT_ID"];
                    j.Title = (string)reader["TITLE"];
                    j.Type = (string)reader["TYPE"];
                    j.Date = (string)reader["DATE"];
                    j.Time = (string)reader["TIME"];
                    j.Duration = (string)reader["DURATION"];
                    j.Discussion = (string)reader["DISCUSSION"];
                    j.Direction = (string)reader["DIRECTION"];
                    j.Notes = (string)reader["NOTES"];
                    
                    interactions.Add(j);
                }

            }
            catch (Exception e)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
            }
            return interactions;
        }
    }
}
