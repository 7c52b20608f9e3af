/*
 * Holds one patient's contact, birth-date and care-provider details and maps them to a PATIENT
 * table in SQLite through static methods that each take an open connection. CreateTable and
 * DropTable manage the table, while Insert, GetById, Update and DeleteById move a Patient object
 * to and from one row. DeleteById also clears rows keyed by PATIENT_ID in many other tables while
 * a ProgressForm shows each table name. Every database method builds its SQL text by
 * concatenation, catches any exception and passes it to Util.Error with a label built by
 * reflection, so a failure shows up as a default result (0 or an empty Patient) rather than
 * through the return value.
 */
using System;
using System.Linq;
using System.Diagnostics;
using System.Reflection;
using System.Data.SQLite;
using System.Windows.Forms;


namespace ObmeLio
{
    class Patient
    {
        /// <summary>
        /// Row key; it stays 0 until set from Insert's result or by GetById, and Update uses it to
        /// pick the row it overwrites.
        /// </summary>
        private long id;
        public long Id
        {
            get { return id; }
            set { id = value; }
        }

        private string lastName;
        public string LastName
        {
            get { return lastName; }
            set { lastName = value; }
        }

        private string firstName;
        public string FirstName
        {
            get { return firstName; }
            set { firstName = value; }
        }

        private string addr1;
        public string Addr1
        {
            get { return addr1; }
            set { addr1 = value; }
        }
        private string addr2;
        public string Addr2
        {
            get { return addr2; }
            set { addr2 = value; }
        }

        private string city;
        public string City
        {
            get { return city; }
            set { city = value; }
        }

        private string state;
        public string State
        {
            get { return state; }
            set { state = value; }
        }

        private string zip;
        public string Zip
        {
            get { return zip; }
            set { zip = value; }
        }

        private string homePhoneNumber;
        public string HomePhoneNumber
        {
            get { return homePhoneNumber; }
            set { homePhoneNumber = value; }
        }
        private string mobilePhoneNumber;
        public string MobilePhoneNumber
        {
            get { return mobilePhoneNumber; }
            set { mobilePhoneNumber = value; }
        }

        private string email;
        public string Email
        {
            get { return email; }
            set { email = value; }
        }

        /// <summary>
        /// The birth date is kept as free text: it is stored in a TEXT column and passed through
        /// unchanged, with no date parsing here.
        /// </summary>
        private string dob;
        public string DOB
        {
            get { return dob; }
            set { dob = value; }
        }

        /// <summary>
        /// No SQL in this class reads or writes this value, so it stays null after GetById unless a
        /// caller fills it.
        /// </summary>
        private string lastNameFirstName;
        public string LastNameFirstName
        {
            get { return lastNameFirstName; }
            set { lastNameFirstName = value; }
        }

        private string primaryCareProvider;
        public string PrimaryCareProvider
        {
            get { return primaryCareProvider; }
            set { primaryCareProvider = value; }
        }

        private string primaryCareProviderPhoneNumber;
        public string PrimaryCareProviderPhoneNumber
        {
            get { return primaryCareProviderPhoneNumber; }
            set { primaryCareProviderPhoneNumber = value; }
        }

        public Patient()
        {
        }

        /// <summary>
        /// Writes every field, one per line, to the debug listeners; Debug.WriteLine is conditional
        /// on DEBUG, so release builds print nothing.
        /// </summary>
        public void Dump()
        {
            string s = "Patient Object: \n id: " + this.Id + "\n lasName: " + this.LastName +
                "\n firstName: " + this.FirstName +
                "\n addr1: " + this.Addr1 +
                "\n addr2: " + this.Addr2 +
                "\n city: " + this.City +
                "\n state: " + this.State +
                "\n zip: " + this.Zip +
                "\n homePhoneNumber: " + this.HomePhoneNumber +
                "\n mobilePhoneNumber: " + this.MobilePhoneNumber +
                "\n email: " + this.Email +
                "\n DOB: " + this.DOB +
                "\n lastNameFirstName: " + this.LastNameFirstName +
                "\n primaryCareProvider: " + PrimaryCareProvider +
                "\n primaryCareProviderPhoneNmber: " + PrimaryCareProviderPhoneNumber;
            Debug.WriteLine(s);
        }

        /// <summary>
        /// IF EXISTS makes this a no-op rather than an error when the table is absent;
        /// patient-linked rows in other tables are left as they are.
        /// </summary>
        public static void DropTable(SQLiteConnection conn)
        {
            try
            {
                string sql = "DROP TABLE IF EXISTS PATIENT";
                SQLiteCommand command = new SQLiteCommand(sql, conn);
                command.ExecuteNonQuery();
                Debug.WriteLine("PATIENT TABLE DROPPED");
            }
            catch (Exception ex)
            {
                // The label is built as "DeclaringType.Method", which here reads
                // "Patient.DropTable".
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex);
            }

        }

