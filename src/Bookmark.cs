/*
 * Holds one saved web bookmark of a patient and maps it to the SQLite table BOOKMARK through
 * static methods that each take an open connection. Insert and Update write rows: they bind the
 * text fields as parameters and turn null strings into "". GetById and GetAllByBookmarkSearch read
 * rows back and cast each column straight to long or string. Every static method wraps its work in
 * a try block; on any exception it hands the failure to Util.Error with a "Bookmark.Method" label,
 * then returns whatever it had built so far. CreateTable has to have run before the other queries
 * can find the table.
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
    /// A plain data holder whose properties map onto columns: Category to CATEGORY, WebAddress to
    /// WEB_ADDRESS and PatientId to PATIENT_ID.
    /// </summary>
    class Bookmark
    {
        /// <summary>
        /// Insert does not set this; the caller gets the new row's ID only from Insert's return
        /// value.
        /// </summary>
        private long id;
        private long patientId;
        private string title;
        private string category;
        private string webAddress;
        private string description;
        /// <summary>
        /// Kept as text and stored exactly as given in the DATE TEXT column; nothing in this class
        /// parses or checks it.
        /// </summary>
        private string date;
        private string notes;
        public long Id { get => id; set => id = value; }
        public long PatientId { get => patientId; set => patientId = value; }
        public string Title { get => title; set => title = value; }
        public string Category { get => category; set => category = value; }
        public string WebAddress { get => webAddress; set => webAddress = value; }
        public string Description { get => description; set => description = value; }
        public string Date { get => date; set => date = value; }
        public string Notes { get => notes; set => notes = value; }

        public Bookmark()
        {

        }

        /// <summary>
        /// Prints every field to the debug output, one per line; Category appears under the label
        /// "Type".
        /// </summary>
        public void Dump()
        {
            string output = "Bookmark object ";
            output += "\n ID: " + Id.ToString();
            output += "\n PatientID: " + PatientId.ToString();
            output += "\n Title: " + Title;
            output += "\n Type: " + Category;
            output += "\n Description: " + Description;
            output += "\n Web Address: " + WebAddress;
            output += "\n Date: " + Date;
            output += "\n Notes: " + Notes;
            Debug.WriteLine(output);
        }

        /// <summary>
        /// IF NOT EXISTS lets this run on every start: an existing table and its rows are left as
        /// they are.
        /// </summary>
        public static void CreateTable(SQLiteConnection conn)
        { 
            try
            {
                string sql = "CREATE TABLE IF NOT EXISTS BOOKMARK " +
                       "(" +
                       "ID INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, " +
                       "PATIENT_ID INTEGER, " +
                       "TITLE TEXT, " +
                       "TYPE TEXT, " +
                       "DESCRIPTION TEXT, " +
                       "CATEGORY TEXT, " +
                       "WEB_ADDRESS TEXT, " +
                       "DATE TEXT, " +
                       "NOTES TEXT " +
                       ")";
                SQLiteCommand command = new SQLiteCommand(sql, conn);
                command.ExecuteNonQuery();
                Debug.WriteLine("BOOKMARK TABLE CREATED");
            }
            catch (Exception ex)
            {
                // The label is built by reflection at run time, so it reads "Bookmark.CreateTable"
                // here and names the matching method in each of the other handlers.
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Removes the table together with the bookmarks of every patient; IF EXISTS keeps a call
        /// on a missing table from failing.
        /// </summary>
        public static void DropTable(SQLiteConnection conn)
        {
            try
            {
                string sql = "DROP TABLE IF EXISTS BOOKMARK ";
                SQLiteCommand command = new SQLiteCommand(sql, conn);
                command.ExecuteNonQuery();
                Debug.WriteLine("BOOKMARK TABLE DROPPED");

            }
            catch (Exception ex)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Returns null when no row has this ID, because the loop body never runs, so callers must
        /// check for null before use.
        /// </summary>
        public static Bookmark GetById(SQLiteConnection conn, long id)
        {
            Bookmark bookmark = null;
            try
            {
                // The using declarations dispose the reader and the command when the try block
                // ends, before the return.
                string sql = "SELECT * FROM BOOKMARK WHERE ID = " + id.ToString();
                using SQLiteCommand command = new SQLiteCommand(sql, conn);
                using SQLiteDataReader myReader = command.ExecuteReader();
                while (myReader.Read())
                {
                    bookmark = new Bookmark();
                    // The ID is copied from the argument rather than read from the row; the WHERE
                    // clause makes the two equal.
                    bookmark.Id = id;
                    // These casts expect every column to hold a value. Insert and Update store ""
                    // in place of null strings, so rows they write meet this. If a cast throws,
                    // bookmark already exists, and the partly filled object is what gets returned.
                    bookmark.PatientId = (long)myReader["PATIENT_ID"];
                    bookmark.Title = (string)myReader["TITLE"];
                    bookmark.Category = (string)myReader["CATEGORY"];
                    bookmark.Description = (string)myReader["DESCRIPTION"];
                    bookmark.Notes = (string)myReader["NOTES"];
                    bookmark.Date = (string)myReader["DATE"];
                    bookmark.WebAddress = (string)myReader["WEB_ADDRESS"];
                }
            }
            catch (Exception ex)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                MethodBase.GetCurrentMethod().Name, ex);
            }
            return bookmark;
        }

        /// <summary>
        /// Lists one patient's bookmarks sorted by title, optionally keeping only those whose title
        /// contains the search text. A null or empty search returns all of them. No match, or a
        /// failure, gives an empty list, never null.
        /// </summary>
        public static List<Bookmark> GetAllByBookmarkSearch(SQLiteConnection conn, long patientId, string bookmarkSearch)
        {
            List<Bookmark> bookmarks = new List<Bookmark>();
            try
            {
                
                string sql = "SELECT * FROM BOOKMARK WHERE PATIENT_ID = " + patientId.ToString();
                if( ! string.IsNullOrEmpty( bookmarkSearch))
                {
                    // Both the clause and its parameter are added under the same test, so the
                    // @search placeholder and its value are always present together.
                    sql += " AND TITLE LIKE @search ";
                }
                sql += " ORDER BY TITLE "; 
                SQLiteCommand command = new SQLiteCommand(sql, conn);
                if (!string.IsNullOrEmpty(bookmarkSearch))
                {
                    // Example: the search "bank" binds "%bank%", which matches the title "My Bank
                    // Login", because SQLite's LIKE ignores ASCII case by default.
                    command.Parameters.AddWithValue("@search", "%" + bookmarkSearch + "%");
                }
                SQLiteDataReader myReader = command.ExecuteReader();
                while (myReader.Read())
                {
                    Bookmark bookmark = new Bookmark();
                    bookmark.Id = (long)myReader["ID"];
                    bookmark.PatientId = (long)myReader["PATIENT_ID"];
                    bookmark.Title = (string)myReader["TITLE"];
                    bookmark.Category = (string)myReader["CATEGORY"];
                    bookmark.Description = (string)myReader["DESCRIPTION"];
                    bookmark.WebAddress = (string)myReader["WEB_ADDRESS"];
                    bookmark.Notes = (string)myReader["NOTES"];
                    bookmark.Date = (string)myReader["DATE"];
                    bookmarks.Add(bookmark);
                }
                
            }
            catch (Exception ex)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                MethodBase.GetCurrentMethod().Name, ex);
            }
            return bookmarks;
        }

        /// <summary>
        /// An ID with no row deletes nothing and raises no error.
        /// </summary>
        public static void DeleteById(SQLiteConnection conn, long id)
        {
            try
            {
                string sql = "DELETE FROM BOOKMARK WHERE ID = " + id.ToString();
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
        /// Adds the bookmark as a new row and returns its ID, or 0 when the insert or the lookup
        /// fails. bookmark.Id is neither read nor changed. Writing null for ID lets AUTOINCREMENT
        /// choose it.
        /// </summary>
        public static int Insert(SQLiteConnection conn, Bookmark bookmark)
        {
            long id = 0;
            try
            {
                string sql = "INSERT INTO BOOKMARK ( ";
                sql += "ID, PATIENT_ID, TITLE, CATEGORY, WEB_ADDRESS, DESCRIPTION, NOTES, DATE ) ";
                sql += "VALUES ( ";
                sql += "null, ";
                sql += bookmark.PatientId.ToString() + ", ";
                sql += "@title, ";
                sql += "@category, ";
                sql += "@webAddress, ";
                sql += "@description, ";
                sql += "@notes, ";
                sql += "@date ";
                sql += ")";
                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                // Null strings become "" so that later reads, which cast each column to string,
                // find text.
                cmd.Parameters.AddWithValue("@title", bookmark.Title ?? "");
                cmd.Parameters.AddWithValue("@category", bookmark.Category ?? "");
                cmd.Parameters.AddWithValue("@webAddress", bookmark.WebAddress ?? "");
                cmd.Parameters.AddWithValue("@description", bookmark.Description ?? "");
                cmd.Parameters.AddWithValue("@notes", bookmark.Notes ?? "");
                cmd.Parameters.AddWithValue("@date", bookmark.Date ?? "");
                cmd.ExecuteNonQuery();
                // AUTOINCREMENT gives a new row an ID above every ID used before, so the highest
                // ID right after the insert is this row's, as long as no other insert into
                // BOOKMARK comes between the two statements.
                sql = "SELECT MAX(ID) AS MAX_ID FROM BOOKMARK";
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

        /// <summary>
        /// Rewrites every column of the row with bookmark.Id, PATIENT_ID included, so bookmark must
        /// carry all fields, not only the changed ones. An ID with no row updates nothing.
        /// </summary>
        public static void Update(SQLiteConnection conn, Bookmark bookmark)
        {
            try
            {
                string sql = "UPDATE BOOKMARK SET ";
                sql += "TITLE = @title," ;
                sql += "CATEGORY = @category, ";
                sql += "DESCRIPTION = @description, ";
                sql += "WEB_ADDRESS = @webAddress, ";
                // PatientId goes into the statement as a number, so an Update can also move the
                // bookmark to another patient.
                sql += "PATIENT_ID = " + bookmark.PatientId.ToString() + ", ";
                sql += "NOTES = @notes, ";
                sql += "DATE = @date ";
                sql += " WHERE ID = " + bookmark.Id.ToString();
                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                // As in Insert, a null field is written as "", so it clears the column instead of
                // keeping its old value.
                cmd.Parameters.AddWithValue("@title", bookmark.Title ?? "");
                cmd.Parameters.AddWithValue("@category", bookmark.Category ?? "");
                cmd.Parameters.AddWithValue("@description", bookmark.Description ?? "");
                cmd.Parameters.AddWithValue("@webAddress", bookmark.WebAddress ?? "");
                cmd.Parameters.AddWithValue("@notes", bookmark.Notes ?? "");
                cmd.Parameters.AddWithValue("@date", bookmark.Date ?? "");
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                MethodBase.GetCurrentMethod().Name, ex);
            }
        }
    }
}
