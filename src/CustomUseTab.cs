/*
 * Maps the CUSTOM_USE_TAB table, where each row ties a patient ID to a tab ID, and gives static
 * methods to create and drop that table and to read, insert, update and delete its rows. Every
 * method builds a SQLiteCommand on an open connection the caller owns, binds values as parameters,
 * and passes any exception to Util.Error instead of letting it propagate. Failures therefore show
 * up only as default results: an empty or partial list, a zeroed object, or an ID of 0.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.Reflection;

namespace ObmeLio
{
    /// <summary>
    /// Plain holder for one CUSTOM_USE_TAB row; an instance carries no connection, so every read
    /// and write goes through the static methods with a connection passed in.
    /// </summary>
    class CustomUseTab
    {
        /// <summary>
        /// Mirror the ID, PATIENT_ID and TAB_ID columns; each starts at 0 until set from a row or
        /// by the caller.
        /// </summary>
        long id;
        long patientId;
        long tabId;

        public CustomUseTab() { }

        public long Id
        {
            set => id = value;
            get => this.id;
        }

        public long PatientId
        {
            set => patientId = value;
            get => this.patientId;
        }

        public long TabId
        {
            set => tabId = value;
            get => this.tabId;
        }

        /// <summary>
        /// Debug.WriteLine is marked conditional on DEBUG, so builds without that symbol print
        /// nothing here.
        /// </summary>
        public void Dump()
        {
            string s = "CustomUse object ";
            s += "\n ID: " + this.Id;
            s += "\n PatientID: " + this.PatientId;
            s += "\n TabId: " + this.TabId;
            System.Diagnostics.Debug.WriteLine(s);
        }

        static public void CreateTable(SQLiteConnection conn)
        {
            try
            {
                // IF NOT EXISTS leaves an existing table and its rows untouched, so a repeated
                // call changes nothing.
                string sql = "CREATE TABLE IF NOT EXISTS CUSTOM_USE_TAB ";
                sql = sql + "(";
                // AUTOINCREMENT makes SQLite hand out ever-increasing IDs that are not reused
                // after deletes, which the MAX(ID) read-back in Insert leans on.
                sql = sql + "ID INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, ";
                sql = sql + "PATIENT_ID INTEGER, ";
                sql = sql + "TAB_ID  INTEGER ";
                sql = sql + ")";
                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                cmd.ExecuteNonQuery();
                Debug.WriteLine("CUSTOM_USE_TAB TABLE CREATED");
            }
            catch (Exception e)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
            }
        }

        static public void DropTable(SQLiteConnection conn)
        {
            try
            {
                // Removes the table together with all rows; IF EXISTS turns a call on a missing
                // table into a no-op instead of an error.
                string sql = "DROP TABLE IF EXISTS CUSTOM_USE_TAB ";
                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                cmd.ExecuteNonQuery();
                Debug.WriteLine("CUSTOM_USE_TAB TABLE DROPPED");
            }
            catch (Exception e)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
            }
        }

        /// <summary>
        /// Returns the patient's rows in whatever order SQLite yields them, as there is no ORDER
        /// BY; no match gives an empty list, and an error partway keeps the rows read so far.
        /// </summary>
        static public List<CustomUseTab> GetAllByPatientId(SQLiteConnection conn, long patientId)
        {
            List<CustomUseTab> list = new List<CustomUseTab>();

            try
            {
                string sql = "SELECT * FROM CUSTOM_USE_TAB WHERE PATIENT_ID = @patientId";
                using SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                cmd.Parameters.AddWithValue("@patientId", patientId);
                using SQLiteDataReader rdr = cmd.ExecuteReader();
                while (rdr.Read())
                {
                    CustomUseTab cut = new CustomUseTab();
                    cut.Id = (Int64)rdr["ID"];
                    cut.PatientId = (Int64)rdr["PATIENT_ID"];
                    cut.TabId = (Int64)rdr["TAB_ID"];
                    list.Add(cut);
                }

            }
            catch (Exception e)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
            }

            return list;
        }

        /// <summary>
        /// Always returns an object: when no row has this ID the loop body never runs and Id,
        /// PatientId and TabId stay 0, so a caller can test Id == 0 to detect a miss.
        /// </summary>
        static public CustomUseTab GetById(SQLiteConnection conn, long id)
        {
            CustomUseTab cut = new CustomUseTab();

            try
            {
                string sql = "SELECT * FROM CUSTOM_USE_TAB WHERE ID = @id";
                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                cmd.Parameters.AddWithValue("@id", id);
                var rdr = cmd.ExecuteReader();

                // ID is the primary key, so at most one row matches and the loop runs at most
                // once.
                while (rdr.Read())
                {
                    // Taken from the argument rather than the row; the two are equal whenever a
                    // row matched.
                    cut.Id = id;
                    cut.PatientId = (Int64)rdr["PATIENT_ID"];
                    cut.TabId = (Int64)rdr["TAB_ID"];
                }

            }
            catch (Exception e)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
            }

            return cut;
        }

        /// <summary>
        /// An ID with no row deletes nothing and raises no error.
        /// </summary>
        static public void DeleteById(SQLiteConnection conn, long id)
        {
            try
            {
                string sql = "DELETE FROM CUSTOM_USE_TAB WHERE ID = @id";
                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                cmd.Parameters.AddWithValue("@id", id);
                cmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
            }
        }

        /// <summary>
        /// Clears the patient's whole selection; the selection form calls this before re-inserting
        /// the ticked tabs.
        /// </summary>
        static public void DeleteAllByPatientId(SQLiteConnection conn, long patientId)
        {
            try
            {
                string sql = "DELETE FROM CUSTOM_USE_TAB WHERE PATIENT_ID = @patientId";
                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                cmd.Parameters.AddWithValue("@patientId", patientId);
                cmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
            }
        }

        /// <summary>
        /// Adds cut as a new row and returns its new ID; cut.Id is neither sent nor updated,
        /// because the ID column receives null and SQLite assigns the next value.
        /// </summary>
        static public int Insert(SQLiteConnection conn, CustomUseTab cut)
        {
            long id = 0;
            try
            {
                string sql = "INSERT INTO CUSTOM_USE_TAB ( ";
                sql += "ID, PATIENT_ID, TAB_ID ) ";
                sql += "VALUES ( ";
                sql += "null, ";
                sql += "@patientId, ";
                sql += "@tabId ";
                sql += ")";

                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                cmd.Parameters.AddWithValue("@patientId", cut.PatientId);
                cmd.Parameters.AddWithValue("@tabId", cut.TabId);
                cmd.ExecuteNonQuery();

                // Reads the new ID back as the table's largest ID: with IDs 1 to 5 present, the
                // insert gets 6 and MAX(ID) returns 6. If the insert throws, this query is skipped
                // and 0 is returned.
                sql = "SELECT MAX(ID) AS MAX_ID FROM CUSTOM_USE_TAB";
                cmd = new SQLiteCommand(sql, conn);
                var rdr = cmd.ExecuteReader();
                while (rdr.Read()) { id = (Int64)rdr["MAX_ID"]; }
            }
            catch (Exception e)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
            }

            // The long ID is narrowed to int for the caller.
            return (int)id;
        }

        /// <summary>
        /// Overwrites TAB_ID and PATIENT_ID of the row whose ID equals cut.Id; an Id of 0, or one
        /// with no row, updates nothing.
        /// </summary>
        static public void Update(SQLiteConnection conn, CustomUseTab cut)
        {
            try
            {
                string sql = "UPDATE CUSTOM_USE_TAB SET ";
                sql = sql + "TAB_ID = @tabId,  ";
                sql = sql + "PATIENT_ID = @patientId ";
                sql = sql + " WHERE ID = @id";
                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                cmd.Parameters.AddWithValue("@tabId", cut.TabId);
                cmd.Parameters.AddWithValue("@patientId", cut.PatientId);
                cmd.Parameters.AddWithValue("@id", cut.Id);
                cmd.ExecuteNonQuery();

            }
            catch (Exception e)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
            }
        }

    } //end of class
} //end of namespace
