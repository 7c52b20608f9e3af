/*
 * Maps the time log's customer records onto rows of the SQLite table TIME_LOG_CUSTOMER. Instances
 * only hold data, and static methods do all table work: create, drop, insert, update, delete and
 * load. Callers create the table first. The list methods select the matching IDs and then rebuild
 * each customer through GetById, so a list of n customers costs n + 1 queries. Each method sends
 * its exceptions to Util.Error, tagged with the class and method name, instead of throwing. A
 * failed load therefore returns a blank object or a partly filled list, and a failed Insert
 * returns 0.
 */
namespace ObmeLio {
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Data.SQLite;
    using System.Diagnostics;
    using System.Linq;
    using System.Windows.Forms;

    class TimeLogCustomer {
        /// <summary>
        /// Primary key of the row. It stays 0 until it is set from a loaded row or from the value
        /// Insert returns, because Insert does not write it back.
        /// </summary>
        private long id;
        /// <summary>
        /// Owner key stored in PATIENT_ID. Both list methods filter on it, and Update rewrites it.
        /// </summary>
        private long patientId;
        private string name;
        private string addr1;
        private string addr2;
        private string city;
        private string state;
        private string zip;
        private string contactName;
        private string email;
        private string phone;
        private string notes;

        public long Id { get => id; set => id = value; }
        public long PatientId { get => patientId; set => patientId = value; }
        public string Name { get => name; set => name = value; }
        public string Addr1 { get => addr1; set => addr1 = value; }
        public string Addr2 { get => addr2; set => addr2 = value; }
        public string City { get => city; set => city = value; }
        public string State { get => state; set => state = value; }
        public string Zip { get => zip; set => zip = value; }
        public string ContactName { get => contactName; set => contactName = value; }
        public string Email { get => email; set => email = value; }
        public string Phone { get => phone; set => phone = value; }
        public string Notes { get => notes; set => notes = value; }


        public TimeLogCustomer() {}


        /// <summary>
        /// Writes only the header, Id and PatientId to the debug output, each on its own line, and
        /// leaves the other fields out.
        /// </summary>
        public void Dump() {
            string dump = "TimeLogCustomer object ";
            dump += "\n ID: " + Id.ToString();
            dump += "\n PatientID: " + PatientId.ToString();

            Debug.WriteLine(dump);
        }


        /// <summary>
        /// IF NOT EXISTS makes repeated calls harmless, so this can run every time the connection
        /// is opened. The catch is that a table that already exists keeps its old columns even if
        /// this column list is changed.
        /// </summary>
        public static void CreateTable(SQLiteConnection conn) {
            try {
                String sql = "CREATE TABLE IF NOT EXISTS TIME_LOG_CUSTOMER ";
                sql += "(";
                // AUTOINCREMENT keeps each new key above every key ever used, including deleted
                // ones. Insert relies on this when it reads MAX(ID) back.
                sql += "ID INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, ";
                sql += "PATIENT_ID INTEGER, ";
                sql += "TIME_LOG_PROJECT_ID, ";
                sql += "NAME TEXT, ";
                sql += "ADDR1 TEXT, ";
                sql += "ADDR2 TEXT, ";
                sql += "CITY TEXT, ";
                sql += "STATE TEXT, ";
                sql += "ZIP TEXT, ";
                sql += "CONTACT_NAME TEXT, ";
                sql += "EMAIL TEXT, ";
                sql += "PHONE TEXT, ";
                sql += "NOTES TEXT ";
                sql += ")";
                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                cmd.ExecuteNonQuery();
                Debug.WriteLine("TIME_LOG_CUSTOMER TABLE CREATED");
            } catch (Exception e) {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
            }
        }


        /// <summary>
        /// Removes the table along with every customer row. IF EXISTS keeps a call on a missing
        /// table from raising an error.
        /// </summary>
        public static void DropTable(SQLiteConnection conn) {
            try {
                String sql = "DROP TABLE IF EXISTS TIME_LOG_CUSTOMER ";
                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                cmd.ExecuteNonQuery();
                Debug.WriteLine("TIME_LOG_CUSTOMER TABLE DROPPED");
            } catch (Exception e) {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
            }
        }


