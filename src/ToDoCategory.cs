using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.Reflection;

namespace ObmeLio
{
    class ToDoCategory
    {
        /// <summary>
        /// Row key from the ID column. Insert returns the new key but does not store it here, so an
        /// object that was inserted and never reloaded keeps 0.
        /// </summary>
        private long id;
        private string name;
        /// <summary>
        /// Key of the owning patient. GetCategoriesByPatientId and Insert use it, and Update
        /// ignores it.
        /// </summary>
        private long patientId;

        public long Id { get => id; set => id = value; }
        public string Name { get => name; set => name = value; }
        public long PatientId { get => patientId; set => patientId = value; }

        public ToDoCategory()
        {

        }

        /// <summary>
        /// Removes the whole table, including every patient's categories. IF EXISTS lets this run
        /// when the table is already gone.
        /// </summary>
        public static void DropTable(SQLiteConnection conn)
        {

            try
            {
                string sql = "DROP TABLE IF EXISTS TODO_CATEGORY ";
                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                cmd.ExecuteNonQuery();
                Debug.WriteLine("TODO_CATEGORY TABLE DROPPED");
            }
            catch (Exception e)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
            }
        }
        /// <summary>
        /// Inserts eight rows, one statement each, with ID null so SQLite assigns the key. Nothing
        /// checks for existing rows, so a second call for the same patient adds a second set of the
        /// same names. If one insert throws, the rows before it stay and the rest are skipped.
        /// </summary>
        public static void PopulateDefaultToDoCategories(SQLiteConnection conn, long patientId)
        {

            try
            {
                string sql = "INSERT INTO TODO_CATEGORY(ID, NAME, PATIENT_ID) ";
                sql += "VALUES( ";
                // The patient key is written straight into the SQL text. For patientId 42 the
                // statement ends "VALUES( null, 'NO CATEGORY', 42 )". The manage-categories form
                // hides this 'NO CATEGORY' row from its list.
                sql = sql + "null, 'NO CATEGORY', " + patientId.ToString() + " )";
                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                cmd.ExecuteNonQuery();

                sql = "INSERT INTO TODO_CATEGORY(ID, NAME, PATIENT_ID) ";
                sql += "VALUES( ";
                sql = sql + "null, 'PERSONAL', " + patientId.ToString() + " )";
                cmd = new SQLiteCommand(sql, conn);
                cmd.ExecuteNonQuery();

                sql = "INSERT INTO TODO_CATEGORY(ID, NAME, PATIENT_ID) ";
                sql += "VALUES( ";
                sql = sql + "null, 'WORK', " + patientId.ToString() + " )";
                cmd = new SQLiteCommand(sql, conn);
                cmd.ExecuteNonQuery();

                sql = "INSERT INTO TODO_CATEGORY(ID, NAME, PATIENT_ID) ";
                sql += "VALUES( ";
                sql = sql + "null, 'FAMILY', " + patientId.ToString() + " )";
                cmd = new SQLiteCommand(sql, conn);
                cmd.ExecuteNonQuery();

                sql = "INSERT INTO TODO_CATEGORY(ID, NAME, PATIENT_ID) ";
                sql += "VALUES( ";
                sql = sql + "null, 'FRIENDS', " + patientId.ToString() + " )";
                cmd = new SQLiteCommand(sql, conn);
                cmd.ExecuteNonQuery();

                sql = "INSERT INTO TODO_CATEGORY(ID, NAME, PATIENT_ID) ";
                sql += "VALUES( ";
                sql = sql + "null, 'CHORES', " + patientId.ToString() + " )";
                cmd = new SQLiteCommand(sql, conn);
                cmd.ExecuteNonQuery();

                sql = "INSERT INTO TODO_CATEGORY(ID, NAME, PATIENT_ID) ";
                sql += "VALUES( ";
                sql = sql + "null, 'TEAM', " + patientId.ToString() + " )";
                cmd = new SQLiteCommand(sql, conn);
                cmd.ExecuteNonQuery();

                sql = "INSERT INTO TODO_CATEGORY(ID, NAME, PATIENT_ID) ";
                sql += "VALUES( ";
                sql = sql + "null, 'TRAVEL', " + patientId.ToString() + " )";
                cmd = new SQLiteCommand(sql, conn);
                cmd.ExecuteNonQuery();

            }
            catch (Exception e)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
            }
        }
        /// <summary>
        /// IF NOT EXISTS makes repeat calls harmless and keeps existing rows. With AUTOINCREMENT,
        /// SQLite does not hand out the key of a deleted row again.
        /// </summary>
        public static void CreateTable(SQLiteConnection conn)
        {
            try
            {
                string sql = "CREATE TABLE IF NOT EXISTS TODO_CATEGORY ( ";
                sql += "ID INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, ";
                sql += "PATIENT_ID INTEGER, ";
                sql += "NAME  TEXT ";
                sql += ")";

                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                cmd.ExecuteNonQuery();
                Debug.WriteLine("TODO_CATEGORY TABLE CREATED");
            }
            catch (Exception e)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
            }
        }

        /// <summary>
        /// Deletes at most one row, because ID is the primary key. An unknown key deletes nothing
        /// and raises no error.
        /// </summary>
        public static void DeleteById(SQLiteConnection conn, long categoryId)
        {
            try
            {
                string sql = "DELETE FROM TODO_CATEGORY WHERE ID = " + categoryId.ToString();
                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                cmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
            }
        }

        /// <summary>
        /// Returns "" when no row has this key. A NULL NAME makes the string cast throw, and after
        /// the catch the method also returns "".
        /// </summary>
        public static String GetCategoryNameById(SQLiteConnection conn, long categoryId)
        {
            String name = "";
            try
            {
                string sql = "SELECT * FROM TODO_CATEGORY WHERE ID = " + categoryId.ToString();

                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                SQLiteDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    name = (string)reader["NAME"];
                }
            }
            catch (Exception e)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
            }

            return name;

        }


        /// <summary>
        /// ORDER BY NAME compares the names as text, so the list comes back alphabetical with case
        /// taken into account. PatientId is filled from the argument rather than read from the row.
        /// </summary>
        public static List<ToDoCategory> GetCategoriesByPatientId(SQLiteConnection conn, long patientId)
        {
            List<ToDoCategory> categories = new List<ToDoCategory>();
            try
            {
                string sql = "SELECT * FROM TODO_CATEGORY WHERE PATIENT_ID = " + patientId.ToString() + " ORDER BY NAME ";

                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                SQLiteDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    ToDoCategory c = new ToDoCategory();
                    c.PatientId = patientId;
                    // System.Data.SQLite returns INTEGER columns as long, which is why this cast
                    // works.
                    c.Id = (long)reader["ID"];
                    c.Name = (string)reader["NAME"];
                    categories.Add(c);
                }
            }
            catch (Exception e)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
            }

            return categories;

        }

        /// <summary>
        /// Changes only NAME for the row whose ID matches c.Id. The name goes through
        /// Database.EscapeQuotes before it is placed between single quotes.
        /// </summary>
        public static void Update (SQLiteConnection conn, ToDoCategory c)
        {
            try
            {
                string sql = "UPDATE TODO_CATEGORY SET ";
                sql = sql + "NAME = '" + Database.EscapeQuotes(c.Name) + "' ";

                sql = sql + " WHERE ID = " + c.Id.ToString();
                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                cmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
            }
        }

        /// <summary>
        /// Inserts with ID null and then reads MAX(ID) to learn the new key. That equals the new
        /// row's key only if no other insert into the table comes in between. Returns 0 if either
        /// step throws.
        /// </summary>
        public static int Insert (SQLiteConnection conn, ToDoCategory c)
        {
            long id = 0;
            try
            {

                string sql = "INSERT INTO TODO_CATEGORY ( ";
                sql += "ID, PATIENT_ID, NAME ) ";
                sql += "VALUES ( ";
                sql += "null, ";
                sql = sql + c.PatientId.ToString() + ", ";
                sql = sql + "'" + Database.EscapeQuotes(c.Name) + "' ";

                sql += ")";
                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                cmd.ExecuteNonQuery();

                sql = "SELECT MAX(ID) AS MAX_ID FROM TODO_CATEGORY ";
                cmd = new SQLiteCommand(sql, conn);
                SQLiteDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    // After a successful insert the table has at least one row, so MAX(ID) is not
                    // NULL here.
                    id = (long)reader["MAX_ID"];
                }


            }
            catch (Exception e)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
            }

            // The long key is narrowed to int for the caller.
            return (int)id;


        }

    }
}
