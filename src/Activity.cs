/*
 * Holds one activity record for a patient and maps it to the ACTIVITY table in SQLite through
 * static methods, each of which takes an open connection. CreateTable must have run before the
 * read, insert, update and delete methods. Each of those methods catches its own exceptions and
 * passes them to Util.Error, with Class.Method as the source. Methods that return a value then
 * return whatever they had built before the failure. Text fields are sent as named parameters,
 * with null turned into an empty string, while the numeric ids are written directly into the SQL
 * text.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Reflection;
using System.Windows.Forms;
using System.Diagnostics;

namespace ObmeLio
{
    /// <summary>
    /// Plain data holder. Date is kept as text exactly as stored, and PatientId ties the row to its
    /// patient.
    /// </summary>
    class Activity
    {
        private Int64 id;
        private Int64 patientId;
        private String title;
        private String type;
        private String description;
        private String date;
        private String notes;

        public Int64 Id { get => id; set => id = value; }
        public Int64 PatientId { get => patientId; set => patientId = value; }
        public string Title { get => title; set => title = value; }
        public string Type { get => type; set => type = value; }
        public string Description { get => description; set => description = value; }
        public string Date { get => date; set => date = value; }
        public string Notes { get => notes; set => notes = value; }

        public Activity ()
        {
        }

        /// <summary>
        /// Builds one string with a line per field and writes it in a single Debug.WriteLine call.
        /// Null fields print as empty.
        /// </summary>
        public void Dump ()
        {
            String dump = "Activity object ";
            dump += "\n ID: " + Id.ToString();
            dump += "\n PatientID: " + PatientId.ToString();
            dump += "\n Title: " + Title;
            dump += "\n Type: " + Type;
            dump += "\n Description: " + Description;
            dump += "\n Date: " + Date;
            dump += "\n Notes: " + Notes;
            Debug.WriteLine(dump);
        }

        /*** DATABASE CODE *****/
        public static void CreateTable(SQLiteConnection conn)
        {
            try
            {
                // IF NOT EXISTS lets this run on every start without error and without touching a
                // table that already exists.
                String sql = "CREATE TABLE IF NOT EXISTS ACTIVITY ";
                sql += "(";
                // With AUTOINCREMENT, ids are not reused after deletes, so each new row's ID is
                // above every ID the table has held. Insert depends on this when it reads MAX(ID).
                sql += "ID INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, ";
                sql += "PATIENT_ID INTEGER, ";
                sql += "TITLE TEXT, ";
                sql += "TYPE TEXT, ";
                sql += "DESCRIPTION TEXT, ";
                sql += "DATE TEXT, ";
                sql += "NOTES TEXT ";
                sql += ")";

                SQLiteCommand command = new SQLiteCommand(sql, conn);
                command.ExecuteNonQuery();
                Debug.WriteLine("ACTIVITY TABLE CREATED");
            }
            catch (Exception ex)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /* DELETE TABLE
         * :SQLiteConnection conn:  The database connection.
         * 
         * Drop the database table.
         * Typically you do not want to call this function.
         */
        public static void DropTable(SQLiteConnection conn)
        {
            try
            {
                String sql = "DROP TABLE IF EXISTS ACTIVITY ";
                SQLiteCommand command = new SQLiteCommand(sql, conn);
                command.ExecuteNonQuery();
                Debug.WriteLine("ACTIVITY TABLE DROPPED");
            }
            catch (Exception ex)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex);
            }
        }


        /// <summary>
        /// Returns a new Activity even when no row matches. In that case Id stays 0 and every text
        /// field is null, so callers must check Id rather than test for null. The loop runs at most
        /// once because ID is the primary key.
        /// </summary>
        public static Activity GetById (SQLiteConnection conn, long id)
        {
            Activity activity = new Activity();

            try
            {
                String sql = "SELECT * FROM ACTIVITY WHERE ID = " + id.ToString();
                SQLiteCommand command = new SQLiteCommand(sql, conn);
                SQLiteDataReader reader = command.ExecuteReader();
                while (reader.Read())
                {
                    // Id is taken from the argument rather than from the row; the two are equal
                    // because of the WHERE clause.
                    activity.Id = id;
                    // Each cast expects the column to hold that type. Insert and Update store
                    // strings, never NULL, in the text columns, so rows written through them read
                    // back without a failed cast.
                    activity.PatientId = (long) reader["PATIENT_ID"];
                    activity.Title = (string)reader["TITLE"];
                    activity.Type = (string)reader["TYPE"];
                    activity.Description = (string)reader["DESCRIPTION"];
                    activity.Notes = (string)reader["NOTES"];
                    activity.Date = (string)reader["DATE"];
                }
            }
            catch (Exception ex)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex);
            }

            return activity;
        }


        /// <summary>
        /// The query has no ORDER BY, so rows come back in the order SQLite returns them, and
        /// ActivityTabPage lists them in that order. An unknown patient gives an empty list. An
        /// error partway through returns the rows read up to that point.
        /// </summary>
        public static List<Activity> GetAllByPatientId (SQLiteConnection conn, 
                                                          long patientId)
        {
            List<Activity> list = new List<Activity>();
            try
            {
                String sql = "SELECT * FROM ACTIVITY WHERE PATIENT_ID = " + patientId.ToString();
                using SQLiteCommand command = new SQLiteCommand(sql, conn);
                using SQLiteDataReader reader = command.ExecuteReader();
                while (reader.Read())
                {
                    Activity activity = new Activity();
                    activity.Id = (Int64)reader["ID"];
                    activity.PatientId = (Int64)reader["PATIENT_ID"];
                    activity.Title = (string)reader["TITLE"];
                    activity.Type = (string)reader["TYPE"];
                    activity.Description = (string)reader["DESCRIPTION"];
                    activity.Notes = (string)reader["NOTES"];
                    activity.Date = (string)reader["DATE"];
                    list.Add(activity);
                }
            }
            catch (Exception ex)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex);
            }
            return list;
        }

        /*
         * Delete activity by id
         */
        public static void DeleteById(SQLiteConnection conn, long id)
        {
            // An id that matches no row deletes nothing and raises no error.
            try
            {
                String sql = "DELETE FROM ACTIVITY WHERE ID = " + id.ToString();
                SQLiteCommand command = new SQLiteCommand(sql, conn);
                command.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex);
            }
        }


        /// <summary>
        /// ID is passed as null so that AUTOINCREMENT assigns it. The new id is then read back as
        /// the largest ID in the table. For example, after rows 1, 2 and 5 (with 3 and 4 deleted),
        /// the insert gets ID 6 and MAX returns 6. If either statement throws, 0 is returned, and
        /// no AUTOINCREMENT row has that id.
        /// </summary>
        public static int Insert (SQLiteConnection conn, 
                                    Activity activity)
        {
            Int64 lastId = 0;

            try
            {
                String sql = "INSERT INTO ACTIVITY ( ";
                sql += "ID, PATIENT_ID, TITLE, TYPE, DESCRIPTION, NOTES, DATE ) ";
                sql += "VALUES ( ";
                sql += "null, ";
                sql += activity.PatientId.ToString() + ", ";
                sql += "@title, ";
                sql += "@type, ";
                sql += "@description, ";
                sql += "@notes, ";
                sql += "@date ";
                sql += ")";
                SQLiteCommand command = new SQLiteCommand(sql, conn);
                // Writing "" instead of NULL keeps the string casts in GetById and
                // GetAllByPatientId from meeting DBNull.
                command.Parameters.AddWithValue("@title", activity.Title ?? "");
                command.Parameters.AddWithValue("@type", activity.Type ?? "");
                command.Parameters.AddWithValue("@description", activity.Description ?? "");
                command.Parameters.AddWithValue("@notes", activity.Notes ?? "");
                command.Parameters.AddWithValue("@date", activity.Date ?? "");
                command.ExecuteNonQuery();

                /* Get last insert id
                 */
                sql = "SELECT MAX(ID) AS MAX_ID FROM ACTIVITY";
                command = new SQLiteCommand(sql, conn);
                SQLiteDataReader reader = command.ExecuteReader();
                while (reader.Read())
                {
                    lastId = (Int64)reader["MAX_ID"];
                }
            }
            catch (Exception ex)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex);
            }
            return (int)lastId;

        }

        /// <summary>
        /// Overwrites every field, PatientId included, on the row with ID activity.Id. An id with no
        /// row changes nothing and raises no error.
        /// </summary>
        public static void Update (SQLiteConnection conn, Activity activity)
        {
            try
            {
                String sql = "UPDATE ACTIVITY SET ";
                sql += "TITLE = @title,";
                sql += "TYPE = @type, ";
                sql += "DESCRIPTION = @description, ";
                sql += "PATIENT_ID = " + activity.PatientId.ToString() + ", ";
                sql += "NOTES = @notes, ";
                sql += "DATE = @date ";
                // Only the row whose ID equals activity.Id is changed, so the object must carry an
                // id from GetById, GetAllByPatientId or Insert.
                sql += " WHERE ID = " + activity.Id.ToString();
                SQLiteCommand command = new SQLiteCommand(sql, conn);
                command.Parameters.AddWithValue("@title", activity.Title ?? "");
                command.Parameters.AddWithValue("@type", activity.Type ?? "");
                command.Parameters.AddWithValue("@description", activity.Description ?? "");
                command.Parameters.AddWithValue("@notes", activity.Notes ?? "");
                command.Parameters.AddWithValue("@date", activity.Date ?? "");
                command.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex);
            }
        }

    }
}
