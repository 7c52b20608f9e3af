using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.Reflection;

namespace ObmeLio
{
    /// <summary>
    /// Holds one EXPENSE row. Every field except the two ids is kept as text, including Cost and
    /// Quantity, so any arithmetic on them needs parsing by the caller.
    /// </summary>
    class Expense
    {

        ///  <summary>
        ///  The ID of this record
        ///  </summary>
        private long id;
        public long Id { get => id; set => id = value; }

        ///  <summary>
        ///  The patient ID, this is how the Expense item will be linked to the patient in relational database tables
        ///  </summary>
        private long patientId;
        public long PatientId { get => patientId; set => patientId = value; }

        ///  <summary>
        ///  The date of the expense
        ///  </summary>
        private string date;
        public string Date { get => date; set => date = value; }

        ///  <summary>
        ///  The category of the expense
        ///  </summary>
        private string category;
        public string Category { get => category; set => category = value; }

        ///  <summary>
        ///  The item of the expense
        ///  </summary>
        private string item;
        public string Item { get => item; set => item = value; }

        ///  <summary>
        ///  The description of the expense
        ///  </summary>
        private string description;
        public string Description { get => description; set => description = value; }

        ///  <summary>
        ///  The quantity of the expense
        ///  </summary>
        private string quantity;
        public string Quantity { get => quantity; set => quantity = value; }

        ///  <summary>
        ///  The vendor of the expense
        ///  </summary>
        private string vendor;
        public string Vendor { get => vendor; set => vendor = value; }

        ///  <summary>
        ///  The cost of the expense
        ///  </summary>
        private string cost;
        public string Cost { get => cost; set => cost = value; }

        ///  <summary>
        ///  The notes for the expense
        ///  </summary>
        private string notes;
        public string Notes { get => notes; set => notes = value; }

        ///  <summary>
        ///  The text shown for this item in a listbox
        ///  </summary>
        private string listDisplayMember;
        /// <summary>
        /// Set only by GetByPatientId and GetById, from the formatted DATE. An Expense made with
        /// new Expense() has it null until set.
        /// </summary>
        public string ListDisplayMember { get => listDisplayMember; set => listDisplayMember = value; }

        ///  <summary>
        ///  Expense object constructor
        ///  </summary>
        public Expense()
        {

        }

