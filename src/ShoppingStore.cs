/*
 * Stores shopping lists as rows of the SQLite table SHOPPING_STORE, each holding a patient id,
 * title, store and date text, and turns those rows into ShoppingStore objects. Static methods take
 * an open SQLiteConnection. Insert returns the new row's ID, which ShoppingItem rows carry in
 * SHOPPING_ID, and the two list queries return a patient's rows ordered by DATE, one of them
 * filtered by a title search. Each method catches its own exceptions and reports them through
 * Util.Error, returning an empty list, a blank object or 0. Deleting a list row leaves its items,
 * which ShoppingItem.DeleteByShoppingStoreId removes.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.Reflection;

namespace ObmeLio
{
    /// <summary>
    /// One shopping list row; the strings hold the TEXT columns unchanged.
    /// </summary>
    class ShoppingStore
    {
        private long id;
        private long patientId;
        private String date;
        private String title;
        private String store;

        public long Id { get => id; set => id = value; }
        public long PatientId { get => patientId; set => patientId = value; }
        public string Date { get => date; set => date = value; }
        public string Title { get => title; set => title = value; }
        public string Store { get => store; set => store = value; }
         
        public ShoppingStore() { }


        /// <summary>
        /// Writes every field to the debug output on separate lines; a null Title, Store or Date
        /// appears as empty text because string concatenation treats null as "".
        /// </summary>
        public void Dump()
        {
            String dump = "ShoppingStore object ";

            dump += "\n ID: " + this.Id.ToString();
            dump += "\n PatientID: " + this.PatientId.ToString();
            dump += "\n Title: " + this.Title;
            dump += "\n Store: " + this.Store;
            dump += "\n Date: " + this.Date;

            Debug.WriteLine(dump);
        }


        /// <summary>
        /// Does nothing if the table already exists, so a new column list needs DropTable first,
        /// which deletes every list.
        /// </summary>
        public static void CreateTable(SQLiteConnection conn)
        {
            try
            {
                String sql = "CREATE TABLE IF NOT EXISTS SHOPPING_STORE ";
                sql += "(";
                // AUTOINCREMENT gives new rows IDs above any earlier ID, which Insert relies on
                // when it reads MAX(ID).
                sql += "ID INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, ";
                sql += "PATIENT_ID INTEGER, ";
                sql += "TITLE TEXT, ";
                sql += "STORE TEXT, ";
                sql += "DATE TEXT ";
                sql += ")";

                SQLiteCommand command = new SQLiteCommand(sql, conn);
                command.ExecuteNonQuery();
                Debug.WriteLine("SHOPPING_STORE TABLE CREATED");
            }

            catch (Exception e)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);

            }
        }

        /// <summary>
        /// Removes the table and all its rows. ShoppingItem rows that point at those lists are not
        /// touched.
        /// </summary>
        public static void DropTable(SQLiteConnection conn)
        {
            try
            {
                String sql = "DROP TABLE IF EXISTS SHOPPING_STORE ";

                SQLiteCommand command = new SQLiteCommand(sql, conn);
                command.ExecuteNonQuery();
                Debug.WriteLine("SHOPPING_STORE TABLE DROPPED");
            }

            catch (Exception e)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
            }

        }

        /// <summary>
        /// Returns a blank ShoppingStore with Id 0 and null strings when no row has this ID.
        /// </summary>
        public static ShoppingStore GetById(SQLiteConnection conn, long id)
        {
            ShoppingStore shoppingStore = new ShoppingStore();
            try
            {
                String sql = "SELECT * FROM SHOPPING_STORE WHERE ID = " + id.ToString();

                SQLiteCommand command = new SQLiteCommand(sql, conn);
                SQLiteDataReader reader = command.ExecuteReader();

                // ID is the primary key, so at most one row is read.
                while (reader.Read())
                {                   

                    // Taken from the argument rather than the ID column, so Id stays 0 whenever no
                    // row matched.
                    shoppingStore.Id = id;
                    shoppingStore.PatientId = (long)reader["PATIENT_ID"];
                    shoppingStore.Title = (String)reader["TITLE"];
                    // A NULL in a text column makes the cast throw. The catch then returns the
                    // object with only the fields set before that column.
                    shoppingStore.Store = (String)reader["STORE"];
                    shoppingStore.Date = (String)reader["DATE"];

                }

            }
            catch (Exception e)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);

            }

            return shoppingStore;

        }

        /// <summary>
        /// Deletes the list row only; its items stay in SHOPPING_ITEM until
        /// ShoppingItem.DeleteByShoppingStoreId is called with the same ID.
        /// </summary>
        public static void DeleteById(SQLiteConnection conn, long id)
        {

            try
            {
                String sql = "DELETE FROM SHOPPING_STORE WHERE ID = " + id.ToString();

                SQLiteCommand command = new SQLiteCommand(sql, conn);
                command.ExecuteNonQuery();

            }
            catch (Exception e)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);

            }
        }

        /// <summary>
        /// Adds a row and returns its new ID narrowed to int, or 0 on failure; the passed object's
        /// Id is not set.
        /// </summary>
        public static int Insert(SQLiteConnection conn, ShoppingStore shoppingStore)
        {
            long id = 0;

            try
            {
                String sql = "INSERT INTO SHOPPING_STORE ( ";
                sql += "ID, PATIENT_ID, TITLE, STORE, DATE ) ";
                sql += "VALUES ( ";
                // NULL for the AUTOINCREMENT key lets SQLite pick the next ID.
                sql += "null, ";
                sql += shoppingStore.PatientId.ToString() + ", ";
                sql += "@title, ";
                sql += "@store, ";
                sql += "@date  ";
                sql += ")";

                SQLiteCommand command = new SQLiteCommand(sql, conn);
                // Nulls become "" so later reads never cast a NULL to String.
                command.Parameters.AddWithValue("@title", shoppingStore.Title ?? "");
                command.Parameters.AddWithValue("@store", shoppingStore.Store ?? "");
                command.Parameters.AddWithValue("@date", shoppingStore.Date ?? "");
                command.ExecuteNonQuery();

                // The largest ID belongs to the row just inserted, since AUTOINCREMENT always
                // hands out increasing IDs.
                sql = "SELECT MAX(ID) AS MAX_ID FROM SHOPPING_STORE";
                command = new SQLiteCommand(sql, conn);
                SQLiteDataReader reader = command.ExecuteReader();
                while (reader.Read())
                {
                    id = (long)reader["MAX_ID"];
                }
            }
            catch (Exception e)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);

            }

            return (int)id;

        }


        /// <summary>
        /// Changes title, store and date of the row with shoppingStore.Id; PATIENT_ID is left as it was.
        /// </summary>
        public static void Update(SQLiteConnection conn, ShoppingStore shoppingStore)
        {
            try
            {
                // PATIENT_ID is left out of the SET list, so a changed PatientId on the object has
                // no effect.
                String sql = "UPDATE SHOPPING_STORE SET ";
                sql += "TITLE = @title,";
                sql += "STORE = @store, ";
                sql += "DATE = @date ";
               
                sql += " WHERE ID = " + shoppingStore.Id.ToString();


                SQLiteCommand command = new SQLiteCommand(sql, conn);
                command.Parameters.AddWithValue("@title", shoppingStore.Title ?? "");
                command.Parameters.AddWithValue("@store", shoppingStore.Store ?? "");
                command.Parameters.AddWithValue("@date", shoppingStore.Date ?? "");
                command.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);

            }

        }

        /// <summary>
        /// Returns a patient's lists ordered by DATE text. A null or empty searchText skips the
        /// title filter and gives the same rows as GetAllByPatientId.
        /// </summary>
        public static List<ShoppingStore> GetAllByPatientIdAndSearchString(SQLiteConnection conn, long patientId, String searchText)
        {
            List<ShoppingStore> allItems = new List<ShoppingStore>();

            String sql = String.Format("SELECT * FROM SHOPPING_STORE " +
                                            "WHERE PATIENT_ID = {0} ", patientId);
            if(!String.IsNullOrEmpty(searchText))
            {
                // Only the filter clause is added here; the search text itself is bound as a
                // parameter below.
                sql = sql + " AND TITLE LIKE @search ";
            }

            sql = sql +  " ORDER BY DATE ";

            try
            {
                SQLiteCommand command = new SQLiteCommand(sql, conn);
                if (!String.IsNullOrEmpty(searchText))
                {
                    // Wrapping the text in % matches it anywhere in TITLE. For example, "milk"
                    // becomes "%milk%" and matches "Weekly milk run"; SQLite's LIKE ignores ASCII
                    // case, and any % or _ typed by the user also act as wildcards.
                    command.Parameters.AddWithValue("@search", "%" + searchText + "%");
                }
                SQLiteDataReader reader = command.ExecuteReader();

                while (reader.Read())
                {
                    ShoppingStore shoppingStore = new ShoppingStore();

                    shoppingStore.Id = (long)reader["ID"];
                    shoppingStore.PatientId = (long)reader["PATIENT_ID"];
                    // A NULL TITLE, STORE or DATE makes this cast throw, and the lists collected
                    // before that row are returned.
                    shoppingStore.Title = (String)reader["TITLE"];
                    shoppingStore.Store = (String)reader["STORE"];
                    shoppingStore.Date = (String)reader["DATE"];

                    allItems.Add(shoppingStore);
                }

            }
            catch (Exception e)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);

            }
            // On a failed query this list is empty or holds only the rows read before the error.
            return allItems;
        }

        /// <summary>
        /// Returns every list of the patient ordered by DATE text, or an empty list when the
        /// patient has none.
        /// </summary>
        public static List<ShoppingStore> GetAllByPatientId(SQLiteConnection conn, long patientId)
        {
            List<ShoppingStore> allItems = new List<ShoppingStore>();

            String sql = String.Format("SELECT * FROM SHOPPING_STORE " +
                                            "WHERE PATIENT_ID = {0} ", patientId);
           
            // Ordering is by the DATE string, so entries sort by character order rather than by
            // calendar value.
            sql = sql + " ORDER BY DATE ";

            try
            {
                SQLiteCommand command = new SQLiteCommand(sql, conn);
                SQLiteDataReader reader = command.ExecuteReader();

                while (reader.Read())
                {
                    ShoppingStore shoppingStore = new ShoppingStore();

                    shoppingStore.Id = (long)reader["ID"];
                    shoppingStore.PatientId = (long)reader["PATIENT_ID"];
                    shoppingStore.Title = (String)reader["TITLE"];
                    shoppingStore.Store = (String)reader["STORE"];
                    shoppingStore.Date = (String)reader["DATE"];

                    allItems.Add(shoppingStore);
                }

            }
            catch (Exception e)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);

            }
            return allItems;
        }

    }
}
