/*
 * Maps rows of the BACKUP_BATCH SQLite table to objects and back. An instance holds one row's
 * values. Static methods take an open SQLiteConnection, build SQL text and run it: CreateTable and
 * DropTable manage the table, Insert adds a row and returns the highest ID, Update rewrites a row
 * by Id, and GetById and GetAllByPatientId read rows back. DeleteById removes a batch and then the
 * BACKUP_BLOB rows whose BATCH_ID points at it, so that table must exist too. Every static method
 * catches any exception, reports it through Util.Error and returns whatever result it had built so
 * far.
 */
namespace ObmeLio
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Reflection;
    using System.Data.SQLite;

    class BackupBatch
    {
        /// <summary>
        /// Assigned by SQLite's AUTOINCREMENT. Insert ignores it and sends null, while Update uses
        /// it to pick the row to rewrite.
        /// </summary>
        private Int64 id; // id
        private Int64 patientId; // patient_id
        private string title; // title
        private string description; // description
        private string notes; // notes
        /// <summary>
        /// Kept as text. Rows written by Insert hold a tick count, but Update stores whatever
        /// string this holds.
        /// </summary>
        private string date; // entry date

        /// <summary>
        /// Leaves both IDs at 0 and all strings null.
        /// </summary>
        public BackupBatch()
        {
        }

        /// <summary>
        /// Id - getter / setter
        /// </summary>
        public Int64 Id { get => id; set => id = value; }

        /// <summary>
        /// PatientId - getter / setter
        /// </summary>
        public Int64 PatientId { get => patientId; set => patientId = value; }

        /// <summary>
        /// Title - getter / setter
        /// </summary>
        public string Title { get => title; set => title = value; }

        /// <summary>
        /// Notes - getter / setter
        /// </summary>
        public string Notes { get => notes; set => notes = value; }

        /// <summary>
        /// Date - getter / setter
        /// </summary>
        public string Date { get => date; set => date = value; }

        /// <summary>
        /// Description - getter / setter
        /// </summary>
        public string Description { get => description; set => description = value; }

        /// <summary>
        /// Dump ... for debugging
        /// </summary>
        public void Dump()
        {
            // Builds one multi-line string so the row appears as a single debug entry. Null
            // strings concatenate as empty text.
            string s = "BackupBatch object ";
            s = s + "\n ID: " + this.Id.ToString();
            s = s + "\n PatientID: " + this.PatientId.ToString();
            s = s + "\n Title: " + this.Title;
            s = s + "\n Notes: " + this.Notes;
            s = s + "\n EntryDate: " + this.Date;
            s = s + "\n Description: " + this.Description;
            // Debug.WriteLine is compiled out unless DEBUG is defined, so release builds print
            // nothing.
            Debug.WriteLine(s);
        }

        /// <summary>
        /// CreateTable
        /// </summary>
        /// <param name="conn"></param>
        public static void CreateTable(SQLiteConnection conn)
        {
            try
            {
                // IF NOT EXISTS means calling this again leaves an existing table and its rows as
                // they are.
                string s = "CREATE TABLE IF NOT EXISTS BACKUP_BATCH ";
                s = s + "(";
                // With AUTOINCREMENT, SQLite gives each new row an ID larger than any used before,
                // so IDs of deleted batches are not reused.
                s = s + "ID INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, ";
                s = s + "PATIENT_ID INTEGER, ";
                s = s + "DESCRIPTION TEXT, ";
                s = s + "TITLE TEXT, ";
                s = s + "NOTES TEXT, ";
                s = s + "DATE TEXT ";
                s = s + ")";
                SQLiteCommand cmd = new SQLiteCommand(s, conn);
                cmd.ExecuteNonQuery();
                Debug.WriteLine("BACKUP_BATCH TABLE CREATED");
            }
            catch (Exception ex)
            {
                // Errors are reported, not thrown. The name is built by reflection, giving
                // "BackupBatch.CreateTable" here.
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// DropTable
        /// </summary>
        /// <param name="conn"></param>
        public static void DropTable(SQLiteConnection conn)
        {
            try
            {
                // Removes the table and its rows. BACKUP_BLOB rows that refer to these batches
                // stay in place.
                string s = "DROP TABLE IF EXISTS BACKUP_BATCH ";
                SQLiteCommand cmd = new SQLiteCommand(s, conn);
                cmd.ExecuteNonQuery();
                Debug.WriteLine("BACKUP_BATCH TABLE DROPPED");
            }
            catch (Exception ex)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        
        /// <summary>
        /// GetById
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public static BackupBatch GetById(SQLiteConnection conn, long id)
        {
            // Created before the query, so a missing ID or a failure returns an object with Id 0
            // and null strings rather than null. A caller can test Id == 0 to detect "not found".
            BackupBatch o = new BackupBatch();

            try
            {
                // The id is a long, so its text is plain digits.
                string s = "SELECT * FROM BACKUP_BATCH WHERE ID = " + id.ToString();
                using SQLiteCommand cmd = new SQLiteCommand(s, conn);

                using SQLiteDataReader rdr = cmd.ExecuteReader();
                // ID is the primary key, so the loop body runs once or not at all.
                while (rdr.Read())
                {
                    // Takes the requested id instead of reading the ID column. The two match
                    // because the WHERE clause selected on it.
                    o.Id = id;
                    // The direct casts expect each column to hold that type. A NULL column comes
                    // back as DBNull, the cast throws, and the catch returns a partly filled
                    // object.
                    o.PatientId = (Int64)rdr["PATIENT_ID"];
                    o.Title = (string)rdr["TITLE"];
                    o.Description = (string)rdr["DESCRIPTION"];
                    o.Date = (string)rdr["DATE"];
                    o.Notes = (string)rdr["NOTES"];
                }
            }
            catch (Exception ex)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex);
            }
            return o;
        }

        /// <summary>
        /// DeleteById
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="id"></param>
        public static void DeleteById(SQLiteConnection conn, long id)
        {
            try
            {
                // The batch row is deleted first, then its files. These are two separate
                // statements, so if the second fails the batch row is already gone.
                string s = "DELETE FROM BACKUP_BATCH WHERE ID = " + id.ToString();
                SQLiteCommand cmd = new SQLiteCommand(s, conn);
                cmd.ExecuteNonQuery();

                // Removes every BACKUP_BLOB row tied to this batch, the same as
                // BackupBlob.DeleteAllByBatchId.
                s = "DELETE FROM BACKUP_BLOB WHERE BATCH_ID = " + id.ToString();
                cmd = new SQLiteCommand(s, conn);
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Insert
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="batch"></param>
        /// <returns></returns>
        public static int Insert(SQLiteConnection conn, BackupBatch batch)
        {
            // Stays 0 if any step fails, so a return of 0 means the insert did not complete.
            Int64 id = 0;

            try
            {
                string s = "INSERT INTO BACKUP_BATCH ( ";
                s = s + "ID, PATIENT_ID, TITLE, NOTES, DESCRIPTION, DATE ) ";
                s = s + "VALUES ( ";
                // A null value for an AUTOINCREMENT INTEGER PRIMARY KEY makes SQLite choose the
                // next ID.
                s = s + "null, ";
                s = s + batch.PatientId.ToString() + ", ";
                // Text values pass through Database.EscapeQuotes and are then placed between
                // single quotes as SQL string literals.
                s = s + "'" + Database.EscapeQuotes(batch.Title) + "', ";
                s = s + "'" + Database.EscapeQuotes(batch.Notes) + "', ";
                s = s + "'" + Database.EscapeQuotes(batch.Description) + "', ";
                // batch.Date is not used here. The stored date is the tick count at insert time, and
                // one second adds 10,000,000 to it.
                s = s + "'" + DateTime.Now.Ticks.ToString() + "'";
                s = s + ")";

                SQLiteCommand cmd = new SQLiteCommand(s, conn);
                cmd.ExecuteNonQuery();

                // Reads back the largest ID as the new row's ID. Under AUTOINCREMENT, the row just
                // inserted on this connection carries the highest ID at that moment.
                s = "SELECT MAX(ID) AS MAX_ID FROM BACKUP_BATCH";
                cmd = new SQLiteCommand(s, conn);
                SQLiteDataReader rdr = cmd.ExecuteReader();
                while (rdr.Read())
                {
                    id = (Int64)rdr["MAX_ID"];
                }
            }
            catch (Exception ex)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex);
            }
            // Narrowed to int for the return, although the column holds 64-bit values.
            return (int)id;
        }

        /// <summary>
        /// Update
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="batch"></param>
        public static void Update(SQLiteConnection conn, BackupBatch batch)
        {
            try
            {
                // Rewrites every column except ID for the row matching batch.Id. If no row has
                // that ID, nothing changes and no error is raised.
                string s = "UPDATE BACKUP_BATCH SET ";
                s = s + "TITLE = '" + Database.EscapeQuotes(batch.Title) + "',";
                s = s + "DESCRIPTION = '" + Database.EscapeQuotes(batch.Description) + "', ";
                // DATE is bound as a parameter, so its text goes into the row unchanged.
                s = s + "DATE = @DATE, ";
                s = s + "PATIENT_ID = " + batch.PatientId.ToString() + ", ";
                s = s + "NOTES = '" + Database.EscapeQuotes(batch.Notes) + "' ";
                // batch.Id must come from an earlier read or Insert. A value of 0 matches no row,
                // because AUTOINCREMENT starts at 1.
                s = s + " WHERE ID = " + batch.Id.ToString();
                SQLiteCommand cmd = new SQLiteCommand(s, conn);
                // A null Date is stored as an empty string instead of NULL, which keeps the
                // (string) casts in the readers working.
                cmd.Parameters.AddWithValue("@DATE", batch.Date ?? string.Empty);
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// GetAllByPatientId
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="patientId"></param>
        /// <returns></returns>
        public static List<BackupBatch> GetAllByPatientId(SQLiteConnection conn, long patientId)
        {
            // Returned empty when the patient has no batches.
            List<BackupBatch> l = new List<BackupBatch>();

            try
            {
                // ORDER BY TITLE uses SQLite's default binary collation, so uppercase sorts first:
                // "Zeta" comes before "alpha".
                string s = "SELECT * FROM BACKUP_BATCH WHERE PATIENT_ID = " + patientId.ToString() + " ORDER BY TITLE ";

                SQLiteCommand cmd = new SQLiteCommand(s, conn);

                SQLiteDataReader rdr = cmd.ExecuteReader();
                while (rdr.Read())
                {
                    BackupBatch o = new BackupBatch();

                    // Unlike GetById, this reads the ID from the row, because several rows can
                    // come back.
                    o.Id = (Int64)rdr["ID"];
                    o.PatientId = (Int64)rdr["PATIENT_ID"];
                    o.Title = (string)rdr["TITLE"];
                    o.Description = (string)rdr["DESCRIPTION"];
                    o.Date = (string)rdr["DATE"];
                    o.Notes = (string)rdr["NOTES"];
                    l.Add(o);
                }
            }
            catch (Exception ex)
            {
                // On failure the list keeps the rows read before the error.
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex);
            }
            return l;
        }
    }
}
