/*
 * Holds one scrapbook entry owned by a patient and maps it to a SCRAPBOOK table through static
 * methods that each take an open SQLite connection. CreateTable and DropTable manage the table,
 * while Insert, GetById, GetAllByPatientId, Update and DeleteById move Scrapbook objects to and
 * from rows. DeleteById also removes the SCRAPBOOK_BLOB rows that point at the entry. Each method
 * catches any exception and passes it to Util.Error, so a failure shows up as a default result: 0,
 * an empty Scrapbook, or an empty or partial list.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.Reflection;

namespace ObmeLio
{
    class Scrapbook
    {

        long id;
        public long Id
        {
            get { return id; }
            set { id = value; }
        }
        /// <summary>
        /// Links the entry to a PATIENT row; GetAllByPatientId selects by it, and Update can change
        /// it.
        /// </summary>
        long patientId;
        public long PatientId
        {
            get { return patientId; }
            set { patientId = value; }
        }
        string title;
        public string Title
        {
            get { return title; }
            set { title = value; }
        }
        string notes;
        public string Notes
        {
            get { return notes; }
            set { notes = value; }
        }
        /// <summary>
        /// The entry date is kept as text and stored unchanged, with no parsing here.
        /// </summary>
        string entryDate;
        public string EntryDate
        {
            get { return entryDate; }
            set { entryDate = value; }
        }
        string category;
        public string Category
        {
            get { return category; }
            set { category = value; }
        }

        string description;
        public string Description
        {
            get { return description; }
            set { description = value; }
        }

        public Scrapbook()
        {

        }

        /// <summary>
        /// Prints each field on its own line to debug output, but only in builds where DEBUG is
        /// defined.
        /// </summary>
        public void Dump()
        {
            string output = "Scrapbook object ";
            output += "\n ID: " + this.Id;
            output += "\n PatientID: " + this.PatientId;
            output += "\n Title: " + this.Title;
            output += "\n EntryDate: " + this.EntryDate;
            output += "\n Notes: " + this.Notes;
            output += "\n Category: " + this.Category;
            output += "\n Description: " + this.Description;
            Debug.WriteLine(output);
        }
        /// <summary>
        /// IF NOT EXISTS leaves an existing table as it is, so new columns added here apply only to
        /// new databases.
        /// </summary>
        public static void CreateTable(SQLiteConnection conn)
        {
            try
            {
                string sql = "CREATE TABLE IF NOT EXISTS SCRAPBOOK ";
                sql += "(";
                sql += "ID INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, ";
                // PATIENT_ID is a plain INTEGER with no foreign key, so nothing in SQLite ties it
                // to an existing patient.
                sql += "PATIENT_ID INTEGER, ";
                sql += "TITLE TEXT, ";
                sql += "NOTES TEXT, ";
                sql += "ENTRY_DATE TEXT,  ";
                sql += "DESCRIPTION TEXT, ";
                sql += "CATEGORY TEXT ";
                sql += ")";
                SQLiteCommand command = new SQLiteCommand(sql, conn);
                command.ExecuteNonQuery();
                Debug.WriteLine("SCRAPBOOK TABLE CREATED");
            }
            catch (Exception ex)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Raises no error when the table is absent, and leaves SCRAPBOOK_BLOB rows untouched.
        /// </summary>
        public static void DropTable(SQLiteConnection conn)
        {
            try
            {
                string sql = "DROP TABLE IF EXISTS SCRAPBOOK ";
                SQLiteCommand command = new SQLiteCommand(sql, conn);
                command.ExecuteNonQuery();
                Debug.WriteLine("SCRAPBOOK TABLE DROPPED");
            }
            catch (Exception ex)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Returns the entry with this ID, or a Scrapbook with default fields (Id 0, PatientId 0,
        /// null strings) when no row matches or reading fails.
        /// </summary>
        public static Scrapbook GetById(SQLiteConnection conn, long id)
        {
            Scrapbook scrapbook = new Scrapbook();
            try
            {
                string sql = "SELECT * FROM SCRAPBOOK WHERE ID = " + id;
                SQLiteCommand command = new SQLiteCommand(sql, conn);
                SQLiteDataReader reader = command.ExecuteReader();
                while (reader.Read())
                {
                    scrapbook.Id = id;
                    // System.Data.SQLite returns INTEGER columns as long, which is why this cast
                    // works; the string casts fail on NULL values and end the read through the
                    // catch.
                    scrapbook.PatientId = (long)reader["PATIENT_ID"];
                    scrapbook.Title = (string)reader["TITLE"];
                    scrapbook.Notes = (string)reader["NOTES"];
                    scrapbook.Description = (string)reader["DESCRIPTION"];
                    scrapbook.Category = (string)reader["CATEGORY"];
                    scrapbook.EntryDate = (string)reader["ENTRY_DATE"];
                }
            }
            catch (Exception ex)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex);
            }

            return scrapbook;
        }

        /// <summary>
        /// Returns every entry for the patient, sorted by title, or an empty list when there are
        /// none.
        /// </summary>
        public static List<Scrapbook> GetAllByPatientId(SQLiteConnection conn, long patientId)
        {
            List<Scrapbook> results = new List<Scrapbook>();
            try
            {
                string sql = "SELECT * FROM SCRAPBOOK WHERE PATIENT_ID = " + patientId + " ORDER BY TITLE ";
                SQLiteCommand command = new SQLiteCommand(sql, conn);
                SQLiteDataReader reader = command.ExecuteReader();

                // If reading a row throws, the catch keeps the entries already added, so the
                // returned list may be partial.
                while (reader.Read())
                {
                    Scrapbook scrapbook = new Scrapbook();
                    scrapbook.Id = (long)reader["ID"];
                    scrapbook.PatientId = (long)reader["PATIENT_ID"];
                    scrapbook.Title = (string)reader["TITLE"];
                    scrapbook.Notes = (string)reader["NOTES"];
                    scrapbook.Description = (string)reader["DESCRIPTION"];
                    scrapbook.Category = (string)reader["CATEGORY"];
                    scrapbook.EntryDate = (string)reader["ENTRY_DATE"];
                    results.Add(scrapbook);
                }
            }
            catch (Exception ex)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex);
            }

            return results;
        }

        /// <summary>
        /// Deletes the entry and then its attached blobs; if the first DELETE fails, the catch
        /// skips the blob delete.
        /// </summary>
        public static void DeleteById(SQLiteConnection conn, long id)
        {
            try
            {
                string sql = "DELETE FROM SCRAPBOOK WHERE ID = " + id;
                SQLiteCommand command = new SQLiteCommand(sql, conn);
                command.ExecuteNonQuery();

                // Also delete any attached blobs.
                sql = "DELETE FROM SCRAPBOOK_BLOB WHERE SCRAPBOOK_ID = " + id;
                command = new SQLiteCommand(sql, conn);
                command.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Adds a new row and returns its ID, read back as MAX(ID); it returns 0 on failure.
        /// </summary>
        public static int Insert(SQLiteConnection conn, Scrapbook scrapbook)
        {
            long lastID = 0;
            try
            {

                string sql = "INSERT INTO SCRAPBOOK ( ";
                sql += "ID, PATIENT_ID, TITLE, NOTES, ENTRY_DATE, CATEGORY, DESCRIPTION ) ";
                sql += "VALUES ( ";
                // A null ID lets AUTOINCREMENT assign a value above any ID used before, so MAX(ID)
                // right after the insert is the new row's ID; for example, after IDs 1 to 5 the
                // new row gets 6 and 6 is returned.
                sql += "null, ";
                // PatientId is a long and goes in unquoted as a number, while the text fields are
                // escaped and quoted.
                sql += scrapbook.PatientId + ", ";
                sql += "'" + Database.EscapeQuotes(scrapbook.Title) + "', ";
                sql += "'" + Database.EscapeQuotes(scrapbook.Notes) + "', ";
                sql += "'" + Database.EscapeQuotes(scrapbook.EntryDate) + "', ";
                sql += "'" + Database.EscapeQuotes(scrapbook.Category) + "', ";
                sql += "'" + Database.EscapeQuotes(scrapbook.Description) + "' ";
                sql += ")";
                SQLiteCommand command = new SQLiteCommand(sql, conn);
                command.ExecuteNonQuery();

                sql = "SELECT MAX(ID) AS MAX_ID FROM SCRAPBOOK";
                command = new SQLiteCommand(sql, conn);
                SQLiteDataReader reader = command.ExecuteReader();
                while (reader.Read())
                {
                    lastID = (long)reader["MAX_ID"];
                }
            }
            catch (Exception ex)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex);
            }

            // The long ID is narrowed to int for the return value.
            return (int)lastID;
        }

        /// <summary>
        /// Writes every column except ID, including PATIENT_ID, so changing PatientId moves the
        /// entry to another patient; an Id with no matching row changes nothing.
        /// </summary>
        public static void Update(SQLiteConnection conn, Scrapbook scrapbook)
        {
            try
            {
                string sql = "UPDATE SCRAPBOOK SET ";
                sql += "TITLE = '" + Database.EscapeQuotes(scrapbook.Title) + "',";
                sql += "NOTES = '" + Database.EscapeQuotes(scrapbook.Notes) + "', ";
                sql += "ENTRY_DATE = '" + Database.EscapeQuotes(scrapbook.EntryDate) + "', ";
                sql += "PATIENT_ID = " + scrapbook.PatientId + ", ";
                sql += "CATEGORY = '" + Database.EscapeQuotes(scrapbook.Category) + "', ";
                sql += "DESCRIPTION = '" + Database.EscapeQuotes(scrapbook.Description) + "' ";
                sql += " WHERE ID = " + scrapbook.Id;
                SQLiteCommand command = new SQLiteCommand(sql, conn);
                command.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex);
            }
        }
    }
}
