/*
 * Maps a row of the SQLite table TIME_LOG_PROJECT to an object and provides static methods that
 * create, drop, read, insert, update and complete rows over a caller-supplied connection. Dates
 * are stored as text holding DateTime tick counts, and the completed flag as text such as YES or
 * NO. Every static method catches any exception and passes it to Util.Error with its class and
 * method name. The value-returning methods then return whatever they had built, so callers get a
 * default or partial result instead of an exception. SetCompleted also walks the project's rows in
 * TIME_LOG_TASK through TimeLogTask.
 */
namespace ObmeLio
{
    using System;
    using System.Data.SQLite;
    using System.Reflection;
    using System.Collections.Generic;
    using System.Diagnostics;

    class TimeLogProject
    {
        private long id;
        private long patientId;
        private long customerId;
        private string name;
        /// <summary>
        /// The date fields hold tick counts as text. Insert and Update write "" in place of null,
        /// and Insert writes DATE_COMPLETED as '0'.
        /// </summary>
        private string dateCreated;
        private string dateDue;
        private string priority;
        private string completed;
        private string dateStarted;
        private string dateCompleted;
        private string notes;

        public TimeLogProject()
        {
        }

        public long Id {
            get { return id;  }
            set { id = value; }
        }
        public string Name {
            get { return name; }
            set { name = value; }
        }
        public string DateCreated {
            get { return dateCreated; }
            set { dateCreated = value; }
        }
        public string DateDue {
            get { return dateDue; }
            set { dateDue = value; }
        }
        public long PatientId {
            get { return patientId; }
            set { patientId = value; }
        }
        public string Priority {
            get { return priority; }
            set { priority = value; }
        }
        public string Completed {
            get { return completed; }
            set { completed = value; }
        }
        public string DateCompleted {
            get { return dateCompleted; }
            set { dateCompleted = value; }
        }
        public string DateStarted {
            get { return dateStarted; }
            set { dateStarted = value; }
        }
        public string Notes {
            get { return notes; }
            set { notes = value; }
        }
        public long CustomerId {
            get { return customerId; }
            set { customerId = value; }
        }

