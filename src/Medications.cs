/*
 * Holds one MEDICATIONS row, a patient id with medication text and notes, and provides static
 * methods to create or drop that table and to insert, update and read rows over a caller-supplied
 * SQLiteConnection. The tab page saves by inserting a new row each time, and GetLatestByPatientId
 * treats the row with the highest ID for a patient as current, so older rows remain as history.
 * Each static method catches its own exceptions and passes them to Util.Error under a
 * "Medications.MethodName" label, returning a default or partly filled value instead of throwing.
 */
using System;
using System.Windows.Forms;
using System.Data.SQLite;

namespace ObmeLio
{
    class Medications
    {
        private long id;
        private long patientId;
        private string medication;
        private string notes;

        public Medications()
        {
        }

        /// <summary>
        /// Writes the four fields to the debug output, one labeled line each.
        /// </summary>
        public void Dump()
        {
            string msg = "Medications object ";
            msg += "\n ID: " + Id.ToString();
            msg += "\n PatientID: " + PatientId.ToString();
            msg += "\n Medication: " + Medication;
            msg += "\n Notes: " + Notes;
            System.Diagnostics.Debug.WriteLine(msg);
        }

        /// <summary>
        /// IF NOT EXISTS makes repeat calls harmless; AUTOINCREMENT keeps IDs rising, which
        /// GetLatestByPatientId relies on to find the newest row.
        /// </summary>
        public static void CreateTable(SQLiteConnection conn)
        {
            try {
                string sqlText = "CREATE TABLE IF NOT EXISTS MEDICATIONS ";
                sqlText += "(";
                sqlText += "ID INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, ";
                sqlText += "PATIENT_ID INTEGER, ";
                sqlText += "MEDICATION TEXT, ";
                sqlText += "NOTES TEXT ";
                sqlText += ")";

                SQLiteCommand command = new SQLiteCommand(sqlText, conn);
                command.ExecuteNonQuery();
                System.Diagnostics.Debug.WriteLine("MEDICATIONS TABLE CREATED");

            } catch (Exception ex) {
                Util.Error(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Removes the table with all its rows; IF EXISTS stops a second call from failing.
        /// </summary>
        public static void DropTable(SQLiteConnection conn)
        {
            try {
                string sqlText = "DROP TABLE IF EXISTS MEDICATIONS ";

                SQLiteCommand command = new SQLiteCommand(sqlText, conn);
                command.ExecuteNonQuery();
                System.Diagnostics.Debug.WriteLine("MEDICATIONS TABLE DROPPED");

            } catch (Exception ex) {
                Util.Error(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }


        /// <summary>
        /// Returns a new Medications filled from the row with this ID; with no match it comes back
        /// with Id 0, PatientId 0 and null text, and since ID is the primary key the loop runs at
        /// most once.
        /// </summary>
        public static Medications GetById(SQLiteConnection conn, long id)
        {
            Medications item = new Medications();
            try {
                string sqlText = "SELECT * FROM MEDICATIONS WHERE ID = " + id.ToString();
                SQLiteCommand command = new SQLiteCommand(sqlText, conn);
                SQLiteDataReader reader = command.ExecuteReader();

                while (reader.Read()) {
                    item.Id = id;
                    item.PatientId = (long)reader["PATIENT_ID"];
                    item.Medication = (string)reader["MEDICATION"];
                    item.Notes = (string)reader["NOTES"];
                }

            } catch (Exception ex) {
                Util.Error(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
            return item;
        }

        /// <summary>
        /// Finds the patient's row with the highest ID in two queries, MAX(ID) first and then the
        /// full row.
        /// </summary>
        public static Medications GetLatestByPatientId(SQLiteConnection conn, long patientId)
        {
            Medications item = new Medications();

            try {
                System.Diagnostics.Debug.WriteLine("Active patient id: " + patientId);
                long lastId = 0;

                // get latest medications from db
                string sqlText = "SELECT MAX(ID) AS MAX_ID FROM MEDICATIONS WHERE PATIENT_ID = " + patientId.ToString();
                SQLiteCommand command = new SQLiteCommand(sqlText, conn);
                SQLiteDataReader reader = command.ExecuteReader();

                while (reader.Read()) {
                    // No rows for this patient: the text fields become empty strings instead of
                    // null and Id stays 0.
                    if (reader["MAX_ID"] == DBNull.Value) {
                        item.Notes = "";
                        item.Medication = "";
                        return item;
                    }
                    lastId = (long)reader["MAX_ID"];
                }

                // Patient 7 with rows 3, 9 and 12 gives MAX_ID 12, and this query reads row 12.
                sqlText = "SELECT * FROM MEDICATIONS WHERE ID = " + lastId.ToString();
                command = new SQLiteCommand(sqlText, conn);
                reader = command.ExecuteReader();
                while (reader.Read()) {
                    item.Id = (long)reader["ID"];
                    item.PatientId = (long)reader["PATIENT_ID"];
                    item.Medication = (string)reader["MEDICATION"];
                    item.Notes = (string)reader["NOTES"];
                }

            } catch (Exception ex) {
                // On an error the item keeps whatever fields were set before it, possibly none.
                Util.Error(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
            return item;
        }

        /// <summary>
        /// Adds m as a new row, ignoring m.Id, and returns the new key read back as MAX(ID) over
        /// the whole table and cast to int.
        /// </summary>
        public static int Insert(SQLiteConnection conn, Medications m)
        {
            long insertId = 0;

            try {
                string sqlText = "INSERT INTO MEDICATIONS ( ";
                sqlText += "ID, PATIENT_ID, MEDICATION, NOTES ) ";
                sqlText += "VALUES ( ";
                // null for the key lets AUTOINCREMENT pick the next ID.
                sqlText += "null, ";
                sqlText += m.PatientId.ToString() + ", ";
                sqlText += "@MEDICATION, ";
                sqlText += "@NOTES ";
                sqlText += ")";

                SQLiteCommand command = new SQLiteCommand(sqlText, conn);
                command.Parameters.AddWithValue("@MEDICATION", m.Medication);
                command.Parameters.AddWithValue("@NOTES", m.Notes);
                command.ExecuteNonQuery();

                sqlText = "SELECT MAX(ID) AS MAX_ID FROM MEDICATIONS";
                command = new SQLiteCommand(sqlText, conn);
                SQLiteDataReader reader = command.ExecuteReader();
                while (reader.Read()) {
                    insertId = (long)reader["MAX_ID"];
                }
            } catch (Exception ex) {
                Util.Error(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
            return (int)insertId;
        }

        /// <summary>
        /// Rewrites the medication text, notes and patient id of the row whose ID equals m.Id; no
        /// match changes nothing. Only the two text fields are bound as parameters.
        /// </summary>
        public static void Update(SQLiteConnection conn, Medications m)
        {
            try {
                string sqlText = "UPDATE MEDICATIONS SET ";
                sqlText += "MEDICATION = @MEDICATION,";
                sqlText += "NOTES = @NOTES, ";
                sqlText += "PATIENT_ID = " + m.PatientId.ToString() + " ";
                sqlText += " WHERE ID = " + m.Id.ToString();

                SQLiteCommand command = new SQLiteCommand(sqlText, conn);
                command.Parameters.AddWithValue("@MEDICATION", m.Medication);
                command.Parameters.AddWithValue("@NOTES", m.Notes);
                command.ExecuteNonQuery();
            } catch (Exception ex) {
                Util.Error(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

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

        public string Medication
        {
            get
            {
                return medication;
            }
            set
            {
                medication = value;
            }
        }

        public string Notes
        {
            get
            {
                return notes;
            }
            set
            {
                notes = value;
            }
        }
    }
}
