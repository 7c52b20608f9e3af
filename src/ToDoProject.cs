using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.Reflection;

namespace ObmeLio
{
    class ToDoProject
    {
        private long id;
        private long patientId;
        private string name;
        /// <summary>
        /// Insert fills this with DateTime.Now.Ticks as text, the count of 100-nanosecond intervals
        /// since 1 January of year 1.
        /// </summary>
        private string dateCreated;
        private string dateDue;
        private string priority;
        private string category;
        /// <summary>
        /// Insert stores 'NO' and SetCompleted stores 'YES'. Update writes whatever the object
        /// holds.
        /// </summary>
        private string completed;
        private string dateStarted;
        /// <summary>
        /// Insert stores '0', and SetCompleted stores the completion time in ticks.
        /// </summary>
        private string dateCompleted;
        private string notes;
     
        public long Id { get => id; set => id = value; }
        public string Name { get => name; set => name = value; }
        public string DateCreated { get => dateCreated; set => dateCreated = value; }
        public string DateDue { get => dateDue; set => dateDue = value; }
        public long PatientId { get => patientId; set => patientId = value; }
        public string Priority { get => priority; set => priority = value; }
        public string Category { get => category; set => category = value; }
        public string Completed { get => completed; set => completed = value; }
        public string DateCompleted { get => dateCompleted; set => dateCompleted = value; }
        public string DateStarted { get => dateStarted; set => dateStarted = value; }
        public string Notes { get => notes; set => notes = value; }

        public ToDoProject()
        {

        }

        /// <summary>
        /// Drops the table with every patient's projects. IF EXISTS lets this run when the table is
        /// absent.
        /// </summary>
        public static void DropTable(SQLiteConnection conn)
        {
            try
            {
                string sql = "DROP TABLE IF EXISTS TODO_PROJECT ";
                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                cmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
            }
        }


