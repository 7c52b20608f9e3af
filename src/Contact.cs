/*
 * Maps contact records to rows of the SQLite CONTACT table and back. A Contact instance holds one
 * row's values in plain properties, and static methods that take an open SQLiteConnection create
 * or drop the table, insert, update, delete, fetch one row by ID, or list one patient's rows with
 * an optional last-name prefix filter. Insert and Update turn null strings into empty strings, so
 * the read methods can cast every text column straight to string. Each static method catches any
 * exception, passes it to Util.Error with its class and method name, and then returns whatever it
 * had built so far. CreateTable must have run on the database before the other queries can
 * succeed.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Data.SQLite;
using System.Diagnostics;
using System.Windows.Forms;

namespace ObmeLio
{
    /// <summary>
    /// One instance carries the values of one CONTACT row: Id mirrors the ID column, and PatientId
    /// is the column the list query filters on.
    /// </summary>
    class Contact
    {
        private long id;
        private long patientId;

        private string lastName;
        private string firstName;
        private string addr1;
        private string addr2;
        private string city;
        private string state;
        private string zip;
        private string homePhoneNumber;
        private string mobilePhoneNumber;
        private string email;

        private string notes;

        /// <summary>
        /// Has no CONTACT column, so none of the database methods read or write it and it holds
        /// only what a caller sets.
        /// </summary>
        private string lastNameFirstName;

        public Contact() {}

        /// <summary>
        /// Builds a labelled line per field and sends it to the debug listeners; Debug.WriteLine
        /// calls are compiled only into DEBUG builds.
        /// </summary>
        public void Dump()
        {
            string s = "Contact Object: \n" +
                        " id: " + Id.ToString() + "\n" +
                        " patientId: " + PatientId.ToString() + "\n" +
                        " lasName: " + LastName + "\n" +
                        " firstName: " + FirstName + "\n" +
                        " addr1: " + Addr1 + "\n" +
                        " addr2: " + Addr2 + "\n" +
                        " city: " + City + "\n" +
                        " state: " + State + "\n" +
                        " zip: " + Zip + "\n" +
                        " homePhoneNumber: " + HomePhoneNumber + "\n" +
                        " mobilePhoneNumber: " + MobilePhoneNumber + "\n" +
                        " email: " + Email + "\n" +
                        " notes: " + Notes + "\n" +
                        " lastNameFirstName: " + LastNameFirstName;

            Debug.WriteLine(s); 
        }

        public static void DropTable(SQLiteConnection conn)
        {
            try
            {
                string sql;
                SQLiteCommand command;

                // IF EXISTS makes dropping a table that was never created a no-op instead of an
                // error.
                sql = "DROP TABLE IF EXISTS CONTACT";
                command = new SQLiteCommand(sql, conn);
                command.ExecuteNonQuery();

                Debug.WriteLine("CONTACT TABLE DROPPED");
            }
            catch (Exception e) { Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);}
        }
        public static void CreateTable(SQLiteConnection conn)
        {
            try
            {
                string sql;
                SQLiteCommand command;

                // IF NOT EXISTS lets this run on every start without touching existing rows.
                sql = "CREATE TABLE IF NOT EXISTS CONTACT ";
                sql += "(";
                // AUTOINCREMENT gives each new row an ID larger than any ID the table has ever
                // used, which is what lets Insert read the new ID back with MAX(ID).
                sql += "ID INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, ";
                sql += "PATIENT_ID INTEGER, ";
                sql += "FIRST_NAME TEXT, ";
                sql += "LAST_NAME TEXT, ";
                sql += "ADDR1 TEXT, ";
                sql += "ADDR2 TEXT, ";
                sql += "CITY TEXT, ";
                sql += "STATE TEXT, ";
                sql += "ZIP TEXT, ";
                sql += "HOME_PHONE_NUMBER TEXT, ";
                sql += "MOBILE_PHONE_NUMBER TEXT, ";
                sql += "EMAIL TEXT, ";
                sql += "NOTES TEXT ";
                sql += ")";

                command = new SQLiteCommand(sql, conn);
                command.ExecuteNonQuery();
                Debug.WriteLine("CONTACT TABLE CREATED");
            }
            catch (Exception e) { Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e); }
        }
        /// <summary>
        /// Returns the ID SQLite assigned to the new row, narrowed from long to int, or 0 when any
        /// step threw before the ID was read.
        /// </summary>
        public static int Insert(SQLiteConnection conn, Contact c)
        {
            long lastInsertId = 0;

            try
            {
                string sql;
                SQLiteCommand command;

                sql = "INSERT INTO CONTACT ( ID, PATIENT_ID, FIRST_NAME, LAST_NAME, ADDR1, ADDR2, CITY, STATE, ZIP, HOME_PHONE_NUMBER, MOBILE_PHONE_NUMBER, EMAIL, NOTES )";
                sql += "VALUES ( ";
                // Passing null for an INTEGER PRIMARY KEY column makes SQLite choose the key
                // itself.
                sql += "null, ";
                // PatientId is a long, so its text is only digits and is placed in the statement
                // directly; every text field goes through a parameter.
                sql += c.PatientId.ToString() + ", ";
                sql += "@firstName, ";
                sql += "@lastName, ";
                sql += "@addr1, ";
                sql += "@addr2, ";
                sql += "@city, ";
                sql += "@state, ";
                sql += "@zip, ";
                sql += "@homePhoneNumber, ";
                sql += "@mobilePhoneNumber, ";
                sql += "@email, ";
                sql += "@notes ";
                sql += ") ";

                command = new SQLiteCommand(sql, conn);
                // Storing empty strings instead of NULLs keeps the (string) casts in GetById and
                // GetAllByLastNameSearch from failing, since a NULL column reads back as DBNull.
                command.Parameters.AddWithValue("@firstName", c.FirstName ?? string.Empty);
                command.Parameters.AddWithValue("@lastName", c.LastName ?? string.Empty);
                command.Parameters.AddWithValue("@addr1", c.Addr1 ?? string.Empty);
                command.Parameters.AddWithValue("@addr2", c.Addr2 ?? string.Empty);
                command.Parameters.AddWithValue("@city", c.City ?? string.Empty);
                command.Parameters.AddWithValue("@state", c.State ?? string.Empty);
                command.Parameters.AddWithValue("@zip", c.Zip ?? string.Empty);
                command.Parameters.AddWithValue("@homePhoneNumber", c.HomePhoneNumber ?? string.Empty);
                command.Parameters.AddWithValue("@mobilePhoneNumber", c.MobilePhoneNumber ?? string.Empty);
                command.Parameters.AddWithValue("@email", c.Email ?? string.Empty);
                command.Parameters.AddWithValue("@notes", c.Notes ?? string.Empty);
                command.ExecuteNonQuery();

                // Example: with rows 1, 2 and 5 already present, the insert gets ID 6 or higher,
                // so MAX(ID) returns the new row's ID.
                sql = "SELECT MAX(ID) as MAX_ID FROM CONTACT";
                command = new SQLiteCommand(sql, conn);
                using SQLiteDataReader reader = command.ExecuteReader();
                // An aggregate query yields exactly one row; after the insert it can't be NULL, so
                // the cast to long holds.
                while (reader.Read())
                {
                    lastInsertId = (long)reader["MAX_ID"];
                }
            }
            catch (Exception e) { Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e); }
            return (int)lastInsertId;
        }

        /// <summary>
        /// An ID that matches no row deletes nothing and raises no error.
        /// </summary>
        public static void DeleteById(SQLiteConnection conn, long id)
        {
            try
            {
                string sql;
                SQLiteCommand command;
                sql = "DELETE FROM CONTACT WHERE ID = " + id.ToString() ;
                command = new SQLiteCommand(sql, conn);
                command.ExecuteNonQuery();
            }
            catch (Exception e) { Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e); }
        }

        /// <summary>
        /// When no row has this ID, the returned Contact keeps Id 0 and null strings; if a read
        /// throws, fields set before the failure stay filled and the rest stay null.
        /// </summary>
        public static Contact GetById(SQLiteConnection conn, long id)
        {
            Contact c = new Contact();
            try
            {
                string sql;
                SQLiteCommand command;

                sql = "SELECT * FROM CONTACT WHERE ID = " + id.ToString();
                command = new SQLiteCommand(sql, conn);
                SQLiteDataReader reader = command.ExecuteReader();

                // ID is the primary key, so the loop runs at most once.
                while (reader.Read())
                {
                    // Id is copied from the argument, not read from the row, and is set only when
                    // a row was found.
                    c.Id = id;
                    c.PatientId = (long)reader["PATIENT_ID"];
                    c.LastName = (string)reader["LAST_NAME"];
                    c.FirstName = (string)reader["FIRST_NAME"];
                    c.Addr1 = (string)reader["ADDR1"];
                    c.Addr2 = (string)reader["ADDR2"];
                    c.City = (string)reader["CITY"];
                    c.State = (string)reader["STATE"];
                    c.Zip = (string)reader["ZIP"];
                    c.Email = (string)reader["EMAIL"];
                    c.HomePhoneNumber = (string)reader["HOME_PHONE_NUMBER"];
                    c.MobilePhoneNumber = (string)reader["MOBILE_PHONE_NUMBER"];
                    c.Notes = (string)reader["NOTES"];
                }
            }
            catch (Exception e) { Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e); }
            return c;
        }
        /// <summary>
        /// Returns the patient's contacts sorted by last name, or an empty or partial list if the
        /// query fails.
        /// </summary>
        public static List<Contact> GetAllByLastNameSearch(SQLiteConnection conn, long patientId, string lastNameSearch)
        {
            List<Contact> data = new List<Contact>();
            try
            {
                string sql;
                SQLiteCommand command;

                sql = "SELECT * FROM CONTACT WHERE PATIENT_ID = " + patientId.ToString();

                // A null or empty search skips the name filter, so every contact of the patient
                // comes back.
                if (!string.IsNullOrEmpty(lastNameSearch))
                {
                    sql += " AND LAST_NAME LIKE @lastNameSearch ";
                }
                sql += " ORDER BY LAST_NAME ";

                command = new SQLiteCommand(sql, conn);
                if (!string.IsNullOrEmpty(lastNameSearch))
                {
                    // Appending % makes this a prefix match: "Sm" becomes "Sm%", which matches
                    // "Smith", and also "smith", because SQLite's LIKE ignores ASCII case by
                    // default. A % or _ typed into the search acts as a wildcard too.
                    command.Parameters.AddWithValue("@lastNameSearch", lastNameSearch + "%");
                }
                SQLiteDataReader reader = command.ExecuteReader();
                while (reader.Read())
                {
                    Contact c = new Contact();
                    // Unlike GetById, the Id here comes from the row itself, since many rows are
                    // read.
                    c.Id = (long)reader["ID"];
                    c.PatientId = (long)reader["PATIENT_ID"];
                    c.LastName = (string)reader["LAST_NAME"];
                    c.FirstName = (string)reader["FIRST_NAME"];
                    c.Addr1 = (string)reader["ADDR1"];
                    c.Addr2 = (string)reader["ADDR2"];
                    c.City = (string)reader["CITY"];
                    c.State = (string)reader["STATE"];
                    c.Zip = (string)reader["ZIP"];
                    c.Email = (string)reader["EMAIL"];
                    c.HomePhoneNumber = (string)reader["HOME_PHONE_NUMBER"];
                    c.MobilePhoneNumber = (string)reader["MOBILE_PHONE_NUMBER"];
                    c.Notes = (string)reader["NOTES"];

                    data.Add(c);
                }
            }
            catch (Exception e) { Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e); }
            return data;
        }
        /// <summary>
        /// Overwrites every column of the row whose ID is c.Id, PATIENT_ID included. An Id matching
        /// no row changes nothing. Nulls become empty strings for the same reason as in Insert.
        /// </summary>
        public static void Update(SQLiteConnection conn, Contact c)
        {
            try
            {
                string sql;
                SQLiteCommand command;

                sql = "UPDATE CONTACT SET ";
                // As in Insert, the numeric PatientId is written into the statement text while the
                // text fields are bound as parameters.
                sql += "PATIENT_ID = " + c.PatientId.ToString() + ", ";
                sql += "LAST_NAME = @lastName,";
                sql += "FIRST_NAME = @firstName, ";
                sql += "ADDR1 = @addr1, ";
                sql += "ADDR2 = @addr2, ";
                sql += "CITY = @city, ";
                sql += "STATE = @state, ";
                sql += "ZIP = @zip, ";
                sql += "HOME_PHONE_NUMBER = @homePhoneNumber, ";
                sql += "MOBILE_PHONE_NUMBER = @mobilePhoneNumber, ";
                sql += "EMAIL = @email, ";
                sql += "NOTES = @notes ";

                // This WHERE clause picks the single row to overwrite; Id 0 matches no row,
                // because AUTOINCREMENT keys start at 1.
                sql += " WHERE ID = " + c.Id.ToString();

                command = new SQLiteCommand(sql, conn);
                command.Parameters.AddWithValue("@lastName", c.LastName ?? string.Empty);
                command.Parameters.AddWithValue("@firstName", c.FirstName ?? string.Empty);
                command.Parameters.AddWithValue("@addr1", c.Addr1 ?? string.Empty);
                command.Parameters.AddWithValue("@addr2", c.Addr2 ?? string.Empty);
                command.Parameters.AddWithValue("@city", c.City ?? string.Empty);
                command.Parameters.AddWithValue("@state", c.State ?? string.Empty);
                command.Parameters.AddWithValue("@zip", c.Zip ?? string.Empty);
                command.Parameters.AddWithValue("@homePhoneNumber", c.HomePhoneNumber ?? string.Empty);
                command.Parameters.AddWithValue("@mobilePhoneNumber", c.MobilePhoneNumber ?? string.Empty);
                command.Parameters.AddWithValue("@email", c.Email ?? string.Empty);
                command.Parameters.AddWithValue("@notes", c.Notes ?? string.Empty);
                command.ExecuteNonQuery();
            }
            catch (Exception e) { Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e); }
        }
        /// <summary>
        /// The properties only read and write their backing fields, with no checks; the static
        /// methods move them to and from the columns of the same names.
        /// </summary>
        public long Id { get => id; set => id = value; }
        public string LastName { get => lastName; set => lastName = value; }
        public string FirstName { get => firstName; set => firstName = value; }
        public string Addr1 { get => addr1; set => addr1 = value; }
        public string Addr2 { get => addr2; set => addr2 = value; }
        public string City { get => city; set => city = value; }
        public string State { get => state; set => state = value; }
        public string Zip { get => zip; set => zip = value; }
        public string HomePhoneNumber { get => homePhoneNumber; set => homePhoneNumber = value; }
        public string MobilePhoneNumber { get => mobilePhoneNumber; set => mobilePhoneNumber = value; }
        public string LastNameFirstName { get => lastNameFirstName; set => lastNameFirstName = value; }
        public string Email { get => email; set => email = value; }
        public string Notes { get => notes; set => notes = value; }
        public long PatientId { get => patientId; set => patientId = value; }
    }
}
