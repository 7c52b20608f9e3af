/*
 * Stores each patient's goal category names in the GOAL_CATEGORY table and reads them back as
 * GoalCategory objects. Static methods take the caller's open SQLiteConnection and build SQL by
 * concatenating values. Each one reports any exception through Util.Error instead of throwing,
 * returning an empty string, an empty list or 0 in that case. Categories are scoped by PATIENT_ID.
 * PopulateDefaultGoalCategories seeds a fixed set of names for one patient. The management form
 * then lists, adds and removes rows through GetCategoriesByPatientId, Insert and DeleteById.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data.SQLite;
using System.Reflection;
using System.Diagnostics;

namespace ObmeLio
{
    /// <summary>
    /// Plain holder for one row. The management form shows Name through its ListBox DisplayMember
    /// and keeps the whole object as the list item.
    /// </summary>
    class GoalCategory
    {
        long id;
        string name;
        long patientId;

        public long Id
        {
            get
            {
                return id;
            }
            set
            {
                id = value;
            }
        }
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }
        public long PatientId
        {
            get
            {
                return patientId;
            }
            set
            {
                patientId = value;
            }
        }

        /// <summary>
        /// Id starts at 0 and Name at null until a query or the caller sets them.
        /// </summary>
        public GoalCategory()
        {

        }

        /// <summary>
        /// Deletes the GOAL_CATEGORY table if it exists
        /// </summary>
        public static void DropTable(SQLiteConnection conn)
        {
            try
            {
                // Removes every patient's categories at once, because the table is shared by all
                // patients.
                string sql = "DROP TABLE IF EXISTS GOAL_CATEGORY ";
                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                cmd.ExecuteNonQuery();

                Debug.WriteLine("GOAL_CATEGORY TABLE DROPPED");
            }
            catch (Exception e)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
            }
        }


        /// <summary>
        /// Populates the GOAL_CATEGORY table if it exists with default options
        /// </summary>
        public static void PopulateDefaultGoalCategories(SQLiteConnection conn, long patientId)
        {
            try
            {
                // The seven names are inserted in array order, each as its own row with a new ID.
                // The form hides "NO CATEGORY" from its list so it cannot be removed there.
                string[] categories = new string[] { "NO CATEGORY", "Personal", "Career", "Relationships", "Health", "Finances", "Other" };

                // Nothing checks for existing rows, so a second call for the same patient adds a
                // second copy of each name. If one insert throws, the loop ends and the remaining
                // names are skipped.
                foreach (string category in categories)
                {
                    string sql = "INSERT INTO GOAL_CATEGORY(ID, NAME, PATIENT_ID) ";
                    sql += "VALUES( ";
                    // The category text sits between single quotes, and patientId is appended as
                    // digits.
                    sql += "null, '" + category + "', " + patientId + " )";

                    SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception e)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
            }
        }


        /// <summary>
        /// Creates the GOAL_CATEGORY table if it does not exist
        /// </summary>
        public static void CreateTable(SQLiteConnection conn)
        {
            try
            {
                string sql = "CREATE TABLE IF NOT EXISTS GOAL_CATEGORY ( ";
                // AUTOINCREMENT keeps IDs of deleted categories from being reused, which Insert's
                // MAX(ID) lookup relies on.
                sql += "ID INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, ";
                sql += "PATIENT_ID INTEGER, ";
                sql += "NAME  TEXT ";
                sql += ")";

                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                cmd.ExecuteNonQuery();

                Debug.WriteLine("GOAL_CATEGORY TABLE CREATED");
            }
            catch (Exception e)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
            }
        }



        ///<summary>
        ///Deletes a GOAL_CATEGORY entry with the specified categoryId;
        ///</summary>
        public static void DeleteById(SQLiteConnection conn, long categoryId)
        {
            try
            {
                // Only this table is changed; no other table is touched by this call.
                string sql = "DELETE FROM GOAL_CATEGORY WHERE ID = " + categoryId;

                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                cmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
            }
        }


        /// <summary>
        /// Returns the category name of the category with the given Id
        /// </summary>
        public static string GetCategoryNameById(SQLiteConnection conn, long categoryId)
        {
            // Returned as the empty string both when no row matches and when the query fails, so a
            // caller cannot tell the two apart.
            string categoryName = "";
            try
            {
                string sql = "SELECT * FROM GOAL_CATEGORY WHERE ID = " + categoryId;
                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                SQLiteDataReader reader = cmd.ExecuteReader();

                // ID is the primary key, so at most one row is read.
                while (reader.Read())
                {
                    categoryName = (string)reader["NAME"];
                }
            }
            catch (Exception e)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
            }

            return categoryName;
        }

        /// <summary>
        /// Returns a list of GoalCategory that belong to the given patient
        /// </summary>
        public static List<GoalCategory> GetCategoriesByPatientId(SQLiteConnection conn, long patientId)
        {
            List<GoalCategory> gathered = new List<GoalCategory>();

            try
            {
                // NAME uses SQLite's default BINARY collation, so uppercase letters sort before
                // lowercase. The defaults therefore come back as Career, Finances, Health, NO
                // CATEGORY, Other, Personal, Relationships.
                string sql = "SELECT * FROM GOAL_CATEGORY WHERE PATIENT_ID = " + patientId + " ORDER BY NAME ";
                using SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                using SQLiteDataReader reader = cmd.ExecuteReader();

                while (reader.Read())
                {
                    GoalCategory category = new GoalCategory();
                    // Taken from the argument, which the WHERE clause guarantees matches the
                    // column.
                    category.PatientId = patientId;
                    category.Id = (long)reader["ID"];
                    // A NULL name makes this cast throw, so the list returns with only the earlier
                    // rows.
                    category.Name = (string)reader["NAME"];
                    gathered.Add(category);
                }
            }
            catch (Exception e)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
            }

            return gathered;
        }




        /// <summary>
        /// Updates the given GoalCategory in the database
        /// </summary>
        public static void Update(SQLiteConnection conn, GoalCategory c)
        {
            try
            {
                string sql = "UPDATE GOAL_CATEGORY SET ";
                // Only NAME is rewritten; PATIENT_ID keeps its stored value. An Id of 0 matches no
                // row.
                sql += "NAME = '" + Database.EscapeQuotes(c.Name) + "' ";
                sql += " WHERE ID = " + c.Id;

                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                cmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
            }
        }


        /// <summary>
        /// Inserts the GoalCategory into the database, and returns the generated GOAL_CATEGORY.ID
        /// </summary>
        public static int Insert(SQLiteConnection conn, GoalCategory c)
        {
            // Remains 0 if the insert or the lookup fails.
            long id = 0;

            try
            {
                string sql = "INSERT INTO GOAL_CATEGORY ( ";
                sql += "ID, PATIENT_ID, NAME ) ";
                sql += "VALUES ( ";
                // null lets SQLite assign the AUTOINCREMENT ID.
                sql += "null, ";
                sql += c.PatientId + ", ";
                sql += "'" + Database.EscapeQuotes(c.Name) + "' ";
                sql += ")";

                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                cmd.ExecuteNonQuery();


                // The largest ID is the new row as long as no other insert into this table happens
                // between the two commands.
                sql = "SELECT MAX(ID) AS MAX_ID FROM GOAL_CATEGORY ";
                cmd = new SQLiteCommand(sql, conn);
                SQLiteDataReader dataReader = cmd.ExecuteReader();
                while (dataReader.Read())
                {
                    id = (long)dataReader["MAX_ID"];
                }

            }
            catch (Exception e)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
            }

            // Narrowed from long to int for the return type.
            return (int)id;
        }



    }
}