        /// <summary>
        /// IF NOT EXISTS keeps existing rows on repeat calls. Insert always supplies the ID itself,
        /// so AUTOINCREMENT assigns nothing there.
        /// </summary>
        public static void CreateTable(SQLiteConnection conn)
        {


            try
            {
                string sql = "CREATE TABLE IF NOT EXISTS TODO_PROJECT ( ";
                sql += "ID INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, ";
                sql += "PATIENT_ID INTEGER, ";
                sql += "NAME  TEXT, ";
                sql += "DATE_CREATED TEXT, ";
                sql += "DATE_DUE TEXT, ";
                sql += "PRIORITY TEXT, ";
                sql += "CATEGORY TEXT, ";
                sql += "DATE_COMPLETED TEXT,  ";
                sql += "DATE_STARTED TEXT, ";
                sql += "COMPLETED TEXT, ";
                sql += "NOTES  TEXT ";
                sql += ")";

                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                cmd.ExecuteNonQuery();
                Debug.WriteLine("TODO_PROJECT TABLE CREATED");
            }
            catch (Exception e)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
            }
        }
        public static void DeleteById(SQLiteConnection conn, long projectId)
        {
            try
            {
                string sql = "DELETE FROM TODO_PROJECT WHERE ID = " + projectId.ToString();
                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                cmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
            }
        }
        /// <summary>
        /// Returns a new empty project, with Id 0 and null strings, when no row matches. If a
        /// column is NULL its string cast throws. The catch then returns the object with the fields
        /// read before that column filled and the later ones still null.
        /// </summary>
        public static ToDoProject GetById(SQLiteConnection conn, long id)
        {
            ToDoProject p = new ToDoProject();
            try
            {

                string sql = "SELECT * FROM TODO_PROJECT WHERE ID = " + id.ToString();

                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                SQLiteDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    p.Id = (long)reader["ID"];
                    p.PatientId = (long)reader["PATIENT_ID"];
                    p.DateCreated = (string)reader["DATE_CREATED"];
                    p.DateDue = (string)reader["DATE_DUE"];
                    p.Name = (string)reader["NAME"];
                    p.Priority = (string)reader["PRIORITY"];
                    p.Category = (string)reader["CATEGORY"];
                    p.DateCompleted= (string)reader["DATE_COMPLETED"];
                    p.Completed = (string)reader["COMPLETED"];
                    p.DateStarted = (string)reader["DATE_STARTED"];
                    p.Notes = (string)reader["NOTES"];
                }
            }
            catch (Exception e)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
            }

            return p;
        }
        
        /// <summary>
        /// Computes the next key as MAX(ID) + 1. It uses 5000000 when the table is empty or the
        /// query fails. For example, a largest ID of 5000007 gives 5000008.
        /// </summary>
        private static int GetNextId(SQLiteConnection conn)
        {
            long id = 0;
            try
            {
                string sql = "SELECT MAX(ID) AS MAX_ID FROM TODO_PROJECT ";
                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                SQLiteDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    // MAX on an empty table still returns one row, with NULL. This check keeps id
                    // at 0 in that case instead of letting the cast throw.
                    if (reader["MAX_ID"].GetType() != typeof(System.DBNull))
                    {
                        id = (long)reader["MAX_ID"];
                    }
                }
            }
            catch (Exception e)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
            }
            // id is still 0 both for an empty table and after a failed query, and both cases take
            // the starting value.
            if (id == 0)
            {
                 id = 5000000;
            }
            else
            {
                id++;
            }

            // Narrowed to int. Insert widens it back to long.
            return (int)id;


        }
        /// <summary>
        /// Writes one new row under the key from GetNextId and returns the largest ID read back
        /// afterwards. It returns 0 if anything throws. Name, Category and Notes are escaped and
        /// quoted into the text, while DateDue, Priority and DateStarted go in as parameters.
        /// </summary>
        public static int Insert (SQLiteConnection conn, ToDoProject p)
        {
            long id = 0;
            try
            {
                long nextId = GetNextId(conn);

                string sql = "INSERT INTO TODO_PROJECT ( ";
                sql += "ID, PATIENT_ID, NAME, DATE_CREATED, DATE_DUE, PRIORITY, CATEGORY, COMPLETED, DATE_STARTED, DATE_COMPLETED, NOTES ) ";
                sql += "VALUES ( ";
                sql = sql + nextId.ToString() + ", ";
                sql = sql + p.PatientId.ToString() + ", ";
                sql = sql + "'" + Database.EscapeQuotes(p.Name) + "', ";
                
                // The creation time comes from the clock at insert. Any DateCreated set on p is
                // ignored.
                sql = sql + "'" + DateTime.Now.Ticks.ToString() + "', ";
                sql = sql + "@dateDue, ";
                sql = sql + "@priority, ";
                sql = sql + "'" + Database.EscapeQuotes(p.Category )+ "', ";
                // Every new project starts with COMPLETED 'NO' and DATE_COMPLETED '0', whatever p
                // holds.
                sql = sql + "'NO', ";
                sql = sql + "@dateStarted, ";
                sql = sql + "'0', ";
                sql = sql + "'" + Database.EscapeQuotes(p.Notes) + "' ";

                sql += ")";
                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                // A null property is stored as empty text rather than NULL. That keeps the later
                // string casts in GetById and GetProjectsByPatientId from meeting DBNull in these
                // columns.
                cmd.Parameters.AddWithValue("@dateDue", p.DateDue ?? "");
                cmd.Parameters.AddWithValue("@priority", p.Priority ?? "");
                cmd.Parameters.AddWithValue("@dateStarted", p.DateStarted ?? "");
                cmd.ExecuteNonQuery();

                sql = "SELECT MAX(ID) AS MAX_ID FROM TODO_PROJECT ";
                cmd = new SQLiteCommand(sql, conn);
                SQLiteDataReader reader = cmd.ExecuteReader();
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
        public static void SetCompleted(SQLiteConnection conn, ToDoProject p)
        {

            try
            {
                string sql = "UPDATE TODO_PROJECT SET ";
                sql = sql + "DATE_COMPLETED = '" + DateTime.Now.ToLocalTime().Ticks.ToString() + "', ";
                sql += "COMPLETED = 'YES' ";

                sql = sql + " WHERE ID = " + p.Id.ToString();
                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                cmd.ExecuteNonQuery();

                // A project with no to-dos returns no rows, so only the project row changes.
                sql = "SELECT ID FROM TODO WHERE PROJECT_ID = " + p.Id.ToString();
                cmd = new SQLiteCommand(sql, conn);
                SQLiteDataReader reader = cmd.ExecuteReader();
            
                while (reader.Read())
                {
                    long todoId = (long)reader["ID"];
                    ToDo td = ToDo.GetById(conn, todoId);
                    ToDo.SetCompleted(conn, td);
                }
            }
            catch (Exception e)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
            }
        }

        /// <summary>
        /// Overwrites every editable column from p, with null parameter values stored as empty
        /// text. PATIENT_ID and DATE_CREATED are not touched, and the row is found by p.Id.
        /// </summary>
        public static void Update(SQLiteConnection conn, ToDoProject p)
        {
            try
            {
                string sql = "UPDATE TODO_PROJECT SET ";
                sql = sql + "NAME = '" + Database.EscapeQuotes(p.Name) + "',";
                sql = sql + "DATE_DUE = @dateDue, ";
                sql = sql + "PRIORITY = @priority, ";
                sql = sql + "CATEGORY = '" + Database.EscapeQuotes(p.Category) + "', ";
                sql = sql + "DATE_COMPLETED = @dateCompleted, ";
                sql = sql + "DATE_STARTED = @dateStarted, ";
                sql = sql + "COMPLETED = @completed, ";
                sql = sql + "DATE_STARTED = @dateStarted, ";
                sql = sql + "NOTES = '" + Database.EscapeQuotes(p.Notes) + "' ";

                sql = sql + " WHERE ID = " + p.Id.ToString();
                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                cmd.Parameters.AddWithValue("@dateDue", p.DateDue ?? "");
                cmd.Parameters.AddWithValue("@priority", p.Priority ?? "");
                cmd.Parameters.AddWithValue("@dateCompleted", p.DateCompleted ?? "");
                cmd.Parameters.AddWithValue("@dateStarted", p.DateStarted ?? "");
                cmd.Parameters.AddWithValue("@completed", p.Completed ?? "");
                cmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
            }


        }
        
        /// <summary>
        /// Returns this patient's projects sorted by CATEGORY and then DATE_DUE. Both are compared
        /// as text, character by character. PatientId is taken from the argument. A NULL column
        /// ends the loop through the catch and returns the projects read so far.
        /// </summary>
        public static List<ToDoProject> GetProjectsByPatientId(SQLiteConnection conn, long patientId)
        {
            List<ToDoProject> list = new List<ToDoProject>();
            try
            {
                string sql = "SELECT * FROM TODO_PROJECT WHERE PATIENT_ID = " + patientId.ToString() + " ORDER BY CATEGORY, DATE_DUE ";

                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                SQLiteDataReader reader = cmd.ExecuteReader();

                while (reader.Read())
                {
                    ToDoProject p = new ToDoProject();
                    
                    p.Id = (long)reader["ID"];
                    p.PatientId = patientId;
                    p.Name = (string)reader["NAME"];
                    p.DateCreated = (string)reader["DATE_CREATED"];
                    p.DateDue = (string)reader["DATE_DUE"];
                    p.Priority = (string)reader["PRIORITY"];
                    p.Category = (string)reader["CATEGORY"];
                    p.DateCompleted = (string)reader["DATE_COMPLETED"];
                    p.Completed = (string)reader["COMPLETED"];
                    p.DateStarted = (string)reader["DATE_STARTED"];
                    p.Notes = (string)reader["NOTES"];
                    list.Add(p);
                }
            }
            catch (Exception e)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
            }

            return list;

        }
    }


}