        ///  <summary>
        ///  Drops the EXPENSE table from the SQLite database
        ///  </summary>
        ///  <param name="conn">
        ///  Database connection
        ///  </param>
        public static void DropTable(SQLiteConnection conn)
        {
            try
            {
                // Drops every expense row along with the table. IF EXISTS keeps a missing table
                // from raising an error.
                string sql = "DROP TABLE IF EXISTS EXPENSE ";
                SQLiteCommand command = new SQLiteCommand(sql, conn);
                command.ExecuteNonQuery();
                Debug.WriteLine("EXPENSE TABLE DROPPED");
            }
            catch (Exception ex)
            {
                // Errors go to Util.Error and are not rethrown, so the caller carries on either
                // way. Every method in this class follows the same pattern.
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        ///  <summary>
        ///  Create the EXPENSE table in the SQLite database
        ///  </summary>
        ///  <param name="conn">
        ///  Database connection
        ///  </param>
        public static void CreateTable(SQLiteConnection conn)
        {
            try
            {
                // IF NOT EXISTS leaves an existing table untouched, so a change to these columns
                // does not reach a database that already has the table. AUTOINCREMENT stops SQLite
                // from reusing ids of deleted rows.
                string sql = "CREATE TABLE IF NOT EXISTS EXPENSE ( ";
                sql += "ID INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, ";
                sql += "PATIENT_ID INTEGER, ";
                sql += "DATE  TEXT, ";
                sql += "CATEGORY  TEXT, ";
                sql += "ITEM  TEXT, ";
                sql += "DESCRIPTION  TEXT, ";
                sql += "QUANTITY  TEXT, ";
                sql += "VENDOR  TEXT, ";
                sql += "COST  TEXT, ";
                sql += "NOTES  TEXT ";
                sql += ")";
                SQLiteCommand command = new SQLiteCommand(sql, conn);
                command.ExecuteNonQuery();
                Debug.WriteLine("EXPENSE TABLE CREATED");
            }
            catch (Exception ex)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Returns the COST text of each of the patient's expenses whose DATE lies between dateFrom
        /// and dateTo inclusive. The list is empty when no row matches or when the query fails
        /// before the first row.
        /// </summary>
        public static List<string> GetCostTotalList(SQLiteConnection conn, long patientId, long dateFrom, long dateTo)
        {
            List<string> list = new List<string>();   
            try
            {
                string sql = "SELECT COST FROM EXPENSE WHERE PATIENT_ID = " + patientId.ToString() + " ";
                // DATE is TEXT and the bounds are quoted, so the comparison is textual, not
                // numeric. Stored dates and bounds must have the same number of digits; for
                // example, '9' sorts after '10'.
                sql += " AND DATE >= '" + dateFrom.ToString() + "' AND DATE <= '" + dateTo.ToString() + "' ";
                using SQLiteCommand command = new SQLiteCommand(sql, conn);
                using SQLiteDataReader reader = command.ExecuteReader();
                while (reader.Read())
                {
                    // The cast throws on a NULL COST. Insert and Update store empty text instead
                    // of NULL, so rows written through them read back. An exception ends the loop,
                    // and the costs read so far are returned.
                    string cost = (string) reader["COST"];
                    list.Add(cost);
                }
            }
            catch (Exception ex)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex);
            }
            return list;
        }

        ///  <summary>
        ///  Deletes the row from the EXPENSE table that matches the parameter expenseId
        ///  </summary>
        ///  <param name="conn">
        ///  Database connection
        ///  </param>
        ///  <param name="expenseId">
        ///  Expense ID, used for the delete
        ///  </param>
        public static void DeleteById(SQLiteConnection conn, long expenseId)
        {
            try
            {
                // An id with no matching row deletes nothing and raises no error.
                string sql = "DELETE FROM EXPENSE WHERE ID = " + expenseId.ToString();
                SQLiteCommand command = new SQLiteCommand(sql, conn);
                command.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        ///  <summary>
        ///  Gets an array of Expense objects by patient Id. 
        ///  </summary>
        ///  <remarks>
        ///  Typically this list is loaded into a control on the user interface.
        ///  </remarks>
        ///  <param name="conn">
        ///  Should be an open database connection already to the SQLite database connection
        ///  </param>
        ///  <param name="patientId">
        ///  The patient ID is used to get Expense records from the database belonging to that patient.
        ///  </param>
        public static List<Expense> GetByPatientId(SQLiteConnection conn, long patientId)
        {
            List<Expense> list = new List<Expense>();
            try
            {
                // ORDER BY DATE sorts the text, which matches date order only when all dates share
                // one format and width.
                string sql = "SELECT * FROM EXPENSE WHERE PATIENT_ID = " + patientId.ToString() + " ORDER BY DATE ";
                SQLiteCommand command = new SQLiteCommand(sql, conn);
                SQLiteDataReader reader = command.ExecuteReader();
                while (reader.Read())
                {
                    Expense expense = new Expense();
                    // PatientId comes from the argument; the WHERE clause makes it equal to the
                    // row's PATIENT_ID.
                    expense.PatientId = patientId;
                    expense.Id = (long)reader["ID"];
                    // Each string cast throws on a NULL column. The exception stops reading, and
                    // the entries built before it are still returned.
                    expense.Date = (string)reader["DATE"];
                    expense.Category = (string)reader["CATEGORY"];
                    expense.Item = (string)reader["ITEM"];
                    expense.Description = (string)reader["DESCRIPTION"];
                    expense.Quantity = (string)reader["QUANTITY"];
                    expense.Vendor = (string)reader["VENDOR"];
                    expense.Cost = (string)reader["COST"];
                    expense.Notes = (string)reader["NOTES"];
                    expense.listDisplayMember = Database.FormatDate(expense.Date);
                    list.Add(expense);
                }
            }
            catch (Exception ex)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex);
            }
            return list;
        }

        ///  <summary>
        ///  Gets a single Expense object by this id
        ///  </summary>
        ///  <param name="conn">
        ///  Database connection
        ///  </param>
        ///  <param name="id">
        ///  The ID of the expense item that will be selected from the database
        ///  </param>
        public static Expense GetById(SQLiteConnection conn, long id)
        {
            // Create the new Expense object
            Expense expense = new Expense();
            try
            {
                // Select the Expense object from the database table
                string sql = "SELECT * FROM EXPENSE WHERE ID = " + id.ToString() + " ORDER BY DATE ";
                SQLiteCommand command = new SQLiteCommand(sql, conn);
                SQLiteDataReader reader = command.ExecuteReader();

                // Set the new Expense object with values from the database row
                while (reader.Read())
                {
                    expense.PatientId = (long)reader["PATIENT_ID"];
                    expense.Id = (long)reader["ID"];
                    expense.Date = (string)reader["DATE"];
                    expense.Category = (string)reader["CATEGORY"];
                    expense.Item = (string)reader["ITEM"];
                    expense.Description = (string)reader["DESCRIPTION"];
                    expense.Quantity = (string)reader["QUANTITY"];
                    expense.Vendor = (string)reader["VENDOR"];
                    expense.Cost = (string)reader["COST"];
                    expense.Notes = (string)reader["NOTES"];
                    expense.listDisplayMember = Database.FormatDate(expense.Date);
                }
            }
            catch (Exception ex)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex);
            }
            return expense;
        }

