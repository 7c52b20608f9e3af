/*
 * Records dated progress notes against goals in the GOAL_PROGRESS table. Static methods take the
 * caller's open SQLiteConnection, and each one catches any exception and reports it through
 * Util.Error, returning an empty list, a GoalProgress with Id 0, or 0. Update and Insert bind DATE
 * as the SQL parameter @date, while the other values are concatenated into the command text. Rows
 * refer to a goal only through GOAL_ID, so a goal's progress entries are removed by a separate
 * DeleteAllByGoalId call.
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
    /// Holds one GOAL_PROGRESS row. PatientId and GoalId are copied onto each row when it is
    /// written.
    /// </summary>
    class GoalProgress
    {
        long id;
        long goalId;
        string progress;
        /// <summary>
        /// Kept as text. Reads order entries by the string order of this value.
        /// </summary>
        string date;
        long patientId;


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
        public string Progress
        {
            get
            {
                return progress;
            }
            set
            {
                progress = value;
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
        public long GoalId
        {
            get
            {
                return goalId;
            }
            set
            {
                goalId = value;
            }
        }
        public string Date
        {
            get
            {
                return date;
            }
            set
            {
                date = value;
            }
        }

        /// <summary>
        /// Id starts at 0, which GetById returns when no row matches.
        /// </summary>
        public GoalProgress()
        {

        }

        /// <summary>
        /// Deletes the GOAL_PROGRESS table if it exists
        /// </summary>
        public static void DropTable(SQLiteConnection conn)
        {
            try
            {
                // Drops the progress entries of all goals and all patients.
                string sql = "DROP TABLE IF EXISTS GOAL_PROGRESS ";
                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                cmd.ExecuteNonQuery();

                Debug.WriteLine("GOAL_PROGRESS TABLE DROPPED");
            }
            catch (Exception e)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
            }
        }



        /// <summary>
        /// Creates the GOAL_PROGRESS table if it does not exist
        /// </summary>
        public static void CreateTable(SQLiteConnection conn)
        {
            try
            {
                string sql = "CREATE TABLE IF NOT EXISTS GOAL_PROGRESS ( ";
                sql += "ID INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, ";
                sql += "PATIENT_ID INTEGER, ";
                // GOAL_ID is a plain INTEGER with no foreign key, so deleting a goal leaves its
                // progress rows until DeleteAllByGoalId is called.
                sql += "GOAL_ID  INTEGER, ";
                sql += "DATE  TEXT, ";
                sql += "PROGRESS  TEXT ";
                sql += ")";

                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                cmd.ExecuteNonQuery();

                Debug.WriteLine("GOAL_PROGRESS TABLE CREATED");
            }
            catch (Exception e)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
            }
        }



        ///<summary>
        ///Deletes a GOAL_PROGRESS entry with the specified id;
        ///</summary>
        public static void DeleteById(SQLiteConnection conn, long id)
        {
            try
            {
                // Removes a single entry by its primary key; an unknown id deletes nothing.
                string sql = "DELETE FROM GOAL_PROGRESS WHERE ID = " + id;

                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                cmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
            }
        }

        ///<summary>
        ///Deletes all GOAL_PROGRESS entries with the specified goalId;
        ///</summary>
        public static void DeleteAllByGoalId(SQLiteConnection conn, long goalId)
        {
            try
            {
                // Removes every entry for the goal, whichever patient it was stored under.
                string sql = "DELETE FROM GOAL_PROGRESS WHERE GOAL_ID = " + goalId;

                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                cmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
            }
        }



        /// <summary>
        /// Returns a list of GoalProgress Entries for the given Goal
        /// </summary>
        public static List<GoalProgress> GetProgressByGoalId(SQLiteConnection conn, long goalId)
        {
            List<GoalProgress> gathered = new List<GoalProgress>();

            try
            {
                // DATE is TEXT, so entries come back in the string order of their stored dates.
                string sql = "SELECT * FROM GOAL_PROGRESS WHERE GOAL_ID = " + goalId + " ORDER BY DATE ";
                using SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                using SQLiteDataReader reader = cmd.ExecuteReader();

                while (reader.Read())
                {
                    GoalProgress progress = new GoalProgress();
                    // Set from the argument, which the WHERE clause guarantees matches the column.
                    progress.GoalId = goalId;
                    progress.PatientId = (long)reader["PATIENT_ID"];
                    progress.Id = (long)reader["ID"];
                    progress.Progress = (string)reader["PROGRESS"];
                    // A NULL in PROGRESS or DATE makes its cast throw, so the list holds only the
                    // entries read before that row.
                    progress.Date = (string)reader["DATE"];
                    gathered.Add(progress);
                }
            }
            catch (Exception e)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
            }

            return gathered;
        }


        /// <summary>
        /// Returns a fully populated GoalProgress object, if no goal was found with the given id the returned GoalProgress object will have Id = 0.  
        /// </summary>
        public static GoalProgress GetById(SQLiteConnection conn, long goalProgressId)
        {
            // Returned as-is with Id 0 when no row has this ID.
            GoalProgress gp = new GoalProgress();

            try
            {
                string sql = "SELECT * FROM GOAL_PROGRESS WHERE ID = " + goalProgressId;
                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                SQLiteDataReader reader = cmd.ExecuteReader();

                // ID is the primary key, so the body runs at most once.
                while (reader.Read())
                {
                    gp.Id = goalProgressId;
                    gp.GoalId = (long)reader["GOAL_ID"];
                    gp.PatientId = (long)reader["PATIENT_ID"];
                    gp.Id = (long)reader["ID"];
                    gp.Progress = (string)reader["PROGRESS"];
                    gp.Date = (string)reader["DATE"];
                }
            }
            catch (Exception e)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
            }

            return gp;


        }

        /// <summary>
        /// Updates the given Goal Progress in the database
        /// </summary>
        public static void Update(SQLiteConnection conn, GoalProgress p)
        {
            try
            {
                string sql = "UPDATE GOAL_PROGRESS SET ";
                sql += "PROGRESS = '" + Database.EscapeQuotes(p.Progress) + "', ";
                // The date is bound as a parameter, while the progress text is concatenated after
                // passing through Database.EscapeQuotes.
                sql += "DATE = @date ";
                // PATIENT_ID and GOAL_ID are not rewritten. An Id of 0 matches no row.
                sql += " WHERE ID = " + p.Id;

                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                // A null Date is stored as an empty string. The column therefore gets text, which
                // the (string) casts in the read methods need.
                cmd.Parameters.AddWithValue("@date", p.Date ?? "");
                cmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
            }
        }

        /// <summary>
        /// Inserts the Goal Progress into the database, and returns the generated GOAL_PROGRESS.ID
        /// </summary>
        public static int Insert(SQLiteConnection conn, GoalProgress p)
        {
            // Stays 0 when the insert or the lookup throws.
            long id = 0;

            try
            {
                string sql = "INSERT INTO GOAL_PROGRESS ( ";
                sql += "ID, PATIENT_ID, DATE, PROGRESS, GOAL_ID ) ";
                sql += "VALUES ( ";
                // null lets SQLite assign the AUTOINCREMENT ID.
                sql += "null, ";
                sql += p.PatientId + ", ";
                sql += "@date, ";
                sql += "'" + Database.EscapeQuotes(p.Progress) + "', ";
                // GoalId is appended as digits. Its value is not checked against any existing
                // goal.
                sql += p.GoalId;
                sql += ")";

                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                // As in Update, a null Date becomes an empty string so the stored DATE is never
                // NULL.
                cmd.Parameters.AddWithValue("@date", p.Date ?? "");
                cmd.ExecuteNonQuery();

                // Because AUTOINCREMENT IDs only grow, the maximum ID is the row just inserted
                // when no other insert into this table runs in between.
                sql = "SELECT MAX(ID) AS MAX_ID FROM GOAL_PROGRESS ";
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

            // Narrowed from long to int to fit the return type.
            return (int)id;
        }





    }
}
