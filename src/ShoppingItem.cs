/*
 * Maps the rows of the SQLite table SHOPPING_ITEM to ShoppingItem objects and back. Each row
 * belongs to a patient through PATIENT_ID and to a SHOPPING_STORE row through SHOPPING_ID. Static
 * methods take an open SQLiteConnection, create or drop the table, and run inserts, updates,
 * deletes and lookups. The read methods build one object per row and fill ListDisplayMember from
 * the stored date. Every method catches its own exceptions and passes them to Util.Error, so
 * callers get an empty or partial list, a blank object or 0 instead of an exception. CreateTable
 * has to have run on the database before the other calls can find the table.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.Reflection;

namespace ObmeLio
{
    /// <summary>
    /// One item row in memory; the string fields hold the TEXT columns as stored, so quantity and
    /// cost are not parsed into numbers anywhere here.
    /// </summary>
    class ShoppingItem
    {
        private long id;
        private long shoppingId;
        private long patientId;
        private String item;
        private String description;
        private String quantity;
        private String notes;
        private String date;
        private String cost;
        /// <summary>
        /// Not a table column: the read methods set it from Database.FormatDate(Date), and Insert
        /// and Update ignore it.
        /// </summary>
        private String listDisplayMember;

        public long Id { get => id; set => id = value; }
        public string Item { get => item; set => item = value; }
        public string Description { get => description; set => description = value; }
        public string Quantity { get => quantity; set => quantity = value; }
        public string Notes { get => notes; set => notes = value; }
        public string ListDisplayMember { get => listDisplayMember; set => listDisplayMember = value; }
        public string Date { get => date; set => date = value; }
        public long PatientId { get => patientId; set => patientId = value; }
        public string Cost { get => cost; set => cost = value; }
        public long ShoppingId { get => shoppingId; set => shoppingId = value; }

        public ShoppingItem() { }

        /// <summary>
        /// Deletes the table with every item in it; IF EXISTS keeps a missing table from raising an
        /// error.
        /// </summary>
        public static void DropTable(SQLiteConnection conn)
        {
            try
            {
                String sql = "DROP TABLE IF EXISTS SHOPPING_ITEM ";

                SQLiteCommand command = new SQLiteCommand(sql, conn);
                command.ExecuteNonQuery();
                Debug.WriteLine("SHOPPING_ITEM TABLE DROPPED");
            }

            catch (Exception e)
            {
                // The reported name is built from reflection, e.g. "ShoppingItem.DropTable"; the
                // method then returns normally, so the caller cannot tell that the drop failed.
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
            }

        }

        /// <summary>
        /// IF NOT EXISTS makes this a no-op when the table is already there, so a changed column
        /// list only takes effect after DropTable, which loses the stored rows.
        /// </summary>
        public static void CreateTable(SQLiteConnection conn)
        {
            try
            {
                String sql = "CREATE TABLE IF NOT EXISTS SHOPPING_ITEM ( ";
                // AUTOINCREMENT gives each new row an ID larger than any ID used before, which
                // Insert relies on when it reads back MAX(ID).
                sql += "ID INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, ";
                sql += "SHOPPING_ID INTEGER, ";
                sql += "PATIENT_ID INTEGER, ";
                // DATE is TEXT, so ORDER BY DATE and the range test in GetByDateRangeAndPatientId
                // compare strings, not numbers.
                sql += "DATE  TEXT, ";
                sql += "DESCRIPTION  TEXT, "; 
                sql += "ITEM  TEXT, ";
                sql += "QUANTITY  TEXT, ";
                sql += "COST TEXT, ";
                sql += "NOTES  TEXT ";
                sql += ")";

                SQLiteCommand command = new SQLiteCommand(sql, conn);
                command.ExecuteNonQuery();
                Debug.WriteLine("SHOPPING_ITEM TABLE CREATED");
            }

            catch (Exception e)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
            }
        }

        /// <summary>
        /// Removes the single item with this primary key; an ID with no row deletes nothing and
        /// raises no error.
        /// </summary>
        public static void DeleteById(SQLiteConnection conn, long id)
        {

            try
            {
                String sql = "DELETE FROM SHOPPING_ITEM WHERE ID = " + id.ToString();

                SQLiteCommand command = new SQLiteCommand(sql, conn);
                command.ExecuteNonQuery();

            }
            catch (Exception e)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);

            }
        }

        /// <summary>
        /// ShoppingStore.DeleteById removes only the SHOPPING_STORE row, so this call is what
        /// removes that list's items, matched by their SHOPPING_ID.
        /// </summary>
        public static void DeleteByShoppingStoreId(SQLiteConnection conn, long shoppingStoreId)
        {

            try
            {
                String sql = "DELETE FROM SHOPPING_ITEM WHERE SHOPPING_ID = " + shoppingStoreId.ToString();

                SQLiteCommand command = new SQLiteCommand(sql, conn);
                command.ExecuteNonQuery();

            }
            catch (Exception e)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);

            }
        }

        /// <summary>
        /// Returns the patient's items whose DATE lies between the two bounds inclusive, ordered by
        /// DATE; with no match the list is empty.
        /// </summary>
        public static List<ShoppingItem> GetByDateRangeAndPatientId(SQLiteConnection conn, long patientId, long startDate, long endDate)
        {
            List<ShoppingItem> allItems = new List<ShoppingItem>();

           
            try
            {
                // The bounds go in as numeric literals, but because DATE has TEXT affinity SQLite
                // compares them as text. For example, 20240105 is compared as '20240105', so
                // stored dates must be digit strings of the same form for the range to hold.
                String sql = "SELECT * FROM SHOPPING_ITEM WHERE PATIENT_ID = " + patientId.ToString() +
                             " AND DATE >= " + startDate.ToString() + " AND DATE <= " + endDate.ToString() + 
                             " ORDER BY DATE ";

                SQLiteCommand command = new SQLiteCommand(sql, conn);
                SQLiteDataReader reader = command.ExecuteReader();

                while (reader.Read())
                {
                    ShoppingItem shoppingItem = new ShoppingItem();

                    // Taken from the argument rather than the column, which the WHERE clause has
                    // already matched.
                    shoppingItem.PatientId = patientId;
                    shoppingItem.Id = (long)reader["ID"];
                    shoppingItem.ShoppingId = (long)reader["SHOPPING_ID"];
                    // A NULL in any text column makes this cast throw. The loop then ends in the
                    // catch, and the items read so far are returned. Rows written by Insert and
                    // Update never hold NULL text because those methods store "" instead.
                    shoppingItem.Cost = (String)reader["COST"];
                    shoppingItem.Date = (String)reader["DATE"];
                    shoppingItem.Description = (String)reader["DESCRIPTION"];                   
                    shoppingItem.Quantity = (String)reader["QUANTITY"];
                    shoppingItem.Item = (String)reader["ITEM"];
                    shoppingItem.Notes = (String)reader["NOTES"];
                    // Passes the raw DATE text to Database.FormatDate for the string shown in
                    // lists.
                    shoppingItem.listDisplayMember = Database.FormatDate(shoppingItem.Date);

                    allItems.Add(shoppingItem);
                }

            }
            catch (Exception e)
            {
                // Reached on a failed query or cast; allItems keeps whatever rows were added
                // before the failure.
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);

            }
            return allItems;
        }

        /// <summary>
        /// Returns the items of one shopping list for one patient, ordered by DATE text; both ids
        /// must match for a row to be included.
        /// </summary>
        public static List<ShoppingItem> GetByPatientIdAndStoreId(SQLiteConnection conn, long patientId, long shoppingStoreId)
        {
            List<ShoppingItem> allItems = new List<ShoppingItem>();

            try
            {
                String sql = "SELECT * FROM SHOPPING_ITEM WHERE PATIENT_ID = " + patientId.ToString() +
                             " AND SHOPPING_ID = " + shoppingStoreId.ToString() + " ORDER BY DATE ";

                SQLiteCommand command = new SQLiteCommand(sql, conn);
                SQLiteDataReader reader = command.ExecuteReader();

                while (reader.Read())
                {
                    ShoppingItem shoppingItem = new ShoppingItem();

                    shoppingItem.PatientId = patientId;
                    shoppingItem.ShoppingId = (long)reader["SHOPPING_ID"];
                    shoppingItem.Id = (long)reader["ID"];
                    shoppingItem.Cost = (String)reader["COST"];
                    shoppingItem.Date = (String)reader["DATE"];
                    shoppingItem.Description = (String)reader["DESCRIPTION"];                    
                    shoppingItem.Quantity = (String)reader["QUANTITY"];
                    shoppingItem.Item = (String)reader["ITEM"];
                    shoppingItem.Notes = (String)reader["NOTES"];
                    shoppingItem.listDisplayMember = Database.FormatDate(shoppingItem.Date);

                    allItems.Add(shoppingItem);
                }

            }
            catch (Exception e)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);

            }
            return allItems;
        }
        /// <summary>
        /// Returns a new ShoppingItem even when no row has this ID. In that case Id and the other
        /// numbers stay 0 and every string stays null, which callers can test for.
        /// </summary>
        public static ShoppingItem GetById(SQLiteConnection conn, long id)
        {
            ShoppingItem shoppingItem = new ShoppingItem();

            try
            {
                String sql = "SELECT * FROM SHOPPING_ITEM WHERE ID = " + id.ToString();

                SQLiteCommand command = new SQLiteCommand(sql, conn);
                SQLiteDataReader reader = command.ExecuteReader();

                // ID is the primary key, so this loop runs at most once.
                while (reader.Read())
                {

                    shoppingItem.PatientId = (long)reader["PATIENT_ID"];
                    shoppingItem.ShoppingId = (long)reader["SHOPPING_ID"];
                    shoppingItem.Id = (long)reader["ID"];
                    shoppingItem.Date = (String)reader["DATE"];
                    shoppingItem.Cost = (String)reader["COST"];
                    shoppingItem.Description = (String)reader["DESCRIPTION"];                    
                    shoppingItem.Item = (String)reader["ITEM"];
                    shoppingItem.Quantity = (String)reader["QUANTITY"];                  
                    shoppingItem.Notes = (String)reader["NOTES"];
                    shoppingItem.listDisplayMember = Database.FormatDate(shoppingItem.Date);
                }

            }
            catch (Exception e)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);

            }

            // After a failed cast this object can be partly filled: fields assigned before the
            // failing column keep their values.
            return shoppingItem;

        }

        /// <summary>
        /// Rewrites every column of the row with Id, including SHOPPING_ID and PATIENT_ID, so
        /// changing those properties moves the item to another list or patient.
        /// </summary>
        public static void Update(SQLiteConnection conn, ShoppingItem shoppingItem)
        {
            try
            {
                String sql = "UPDATE SHOPPING_ITEM SET ";
                sql += "DATE = @date , ";
                sql += "SHOPPING_ID = " + shoppingItem.ShoppingId.ToString() + ", ";
                sql += "PATIENT_ID = " + shoppingItem.PatientId.ToString() + " , ";
                sql += "ITEM = @item ,";
                sql += "COST = @cost ,";
                sql += "DESCRIPTION = @description ,";
                sql += "QUANTITY = @quantity ,";                
                sql += "NOTES = @notes ";
                sql += " WHERE ID = " + shoppingItem.Id.ToString();

                SQLiteCommand command = new SQLiteCommand(sql, conn);
                // Null strings are stored as "" so that the read methods' string casts do not meet
                // NULL later.
                command.Parameters.AddWithValue("@date", shoppingItem.Date ?? "");
                command.Parameters.AddWithValue("@item", shoppingItem.Item ?? "");
                command.Parameters.AddWithValue("@cost", shoppingItem.Cost ?? "");
                command.Parameters.AddWithValue("@description", shoppingItem.Description ?? "");
                command.Parameters.AddWithValue("@quantity", shoppingItem.Quantity ?? "");
                command.Parameters.AddWithValue("@notes", shoppingItem.Notes ?? "");
                command.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex);

            }

        }

        /// <summary>
        /// Adds a row and returns its new ID, or 0 if anything failed. The object's own Id is
        /// neither read nor updated.
        /// </summary>
        public static int Insert(SQLiteConnection conn, ShoppingItem shoppingItem)
        {
            long id = 0;
            try
            {
                String sql = "INSERT INTO SHOPPING_ITEM ( ";
                sql += "ID, PATIENT_ID, SHOPPING_ID, DATE, ITEM, DESCRIPTION, QUANTITY, NOTES, COST ) ";

                sql += "VALUES ( ";
                // Passing NULL for the AUTOINCREMENT key makes SQLite assign the next ID.
                sql += "null, ";
                sql += shoppingItem.PatientId.ToString() + ", ";
                sql += shoppingItem.ShoppingId.ToString() + ", ";
                sql += "@date , ";
                sql += "@item ,";
                sql += "@description , ";
                sql += "@quantity ,";
                sql += "@notes ,";
                sql += "@cost ";
                sql += ")";

                SQLiteCommand command = new SQLiteCommand(sql, conn);
                // The parameters are bound by name, so their order here need not match the VALUES
                // list, where @cost comes last.
                command.Parameters.AddWithValue("@date", shoppingItem.Date ?? "");
                command.Parameters.AddWithValue("@item", shoppingItem.Item ?? "");
                command.Parameters.AddWithValue("@description", shoppingItem.Description ?? "");
                command.Parameters.AddWithValue("@quantity", shoppingItem.Quantity ?? "");
                command.Parameters.AddWithValue("@notes", shoppingItem.Notes ?? "");
                command.Parameters.AddWithValue("@cost", shoppingItem.Cost ?? "");
                command.ExecuteNonQuery();

                // Reads back the largest ID, which AUTOINCREMENT gave to the row just inserted on
                // this table.
                sql = "SELECT MAX(ID) AS MAX_ID FROM SHOPPING_ITEM ";

                command = new SQLiteCommand(sql, conn);
                SQLiteDataReader reader = command.ExecuteReader();
                while (reader.Read())
                {
                    id = (long)reader["MAX_ID"];

                }

            }
            catch (Exception ex)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex);

            }
            // Narrows the long ID to int, so callers receive an int even though the column and Id
            // are 64-bit.
            return (int)id;
        }



    }
}
