/*
 * Stores per-patient task categories in the TIME_LOG_TASK_CATEGORY table, on an SQLite connection
 * the caller supplies. Static methods create or drop the table, seed a 'NO CATEGORY' row, and
 * insert, rename, list, look up and delete rows. Each method builds its SQL text and runs it on
 * the given connection. On any exception it passes the error to Util.Error, labelled with the
 * class and method name, and returns a default: an empty string, an empty or partial list, or 0.
 * CreateTable must run before the others, and the management form hides the seeded 'NO CATEGORY'
 * row.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Forms;

namespace ObmeLio
{
    /// <summary>
    /// One instance mirrors one row: Id is the table's ID, PatientId the owning patient and Name
    /// the shown text, which the management form's list box displays through DisplayMember "Name".
    /// </summary>
    class TimeLogTaskCategory
    {
        private long id;
        private string name;
        private long patientId;

        public long Id { get => id; set => id = value; }
        public string Name { get => name; set => name = value; }
        public long PatientId { get => patientId; set => patientId = value; }

        /// <summary>
        /// Removes the table together with every category in it; IF EXISTS lets this run without
        /// error when the table is absent.
        /// </summary>
        public static void DropTable( SQLiteConnection conn )
        {
            try
            {
                string sql;
                sql = "DROP TABLE IF EXISTS TIME_LOG_TASK_CATEGORY ";
                SQLiteCommand cmd;
                cmd = new SQLiteCommand( sql, conn );
                cmd.ExecuteNonQuery();
                Debug.WriteLine( "TIME_LOG_TASK_CATEGORY TABLE DROPPED" );
            }
            catch( Exception err )
            {
                // The label is built by reflection, so here it reads
                // "TimeLogTaskCategory.DropTable"; the same pattern in every method names
                // whichever method failed.
                Util.Error( MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, err );
            }
        }


        /// <summary>
        /// Inserts one 'NO CATEGORY' row for the patient; nothing prevents duplicates, so calling
        /// it twice for one patient yields two such rows, both hidden by the management form.
        /// </summary>
        public static void PopulateDefaultTaskCategories( SQLiteConnection conn, long patientId )
        {
            try
            {
                string sql = "INSERT INTO TIME_LOG_TASK_CATEGORY(ID, NAME, PATIENT_ID) ";
                sql += "VALUES( ";
                // Passing null for ID lets SQLite assign the next key; patientId is a long, so its
                // ToString gives bare digits.
                sql += "null, 'NO CATEGORY', " + patientId.ToString() + " )";

                var dbcmd = new SQLiteCommand( sql, conn );
                dbcmd.ExecuteNonQuery();
            }
            catch( Exception err )
            {
                Util.Error( MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, err );
            }
        }


        public static void CreateTable( SQLiteConnection conn )
        {
            try
            {
                string sql;
                sql = "CREATE TABLE IF NOT EXISTS TIME_LOG_TASK_CATEGORY ( ";
                // AUTOINCREMENT makes SQLite never reuse the ID of a deleted row, so an ID held
                // elsewhere cannot later name a different category.
                sql += "ID INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, ";
                sql += "PATIENT_ID INTEGER, ";
                sql += "NAME  TEXT ";
                sql += ")";

                SQLiteCommand cmd;
                cmd = new SQLiteCommand( sql, conn );
                cmd.ExecuteNonQuery();

                Debug.WriteLine( "TIME_LOG_TASK_CATEGORY TABLE CREATED" );
            }
            catch( Exception err )
            {
                Util.Error( MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, err );
            }
        }

        public static void DeleteById( SQLiteConnection conn, long categoryId )
        {
            try
            {
                // Delete the category with the given Id:
                string sql;
                // ID is the primary key, so at most one row goes; an ID with no row deletes
                // nothing and raises no error.
                sql = "DELETE FROM TIME_LOG_TASK_CATEGORY WHERE ID = " + categoryId.ToString();
                SQLiteCommand cmd;
                cmd = new SQLiteCommand( sql, conn );
                cmd.ExecuteNonQuery();
            }
            catch( Exception err )
            {
                Util.Error( MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, err );
            }
        }

        /// <summary>
        /// Returns an empty string when no row has the ID or the query fails; a NULL NAME makes the
        /// string cast throw, which ends in the catch with the empty string still returned.
        /// </summary>
        public static string GetCategoryNameById( SQLiteConnection conn, long categoryId )
        {
            string name = "";

            try
            {
                string sql;
                sql = "SELECT * FROM TIME_LOG_TASK_CATEGORY WHERE ID = " + categoryId.ToString();
                SQLiteCommand cmd;
                cmd = new SQLiteCommand( sql, conn );
                SQLiteDataReader rdr = cmd.ExecuteReader();
                while( rdr.Read() )
                {
                    name = (string)rdr["NAME"];
                }
            }
            catch( Exception err )
            {
                Util.Error( MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, err );
            }

            return name;
        }

        /// <summary>
        /// Collects the patient's categories sorted by NAME through ORDER BY, 'NO CATEGORY'
        /// included; a failure partway returns the rows read before it.
        /// </summary>
        public static List<TimeLogTaskCategory> GetCategoriesByPatientId( SQLiteConnection conn, long patientId )
        {
            List<TimeLogTaskCategory> categoryList = new List<TimeLogTaskCategory>();

            try
            {
                // get all Categories for this patient:
                string sql = "SELECT * FROM TIME_LOG_TASK_CATEGORY WHERE PATIENT_ID = " + patientId.ToString() + " ORDER BY NAME ";
                SQLiteCommand cmd = new SQLiteCommand( sql, conn );
                SQLiteDataReader rdr = cmd.ExecuteReader();

                while( rdr.Read() )
                {
                    var c = new TimeLogTaskCategory();

                    // The WHERE clause guarantees every row has this PATIENT_ID, so the parameter
                    // is copied in place of reading the column.
                    c.PatientId = patientId;
                    c.Id = (long)rdr["ID"];
                    c.Name = (string)rdr["NAME"];

                    categoryList.Add( c );
                }

            }
            catch( Exception err )
            {
                Util.Error( MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, err );
            }

            return categoryList;
        }

        /// <summary>
        /// Writes only NAME, matched by Id; PatientId on the object is not saved, so a category
        /// cannot be moved to another patient here.
        /// </summary>
        public static void Update( SQLiteConnection conn, TimeLogTaskCategory c )
        {
            // Save the category in the database
            try
            {
                string sql;
                sql = "UPDATE TIME_LOG_TASK_CATEGORY SET ";
                sql += "NAME = '" + Database.EscapeQuotes( c.Name ) + "' ";
                sql += " WHERE ID = " + c.Id.ToString();
 
                var cmd = new SQLiteCommand( sql, conn );
                cmd.ExecuteNonQuery();
            }
            catch( Exception err )
            {
                Util.Error( MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, err );
            }
        }

        /// <summary>
        /// Returns the new row's ID, taken as the table's highest ID after the insert, since
        /// AUTOINCREMENT gives a fresh row an ID above every earlier one; on failure it returns 0.
        /// </summary>
        public static int Insert( SQLiteConnection conn, TimeLogTaskCategory c )
        {
            long newId = 0;
            try
            {
                string sql = "INSERT INTO TIME_LOG_TASK_CATEGORY ( ";
                sql += "ID, PATIENT_ID, NAME ) ";
                sql += "VALUES ( ";
                sql += "null, ";
                sql += c.PatientId.ToString() + ", ";
                sql += "'" + Database.EscapeQuotes( c.Name ) + "' ";
                sql += ")";

                SQLiteCommand cmd;
                cmd = new SQLiteCommand( sql, conn );
                cmd.ExecuteNonQuery();

                // This is probably not right unless the same connection is used for next query:
                sql = "SELECT MAX(ID) AS MAX_ID FROM TIME_LOG_TASK_CATEGORY ";
                cmd = new SQLiteCommand( sql, conn );
                SQLiteDataReader rdr = cmd.ExecuteReader();
                while( rdr.Read() )
                {
                    newId = (long)rdr["MAX_ID"];
                }
            }
            catch( Exception err )
            {
                Util.Error( MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, err );
            }

            // The long ID goes through an explicit cast to int, so the result is exact only up to
            // int.MaxValue.
            return (int)newId;
        }
    }
}
