/*
 * Stores one patient's journal entries in an SQLite table named JOURNAL and moves them between
 * that table and Journal objects. Each instance carries one row's seven columns, and the static
 * methods create or drop the table and read, insert, update or delete rows on a connection passed
 * in, apart from the list query, which uses ObmeLio.conn. Every database method catches its own
 * exceptions and hands them to Util.Error, so callers get a default result instead of an
 * exception. Values supplied by the user are bound as parameters, and numeric ids are written
 * straight into the SQL text.
 */
using System;
using System.Data.SQLite;
using System.Diagnostics;
using System.Reflection;
using System.Collections.Generic;

namespace ObmeLio
{
    /// <summary>
    /// Holds one JOURNAL row; the properties map to ID, PATIENT_ID, TITLE, ENTRY, ENTRY_DATE, FONT
    /// and FONT_SIZE in the static methods below.
    /// </summary>
    class Journal
    {
        private long id;
        private long patientId;
        private string title;
        private string entry;
        /// <summary>
        /// Kept as text; the tab page stores DateTime.Now.Ticks as a string here, and the list
        /// query sorts on it as text.
        /// </summary>
        private string entryDate;
        private string font;
        private long fontSize;

        /**
         * Constructor
         */
        public Journal()
        {
        }

        public long Id
        {
            get { return id; }
            set { id = value; }
        }

        public string Title
        {
            get { return title; }
            set { title = value; }
        }

        public string Entry
        {
            get { return entry; }
            set { entry = value; }
        }

        public long PatientId
        {
            get { return patientId; }
            set { patientId = value; }
        }

        public string EntryDate
        {
            get { return entryDate; }
            set { entryDate = value; }
        }

        public string Font
        {
            get { return font; }
            set { font = value; }
        }

        public long FontSize
        {
            get { return fontSize; }
            set { fontSize = value; }
        }

        /// <summary>
        /// Builds one multi-line string of all seven values and writes it with Debug.WriteLine; the
        /// object is not changed.
        /// </summary>
        public void Dump()
        {
            string s = "Journal object ";
            s += "\n ID: " + Id.ToString();
            s += "\n PatientID: " + PatientId.ToString();
            s += "\n Title: " + Title;
            s += "\n Entry: " + Entry;
            s += "\n EntryDate: " + EntryDate;
            s += $"{Environment.NewLine}" + $"Font: " + Font;
            s += $"{Environment.NewLine}" + $"Font size: " + FontSize.ToString();
            Debug.WriteLine(s);
        }