        /// <summary>
        /// Returns the customer whose row has this ID. With no matching row the loop never runs,
        /// and the object comes back with Id 0 and null strings, which is how a missing row shows.
        /// A NULL in any column makes its cast throw. The error goes to Util.Error, and the object
        /// returns with only the fields read before that column.
        /// </summary>
        public static TimeLogCustomer GetById(SQLiteConnection conn, long id) {
            TimeLogCustomer timeLogCustomer = new TimeLogCustomer();
            try {
                string sqlString = "SELECT * FROM TIME_LOG_CUSTOMER WHERE ID = " + id.ToString();
                SQLiteCommand cmd = new SQLiteCommand(sqlString, conn);
                SQLiteDataReader reader = cmd.ExecuteReader();
                while (reader.Read()) {
                    // Id is copied from the argument rather than read, since the WHERE clause
                    // makes the two equal.
                    timeLogCustomer.Id = id;
                    timeLogCustomer.PatientId = (long) reader["PATIENT_ID"];
                    timeLogCustomer.Name = (String) reader["NAME"];
                    timeLogCustomer.Addr1 = (String) reader["ADDR1"];
                    timeLogCustomer.Addr2 = (String) reader["ADDR2"];
                    timeLogCustomer.City = (String) reader["CITY"];
                    timeLogCustomer.State = (String) reader["STATE"];
                    timeLogCustomer.Zip = (String) reader["ZIP"];
                    timeLogCustomer.ContactName = (String) reader["CONTACT_NAME"];
                    timeLogCustomer.Email = (String) reader["EMAIL"];
                    timeLogCustomer.Phone = (String) reader["PHONE"];
                    timeLogCustomer.Notes = (String) reader["NOTES"];
                }
            } catch (Exception e) {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
            }
            return timeLogCustomer;
        }


        /// <summary>
        /// Deleting an ID that has no row affects nothing and raises no error.
        /// </summary>
        public static void DeleteById(SQLiteConnection conn, long id) {
            try {
                string sqlString = "DELETE FROM TIME_LOG_CUSTOMER WHERE ID = " + id.ToString();
                SQLiteCommand cmd = new SQLiteCommand(sqlString, conn);
                cmd.ExecuteNonQuery();
            } catch (Exception e) {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
            }
        }


        /// <summary>
        /// Writes every property except Id and returns the key SQLite assigned, narrowed from long
        /// to int. customer.Id is not updated, so callers must keep the return value. If the insert
        /// or the read-back fails, the error is reported and 0 is returned.
        /// </summary>
        public static int Insert(SQLiteConnection conn, TimeLogCustomer customer) {
            long result = 0;
            try {
                string sql = "INSERT INTO TIME_LOG_CUSTOMER ( ";
                sql += "ID, PATIENT_ID, NAME, ADDR1, ADDR2, CITY, STATE, ZIP, CONTACT_NAME, EMAIL, PHONE, NOTES ) ";
                sql += "VALUES ( ";
                // Passing null for the INTEGER PRIMARY KEY column makes SQLite choose the next key
                // itself.
                sql += "null, ";
                sql += customer.PatientId.ToString() + ", ";
                // Each text value is passed through Database.EscapeQuotes and wrapped in single
                // quotes to form a SQL string literal.
                sql += "'" + Database.EscapeQuotes(customer.Name) + "', ";
                sql += "'" + Database.EscapeQuotes(customer.Addr1) + "', ";
                sql += "'" + Database.EscapeQuotes(customer.Addr2) + "', ";
                sql += "'" + Database.EscapeQuotes(customer.City) + "', ";
                sql += "'" + Database.EscapeQuotes(customer.State) + "', ";
                sql += "'" + Database.EscapeQuotes(customer.Zip) + "', ";
                sql += "'" + Database.EscapeQuotes(customer.ContactName) + "', ";
                sql += "'" + Database.EscapeQuotes(customer.Email) + "', ";
                sql += "'" + Database.EscapeQuotes(customer.Phone) + "', ";
                sql += "'" + Database.EscapeQuotes(customer.Notes) + "' ";
                sql += ")";

                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                cmd.ExecuteNonQuery();

                // MAX(ID) is the row just added as long as no other insert reaches this table in
                // between. For example, if rows 1 to 5 existed and 5 was deleted, AUTOINCREMENT
                // gives the new row 6, and MAX(ID) returns 6.
                sql = "SELECT MAX(ID) AS MAX_ID FROM TIME_LOG_CUSTOMER";
                cmd = new SQLiteCommand(sql, conn);
                SQLiteDataReader reader = cmd.ExecuteReader();
                while (reader.Read()) {
                    result = (long)reader["MAX_ID"];
                }

            } catch (Exception e) {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
            }
            return (int)result;
        }


