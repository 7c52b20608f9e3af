/*
 * Maps rows of a SQLite THEME table, which links a patient ID to a current theme number, onto
 * Theme objects and back. Each static method takes an already open SQLiteConnection, builds its
 * SQL by joining numeric values into the text, and runs a single statement or a statement followed
 * by a read. Any exception is caught and passed to Util.Error, tagged with "Theme.<method>", so
 * callers get no exception and see only default or partial results.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Forms;
using System.Data.SQLite;

namespace ObmeLio {
    internal class Theme {
        /// <summary>
        /// The three fields match the ID, PATIENT_ID and CURRENT_THEME columns one to one.
        /// </summary>
        private long id;
        private long patientId;
        private long currentTheme;

        public long Id {
            get {
                return this.id;
            }
            set {
                this.id = value;
            }
        }

        public long PatientId {
            get {
                return this.patientId;
            }
            set {
                this.patientId = value;
            }
        }

        public long CurrentTheme {
            get {
                return this.currentTheme;
            }
            set {
                this.currentTheme = value;
            }
        }

        public Theme() {

        }

        /// <summary>
        /// Writes the three values to the debug output only, on separate lines.
        /// </summary>
        public void Dump() {
            string msg = "Journal object ";
            msg += "\n ID: " + Id.ToString();
            msg += "\n PatientID: " + PatientId.ToString();
            msg += "\n CurrentTheme: " + CurrentTheme.ToString();
            Debug.WriteLine(msg);
        }

        /// <summary>
        /// IF NOT EXISTS leaves an existing table and its rows alone, so calling this on every
        /// start does no harm.
        /// </summary>
        public static void CreateTable(SQLiteConnection conn) {
            try {

                string sql = "CREATE TABLE IF NOT EXISTS THEME ";
                sql += "(";
                sql += "ID INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, ";
                sql += "PATIENT_ID INTEGER, ";
                sql += "CURRENT_THEME INTEGER";
                sql += ")";

                SQLiteCommand command = new SQLiteCommand(sql, conn);
                command.ExecuteNonQuery();
                Debug.WriteLine("THEME TABLE CREATED");
            } catch (Exception ex) {
                // The name is built as "Theme.CreateTable" from reflection; the same pattern in
                // every method tells Util.Error where the failure came from.
                Util.Error(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name
                    + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Removes the table and all its rows; CreateTable must run again before any other method
        /// can succeed.
        /// </summary>
        public static void DropTable(SQLiteConnection conn) {
            try {

                string sql = "DROP TABLE IF EXISTS THEME ";

                SQLiteCommand command = new SQLiteCommand(sql, conn);
                command.ExecuteNonQuery();
                Debug.WriteLine("THEME TABLE DROPPED");
            } catch (Exception ex) {
                Util.Error(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name
                    + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Always returns an object, even when no row matches or the query fails.
        /// </summary>
        public static Theme GetByPatientId(SQLiteConnection conn, long patientId) {
            Theme theme = new Theme();
            // -1 tells the caller that no stored theme was found; Id and PatientId stay 0 in that
            // case.
            theme.CurrentTheme = -1;
            try {
                string sql = "SELECT * FROM THEME WHERE PATIENT_ID = " + patientId.ToString();

                SQLiteCommand command = new SQLiteCommand(sql, conn);
                SQLiteDataReader dataReader = command.ExecuteReader();
                // If several rows share the patient ID, each row overwrites the last, so the final
                // row read wins.
                while (dataReader.Read()) {
                    theme.Id = (long)dataReader["ID"];
                    theme.PatientId = (long)dataReader["PATIENT_ID"];
                    theme.CurrentTheme = (long)dataReader["CURRENT_THEME"];
                }
            } catch (Exception ex) {
                Util.Error(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name
                    + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
            return theme;
        }

        /// <summary>
        /// Deletes the row with this ID; an unknown ID deletes nothing and raises no error.
        /// </summary>
        public static void DeleteById(SQLiteConnection conn, long id) {
            try {
                string sql = "DELETE FROM THEME WHERE ID = " + id.ToString();

                SQLiteCommand command = new SQLiteCommand(sql, conn);
                command.ExecuteNonQuery();
            } catch (Exception ex) {
                Util.Error(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name
                    + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Returns the new row's ID, or 0 if the insert or the read failed.
        /// </summary>
        public static int Insert(SQLiteConnection conn, Theme t) {
            long maxId = 0;
            try {
                string sql = "INSERT INTO THEME ( ";
                sql += "ID, PATIENT_ID, CURRENT_THEME ) ";
                sql += "VALUES ( ";
                // A null ID makes SQLite assign the next AUTOINCREMENT value; t.Id is ignored.
                sql += "null, ";
                sql += t.PatientId.ToString() + ", ";
                sql += t.CurrentTheme.ToString() + " ";
                sql += ")";
                SQLiteCommand command = new SQLiteCommand(sql, conn);
                command.ExecuteNonQuery();

                // Takes the highest ID as the new one: if IDs 1 to 5 existed, the new row gets 6
                // and 6 is returned.
                sql = "SELECT MAX(ID) AS MAX_ID FROM THEME";
                command = new SQLiteCommand(sql, conn);
                SQLiteDataReader dataReader = command.ExecuteReader();
                while (dataReader.Read()) {
                    maxId = (long)dataReader["MAX_ID"];
                }

            } catch (Exception ex) {
                Util.Error(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name
                    + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
            // The long is narrowed to int before returning.
            return (int)maxId;
        }

        /// <summary>
        /// Overwrites both columns of the row whose ID equals t.Id; if no row has that ID, nothing
        /// changes.
        /// </summary>
        public static void Update(SQLiteConnection conn, Theme t) {
            try {
                string sql = "UPDATE THEME SET ";
                sql += "CURRENT_THEME = " + t.CurrentTheme.ToString() + ", ";
                sql += "PATIENT_ID = " + t.PatientId.ToString() + " ";
                sql += " WHERE ID = " + t.Id.ToString();

                SQLiteCommand command = new SQLiteCommand(sql, conn);
                command.ExecuteNonQuery();
            } catch (Exception ex) {
                Util.Error(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name
                    + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
    }
}
