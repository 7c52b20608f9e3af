/*
 * Maps rows of the INTERACTION_CONTACT SQLite table to objects of this class and back; each row
 * links one contact name to an interaction id. Callers pass an open SQLiteConnection to each
 * static method, and CreateTable must have run before Insert, the delete or the read can find the
 * table. Every database method catches any exception, hands it to Util.Error with the class and
 * method name, and then returns normally. A failure therefore shows up to callers only as a 0 id,
 * an empty or partial list, or no change.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Data.SQLite;


namespace ObmeLio
{
    /// <summary>
    /// One row of INTERACTION_CONTACT. An interaction can have several of these, one per contact
    /// name, and readers collect them as a list.
    /// </summary>
    class InteractionContact
    {
        private long id;
        private long interactionId;
        private string contactName;

        public long Id
        {
            get { return id; }
            set { id = value; }
        }

        public long InteractionId
        {
            get { return interactionId; }
            set { interactionId = value; }
        }

        public string ContactName
        {
            get { return contactName; }
            set { contactName = value; }
        }

        public InteractionContact()
        {
            // empty constructor
        }

        /// <summary>
        /// Writes the three properties to the debug output, one per line. Debug.WriteLine is left
        /// out of builds that don't define DEBUG.
        /// </summary>
        public void Dump()
        {
            string str = "InteractionContact object ";
            str += "\n ID: " + this.Id;
            str += "\n InteractionId: " + this.InteractionId;
            str += "\n Contact Name: " + this.ContactName;
            Debug.WriteLine(str);
        }


        //
        // DB management
        //

        public static void CreateTable(SQLiteConnection conn)
        {
            // IF NOT EXISTS makes repeated calls harmless. ID is filled by SQLite's AUTOINCREMENT.
            // INTERACTION_ID has no foreign key, so contact rows stay in place when their
            // interaction is removed unless DeleteByInteractionId is called.
            try
            {
                string str = "CREATE TABLE IF NOT EXISTS INTERACTION_CONTACT ";
                str += "(";
                str += "ID INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, ";
                str += "INTERACTION_ID INTEGER, ";
                str += "CONTACT_NAME TEXT ";
                str += ")";
                SQLiteCommand cmd = new SQLiteCommand(str, conn);
                cmd.ExecuteNonQuery();
                Debug.WriteLine("INTERACTION_CONTACT TABLE CREATED");
            }
            catch (Exception e)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
            }
        }


        /// <summary>
        /// Removes the table and every row in it. IF EXISTS means a call when the table is absent
        /// raises nothing.
        /// </summary>
        public static void DropTable(SQLiteConnection conn)
        {
            try
            {
                string str = "DROP TABLE IF EXISTS INTERACTION_CONTACT ";
                SQLiteCommand cmd = new SQLiteCommand(str, conn);
                cmd.ExecuteNonQuery();
                Debug.WriteLine("INTERACTION_CONTACT TABLE DROPPED");
            }
            catch (Exception e)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
            }
        }

        /// <summary>
        /// Removes every contact row of one interaction. An id with no rows deletes nothing and
        /// raises no error, and the id is bound as a parameter rather than placed in the SQL text.
        /// </summary>
        public static void DeleteByInteractionId(SQLiteConnection conn,  long interactionId)
        {
            try
            {
                string str = "DELETE FROM INTERACTION_CONTACT WHERE INTERACTION_ID = @interactionId";
                SQLiteCommand cmd = new SQLiteCommand(str, conn);
                cmd.Parameters.AddWithValue("@interactionId", interactionId);
                cmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
            }
        }

        /// <summary>
        /// Adds one row and returns its ID as an int, or 0 if any step throws. The object's own Id
        /// is neither used nor updated.
        /// </summary>
        public static int Insert(SQLiteConnection conn, InteractionContact j)
        {
            long id = 0;
            try
            {
                string str = "INSERT INTO INTERACTION_CONTACT ( ";
                str += "ID, INTERACTION_ID, CONTACT_NAME ) ";

                str += "VALUES ( ";
                // Passing null for ID lets SQLite assign the next AUTOINCREMENT value.
                str += "null, ";

                str += "@interactionId, ";
                str += "@contactName ";
                
                str += ")";
                SQLiteCommand cmd = new SQLiteCommand(str, conn);
                cmd.Parameters.AddWithValue("@interactionId", j.InteractionId);
                // A null ContactName is stored as an empty string, so rows written here always
                // hold text, which the string cast in GetAllByInteractionId relies on.
                cmd.Parameters.AddWithValue("@contactName", j.ContactName ?? "");
                cmd.ExecuteNonQuery();

                // AUTOINCREMENT gives the new row an ID above any used before, so the new ID is
                // the table's maximum right after the insert. For example, with IDs 1 to 7 present
                // the new row is 8, and 8 is returned.
                str = "SELECT MAX(ID) AS MAX_ID FROM INTERACTION_CONTACT";
                cmd = new SQLiteCommand(str, conn);
                SQLiteDataReader rdr = cmd.ExecuteReader();

                while (rdr.Read())
                {
                    id = (Int64)rdr["MAX_ID"];
                }
            }
            catch (Exception e)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
            }
            return ((int)id);
        }

        /// <summary>
        /// Returns every row whose INTERACTION_ID matches, in the order SQLite yields them. An id
        /// with no rows gives an empty list, and if reading fails partway the rows read before the
        /// error are still returned.
        /// </summary>
        public static List<InteractionContact> GetAllByInteractionId(SQLiteConnection conn, long interactionId)
        {
            List<InteractionContact> interactionList = new List<InteractionContact>();

            string sql = "SELECT * FROM INTERACTION_CONTACT WHERE INTERACTION_ID = @interactionId ";
            try
            {
                SQLiteCommand myCommand = new SQLiteCommand(sql, conn);
                myCommand.Parameters.AddWithValue("@interactionId", interactionId);
                SQLiteDataReader myReader = myCommand.ExecuteReader();
                while (myReader.Read())
                {
                    InteractionContact interactionContact = new InteractionContact();
                    interactionContact.Id = (Int64)myReader["ID"];
                    interactionContact.InteractionId = (Int64)myReader["INTERACTION_ID"];
                    interactionContact.ContactName = (String)myReader["CONTACT_NAME"];

                    interactionList.Add(interactionContact);
                }
            }
            catch (Exception e)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                            e);
            }
            return interactionList;
        }
    }
}