        /// <summary>
        /// IF EXISTS makes this a no-op when the table is absent, so repeated calls do not fail.
        /// </summary>
        public static void DropTable(SQLiteConnection conn)
        {
            try
            {
                string sql = "DROP TABLE IF EXISTS TIME_LOG_PROJECT ";
                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                    ex);
            }
        }
        /// <summary>
        /// IF NOT EXISTS leaves an existing table and its rows untouched. The readers look columns
        /// up by name, so this column order need not match the INSERT list.
        /// </summary>
        public static void CreateTable(SQLiteConnection conn)
        {
            try
            {
                string sql = "CREATE TABLE IF NOT EXISTS TIME_LOG_PROJECT ( ";
                sql += "ID INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, ";
                sql += "PATIENT_ID INTEGER, ";
                sql += "CUSTOMER_ID INTEGER, ";
                sql += "NAME  TEXT, ";
                sql += "DATE_CREATED TEXT, ";
                sql += "DATE_DUE TEXT, ";
                sql += "PRIORITY TEXT, ";
                sql += "DATE_COMPLETED TEXT,  ";
                sql += "DATE_STARTED TEXT, ";
                sql += "COMPLETED TEXT, ";
                sql += "NOTES  TEXT ";
                sql += ")";
                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                cmd.ExecuteNonQuery();
                
                Debug.WriteLine("TIME_LOG_PROJECT TABLE CREATED");
            }
            catch (Exception ex)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                    ex);
            }
        }
        /// <summary>
        /// The id is concatenated into the SQL as a number. When no row matches, nothing is deleted
        /// and no error is raised.
        /// </summary>
        public static void DeleteById(SQLiteConnection conn, long projectId)
        {
            try
            {
                string sql = "DELETE FROM TIME_LOG_PROJECT WHERE ID = " + projectId;
                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                    ex);
            }
        }
        /// <summary>
        /// Returns a new object even when nothing matches; with no row, Id is 0 and every string is
        /// null. Columns are cast directly, so a NULL column throws, Util.Error reports it, and
        /// fields read before it stay set.
        /// </summary>
        public static TimeLogProject GetById(SQLiteConnection conn, long id)
        {
            TimeLogProject p = new TimeLogProject();
            try
            {
                string sql = "SELECT * FROM TIME_LOG_PROJECT WHERE ID = " + id;
                SQLiteCommand cmd = new SQLiteCommand(sql, conn);

                SQLiteDataReader reader = cmd.ExecuteReader();

                while (reader.Read())
                {
                    p.Id = (long)reader["ID"];
                    p.PatientId = (long)reader["PATIENT_ID"];
                    p.CustomerId = (long)reader["CUSTOMER_ID"];
                    p.DateCreated = (string)reader["DATE_CREATED"];
                    p.DateDue = (string)reader["DATE_DUE"];
                    p.Name = (string)reader["NAME"];
                    p.Priority = (string)reader["PRIORITY"];
                    p.DateCompleted = (string)reader["DATE_COMPLETED"];
                    p.Completed = (string)reader["COMPLETED"];
                    p.DateStarted = (string)reader["DATE_STARTED"];
                    p.Notes = (string)reader["NOTES"];
                }
            }
            catch (Exception ex)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                    ex);
            }
            return p;
        }
        /// <summary>
        /// Picks the id for the next insert: MAX(ID) + 1, or 5000000 when the table is empty or the
        /// query fails. With ids up to 5000003, for example, it returns 5000004. The result is
        /// narrowed to int.
        /// </summary>
        private static int GetNextId(SQLiteConnection conn)
        {
            long max_id = 0;
            try
            {
                string sql = "SELECT MAX(ID) AS MAX_ID FROM TIME_LOG_PROJECT ";
                SQLiteCommand cmd = new SQLiteCommand(sql, conn);

                SQLiteDataReader reader = cmd.ExecuteReader();

                while (reader.Read())
                {
                    // MAX over an empty table yields DBNull, which the long cast cannot take, so
                    // it is tested first.
                    if (reader["MAX_ID"].GetType() != typeof(DBNull)) {
                        max_id = (long)reader["MAX_ID"];
                    }
                }
            }
            catch (Exception ex)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, 
                    ex);
            }
            if (max_id == 0)
            {
                max_id = 5000000;
            }
            else
            {
                max_id = max_id + 1;
            }
            return (int) max_id;
        }
        /// <summary>
        /// Inserts with an explicit id from GetNextId rather than an AUTOINCREMENT value, then
        /// reads MAX(ID) back as the new row's id; it returns 0 if anything throws. COMPLETED is
        /// written as 'NO', DATE_COMPLETED as '0' and DATE_CREATED as the current ticks, whatever p
        /// holds.
        /// </summary>
        public static int Insert(SQLiteConnection conn, TimeLogProject p)
        {
            long id = 0;
            try
            {
                long next_id = GetNextId(conn);

                string sql = "INSERT INTO TIME_LOG_PROJECT ( ";
                sql += "ID, PATIENT_ID, CUSTOMER_ID, NAME, DATE_CREATED, DATE_DUE, PRIORITY, COMPLETED, DATE_STARTED, DATE_COMPLETED, NOTES ) ";
                sql += "VALUES ( ";
                sql += next_id + ", ";
                sql += p.PatientId + ", ";
                sql += p.CustomerId + ", ";
                sql += "@name, ";
                sql += "'" + DateTime.Now.Ticks + "', ";
                sql += "@dateDue, ";
                sql += "@priority, ";
                sql += "'NO', ";
                sql += "@dateStarted, ";
                sql += "'0', ";
                sql += "@notes ";
                sql += ")";
                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                // Text fields go through parameters, with null turned into "", while the numeric
                // ids are concatenated into the SQL.
                cmd.Parameters.AddWithValue("@name", p.Name ?? "");
                cmd.Parameters.AddWithValue("@dateDue", p.DateDue ?? "");
                cmd.Parameters.AddWithValue("@priority", p.Priority ?? "");
                cmd.Parameters.AddWithValue("@dateStarted", p.DateStarted ?? "");
                cmd.Parameters.AddWithValue("@notes", p.Notes ?? "");
                cmd.ExecuteNonQuery();

                sql = "SELECT MAX(ID) AS MAX_ID FROM TIME_LOG_PROJECT ";
                cmd = new SQLiteCommand(sql, conn);

                SQLiteDataReader reader = cmd.ExecuteReader();

                while (reader.Read())
                {
                    id = (long)reader["MAX_ID"];
                }
            }
            catch (Exception ex)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                    ex);
            }
            return (int)id;
        }
        /// <summary>
        /// Stamps the project as completed with the current tick count. It then loads each task
        /// whose PROJECT_ID equals this project's id and passes it to TimeLogTask.SetCompleted, one
        /// at a time. Only p.Id is read from p.
        /// </summary>
        public static void SetCompleted(SQLiteConnection conn, TimeLogProject p)
        {
            try
            {
                string sql = "UPDATE TIME_LOG_PROJECT SET ";
                sql += "DATE_COMPLETED = '" + DateTime.Now.Ticks + "', ";
                sql += "COMPLETED = 'YES' ";
                sql += " WHERE ID = " + p.Id;
                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                cmd.ExecuteNonQuery();

                sql = "SELECT ID FROM TIME_LOG_TASK WHERE PROJECT_ID = " + p.Id;
                cmd = new SQLiteCommand(sql, conn);

                SQLiteDataReader reader = cmd.ExecuteReader();

                while (reader.Read())
                {
                    long id = (long)reader["ID"];
                    TimeLogTask t = TimeLogTask.GetById(conn, id);
                    TimeLogTask.SetCompleted(conn, t);
                }

            }
            catch (Exception ex)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                    ex);
            }
        }
        /// <summary>
        /// Overwrites every listed column of row p.Id from p, turning null strings into "".
        /// PATIENT_ID and DATE_CREATED keep their stored values. When no row has that id, nothing
        /// changes.
        /// </summary>
        public static void Update(SQLiteConnection conn, TimeLogProject p)
        {
            try
            {
                string sql = "UPDATE TIME_LOG_PROJECT SET ";
                sql += "NAME = @name,";
                sql += "CUSTOMER_ID = " + p.CustomerId + ", ";
                sql += "DATE_DUE = @dateDue, ";
                sql += "PRIORITY = @priority, ";
                sql += "DATE_COMPLETED = @dateCompleted, ";
                sql += "DATE_STARTED = @dateStarted, ";
                sql += "COMPLETED = @completed, ";
                sql += "DATE_STARTED = @dateStarted, ";
                sql += "NOTES = @notes ";
                sql += " WHERE ID = " + p.Id;
                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                cmd.Parameters.AddWithValue("@name", p.Name ?? "");
                cmd.Parameters.AddWithValue("@dateDue", p.DateDue ?? "");
                cmd.Parameters.AddWithValue("@priority", p.Priority ?? "");
                cmd.Parameters.AddWithValue("@dateCompleted", p.DateCompleted ?? "");
                cmd.Parameters.AddWithValue("@dateStarted", p.DateStarted ?? "");
                cmd.Parameters.AddWithValue("@completed", p.Completed ?? "");
                cmd.Parameters.AddWithValue("@notes", p.Notes ?? "");
                
                cmd.ExecuteNonQuery();

            }
            catch (Exception ex)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                    ex);
            }
        }
        /// <summary>
        /// Lists a patient's projects in DATE_DUE order. The column is text, so rows sort by
        /// characters: tick strings of equal length sort as numbers, and "" sorts first. PatientId
        /// is copied from the argument, and on an error the projects read before it are still
        /// returned.
        /// </summary>
        public static List<TimeLogProject> GetProjectsByPatientId(SQLiteConnection conn, long patientId)
        {
            List<TimeLogProject> projectList = new List<TimeLogProject>();

            try
            {
                string sql = "SELECT * FROM TIME_LOG_PROJECT WHERE PATIENT_ID = " + patientId + 
                    " ORDER BY DATE_DUE ";
                SQLiteCommand cmd = new SQLiteCommand(sql, conn);

                SQLiteDataReader reader = cmd.ExecuteReader();

                while (reader.Read())
                {
                    TimeLogProject p = new TimeLogProject();

                    p.Id = (long)reader["ID"];
                    p.PatientId = patientId;
                    p.CustomerId = (long)reader["CUSTOMER_ID"];
                    p.Name = (string)reader["NAME"];
                    p.DateCreated = (string)reader["DATE_CREATED"];
                    p.DateDue = (string)reader["DATE_DUE"];
                    p.Priority = (string)reader["PRIORITY"];
                    p.DateCompleted = (string)reader["DATE_COMPLETED"];
                    p.Completed = (string)reader["COMPLETED"];
                    p.DateStarted = (string)reader["DATE_STARTED"];
                    p.Notes = (string)reader["NOTES"];

                    projectList.Add(p);
                }
            }
            catch (Exception ex)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                    ex);
            }

            return projectList;
        }
    }
}
