/*
 * Holds a named activity category owned by one patient and maps it to the ACTIVITY_CATEGORY table
 * through static methods on an open SQLite connection. PopulateDefaultActivityCategories gives a
 * patient a starter set of names. The manage-categories form lists, adds and removes rows by
 * patient. Every database method catches its own exceptions and reports them through Util.Error;
 * value-returning methods then return whatever they had built before the failure.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data.SQLite;
using System.Reflection;
using System.Diagnostics;

namespace ObmeLio
{
    class ActivityCategory
    {
        private Int64 id;
        private String name;
        private Int64 patientId;

        /*
         * get/set methods
         */
        public long Id { get => id; set => id = value; }
        public string Name { get => name; set => name = value; }
        public long PatientId { get => patientId; set => patientId = value; }

        /*
         * Constructor
         */
        public ActivityCategory()
        {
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
                String sql = "DROP TABLE IF EXISTS ACTIVITY_CATEGORY ";
                SQLiteCommand command = new SQLiteCommand(sql, conn);
                command.ExecuteNonQuery();
                Debug.WriteLine("ACTIVITY_CATEGORY TABLE DROPPED");
            }
            catch (Exception ex)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex);
            }
        }


        /*
         * Populate the default categories for a patient
         */
        public static void PopulateDefaultActivityCategories (SQLiteConnection conn, Int64 patientId)
        {
            // Inserts one row per name, in array order, with the name as a quoted literal and the
            // patient id written into the SQL. Existing rows are not checked, so a second call for
            // the same patient adds every name again. If one insert throws, the loop stops and the
            // names already inserted stay in the table.
            try
            {
                // ActivityManageCategoriesForm.LoadList hides "NO CATEGORY" by exact string match,
                // so the spelling here must stay the same as there.
                String[] array = {
                     "NO CATEGORY",
                     "Personal",
                     "Work",
                     "Family",
                     "Friends"
                 };
                foreach (String item in array)
                {
                    String sql = "INSERT INTO ACTIVITY_CATEGORY(ID, NAME, PATIENT_ID) ";
                    sql += "VALUES( ";
                    sql += "null, '" + item + "', " + patientId.ToString() + " )";
                    SQLiteCommand command = new SQLiteCommand(sql, conn);
                    command.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex);
            }
        }


        /*
         * Create the activity categories table
         */
        public static void CreateTable(SQLiteConnection conn)
        {
            try
            {
                // IF NOT EXISTS lets this run on every start without error when the table is
                // already present.
                String sql = "CREATE TABLE IF NOT EXISTS ACTIVITY_CATEGORY ( ";
                sql += "ID INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, ";
                sql += "PATIENT_ID INTEGER, ";
                sql += "NAME  TEXT ";
                sql += ")";

                SQLiteCommand command = new SQLiteCommand(sql, conn);
                command.ExecuteNonQuery();
                Debug.WriteLine("ACTIVITY_CATEGORY TABLE CREATED");
            }
            catch (Exception ex)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /* Remove a category by its Id
         */
        public static void DeleteById(SQLiteConnection conn, Int64 categoryId)
        {
            try
            {
                // An id that matches no row deletes nothing and raises no error.
                String sql = "DELETE FROM ACTIVITY_CATEGORY WHERE ID = " + categoryId.ToString();
                SQLiteCommand command = new SQLiteCommand(sql, conn);
                command.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex);
            }
        }



        /// <summary>
        /// Returns "" when no row has this id. An empty result can therefore mean either a missing
        /// category or one stored with an empty name.
        /// </summary>
        public static String GetCategoryNameById (SQLiteConnection conn, Int64 id)
        {
            String name = "";

            try
            {
                String sql = "SELECT * FROM ACTIVITY_CATEGORY WHERE ID = " + id.ToString();
                SQLiteCommand command = new SQLiteCommand(sql, conn);
                SQLiteDataReader reader = command.ExecuteReader();
                while (reader.Read())
                {
                    name = (string)reader["NAME"];
                }
            }
            catch (Exception ex)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex);
            }

            return name;
        }

        /* 
         * Get categories that have a Patid of the passed in Id
         */
        public static List <ActivityCategory> GetCategoriesByPatientId(SQLiteConnection conn, Int64 patientId)
        {
            List<ActivityCategory> list = new List <ActivityCategory>();

            try
            {
                // ORDER BY NAME uses SQLite's default binary collation, so uppercase letters sort
                // before lowercase ones. For example, "Zoo" is listed before "apple".
                String sql = "SELECT * FROM ACTIVITY_CATEGORY WHERE PATIENT_ID = " +
                              patientId.ToString() + " ORDER BY NAME ";
                using SQLiteCommand command = new SQLiteCommand(sql, conn);
                using SQLiteDataReader reader = command.ExecuteReader();
                while (reader.Read())
                {
                    ActivityCategory ac= new ActivityCategory();
                    // PatientId is set from the argument rather than read from the row; the WHERE
                    // clause makes the two equal.
                    ac.PatientId = patientId;
                    ac.Id = (Int64)reader["ID"];
                    ac.Name = (string)reader["NAME"];
                    list.Add(ac);
                }
            }
            catch (Exception ex)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex);
            }

            return list;
        }

        /// <summary>
        /// Changes only NAME; the object's PatientId is ignored. An id that matches no row changes
        /// nothing.
        /// </summary>
        public static void Update (SQLiteConnection conn, ActivityCategory c)
        {

            try
            {
                String sql = "UPDATE ACTIVITY_CATEGORY SET ";
                sql += "NAME = @name ";
                sql += " WHERE ID = " + c.Id.ToString();
                SQLiteCommand sqlcmd = new SQLiteCommand(sql, conn);
                sqlcmd.Parameters.AddWithValue("@name", c.Name ?? "");
                sqlcmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex);
            }
        }


        /// <summary>
        /// ID is passed as null so AUTOINCREMENT assigns it. The new id is read back as MAX(ID),
        /// which is the new row's id under AUTOINCREMENT. Returns 0 if either statement throws.
        /// </summary>
        public static int Insert(SQLiteConnection conn,
                                   ActivityCategory c)
        {
            Int64 lastId = 0;

            try
            {
                String sql = "INSERT INTO ACTIVITY_CATEGORY ( ";
                sql += "ID, PATIENT_ID, NAME ) ";
                sql += "VALUES ( ";
                sql += "null, ";
                sql += c.PatientId.ToString() + ", ";
                sql += "@name ";
                sql += ")";
                SQLiteCommand command = new SQLiteCommand(sql, conn);
                command.Parameters.AddWithValue("@name", c.Name ?? "");
                command.ExecuteNonQuery();

                /* Get last insert id
                 */
                sql = "SELECT MAX(ID) AS MAX_ID FROM ACTIVITY_CATEGORY ";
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
    }
}