        /// <summary>
        /// IF NOT EXISTS lets this run when the table is already present without raising an error.
        /// Only ID is declared NOT NULL, so the other columns accept NULL.
        /// </summary>
        public static void CreateTable(SQLiteConnection conn)
        {
            try
            {
                string sql = "CREATE TABLE IF NOT EXISTS JOURNAL ";
                sql += @"(";
                sql += @"ID INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, ";
                sql += @"PATIENT_ID INTEGER, ";
                sql += @"TITLE TEXT, ";
                sql += @"ENTRY TEXT, ";
                sql += @"ENTRY_DATE TEXT, ";
                sql += @"FONT TEXT, ";
                sql += @"FONT_SIZE INTEGER ";
                sql += @")";

                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                cmd.ExecuteNonQuery();
                Debug.WriteLine("JOURNAL TABLE CREATED");
            }
            catch (Exception ex)
            {
                // Reflection builds the label passed to Util.Error with the exception, for example
                // "Journal.CreateTable"; the method then returns normally, and the other methods
                // report failures the same way.
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Removes the table with every entry in it; IF EXISTS means a missing table is not an
        /// error.
        /// </summary>
        public static void DropTable(SQLiteConnection conn)
        {
            try
            {
                string sql = "DROP TABLE IF EXISTS JOURNAL ";
                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                cmd.ExecuteNonQuery();
                Debug.WriteLine("JOURNAL TABLE DROPPED");
            }
            catch (Exception ex)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /**
         * Select a Journal with a given ID
         */
        public static Journal GetById(SQLiteConnection conn, long id)
        {
            // Created before the query, so a missing ID returns a Journal whose Id is 0 and whose
            // strings are null rather than null.
            Journal journal = new Journal();
            try
            {
                // id is a long, so concatenating it puts only digits and perhaps a minus sign into
                // the SQL.
                string sql = "SELECT * FROM JOURNAL WHERE ID = " + id.ToString();
                using SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                using SQLiteDataReader rdr = cmd.ExecuteReader();

                // ID is the primary key, so at most one row is read. Each column is cast directly,
                // so a NULL value makes its cast throw, and the catch receives it with the fields
                // set so far.
                while (rdr.Read())
                {
                    journal.Id = id;
                    journal.PatientId = (long)rdr["PATIENT_ID"];
                    journal.Title = (string)rdr["TITLE"];
                    journal.Entry = (string)rdr["ENTRY"];
                    journal.EntryDate = (string)rdr["ENTRY_DATE"];
                    journal.FontSize = (long)rdr["FONT_SIZE"];
                    journal.Font = (string)rdr["FONT"];
                }
            }
            catch (Exception ex)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex);
            }
            return journal;
        }

        /// <summary>
        /// Deleting an id that no row has affects nothing and raises no error.
        /// </summary>
        public static void DeleteById(SQLiteConnection conn, long id)
        {
            try
            {
                string sql = "DELETE FROM JOURNAL WHERE ID = " + id.ToString();
                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Returns the new row's ID as an int, or 0 when anything fails.
        /// </summary>
        public static int Insert(SQLiteConnection conn, Journal j)
        {
            long id = 0;

            try
            {
                string sql = "INSERT INTO JOURNAL ( ";
                sql += "ID, PATIENT_ID, TITLE, ENTRY, ENTRY_DATE, FONT, FONT_SIZE ) ";

                sql += "VALUES ( ";
                // Passing null for the INTEGER PRIMARY KEY AUTOINCREMENT column makes SQLite
                // assign the next ID.
                sql += "null, ";
                sql += "@patientId, ";
                sql += "@title, ";
                sql += "@entry, ";
                sql += "@entryDate, ";
                sql += "@font, ";
                sql += "@fontSize ";

                sql += ")";

                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                cmd.Parameters.AddWithValue("@patientId", j.PatientId);
                cmd.Parameters.AddWithValue("@title", j.Title);
                cmd.Parameters.AddWithValue("@entry", j.Entry);
                cmd.Parameters.AddWithValue("@entryDate", j.EntryDate);
                cmd.Parameters.AddWithValue("@font", j.Font);
                cmd.Parameters.AddWithValue("@fontSize", j.fontSize);
                cmd.ExecuteNonQuery();

                //Now get the highest ID in the table JOURNAL and return to make this entry active
                sql = "SELECT MAX(ID) AS MAX_ID FROM JOURNAL";
                // MAX(ID) is the row just inserted only if no other insert reaches this table
                // between the two statements; AUTOINCREMENT does not reuse ids, so the newest row
                // holds the highest one.
                cmd = new SQLiteCommand(sql, conn);
                SQLiteDataReader rdr = cmd.ExecuteReader();

                while (rdr.Read())
                {
                    id = (long)rdr["MAX_ID"];
                }

            }
            catch (Exception ex)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex);
            }
            return (int)id;
        }

        /// <summary>
        /// Overwrites all six data columns of the row whose ID equals j.Id; if no row has that ID,
        /// for example 0, nothing changes and no error is raised.
        /// </summary>
        public static void Update(SQLiteConnection conn, Journal j)
        {
            try
            {
                string sql = "UPDATE JOURNAL SET ";
                sql += "TITLE = @title,";
                sql += "ENTRY = @entry, ";
                sql += "ENTRY_DATE = @entryDate, ";
                sql += "PATIENT_ID = @patientId, ";
                sql += "FONT = @font, ";
                sql += "FONT_SIZE = @fontSize ";

                sql += " WHERE ID = @id";
                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                cmd.Parameters.AddWithValue("@title", j.Title);
                cmd.Parameters.AddWithValue("@entry", j.Entry);
                cmd.Parameters.AddWithValue("@entryDate", j.EntryDate);
                cmd.Parameters.AddWithValue("@patientId", j.PatientId);
                cmd.Parameters.AddWithValue("@font", j.Font);
                cmd.Parameters.AddWithValue("@fontSize", j.FontSize);
                cmd.Parameters.AddWithValue("@id", j.Id);
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Reads through the shared ObmeLio.conn rather than a passed connection. A null or
        /// empty searchText returns all of the patient's entries.
        /// </summary>
        public static List<Journal> GetAllByPatientIdAndSearchString(long patientId, string searchText)
        {
            List<Journal> list = new List<Journal>();
            // patientId is a long, so interpolating it adds only a number; the search text is
            // bound as a parameter instead.
            string sql = $"SELECT * FROM JOURNAL WHERE PATIENT_ID = {patientId} ";


            if (!string.IsNullOrEmpty(searchText))
            {
                // One @search parameter serves both tests, so a match in either the title or the
                // entry includes the row.
                sql += " AND (TITLE LIKE @search ";
                sql += " OR ENTRY LIKE @search) ";
            }

            // ENTRY_DATE is TEXT, so rows sort as strings; tick strings of equal length sort in
            // time order, e.g. "638000000000000000" before "638000000000000001".
            sql += " ORDER BY ENTRY_DATE ";

            try
            {
                SQLiteCommand cmd = new SQLiteCommand(sql, ObmeLio.conn);
                if (!string.IsNullOrEmpty(searchText))
                {
                    // Wrapping in % gives a substring match: "rain" matches a title "Brain scan".
                    // SQLite LIKE ignores ASCII case, and any % or _ typed by the user act as
                    // wildcards too.
                    cmd.Parameters.AddWithValue("@search", "%" + searchText + "%");
                }
                SQLiteDataReader rdr = cmd.ExecuteReader();
                // If a read throws partway, the catch reports it and the rows gathered so far are
                // still returned.
                while (rdr.Read())
                {
                    Journal journal = new Journal();
                    journal.Id = (long)rdr["ID"];
                    journal.PatientId = (long)rdr["PATIENT_ID"];
                    journal.Title = (string)rdr["TITLE"];
                    journal.Entry = (string)rdr["ENTRY"];
                    journal.EntryDate = (string)rdr["ENTRY_DATE"];
                    journal.Font = (string)rdr["FONT"];
                    journal.FontSize = (long)rdr["FONT_SIZE"];
                    list.Add(journal);
                }
            }
            catch (Exception ex)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex);
            }
            return list;
        }
    }
}
