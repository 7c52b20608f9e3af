/*
 * Maps the PASSWORD table to Password objects through static calls on a SQLiteConnection that the
 * caller supplies. Every query is parameterised and every row becomes an object through the single
 * Read helper. Each method catches its own exceptions and passes them to Util.Error with a
 * "Password.Method" label. It then returns a default instead of throwing: null, an empty or
 * partial list, or 0. CreateTable must run before the others. The queries split master and login
 * rows by the TYPE column, and Insert and Update keep every text column non-NULL so Read's casts
 * hold.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Reflection;
using System.Diagnostics;

namespace ObmeLio
{
    /// <summary>
    /// One row of the PASSWORD table. Type 1 is the patient's master record, whose Pwd holds a
    /// SecurePasswordHasher hash; Type 0 is a stored login, whose Pwd holds StringCipher text
    /// encrypted with the master password.
    /// </summary>
    class Password
    {
        private long id;
        private long patientId;
        private long type;
        private string title;
        private string pwd;
        private string url;
        private string username;
        private string notes;

        public long Id { get => id; set => id = value; }
        public long PatientId { get => patientId; set => patientId = value; }
        public long Type { get => type; set => type = value; }
        public string Title { get => title; set => title = value; }
        public string Pwd { get => pwd; set => pwd = value; }
        public string Url { get => url; set => url = value; }
        public string Username { get => username; set => username = value; }
        public string Notes { get => notes; set => notes = value; }

        public Password()
        {
        }

        /// <summary>
        /// IF NOT EXISTS makes repeat calls harmless; an existing table is left as it is, columns
        /// included.
        /// </summary>
        public static void CreateTable(SQLiteConnection conn)
        {
            try
            {
                string sql = "CREATE TABLE IF NOT EXISTS PASSWORD ";
                sql += "(";
                sql += "ID INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, ";
                sql += "PATIENT_ID INTEGER, ";
                sql += "TYPE INTEGER, ";
                sql += "TITLE TEXT, ";
                sql += "PWD TEXT, ";
                sql += "URL TEXT, ";
                sql += "USERNAME TEXT, ";
                sql += "NOTES TEXT ";
                sql += ")";

                SQLiteCommand command = new SQLiteCommand(sql, conn);
                command.ExecuteNonQuery();
                Debug.WriteLine("PASSWORD TABLE CREATED");
            }
            catch (Exception ex)
            {
                // GetCurrentMethod yields "Password" and "CreateTable" here, so the logged label
                // is "Password.CreateTable"; every method below labels its errors the same way.
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Null when no row has this id.
        /// </summary>
        public static Password GetById(SQLiteConnection conn, long id)
        {
            Password p = null;
            try
            {
                SQLiteCommand command = new SQLiteCommand("SELECT * FROM PASSWORD WHERE ID = @id", conn);
                command.Parameters.AddWithValue("@id", id);
                SQLiteDataReader reader = command.ExecuteReader();
                // ID is the primary key, so at most one row is read; when no row matches, p stays
                // null.
                while (reader.Read())
                {
                    p = Read(reader);
                }
            }
            catch (Exception ex)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex);
            }
            return p;
        }

        /// <summary>
        /// The patient's Type 1 record, or null when no master password has been created.
        /// </summary>
        public static Password GetMasterByPatientId(SQLiteConnection conn, long patientId)
        {
            Password p = null;
            try
            {
                SQLiteCommand command = new SQLiteCommand("SELECT * FROM PASSWORD WHERE PATIENT_ID = @patientId AND TYPE = 1", conn);
                command.Parameters.AddWithValue("@patientId", patientId);
                SQLiteDataReader reader = command.ExecuteReader();
                // If the patient has several TYPE 1 rows, the loop keeps the last one read.
                while (reader.Read())
                {
                    p = Read(reader);
                }
            }
            catch (Exception ex)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex);
            }
            return p;
        }

        /// <summary>
        /// The patient's logins (Type 0) by title; an empty search returns them all. The master
        /// record is never among them.
        /// </summary>
        public static List<Password> GetAllByPasswordSearch(SQLiteConnection conn, long patientId, string search)
        {
            List<Password> list = new List<Password>();
            try
            {
                string sql = "SELECT * FROM PASSWORD WHERE PATIENT_ID = @patientId AND TYPE = 0 ";
                // The same test guards both the clause and its parameter, so @search is bound only
                // when the SQL uses it.
                if (!string.IsNullOrEmpty(search))
                {
                    sql += " AND TITLE LIKE @search ";
                }
                sql += " ORDER BY TITLE ";
                SQLiteCommand command = new SQLiteCommand(sql, conn);
                command.Parameters.AddWithValue("@patientId", patientId);
                if (!string.IsNullOrEmpty(search))
                {
                    // The % on both sides makes a substring match: "bank" finds "My Bank" and
                    // "Banking", since SQLite's LIKE ignores ASCII case by default.
                    command.Parameters.AddWithValue("@search", "%" + search + "%");
                }
                SQLiteDataReader reader = command.ExecuteReader();
                while (reader.Read())
                {
                    list.Add(Read(reader));
                }
            }
            catch (Exception ex)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex);
            }
            return list;
        }

        /// <summary>
        /// Each column is cast to its exact stored type, INTEGER to long and TEXT to string. A NULL
        /// in any column fails the cast and ends the caller's read in its catch. GetById then
        /// returns null, and a list holds only the rows read before it.
        /// </summary>
        private static Password Read(SQLiteDataReader reader)
        {
            Password p = new Password();
            p.Id = (long)reader["ID"];
            p.PatientId = (long)reader["PATIENT_ID"];
            p.Type = (long)reader["TYPE"];
            p.Title = (string)reader["TITLE"];
            p.Pwd = (string)reader["PWD"];
            p.Url = (string)reader["URL"];
            p.Username = (string)reader["USERNAME"];
            p.Notes = (string)reader["NOTES"];
            return p;
        }

        /// <summary>
        /// An id with no row deletes nothing and raises no error.
        /// </summary>
        public static void DeleteById(SQLiteConnection conn, long id)
        {
            try
            {
                SQLiteCommand command = new SQLiteCommand("DELETE FROM PASSWORD WHERE ID = @id", conn);
                command.Parameters.AddWithValue("@id", id);
                command.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Returns the new row's id, or 0 when the insert fails. Null text is stored as "" so the
        /// casts in Read never meet NULL (the master record has no title, username or notes).
        /// </summary>
        public static int Insert(SQLiteConnection conn, Password p)
        {
            long lastId = 0;
            try
            {
                string sql = "INSERT INTO PASSWORD ( ";
                sql += "ID, PATIENT_ID, TYPE, TITLE, PWD, URL, USERNAME, NOTES ) ";
                // Passing null for ID lets AUTOINCREMENT choose it, always above any id the table
                // has used before.
                sql += "VALUES ( null, @patientId, @type, @title, @pwd, @url, @username, @notes )";
                SQLiteCommand command = new SQLiteCommand(sql, conn);
                command.Parameters.AddWithValue("@patientId", p.PatientId);
                command.Parameters.AddWithValue("@type", p.Type);
                command.Parameters.AddWithValue("@title", p.Title ?? "");
                command.Parameters.AddWithValue("@pwd", p.Pwd ?? "");
                command.Parameters.AddWithValue("@url", p.Url ?? "");
                command.Parameters.AddWithValue("@username", p.Username ?? "");
                command.Parameters.AddWithValue("@notes", p.Notes ?? "");
                command.ExecuteNonQuery();

                // The new id exceeds every other, so the largest ID read right after the insert is
                // the new row's.
                command = new SQLiteCommand("SELECT MAX(ID) AS MAX_ID FROM PASSWORD", conn);
                SQLiteDataReader reader = command.ExecuteReader();
                while (reader.Read())
                {
                    lastId = (long)reader["MAX_ID"];
                }
            }
            catch (Exception ex)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex);
            }
            return (int)lastId;
        }

        /// <summary>
        /// Overwrites every field of the row whose ID equals p.Id.
        /// </summary>
        public static void Update(SQLiteConnection conn, Password p)
        {
            try
            {
                string sql = "UPDATE PASSWORD SET ";
                sql += "PATIENT_ID = @patientId, ";
                sql += "TYPE = @type, ";
                sql += "TITLE = @title, ";
                sql += "PWD = @pwd, ";
                sql += "URL = @url, ";
                sql += "USERNAME = @username, ";
                sql += "NOTES = @notes ";
                // Matches on ID alone, so an Id with no row changes nothing and raises no error.
                // PATIENT_ID and TYPE are rewritten as well, so the caller must fill them or the
                // row moves to patient 0, type 0.
                sql += "WHERE ID = @id";
                SQLiteCommand command = new SQLiteCommand(sql, conn);
                command.Parameters.AddWithValue("@patientId", p.PatientId);
                command.Parameters.AddWithValue("@type", p.Type);
                command.Parameters.AddWithValue("@title", p.Title ?? "");
                command.Parameters.AddWithValue("@pwd", p.Pwd ?? "");
                command.Parameters.AddWithValue("@url", p.Url ?? "");
                command.Parameters.AddWithValue("@username", p.Username ?? "");
                command.Parameters.AddWithValue("@notes", p.Notes ?? "");
                command.Parameters.AddWithValue("@id", p.Id);
                command.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex);
            }
        }
    }
}