        ///  <summary>
        ///  Updates an existing Expense item in the database. Parameter Expense e should be a fully populated object
        ///  </summary>
        ///  <param name="conn">
        ///  Database connection
        ///  </param>
        ///  <param name="e">
        ///  The fully populated Expense item with values that should be updated in the existing database row
        ///  </param>
        public static void Update(SQLiteConnection conn, Expense e)
        {
            try
            {
                string sql = "UPDATE EXPENSE SET ";
                sql += "DATE = @date , ";
                sql += "CATEGORY = @category ,";
                sql += "ITEM = @item ,";
                sql += "DESCRIPTION = @description ,";
                sql += "QUANTITY = @quantity ,";
                sql += "VENDOR = @vendor , ";
                sql += "COST = @cost ,";
                sql += "NOTES = @notes ";
                // Only the id is concatenated; the text values go in as parameters. PATIENT_ID is
                // not in the SET list, so Update never moves an expense to another patient.
                sql += " WHERE ID = " + e.Id.ToString();
                SQLiteCommand command = new SQLiteCommand(sql, conn);
                // Null values are stored as empty text, so the string casts in the Get methods do
                // not meet a NULL.
                command.Parameters.AddWithValue("@date", e.Date ?? String.Empty);
                command.Parameters.AddWithValue("@category", e.Category ?? String.Empty);
                command.Parameters.AddWithValue("@item", e.Item ?? String.Empty);
                command.Parameters.AddWithValue("@description", e.Description ?? String.Empty);
                command.Parameters.AddWithValue("@quantity", e.Quantity ?? String.Empty);
                command.Parameters.AddWithValue("@vendor", e.Vendor ?? String.Empty);
                command.Parameters.AddWithValue("@cost", e.Cost ?? String.Empty);
                command.Parameters.AddWithValue("@notes", e.Notes ?? String.Empty);
                command.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        ///  <summary>
        ///  Inserts a new Expense item in the database
        ///  </summary>
        ///  <remarks>
        ///  Parameter Expense e should be a fully populated object that will be inserted into the database.  
        ///  This function returns the highest ID in the EXPENSE table after the insert, which is the ID
        ///  of the new record.
        ///  </remarks>
        ///  <param name="conn">
        ///  Database connection
        ///  </param>
        ///  <param name="e">
        ///  The fully populated Expense item with values that should be inserted into the datatbase
        ///  </param>
        public static int Insert(SQLiteConnection conn, Expense e)
        {
            long lastId = 0;
            try
            {
                string sql = "INSERT INTO EXPENSE ( ";
                sql += "ID, PATIENT_ID, DATE, CATEGORY, ITEM, DESCRIPTION, QUANTITY, VENDOR, COST, NOTES ) ";
                sql += "VALUES ( ";
                // A null ID makes SQLite assign the next AUTOINCREMENT value.
                sql += "null, ";
                sql += e.PatientId.ToString() + ", ";
                sql += "@date , ";
                sql += "@category ,";
                sql += "@item , ";
                sql += "@description ,";
                sql += "@quantity ,";
                sql += "@vendor ,";
                sql += "@cost , ";
                sql += "@notes ";
                sql += ")";
                SQLiteCommand command = new SQLiteCommand(sql, conn);
                command.Parameters.AddWithValue("@date", e.Date ?? String.Empty);
                command.Parameters.AddWithValue("@category", e.Category ?? String.Empty);
                command.Parameters.AddWithValue("@item", e.Item ?? String.Empty);
                command.Parameters.AddWithValue("@description", e.Description ?? String.Empty);
                command.Parameters.AddWithValue("@quantity", e.Quantity ?? String.Empty);
                command.Parameters.AddWithValue("@vendor", e.Vendor ?? String.Empty);
                command.Parameters.AddWithValue("@cost", e.Cost ?? String.Empty);
                command.Parameters.AddWithValue("@notes", e.Notes ?? String.Empty);
                command.ExecuteNonQuery();

                // Fetch the last inserted id
                sql = "SELECT MAX(ID) AS MAX_ID FROM EXPENSE ";
                command = new SQLiteCommand(sql, conn);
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
            // lastId stays 0 when the insert or the lookup fails, so 0 means no id was obtained.
            // The int cast holds ids only up to 2,147,483,647; larger ones wrap in the default
            // unchecked context.
            return (int)lastId;
        }
    }
}
