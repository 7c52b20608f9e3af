/*
 * Stores one USE value per patient in the BUSINESS_OR_PERSONAL_USE SQLite table and maps it to
 * this class. CreateTable must have run on the connection before GetByPatientId or InsertOrUpdate,
 * and DropTable removes the table with all its rows. Each static method builds its SQL from
 * numeric ids and values and runs it on the caller's connection. Any exception goes to Util.Error
 * with a "Class.Method" label and is not rethrown, so on failure the caller gets back whatever was
 * filled in or sees no change.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.Data.SQLite;

namespace ObmeLio
{
    class BusinessOrPersonalUse
    {
        private long id;
        private long patientId;
        private long use;

        public long Id { get => id; set => id = value; }
        public long PatientId { get => patientId; set => patientId = value; }
        public long Use { get => use; set => use = value; }

        public BusinessOrPersonalUse()
        {


        }

        /// <summary>
        /// Debug.WriteLine output appears only in builds with the DEBUG symbol and only where a
        /// debugger or trace listener is attached.
        /// </summary>
        public void Dump()
        {
            string s = "BusinessOrPersonalUse object ";
            s += "\n ID: " + Id.ToString();
            s += "\n PATIENT_ID: " + patientId.ToString();
            s += "\n USE: " + Use.ToString();
            Debug.WriteLine(s);
        }

        public static void CreateTable(SQLiteConnection conn)
        {
            try
            {
                // IF NOT EXISTS lets this run on every start without error. AUTOINCREMENT makes
                // SQLite assign the ID when an insert passes null, starting at 1.
                string sql = "CREATE TABLE IF NOT EXISTS BUSINESS_OR_PERSONAL_USE ";
                sql += "(";
                sql += "ID INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, ";
                sql += "PATIENT_ID  INTEGER, ";
                sql += "USE   INTEGER ";
                sql += ")";
                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                cmd.ExecuteNonQuery();

                Debug.WriteLine("BUSINESS_OR_PERSONAL_USE TABLE CREATED");

            }
            catch (Exception e)
            {
                Util.Error(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, e);
            }
        }

        public static void DropTable(SQLiteConnection conn)
        {
            try
            {
                string sql = "DROP TABLE IF EXISTS BUSINESS_OR_PERSONAL_USE ";
                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                cmd.ExecuteNonQuery();

                Debug.WriteLine("BUSINESS_OR_PERSONAL_USE TABLE DROPPED");

            }
            catch (Exception e)
            {
                Util.Error(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, e);
            }
        }

        /// <summary>
        /// Always returns an object. When no row matches it keeps Id 0, PatientId 0 and Use 0, and
        /// since AUTOINCREMENT ids start at 1, an Id of 0 is how a caller tells "not found".
        /// </summary>
        public static BusinessOrPersonalUse GetByPatientId(SQLiteConnection conn, long patientId)
        {
            BusinessOrPersonalUse retval = new BusinessOrPersonalUse();
            try
            {
                string sql = "SELECT * FROM BUSINESS_OR_PERSONAL_USE WHERE PATIENT_ID = " + patientId.ToString();
                SQLiteCommand cmd = new SQLiteCommand(sql, conn);

                SQLiteDataReader rdr = cmd.ExecuteReader();
                // If several rows share this patient id, each pass overwrites the fields, so the
                // last row read wins.
                while (rdr.Read())
                {
                    retval.Id = (long)rdr["ID"];
                    // PatientId comes from the argument rather than the column, and it is set only
                    // when a row is found.
                    retval.patientId = patientId;
                    retval.Use = (long)rdr["USE"];
                }


            }
            catch (Exception e)
            {
                Util.Error(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, e);
            }

            return retval;

        }

        /// <summary>
        /// A SELECT on PATIENT_ID chooses between INSERT and UPDATE, so as long as only this method
        /// writes, each patient has at most one row.
        /// </summary>
        public static void InsertOrUpdate(SQLiteConnection conn, BusinessOrPersonalUse b)
        {


            try
            {
                bool exists = false;

                string sql = "SELECT * FROM BUSINESS_OR_PERSONAL_USE WHERE PATIENT_ID = " + b.PatientId.ToString();
                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                using SQLiteDataReader rdr = cmd.ExecuteReader();
                if (rdr.HasRows) {
                    exists = true;
                }
                if (!exists)
                {
                    sql = "INSERT INTO BUSINESS_OR_PERSONAL_USE ( ";
                    sql += "ID, PATIENT_ID, USE ) ";
                    sql += "VALUES ( ";
                    // null for ID lets SQLite assign the next id. The longs are concatenated as
                    // numeric literals: PatientId 7 and Use 2 give "VALUES ( null, 7, 2)".
                    sql += "null, ";
                    sql += b.PatientId.ToString() + ", ";
                    sql += b.Use.ToString();
                    sql += ")";
                    cmd = new SQLiteCommand(sql, conn);
                    cmd.ExecuteNonQuery();
                }
                else
                {
                    sql = "UPDATE BUSINESS_OR_PERSONAL_USE ";
                    sql += " SET USE = " + b.Use.ToString() + " ";
                    // Updates every row with this PATIENT_ID, so if several exist they all get the
                    // same USE.
                    sql += " WHERE PATIENT_ID = " + b.patientId.ToString();
                    cmd = new SQLiteCommand(sql, conn);
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception e)
            {
                Util.Error(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, e);
            }
        }
    }
}
