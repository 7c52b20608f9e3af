/*
 * Holds one exercise record for a patient and maps it to the EXERCISE table in SQLite, with static
 * methods to drop and create the table and to insert, update, delete and read rows. Every method
 * uses an open SQLiteConnection supplied by the caller and hands any exception to Util.Error
 * instead of throwing. As a result, callers get an empty list, a blank object or 0 when something
 * fails. All descriptive values, including date, reps, distance, weight and duration, are stored
 * as TEXT. Null properties are written as empty strings, so rows written here can be read back
 * with direct String casts. ListDisplayMember is not a column; the readers fill it from
 * Database.FormatDate(Date).
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Diagnostics;
using System.Reflection;
using System.Data.SQLite;

namespace ObmeLio
{
    class Exercise
    {
        long id;
        long patientId;
        String date;
        String type;
        String description;
        String reps;
        String distance;
        String weight;
        String duration;
        String notes;
        /// <summary>
        /// Display text for list boxes, derived from Date whenever a row is read. Insert and Update
        /// never store it.
        /// </summary>
        String listDisplayMember;

        public long Id
        {
            get { return this.id; }
            set { this.id = value; }
        }

        public long PatientId
        {
            get { return this.patientId; }
            set { this.patientId = value; }
        }

        public String Date
        {
            get { return this.date; }
            set { this.date = value; }
        }

        public String Type
        {
            get { return this.type; }
            set { this.type = value; }
        }

        public String Description
        {
            get { return this.description; }
            set { this.description = value; }
        }

        public String Reps
        {
            get { return this.reps; }
            set { this.reps = value; }
        }

        public String Distance
        {
            get { return this.distance; }
            set { this.distance = value; }
        }

        public String Weight
        {
            get { return this.weight; }
            set { this.weight = value; }
        }

        public String Duration
        {
            get { return this.duration; }
            set { this.duration = value; }
        }

        public String Notes
        {
            get { return this.notes; }
            set { this.notes = value; }
        }

        public String ListDisplayMember
        {
            get { return this.listDisplayMember; }
            set { this.listDisplayMember = value; }
        }

        public Exercise()
        { }

        /// <summary>
        /// Removes the table together with all of its rows. IF EXISTS makes the call a no-op when
        /// the table is absent.
        /// </summary>
        public static void DropTable(SQLiteConnection conn)
        {
            try
            {
                String sql = "DROP TABLE IF EXISTS EXERCISE ";
                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                cmd.ExecuteNonQuery();
                Debug.WriteLine("EXERCISE TABLE DROPPED");
            }
            catch (Exception e)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
            }
        }

        /// <summary>
        /// Because ID is AUTOINCREMENT, SQLite never hands out the id of a deleted row again.
        /// PATIENT_ID ties a row to a patient, but the schema declares no foreign key, and IF NOT
        /// EXISTS leaves an existing table untouched.
        /// </summary>
        public static void CreateTable(SQLiteConnection conn)
        {
            try
            {
                String sql = "CREATE TABLE IF NOT EXISTS EXERCISE ( ";
                sql = sql + "ID INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, ";
                sql = sql + "PATIENT_ID INTEGER, ";
                sql = sql + "DATE  TEXT, ";
                sql = sql + "TYPE  TEXT, ";
                sql = sql + "DESCRIPTION  TEXT, ";
                sql = sql + "REPS  TEXT, ";
                sql = sql + "DISTANCE  TEXT, ";
                sql = sql + "WEIGHT  TEXT, ";
                sql = sql + "DURATION  TEXT, ";
                sql = sql + "NOTES  TEXT ";
                sql = sql + ")";
                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                cmd.ExecuteNonQuery();
                Debug.WriteLine("EXERCISE TABLE CREATED");
            }
            catch (Exception e)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
            }
        }
        /// <summary>
        /// An id that matches no row deletes nothing and raises no error.
        /// </summary>
        public static void DeleteById(SQLiteConnection conn, long exerciseId)
        {
            try
            {
                String sql = "DELETE FROM EXERCISE WHERE ID = " + exerciseId.ToString();
                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                cmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
            }
        }

        /// <summary>
        /// Returns the patient's exercises sorted by the TYPE text. The list is empty both when the
        /// patient has none and when the query fails, because the catch falls through to the
        /// return. If a read fails partway, the rows read before the failure stay in the list.
        /// </summary>
        public static List<Exercise> GetByPatientId(SQLiteConnection conn, long patientId)
        {
            List<Exercise> exercises = new List<Exercise>();
            try
            {
                String sql = "SELECT * FROM EXERCISE WHERE PATIENT_ID = " + patientId.ToString() + " ORDER BY TYPE ";
                using SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                using SQLiteDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    Exercise e = new Exercise();
                    e.PatientId = patientId;
                    // SQLite INTEGER values arrive as Int64, so the cast to long fits. A NULL TEXT
                    // column arrives as DBNull, and the String cast then throws; the catch ends
                    // the loop at that row.
                    e.Id = (long)reader["ID"];
                    e.Date = (String)reader["DATE"];
                    e.Type = (String)reader["TYPE"];
                    e.Description = (String)reader["DESCRIPTION"];
                    e.Reps = (String)reader["REPS"];
                    e.Distance = (String)reader["DISTANCE"];
                    e.Weight = (String)reader["WEIGHT"];
                    e.Duration = (String)reader["DURATION"];
                    e.Notes = (String)reader["NOTES"];
                    // Writes the backing field directly, which has the same effect as the
                    // ListDisplayMember setter.
                    e.listDisplayMember = Database.FormatDate(e.Date);
                    exercises.Add(e);
                }
            }
            catch (Exception e)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
            }
            return exercises;
        }

        /// <summary>
        /// ID is the primary key, so at most one row matches. When none does, the caller receives a
        /// new Exercise with Id and PatientId 0 and every string null, never a null reference.
        /// </summary>
        public static Exercise GetById(SQLiteConnection conn, long id)
        {
            Exercise e = new Exercise();
            try
            {
                String sql = "SELECT * FROM EXERCISE WHERE ID = " + id.ToString() + " ORDER BY DATE ";
                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                SQLiteDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    e.PatientId = (long)reader["PATIENT_ID"];
                    e.Id = (long)reader["ID"];
                    e.Date = (String)reader["DATE"];
                    e.Type = (String)reader["TYPE"];
                    e.Description = (String)reader["DESCRIPTION"];
                    e.Reps = (String)reader["REPS"];
                    e.Distance = (String)reader["DISTANCE"];
                    e.Weight = (String)reader["WEIGHT"];
                    e.Duration = (String)reader["DURATION"];
                    e.Notes = (String)reader["NOTES"];
                    e.listDisplayMember = Database.FormatDate(e.Date);
                }
            }
            catch (Exception ex)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex);
            }
            return e;
        }

        /// <summary>
        /// Finds the row by e.Id and rewrites every text column from parameters, with null turned
        /// into "". PATIENT_ID keeps its stored value.
        /// </summary>
        public static void Update(SQLiteConnection conn, Exercise e)
        {
            try
            {
                String sql = "UPDATE EXERCISE SET ";
                sql = sql + "DATE = @date , ";
                sql = sql + "TYPE = @type ,";
                sql = sql + "DESCRIPTION = @description ,";
                sql = sql + "REPS = @reps ,";
                sql = sql + "DISTANCE = @distance ,";
                sql = sql + "WEIGHT = @weight , ";
                sql = sql + "DURATION = @duration ,";
                sql = sql + "NOTES = @notes ";
                // If e.Id matches no row, the statement changes nothing and raises no error.
                sql = sql + " WHERE ID = " + e.Id.ToString();

                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                cmd.Parameters.AddWithValue("@date", e.Date ?? "");
                cmd.Parameters.AddWithValue("@type", e.Type ?? "");
                cmd.Parameters.AddWithValue("@description", e.Description ?? "");
                cmd.Parameters.AddWithValue("@reps", e.Reps ?? "");
                cmd.Parameters.AddWithValue("@distance", e.Distance ?? "");
                cmd.Parameters.AddWithValue("@weight", e.Weight ?? "");
                cmd.Parameters.AddWithValue("@duration", e.Duration ?? "");
                cmd.Parameters.AddWithValue("@notes", e.Notes ?? "");
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Inserts with a null ID so SQLite assigns the next AUTOINCREMENT value, then reads
        /// MAX(ID) back as the new id. The long is narrowed to int on return: 0 means the insert or
        /// the read failed, and in the default unchecked context an id above 2,147,483,647 would
        /// wrap to a negative number.
        /// </summary>
        public static int Insert(SQLiteConnection conn, Exercise e)
        {
            long id = 0;
            try
            {
                String sql = "INSERT INTO EXERCISE ( ";
                sql = sql + "ID, PATIENT_ID, DATE, TYPE, DESCRIPTION, REPS, DISTANCE, WEIGHT, DURATION, NOTES ) ";
                sql = sql + "VALUES ( ";
                sql = sql + "null, ";
                // PatientId is a long formatted as digits, so only numeric text is concatenated
                // into the statement. The free-text fields go through parameters.
                sql = sql + e.PatientId.ToString() + ", ";
                sql = sql + "@date , ";
                sql = sql + "@type ,";
                sql = sql + "@description , ";
                sql = sql + "@reps ,";
                sql = sql + "@distance ,";
                sql = sql + "@weight ,";

                sql = sql + "@duration , ";
                sql = sql + "@notes ";
                sql = sql + ")";

                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                cmd.Parameters.AddWithValue("@date", e.Date ?? "");
                cmd.Parameters.AddWithValue("@type", e.Type ?? "");
                cmd.Parameters.AddWithValue("@description", e.Description ?? "");
                cmd.Parameters.AddWithValue("@reps", e.Reps ?? "");
                cmd.Parameters.AddWithValue("@distance", e.Distance ?? "");
                cmd.Parameters.AddWithValue("@weight", e.Weight ?? "");
                cmd.Parameters.AddWithValue("@duration", e.Duration ?? "");
                cmd.Parameters.AddWithValue("@notes", e.Notes ?? "");
                cmd.ExecuteNonQuery();

                // The highest id in the table equals the row just inserted as long as no other
                // insert into EXERCISE happens between the two statements.
                sql = "SELECT MAX(ID) AS MAX_ID FROM EXERCISE ";
                cmd = new SQLiteCommand(sql, conn);
                SQLiteDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    // On an empty table MAX returns NULL, and this cast would throw. After a
                    // successful insert, the table holds at least one row.
                    id = (long)reader["MAX_ID"];
                }

            }
            catch (Exception ex)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex);
            }
            return (int)id;
        }
    }
}