        /// <summary>
        /// IF NOT EXISTS leaves an existing table unchanged, so columns added to this list reach
        /// only newly created databases.
        /// </summary>
        public static void CreateTable(SQLiteConnection conn)
        {
            try
            {
                string sql = "CREATE TABLE IF NOT EXISTS PATIENT ";
                sql += "(";
                // AUTOINCREMENT makes SQLite give each new row an ID larger than any ever used in
                // the table, even after deletes, and Insert relies on this when it reads MAX(ID).
                sql += "ID INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, ";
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
                sql += "DOB TEXT, ";
                sql += "PRIMARY_CARE_PROVIDER TEXT, ";
                sql += "PRIMARY_CARE_PROVIDER_PHONE_NUMBER TEXT ";
                sql += ")";
                SQLiteCommand command = new SQLiteCommand(sql, conn);
                command.ExecuteNonQuery();
                Debug.WriteLine("PATIENT TABLE CREATED");
            }
            catch (Exception ex)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Inserts the patient as a new row and returns its ID, read back as the table's largest ID
        /// after the insert; it returns 0 if either statement fails.
        /// </summary>
        public static int Insert(SQLiteConnection conn, Patient patient)
        {
            long lastID = 0;
            try
            {

                string sql = "INSERT INTO PATIENT ( ID, FIRST_NAME, LAST_NAME, ADDR1, ADDR2, CITY, STATE, ZIP, HOME_PHONE_NUMBER, ";
                sql += "MOBILE_PHONE_NUMBER, EMAIL, DOB, PRIMARY_CARE_PROVIDER, PRIMARY_CARE_PROVIDER_PHONE_NUMBER )";
                sql += "VALUES ( ";
                // Passing null for the INTEGER PRIMARY KEY lets SQLite assign the next ID.
                sql += "null, ";
                // Each text value goes through Database.EscapeQuotes before it is wrapped in
                // single quotes, so every column receives a quoted text literal.
                sql += "'" + Database.EscapeQuotes(patient.FirstName) + "', ";
                sql += "'" + Database.EscapeQuotes(patient.LastName) + "', ";
                sql += "'" + Database.EscapeQuotes(patient.Addr1) + "', ";
                sql += "'" + Database.EscapeQuotes(patient.Addr2) + "', ";
                sql += "'" + Database.EscapeQuotes(patient.City) + "', ";
                sql += "'" + Database.EscapeQuotes(patient.State) + "', ";
                sql += "'" + Database.EscapeQuotes(patient.Zip) + "', ";
                sql += "'" + Database.EscapeQuotes(patient.HomePhoneNumber) + "', ";
                sql += "'" + Database.EscapeQuotes(patient.MobilePhoneNumber) + "', ";
                sql += "'" + Database.EscapeQuotes(patient.Email) + "', ";
                sql += "'" + Database.EscapeQuotes(patient.DOB) + "', ";
                sql += "'" + Database.EscapeQuotes(patient.PrimaryCareProvider) + "', ";
                sql += "'" + Database.EscapeQuotes(patient.PrimaryCareProviderPhoneNumber) + "' ";
                sql += ") ";
                SQLiteCommand command = new SQLiteCommand(sql, conn);
                command.ExecuteNonQuery();

                // For example, if the highest ID ever used is 7, the insert above gets 8 and this
                // query returns 8.
                sql = "SELECT MAX(ID) as MAX_ID FROM PATIENT";
                command = new SQLiteCommand(sql, conn);
                using SQLiteDataReader reader = command.ExecuteReader();
                while (reader.Read())
                {
                    // An aggregate query yields exactly one row, so this loop runs once.
                    lastID = (long)reader["MAX_ID"];
                }
            }
            catch (Exception ex)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex);
            }

