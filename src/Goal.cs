/*
 * Maps rows of the SQLite GOAL table to Goal objects and back. Static methods take an open
 * SQLiteConnection from the caller and build SQL text by concatenation. They either execute that
 * text or read the result rows into new Goal instances. CreateTable must have run before the read
 * and write methods find a table. Every method catches any exception, passes it to Util.Error with
 * a "Class.Method" label, and then returns its default result instead of throwing: an empty or
 * partial list, a Goal with Id 0, or an Id of 0.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data.SQLite;
using System.Reflection;
using System.Diagnostics;

namespace ObmeLio
{
    /// <summary>
    /// Holds one GOAL row with no validation. Dates and the achieved flag are kept as the raw text
    /// stored in the table.
    /// </summary>
    class Goal
    {
        long id;
        long patientId;
        string title;
        string targetDate;
        string description;
        /// <summary>
        /// Kept as text. Insert writes 'NO' for this column whatever the object holds, while Update
        /// writes this value back.
        /// </summary>
        string achieved;
        string achievedDate;
        string notes;
        string category;
        /// <summary>
        /// GetByPatientId and GetById fill this from the TITLE column. Insert and Update never
        /// write it, because the GOAL table has no matching column.
        /// </summary>
        string listDisplayMember; // the value to show in the Comboboxes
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
        public string Title
        {
            get
            {
                return title;
            }
            set
            {
                title = value;
            }
        }
        public string TargetDate
        {
            get
            {
                return targetDate;
            }
            set
            {
                targetDate = value;
            }
        }
        public string Description
        {
            get
            {
                return description;
            }
            set
            {
                description = value;
            }
        }
        public string Achieved
        {
            get
            {
                return achieved;
            }
            set
            {
                achieved = value;
            }
        }
        public string AchievedDate
        {
            get
            {
                return achievedDate;
            }
            set
            {
                achievedDate = value;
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
        public string ListDisplayMember
        {
            get
            {
                return listDisplayMember;
            }
            set
            {
                listDisplayMember = value;
            }
        }
        public string Category
        {
            get
            {
                return category;
            }
            set
            {
                category = value;
            }
        }

        /// <summary>
        /// Leaves Id at 0 and every string at null. GetById relies on this to signal "not found"
        /// with Id 0.
        /// </summary>
        public Goal()
        {

        }

        /// <summary>
        /// Deletes the GOAL table if it exists
        /// </summary>
        public static void DropTable(SQLiteConnection conn)
        {
            try
            {
                // IF EXISTS makes the call harmless when the table is missing. When the table does
                // exist, all of its goal rows are lost.
                string sql = "DROP TABLE IF EXISTS GOAL ";
                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                cmd.ExecuteNonQuery();

                Debug.WriteLine("GOAL TABLE DROPPED");
            }
            catch (Exception e)
            {
                // The label is built by reflection at run time, so here it reads "Goal.DropTable".
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
            }
        }



        /// <summary>
        /// Creates the GOAL table if it does not exist
        /// </summary>
        public static void CreateTable(SQLiteConnection conn)
        {
            try
            {
                // IF NOT EXISTS makes repeated startup calls harmless. It also leaves an existing
                // table's columns as they are, so a column added to this text will not appear in a
                // table that already exists.
                string sql = "CREATE TABLE IF NOT EXISTS GOAL ( ";
                // With AUTOINCREMENT, SQLite never reuses the ID of a deleted row, so each new row
                // gets an ID above every earlier one; Insert depends on this.
                sql += "ID INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, ";
                sql += "PATIENT_ID INTEGER, ";
                sql += "TARGET_DATE  TEXT, ";
                sql += "TITLE  TEXT, ";
                sql += "DESCRIPTION  TEXT, ";
                sql += "ACHIEVED  TEXT, ";
                sql += "ACHIEVED_DATE  TEXT, ";
                sql += "NOTES TEXT, ";
                sql += "CATEGORY TEXT ";
                sql += ")";

                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                cmd.ExecuteNonQuery();

                Debug.WriteLine("GOAL TABLE CREATED");
            }
            catch (Exception e)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
            }
        }


        ///<summary>
        ///Deletes a GOAL entry with the specified goalId;
        ///</summary>
        public static void DeleteById(SQLiteConnection conn, long goalId)
        {
            try
            {
                // goalId is a long, so it is appended as plain digits. An id that matches no row
                // deletes nothing and raises no error. Progress rows for the goal are left in
                // GOAL_PROGRESS.
                string sql = "DELETE FROM GOAL WHERE ID = " + goalId;

                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                cmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
            }
        }

        /// <summary>
        /// Returns a list of Goals that belong to the given patient
        /// </summary>
        public static List<Goal> GetByPatientId(SQLiteConnection conn, long patientId)
        {
            List<Goal> gathered = new List<Goal>();

            try
            {
                // TARGET_DATE is TEXT, so ORDER BY compares strings, and rows come out in the
                // string order of the stored dates.
                string sql = "SELECT * FROM GOAL WHERE PATIENT_ID = " + patientId + " ORDER BY TARGET_DATE ";
                using SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                using SQLiteDataReader reader = cmd.ExecuteReader();

                // Builds one new Goal per returned row. A patient with no goals leaves the loop
                // without running it and returns an empty list.
                while (reader.Read())
                {
                    Goal goal = new Goal();
                    // Taken from the argument rather than the column, because the WHERE clause
                    // makes the two equal.
                    goal.PatientId = patientId;
                    goal.Id = (long)reader["ID"];
                    // A NULL in any text column makes its cast throw. The catch then reports it,
                    // and the list comes back holding only the rows read before that row.
                    goal.Title = (string)reader["TITLE"];
                    goal.TargetDate = (string)reader["TARGET_DATE"];
                    goal.Description = (string)reader["DESCRIPTION"];
                    goal.Achieved = (string)reader["ACHIEVED"];
                    goal.AchievedDate = (string)reader["ACHIEVED_DATE"];
                    goal.Notes = (string)reader["NOTES"];
                    goal.Category = (string)reader["CATEGORY"];
                    // The display string is simply the title again.
                    goal.listDisplayMember = (string)reader["TITLE"];
                    gathered.Add(goal);
                }
            }
            catch (Exception e)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
            }

            return gathered;
        }

        /// <summary>
        /// Returns a fully populated goal object, if no goal was found with the given id the returned goal object will have Id = 0.  
        /// </summary>
        public static Goal GetById(SQLiteConnection conn, long id)
        {
            // Returned unchanged when no row matches, which gives the Id of 0 described above.
            Goal g = new Goal();

            try
            {
                string sql = "SELECT * FROM GOAL WHERE ID = " + id;
                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                SQLiteDataReader reader = cmd.ExecuteReader();

                // ID is the primary key, so this loop body runs at most once.
                while (reader.Read())
                {
                    g.PatientId = (long)reader["PATIENT_ID"];
                    g.Id = (long)reader["ID"];
                    g.Title = (string)reader["TITLE"];
                    g.TargetDate = (string)reader["TARGET_DATE"];
                    g.Description = (string)reader["DESCRIPTION"];
                    g.Achieved = (string)reader["ACHIEVED"];
                    g.AchievedDate = (string)reader["ACHIEVED_DATE"];
                    g.Notes = (string)reader["NOTES"];
                    g.Category = (string)reader["CATEGORY"];
                    g.listDisplayMember = (string)reader["TITLE"];
                }
            }
            catch (Exception e)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
            }

            // If a cast throws partway through the row, the fields already set stay set on the
            // returned object.
            return g;
        }


        /// <summary>
        /// Updates the given Goal in the database
        /// </summary>
        public static void Update(SQLiteConnection conn, Goal g)
        {
            try
            {
                // Every column, including PATIENT_ID, is overwritten from g. A Goal with only some
                // properties set therefore replaces the other columns with whatever those
                // properties hold.
                string sql = "UPDATE GOAL SET ";
                sql += "TITLE = '" + Database.EscapeQuotes(g.Title) + "' , ";
                sql += "PATIENT_ID = " + g.PatientId + " , ";
                sql += "TARGET_DATE = '" + Database.EscapeQuotes(g.TargetDate) + "' ,";
                sql += "ACHIEVED = '" + Database.EscapeQuotes(g.Achieved) + "' ,";
                sql += "DESCRIPTION = '" + Database.EscapeQuotes(g.Description) + "' ,";
                sql += "ACHIEVED_DATE = '" + Database.EscapeQuotes(g.AchievedDate) + "' ,";
                sql += "NOTES = '" + Database.EscapeQuotes(g.Notes) + "', ";
                sql += "CATEGORY = '" + Database.EscapeQuotes(g.Category) + "' ";
                // When g.Id is 0 or unknown, no row matches, so nothing changes and no error is
                // raised.
                sql += " WHERE ID = " + g.Id;

                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                cmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
            }
        }

        /// <summary>
        /// Inserts the Goal into the database, and returns the generated GOAL.ID
        /// </summary>
        public static int Insert(SQLiteConnection conn, Goal g)
        {
            // Stays 0 if either the insert or the ID lookup throws.
            long id = 0;

            try
            {
                string sql = "INSERT INTO GOAL ( ";
                sql += "ID, PATIENT_ID, TITLE, TARGET_DATE, DESCRIPTION, ACHIEVED, ACHIEVED_DATE, NOTES, CATEGORY ) ";
                sql += "VALUES ( ";
                // Passing null for the INTEGER PRIMARY KEY lets SQLite assign the next
                // AUTOINCREMENT value.
                sql += "null, ";
                sql += g.PatientId + ", ";
                sql += "'" + Database.EscapeQuotes(g.Title) + "' , ";
                sql += "'" + Database.EscapeQuotes(g.TargetDate) + "' ,";
                sql += "'" + Database.EscapeQuotes(g.Description) + "' , ";
                // Every new goal starts with ACHIEVED = 'NO'; g.Achieved is not read here.
                sql += "'NO' ,";
                sql += "'" + Database.EscapeQuotes(g.AchievedDate) + "' ,";
                sql += "'" + Database.EscapeQuotes(g.Notes) + "', ";
                sql += "'" + Database.EscapeQuotes(g.Category) + "' ";
                sql += ")";

                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                cmd.ExecuteNonQuery();


                // The new ID is taken as the largest ID in the table. Because AUTOINCREMENT IDs
                // only grow, that is the row just inserted, provided no other insert into GOAL
                // runs between the two commands.
                sql = "SELECT MAX(ID) AS MAX_ID FROM GOAL ";
                cmd = new SQLiteCommand(sql, conn);
                SQLiteDataReader dataReader = cmd.ExecuteReader();
                while (dataReader.Read())
                {
                    id = (long)dataReader["MAX_ID"];
                }

            }
            catch (Exception e)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
            }

            // The long read from MAX(ID) is narrowed to int to match the return type.
            return (int)id;
        }



    }
}