        /// <summary>
        /// Rows are matched on customer.Id, so an Id with no row changes nothing and raises no
        /// error. PATIENT_ID is written too, which lets a customer move to another user.
        /// </summary>
        public static void Update(SQLiteConnection conn, TimeLogCustomer customer) {
            try {
                string sql = "UPDATE TIME_LOG_CUSTOMER SET ";
                sql += "NAME = '" + Database.EscapeQuotes(customer.Name) + "',";
                sql += "ADDR1 = '" + Database.EscapeQuotes(customer.Addr1) + "', ";
                sql += "ADDR2 = '" + Database.EscapeQuotes(customer.Addr2) + "', ";
                sql += "PATIENT_ID = " + customer.PatientId.ToString() + ", ";
                sql += "CITY = '" + Database.EscapeQuotes(customer.City) + "', ";
                sql += "STATE = '" + Database.EscapeQuotes(customer.State) + "', ";
                sql += "ZIP = '" + Database.EscapeQuotes(customer.Zip) + "', ";
                sql += "CONTACT_NAME = '" + Database.EscapeQuotes(customer.ContactName) + "', ";
                sql += "EMAIL = '" + Database.EscapeQuotes(customer.Email) + "', ";
                sql += "PHONE = '" + Database.EscapeQuotes(customer.Phone) + "', ";
                sql += "NOTES = '" + Database.EscapeQuotes(customer.Notes) + "' ";
                sql += " WHERE ID = " + customer.Id.ToString();

                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                cmd.ExecuteNonQuery();
            } catch (Exception e) {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
            }
        }


        /// <summary>
        /// Returns the patient's customers whose NAME contains searchText anywhere, sorted by name.
        /// A null or empty searchText drops the filter and returns them all. For patientId 7 and
        /// "ac", the query reads WHERE PATIENT_ID = 7 AND NAME LIKE '%ac%' ORDER BY NAME. SQLite's
        /// LIKE ignores ASCII case, so "Acme" also matches.
        /// </summary>
        public static List<TimeLogCustomer> GetAllByPatientIdAndSearchString(long patientId, string searchText){
            List<TimeLogCustomer> ret = new List<TimeLogCustomer>();

            // The query is built before the try block, so only running it and reading the rows are
            // covered by the catch.
            string sql = string.Format("SELECT * FROM TIME_LOG_CUSTOMER WHERE PATIENT_ID = {0} ", patientId);
            if (!string.IsNullOrEmpty(searchText)) {
                sql += " AND NAME LIKE '%" + Database.EscapeQuotes(searchText) + "%' ";
            }
            sql += " ORDER BY NAME ";


            try {
                // This uses the shared ObmeLio.conn rather than a connection passed in.
                SQLiteCommand cmd = new SQLiteCommand(sql, ObmeLio.conn);
                SQLiteDataReader reader = cmd.ExecuteReader();
                while (reader.Read()) {
                    // Each ID from the sorted query is reloaded through GetById. The list keeps
                    // the ORDER BY NAME order, at the cost of one extra query per customer.
                    TimeLogCustomer tlc = GetById(ObmeLio.conn, (long)reader["ID"]);
                    ret.Add(tlc);
                }

            } catch (Exception e) {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + '.' + MethodBase.GetCurrentMethod().Name, e);
            }
            return ret;
        }



        /// <summary>
        /// Same as the search variant without the name filter: every customer of the patient,
        /// sorted by NAME, read on the shared ObmeLio.conn. If an error occurs partway, the list
        /// returned holds the customers loaded before it.
        /// </summary>
        public static List<TimeLogCustomer> GetAllByPatientId(long patientId){
            List<TimeLogCustomer> ret = new List<TimeLogCustomer>();

            string sql = string.Format("SELECT * FROM TIME_LOG_CUSTOMER WHERE PATIENT_ID = {0} ", patientId);
            sql += " ORDER BY NAME ";


            try {
                SQLiteCommand cmd = new SQLiteCommand(sql, ObmeLio.conn);
                SQLiteDataReader reader = cmd.ExecuteReader();
                while (reader.Read()) {
                    TimeLogCustomer tlc = GetById(ObmeLio.conn, (long)reader["ID"]);
                    ret.Add(tlc);
                }

            } catch (Exception e) {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + '.' + MethodBase.GetCurrentMethod().Name, e);
            }
            return ret;
        }



    }



}