            // The long is narrowed to int; IDs up to int.MaxValue come back unchanged.
            return (int)lastID;
        }

        /// <summary>
        /// Removes the PATIENT row first, then every row carrying this PATIENT_ID in each listed
        /// table, with one DELETE per table.
        /// </summary>
        public static void DeleteById(SQLiteConnection conn, long patientId)
        {
            try
            {
                string sql = "DELETE FROM PATIENT WHERE ID = " + patientId;
                SQLiteCommand command = new SQLiteCommand(sql, conn);
                command.ExecuteNonQuery();

                // Now delete all this patient's stuff.
                string[] tableNames = {"HEALTH", "MEDICATIONS", "JOURNAL", "MEAL", "TODO", "TODO_PROJECT", "EXERCISE", "EXPENSE",
                "EXPENSE_CATEGORY", "EXPENSE_BALANCE", "SHOPPING_STORE", "CONTACT", "GOAL", "GOAL_CATEGORY", "GOAL_PROGRESS", "THEME",
                "PASSWORD", "ACTIVITY", "BOOKMARK", "CUSTOM_USE_TAB", "TODO_CATEGORY",
                "GOAL_CATEGORY", "EXERCISE_CATEGORY", "EXPENSE_CATEGORY", "ACTIVITY_CATEGORY",
                "BOOKMARK_CATEGORY", "SLEEP", "CALENDAR_APPOINTMENT", "INTERACTION", "TIME_LOG_TASK", "TIME_LOG_PROJECT"};

                // The maximum is one step per table name, and Show opens the form without
                // blocking, so the deletes below run while it is visible.
                ProgressForm progressForm = new ProgressForm();
                progressForm.SetMaxSteps(tableNames.Length);
                progressForm.Show();

                foreach (string tableName in tableNames)
                {
                    // The title is set to the table name before that table's DELETE runs, so it
                    // shows the table currently being cleared.
                    progressForm.Step("Removing Patient Items: " + tableName);
                    // An exception here, such as a table not present in the database, jumps to the
                    // catch, so tables later in the list are not cleared while the PATIENT row is
                    // already gone.
                    sql = "DELETE FROM " + tableName + " WHERE PATIENT_ID = " + patientId;
                    command = new SQLiteCommand(sql, conn);
                    command.ExecuteNonQuery();
                }

                // These two steps go past the maximum set above; PerformStep stops at Maximum, so
                // they only change the title before the form is disposed.
                progressForm.Step("Finishing");
                progressForm.Step("");
                progressForm.Dispose();
            }
            catch (Exception ex)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Returns a Patient filled from the row with this ID, or a Patient with default values (Id
        /// 0, null strings) when no row matches or reading fails.
        /// </summary>
        public static Patient GetById(SQLiteConnection conn, long id)
        {
            Patient patient = new Patient();
            try
            {
                string sql = "SELECT * FROM PATIENT WHERE ID = " + id;
                using SQLiteCommand command = new SQLiteCommand(sql, conn);
                using SQLiteDataReader reader = command.ExecuteReader();
                // ID is the primary key, so at most one row is read.
                while (reader.Read())
                {
                    // Id is copied from the argument, not read from the row.
                    patient.Id = id;
                    // Each column is cast straight to string; a NULL column value fails the cast,
                    // and the catch leaves the remaining fields unset.
                    patient.LastName = (string)reader["LAST_NAME"];
                    patient.FirstName = (string)reader["FIRST_NAME"];
                    patient.Addr1 = (string)reader["ADDR1"];
                    patient.Addr2 = (string)reader["ADDR2"];
                    patient.City = (string)reader["CITY"];
                    patient.State = (string)reader["STATE"];
                    patient.Zip = (string)reader["ZIP"];
                    patient.Email = (string)reader["EMAIL"];
                    patient.DOB = (string)reader["DOB"];
                    patient.HomePhoneNumber = (string)reader["HOME_PHONE_NUMBER"];
                    patient.MobilePhoneNumber = (string)reader["MOBILE_PHONE_NUMBER"];
                    patient.PrimaryCareProvider = (string)reader["PRIMARY_CARE_PROVIDER"];
                    patient.PrimaryCareProviderPhoneNumber = (string)reader["PRIMARY_CARE_PROVIDER_PHONE_NUMBER"];

                }
            }
            catch (Exception ex)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex);
            }

            return patient;
        }

        /// <summary>
        /// Overwrites every column except ID in the row whose ID equals p.Id; if no row has that
        /// ID, nothing changes and no error is raised.
        /// </summary>
        public static void Update(SQLiteConnection conn, Patient p)
        {
            try
            {
                string sql = "UPDATE PATIENT SET ";
                sql += "LAST_NAME = '" + Database.EscapeQuotes(p.LastName) + "',";
                sql += "FIRST_NAME = '" + Database.EscapeQuotes(p.FirstName) + "', ";
                sql += "ADDR1 = '" + Database.EscapeQuotes(p.Addr1) + "', ";
                sql += "ADDR2 = '" + Database.EscapeQuotes(p.Addr2) + "', ";
                sql += "CITY = '" + Database.EscapeQuotes(p.City) + "', ";
                sql += "STATE = '" + Database.EscapeQuotes(p.State) + "', ";
                sql += "ZIP = '" + Database.EscapeQuotes(p.Zip) + "', ";
                sql += "HOME_PHONE_NUMBER = '" + Database.EscapeQuotes(p.HomePhoneNumber) + "', ";
                sql += "MOBILE_PHONE_NUMBER = '" + Database.EscapeQuotes(p.MobilePhoneNumber) + "', ";
                sql += "EMAIL = '" + Database.EscapeQuotes(p.Email) + "', ";
                sql += "DOB = '" + Database.EscapeQuotes(p.DOB) + "', ";
                sql += "PRIMARY_CARE_PROVIDER = '" + Database.EscapeQuotes(p.PrimaryCareProvider) + "', ";
                sql += "PRIMARY_CARE_PROVIDER_PHONE_NUMBER = '" + Database.EscapeQuotes(p.PrimaryCareProviderPhoneNumber) + "' ";
                // A Patient that was never inserted or read has Id 0, which matches no row because
                // AUTOINCREMENT IDs start at 1.
                sql += " WHERE ID = " + p.Id;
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
