/*
 * Represents a named exercise category owned by one patient and maps it to the EXERCISE_CATEGORY
 * table, with static methods for table creation and removal, default seeding, insert, rename,
 * delete and lookups. As with Exercise, each method works on a SQLiteConnection supplied by the
 * caller and sends exceptions to Util.Error. Failures therefore show up as an empty name, an empty
 * list or an id of 0 rather than as an exception. Categories are scoped by PATIENT_ID, so each
 * patient has an independent set of names.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Forms;
using System.Data.SQLite;


namespace ObmeLio
{
    class ExerciseCategory
    {
        long id;
        String name;
        long patientId;

        public long Id
        {
            get { return this.id; }
            set { this.id = value; }
        }

        public String Name
        {
            get { return this.name; }
            set { this.name = value; }
        }

        public long PatientId
        {
            get { return this.patientId; }
            set { this.patientId = value; }
        }

        public ExerciseCategory()
        { }

        /// <summary>
        /// Removes the table and all categories of every patient. IF EXISTS makes the call a no-op
        /// when the table is absent.
        /// </summary>
        public static void DropTable(SQLiteConnection conn)
        {
            try
            {
                String sql = "DROP TABLE IF EXISTS EXERCISE_CATEGORY ";
                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                cmd.ExecuteNonQuery();
                Debug.WriteLine("EXERCISE_CATEGORY TABLE DROPPED");
            }
            catch (Exception e)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
            }
        }

        /// <summary>
        /// Seeds twelve categories for a patient, running one INSERT per name, and each row gets
        /// its own auto-assigned id. "NO CATEGORY" comes first, and ExerciseManageCategoriesForm
        /// leaves that name out of its list. Any name added to this array must not contain a single
        /// quote, because it is placed inside '...' in the SQL text. An exception stops the loop
        /// and leaves the earlier names inserted. Calling the method twice for one patient inserts
        /// every name again.
        /// </summary>
        public static void PopulateDefaultExerciseCategories(SQLiteConnection conn, long patientId)
        {
            try
            {
                String[] defaults = { "NO CATEGORY", "Sport", "Jog", "Run", "Walk",
                    "Weight Lifting", "Swimming", "Yoga", "Skating", "Body/Exercise",
                    "Cycling", "Other" };

                for (int i = 0; i < defaults.Length; i++)
                {
                    String sql = "INSERT INTO EXERCISE_CATEGORY(ID, NAME, PATIENT_ID) ";
                    sql = sql + "VALUES( ";
                    sql = sql + "null, '" + defaults[i] + "', " + patientId.ToString() + " )";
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
        /// No uniqueness constraint exists on NAME or PATIENT_ID, so duplicate names for one
        /// patient are accepted.
        /// </summary>
        public static void CreateTable(SQLiteConnection conn)
        {
            try
            {
                String sql = "CREATE TABLE IF NOT EXISTS EXERCISE_CATEGORY ( ";
                sql = sql + "ID INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, ";
                sql = sql + "PATIENT_ID INTEGER, ";
                sql = sql + "NAME  TEXT ";
                sql = sql + ")";

                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                cmd.ExecuteNonQuery();
                Debug.WriteLine("EXERCISE_CATEGORY TABLE CREATED");
            }
            catch (Exception e)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
            }
        }


        /// <summary>
        /// Only the category row is removed. EXERCISE rows are not touched by this method.
        /// </summary>
        public static void DeleteById(SQLiteConnection conn, long categoryId)
        {
            try
            {
                String sql = "DELETE FROM EXERCISE_CATEGORY WHERE ID = " + categoryId.ToString();
                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                cmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
            }
        }

        /// <summary>
        /// Returns "" both when no row has that id and when the query fails, so callers cannot tell
        /// the two apart. A NULL NAME makes the cast throw, and the result is again "".
        /// </summary>
        public static String GetCategoryNameById(SQLiteConnection conn, long categoryId)
        {
            String categoryName = "";
            try
            {
                String sql = "SELECT * FROM EXERCISE_CATEGORY WHERE ID = " + categoryId.ToString();
                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                SQLiteDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    categoryName = (String)reader["NAME"];
                }
            }
            catch (Exception e)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
            }
            return categoryName;
        }

        /// <summary>
        /// Ordering uses SQLite's default binary collation, so uppercase letters sort before
        /// lowercase. For example, "Weight Lifting" comes before "archery" because 'W' is 87 and
        /// 'a' is 97.
        /// </summary>
        public static List<ExerciseCategory> GetCategoriesByPatientId(SQLiteConnection conn, long patientId)
        {
            List<ExerciseCategory> categories = new List<ExerciseCategory>();
            try
            {
                String sql = "SELECT * FROM EXERCISE_CATEGORY WHERE PATIENT_ID = " + patientId.ToString() + " ORDER BY NAME ";
                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                SQLiteDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    ExerciseCategory c = new ExerciseCategory();
                    c.PatientId = patientId;
                    c.Id = (long)reader["ID"];
                    c.Name = (String)reader["NAME"];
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
        /// Only NAME changes, and the row stays with its original patient. An id that matches no
        /// row updates nothing.
        /// </summary>
        public static void Update(SQLiteConnection conn, ExerciseCategory c)
        {
            try
            {
                String sql = "UPDATE EXERCISE_CATEGORY SET ";
                sql = sql + "NAME = @name ";
                sql = sql + " WHERE ID = " + c.Id.ToString();

                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                cmd.Parameters.AddWithValue("@name", c.Name ?? "");
                cmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
            }
        }

        /// <summary>
        /// Uses the same insert-then-MAX(ID) steps as Exercise.Insert. The null ID lets
        /// AUTOINCREMENT assign the key, and 0 is returned when the insert or the read fails.
        /// </summary>
        public static int Insert(SQLiteConnection conn, ExerciseCategory c)
        {
            long id = 0;
            try
            {
                String sql = "INSERT INTO EXERCISE_CATEGORY ( ";
                sql = sql + "ID, PATIENT_ID, NAME ) ";
                sql = sql + "VALUES ( ";
                sql = sql + "null, ";
                sql = sql + c.PatientId.ToString() + ", ";
                sql = sql + "@name ";
                sql = sql + ")";

                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                cmd.Parameters.AddWithValue("@name", c.Name ?? "");
                cmd.ExecuteNonQuery();

                sql = "SELECT MAX(ID) AS MAX_ID FROM EXERCISE_CATEGORY ";
                cmd = new SQLiteCommand(sql, conn);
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
            return (int)id;
        }
    }
}
