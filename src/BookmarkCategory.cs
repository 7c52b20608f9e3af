/*
 * Stores each patient's bookmark category names in the SQLite table BOOKMARK_CATEGORY, one row per
 * name, through static methods that take an open connection. A patient's list starts from
 * PopulateDefaultBookmarkCategories. After that it is read, renamed, extended and pruned by ID,
 * and the management form reads it through GetCategoriesByPatientId. Names have no uniqueness
 * rule. A bookmark keeps its category as its own text, not as a category ID, so renaming or
 * deleting a category here leaves existing bookmarks unchanged. On an exception, each method
 * reports it to Util.Error and returns its default.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Forms;

namespace ObmeLio
{
    class BookmarkCategory
    {
        /// <summary>
        /// The row ID used by DeleteById, Update and GetCategoryNameById; PatientId ties the name
        /// to one patient.
        /// </summary>
        private long id;
        private string name;
        private long patientId;
        public long Id { get => id; set => id = value; }
        public string Name { get => name; set => name = value; }
        public long PatientId { get => patientId; set => patientId = value; }

        public BookmarkCategory()
        {
        }

        /// <summary>
        /// Removes the table with the categories of every patient; IF EXISTS keeps a call on a
        /// missing table from failing.
        /// </summary>
        public static void DropTable(SQLiteConnection conn)
        {
            try
            {
                string sql = "DROP TABLE IF EXISTS BOOKMARK_CATEGORY ";
                SQLiteCommand command = new SQLiteCommand(sql, conn);
                command.ExecuteNonQuery();
                Debug.WriteLine("BOOKMARK_CATEGORY TABLE DROPPED");

            }
            catch (Exception ex)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Inserts eleven fixed names for one patient, one statement each. Nothing checks for
        /// existing rows, so a second call for the same patient creates duplicates. If one insert
        /// throws, the names before it stay and the remaining ones are skipped.
        /// </summary>
        public static void PopulateDefaultBookmarkCategories(SQLiteConnection conn, long patientId)
        {
            try
            {
                string[] categories = {"Entertainment", "Family", "Financial", "Friends",
                 "Hobby", "Personal", "School", "Vendor", "Work", "Other", "NO CATEGORY"};
                foreach (string category in categories)
                {
                    string sql = "INSERT INTO BOOKMARK_CATEGORY(ID, NAME, PATIENT_ID) ";
                    sql += "VALUES( ";
                    sql += "null, '" + category + "', " + patientId.ToString() + " )";
                    SQLiteCommand command = new SQLiteCommand(sql, conn);
                    command.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// IF NOT EXISTS lets this run on every start without touching an existing table or its
        /// rows.
        /// </summary>
        public static void CreateTable(SQLiteConnection conn)
        {
            try
            {
                string sql = "CREATE TABLE IF NOT EXISTS BOOKMARK_CATEGORY ( ";
                sql += "ID INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, " +
                        "PATIENT_ID INTEGER, " +
                        "NAME  TEXT " +
                        ")";
                SQLiteCommand command = new SQLiteCommand(sql, conn);
                command.ExecuteNonQuery();
                Debug.WriteLine("BOOKMARK_CATEGORY TABLE CREATED");
            }
            catch (Exception ex)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
               MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Removes one category row; bookmarks whose Category text equals its name keep that text.
        /// </summary>
        public static void DeleteById(SQLiteConnection conn, long categoryId)
        {
            try
            {
                string sql = "DELETE FROM BOOKMARK_CATEGORY WHERE ID = " + categoryId.ToString();
                SQLiteCommand command = new SQLiteCommand(sql, conn);
                command.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Returns "" when no row has the ID or when the query fails, so callers can't tell a
        /// missing row from an empty name.
        /// </summary>
        public static string GetCategoryNameById(SQLiteConnection conn, long id)
        {
            string result = "";
            try
            {
                string sql = "SELECT * FROM BOOKMARK_CATEGORY WHERE ID = " + id.ToString();
                SQLiteCommand command = new SQLiteCommand(sql, conn);
                SQLiteDataReader myReader = command.ExecuteReader();
                while (myReader.Read())
                {
                    result = (string)myReader["NAME"];
                }
            }
            catch (Exception ex)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                MethodBase.GetCurrentMethod().Name, ex);
            }
            return result;
        }

        /// <summary>
        /// Returns the patient's categories sorted by name, or an empty list when there are none or
        /// the query fails. PatientId is copied from the argument, which the WHERE clause makes
        /// equal to the row's value.
        /// </summary>
        public static List<BookmarkCategory> GetCategoriesByPatientId(SQLiteConnection conn, long patientId)
        {
            List<BookmarkCategory> categories = new List<BookmarkCategory>();
            try
            {
                string sql = "SELECT * FROM BOOKMARK_CATEGORY WHERE PATIENT_ID = " + patientId.ToString() +
                    " ORDER BY NAME ";
                using SQLiteCommand command = new SQLiteCommand(sql, conn);
                using SQLiteDataReader myReader = command.ExecuteReader();
                while (myReader.Read())
                {
                    BookmarkCategory category = new BookmarkCategory();
                    category.PatientId = patientId;
                    category.Id = (long)myReader["ID"];
                    category.Name = (string)myReader["NAME"];
                    categories.Add(category);
                }
            }
            catch (Exception ex)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                MethodBase.GetCurrentMethod().Name, ex);
            }
            return categories;
        }

        /// <summary>
        /// Changes only NAME; c.PatientId is not written, so a category can't move to another
        /// patient this way.
        /// </summary>
        public static void Update(SQLiteConnection conn, BookmarkCategory c)
        {
            try
            {
                string sql = "UPDATE BOOKMARK_CATEGORY SET ";
                sql += "NAME = @name ";
                sql += " WHERE ID = " + c.Id.ToString();
                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                cmd.Parameters.AddWithValue("@name", c.Name ?? "");
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Works like Bookmark.Insert: it returns the new row's ID, or 0 on failure, and leaves
        /// c.Id unchanged.
        /// </summary>
        public static int Insert(SQLiteConnection conn, BookmarkCategory c)
        {
            long id = 0;
            try
            {
                string sql = "INSERT INTO BOOKMARK_CATEGORY ( ";
                sql += "ID, PATIENT_ID, NAME ) ";
                sql += "VALUES ( ";
                sql += "null, ";
                sql += c.PatientId.ToString() + ", ";
                sql += "@name ";
                sql += ")";
                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                cmd.Parameters.AddWithValue("@name", c.Name ?? "");
                cmd.ExecuteNonQuery();

                // fetched the MAX_ID
                sql = "SELECT MAX(ID) AS MAX_ID FROM BOOKMARK_CATEGORY ";
                // The highest ID is the new row's because AUTOINCREMENT never reuses a lower ID,
                // as long as no other insert into this table comes in between.
                cmd = new SQLiteCommand(sql, conn);
                SQLiteDataReader r = cmd.ExecuteReader();
                while (r.Read())
                {
                    id = (long)r["MAX_ID"];
                }
            }
            catch (Exception ex)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                MethodBase.GetCurrentMethod().Name, ex);

            }
            // Warning: possible lost of data!!!
            return (int)id;
        }
    }
}
