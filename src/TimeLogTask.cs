/*
 * Stores time log tasks as rows of the SQLite table TIME_LOG_TASK, grouped by PROJECT_ID and by
 * PARENT_ID. Instances only hold data, and static methods create and drop the table, insert,
 * update, delete and load rows on the connection they are given. The list methods select the
 * matching IDs and then load each full task with GetById, one query per match. Dates and the
 * completed flag are kept as text, and time spent as separate HOURS and MINUTES integers. Update
 * rewrites every column except ID and PATIENT_ID, while SetCompleted and
 * MarkAllCompletedByProjectId touch only the two completion columns. Each method reports its
 * exceptions to Util.Error instead of throwing.
 */
namespace ObmeLio {
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Data.SQLite;
    using System.Diagnostics;
    using System.Windows.Forms;

    class TimeLogTask {
        /// <summary>
        /// Primary key. It is 0 on a new or not-found task, and Insert returns the assigned value
        /// without storing it here.
        /// </summary>
        private long id;
        private long patientId;
        /// <summary>
        /// Stored in PROJECT_ID. GetTaskListByProjectId, DeleteByProjectId and
        /// MarkAllCompletedByProjectId all select tasks by this value.
        /// </summary>
        private long projectId;
        /// <summary>
        /// Stored in PARENT_ID. It is matched by GetTaskListByParentId alone, or together with the
        /// project by GetTaskListByParentIdAndProjectId.
        /// </summary>
        private long parentId;
        private string category;
        /// <summary>
        /// The date fields are plain strings stored as TEXT with no format check here. Once
        /// SetCompleted has run, DATE_COMPLETED holds the digits of a DateTime tick count.
        /// </summary>
        private string dateCreated;
        /// <summary>
        /// SetCompleted stores 'YES' here. Any other value comes from callers through Insert or
        /// Update.
        /// </summary>
        private string completed;
        private string title;
        private string description;
        private string priority;
        private string targetDate;
        private string dateCompleted;
        private string dateStarted;
        /// <summary>
        /// Hours and minutes are two independent integers that this class never normalises, so 90
        /// minutes stays as 0 hours and 90 minutes.
        /// </summary>
        private long hours;
        private long minutes;
        private string billable;
        private string notes;
        private string lineItem;


        public long Id { get => id; set => id = value; }
        public long PatientId { get => patientId; set => patientId = value; }
        public string DateCreated { get => dateCreated; set => dateCreated = value; }
        public string Completed { get => completed; set => completed = value; }
        public string Title { get => title; set => title = value; }
        public string Description { get => description; set => description = value; }
        public string Priority { get => priority; set => priority = value; }
        public string TargetDate { get => targetDate; set => targetDate = value; }
        public string DateCompleted { get => dateCompleted; set => dateCompleted = value; }
        public string Notes { get => notes; set => notes = value; }
        public long ProjectId { get => projectId; set => projectId = value; }
        public string DateStarted { get => dateStarted; set => dateStarted = value; }
        public long ParentId { get => parentId; set => parentId = value; }
        public string Category { get => category; set => category = value; }
        public long Hours { get => hours; set => hours = value; }
        public long Minutes { get => minutes; set => minutes = value; }
        public string Billable { get => billable; set => billable = value; }
        public string LineItem { get => lineItem; set => lineItem = value; }


        public TimeLogTask() {}



        /// <summary>
        /// IF NOT EXISTS lets this run on every start without touching an existing table. A column
        /// added to this list therefore does not reach a table that already exists.
        /// </summary>
        public static void CreateTable(SQLiteConnection conn) {
            try {
                String sql = "CREATE TABLE IF NOT EXISTS TIME_LOG_TASK ";
                sql += "(";
                // AUTOINCREMENT keeps new keys above all earlier keys, even deleted ones, which is
                // what lets Insert read the new key back with MAX(ID).
                sql += "ID INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, ";
                sql += "PATIENT_ID INTEGER, ";
                sql += "PARENT_ID INTEGER, ";
                sql += "PROJECT_ID INTEGER, ";
                sql += "DATE_CREATED TEXT, ";
                sql += "COMPLETED TEXT, ";
                sql += "TITLE TEXT, ";
                sql += "DESCRIPTION TEXT, ";
                sql += "PRIORITY TEXT, ";
                sql += "TARGET_DATE TEXT, ";
                sql += "DATE_COMPLETED TEXT, ";
                sql += "NOTES TEXT,  ";
                sql += "DATE_STARTED TEXT, ";
                sql += "CATEGORY TEXT, ";
                sql += "HOURS INTEGER, ";
                sql += "MINUTES INTEGER, ";
                sql += "BILLABLE TEXT, ";
                sql += "LINE_ITEM TEXT ";
                sql += ")";
                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                cmd.ExecuteNonQuery();
                Debug.WriteLine("TIME_LOG_TASK TABLE CREATED");
            } catch (Exception e) {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
            }
        }


        /// <summary>
        /// Removes the table along with every task. IF EXISTS keeps a call on a missing table from
        /// raising an error.
        /// </summary>
        public static void DropTable(SQLiteConnection conn) {
            try {
                String sql = "DROP TABLE IF EXISTS TIME_LOG_TASK ";
                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                cmd.ExecuteNonQuery();
                Debug.WriteLine("TIME_LOG_TASK TABLE DROPPED");
            } catch (Exception e) {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
            }
        }



        /// <summary>
        /// Uses the select only to collect IDs, then loads each task with GetById. No ORDER BY is
        /// given, so the list comes back in whatever order SQLite returns. If an error occurs
        /// partway, the list returned holds the tasks loaded before it.
        /// </summary>
        public static List<TimeLogTask> GetTaskListByProjectId(SQLiteConnection conn, long projectId) {
            List<TimeLogTask> ret = new List<TimeLogTask>();
            try {
                String sql = "SELECT * FROM TIME_LOG_TASK WHERE PROJECT_ID = " + projectId.ToString();
                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                SQLiteDataReader reader = cmd.ExecuteReader();
                while (reader.Read()) {
                    long taskId = (long)reader["ID"];
                    TimeLogTask timeLogTask = GetById(conn, taskId);
                    ret.Add(timeLogTask);
                }
            } catch (Exception e) {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
            }
            return ret;
        }



        /// <summary>
        /// Keeps only rows that match both keys. For parentId 3 and projectId 12 the query reads
        /// WHERE PARENT_ID = 3 AND PROJECT_ID = 12, and a row matching just one of them is left
        /// out.
        /// </summary>
        public static List<TimeLogTask> GetTaskListByParentIdAndProjectId(SQLiteConnection conn, long parentId, long projectId) {
            List<TimeLogTask> ret = new List<TimeLogTask>();
            try {
                String sql = "SELECT * FROM TIME_LOG_TASK WHERE PARENT_ID = " + parentId.ToString() + " ";
                sql += " AND PROJECT_ID = " + projectId.ToString() + " ";
                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                SQLiteDataReader reader = cmd.ExecuteReader();
                while (reader.Read()) {
                    long taskId = (long)reader["ID"];
                    TimeLogTask timeLogTask = GetById(conn, taskId);
                    ret.Add(timeLogTask);
                }
            } catch (Exception e) {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
            }
            return ret;

        }


        /// <summary>
        /// Matches PARENT_ID alone, so rows with that parent key are returned from every project.
        /// </summary>
        public static List<TimeLogTask> GetTaskListByParentId(SQLiteConnection conn, long parentId) {
            List<TimeLogTask> ret = new List<TimeLogTask>();
            try {
                String sql = "SELECT * FROM TIME_LOG_TASK WHERE PARENT_ID = " + parentId.ToString() + " ";
                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                SQLiteDataReader reader = cmd.ExecuteReader();
                while (reader.Read()) {
                    long taskId = (long)reader["ID"];
                    TimeLogTask timeLogTask = GetById(conn, taskId);
                    ret.Add(timeLogTask);
                }
            } catch (Exception e) {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
            }
            return ret;
        }




        /// <summary>
        /// Fills every property from the matching row. With no row, it returns a blank task with Id
        /// 0, zeros in the other numbers and null strings. A NULL in any column makes its cast
        /// throw. The error goes to Util.Error, and the task returns with only the columns read
        /// before it filled, in the order listed below.
        /// </summary>
        public static TimeLogTask GetById(SQLiteConnection conn, long id) {
            TimeLogTask timeLogTask = new TimeLogTask();

            try {
                string sqlString = "SELECT * FROM TIME_LOG_TASK WHERE ID = " + id.ToString();
                SQLiteCommand cmd = new SQLiteCommand(sqlString, conn);
                SQLiteDataReader reader = cmd.ExecuteReader();
                while (reader.Read()) {
                    // Id comes from the argument, which the WHERE clause makes equal to the row's
                    // ID.
                    timeLogTask.Id = id;
                    timeLogTask.PatientId = (long) reader["PATIENT_ID"];
                    timeLogTask.ProjectId = (long) reader["PROJECT_ID"];
                    timeLogTask.ParentId = (long) reader["PARENT_ID"];
                    timeLogTask.DateCreated = (string) reader["DATE_CREATED"];
                    timeLogTask.Completed = (string) reader["COMPLETED"];
                    timeLogTask.Title = (string) reader["TITLE"];
                    timeLogTask.Description = (string) reader["DESCRIPTION"];
                    timeLogTask.Priority = (string) reader["PRIORITY"];
                    timeLogTask.TargetDate = (string) reader["TARGET_DATE"];
                    timeLogTask.DateCompleted = (string) reader["DATE_COMPLETED"];
                    timeLogTask.Notes = (string) reader["NOTES"];
                    timeLogTask.DateStarted = (string) reader["DATE_STARTED"];
                    timeLogTask.Category = (string) reader["CATEGORY"];
                    timeLogTask.Hours = (long) reader["HOURS"];
                    timeLogTask.Minutes = (long) reader["MINUTES"];
                    timeLogTask.Billable = (string) reader["BILLABLE"];
                    timeLogTask.LineItem = (string) reader["LINE_ITEM"];
                }
            } catch (Exception e) {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
            }
            return timeLogTask;
        }


        /// <summary>
        /// Removes every task of the project in one statement, whatever its PARENT_ID. A project
        /// with no tasks changes nothing.
        /// </summary>
        public static void DeleteByProjectId(SQLiteConnection conn, long id) {
            try {
                string sqlString = "DELETE FROM TIME_LOG_TASK WHERE PROJECT_ID = " + id.ToString();
                SQLiteCommand cmd = new SQLiteCommand(sqlString, conn);
                cmd.ExecuteNonQuery();
            } catch (Exception e) {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
            }
        }


        /// <summary>
        /// Removes only this row. Rows whose PARENT_ID equals this id stay in the table.
        /// </summary>
        public static void DeleteById(SQLiteConnection conn, long id) {
            try {
                string sqlString = "DELETE FROM TIME_LOG_TASK WHERE ID = " + id.ToString();
                SQLiteCommand cmd = new SQLiteCommand(sqlString, conn);
                cmd.ExecuteNonQuery();
            } catch (Exception e) {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
            }
        }


        /// <summary>
        /// Writes every property except Id, lets SQLite assign the key through the null in the ID
        /// column, and returns that key narrowed from long to int. t.Id itself is left unchanged.
        /// If any step fails, 0 is returned.
        /// </summary>
        public static int Insert(SQLiteConnection conn, TimeLogTask t) {
            long result = 0;
            try {
                string sql = "INSERT INTO TIME_LOG_TASK ( ";
                sql += "ID, PATIENT_ID, PROJECT_ID, PARENT_ID, DATE_CREATED, COMPLETED, TITLE, DESCRIPTION, PRIORITY, TARGET_DATE, DATE_COMPLETED, NOTES, DATE_STARTED, CATEGORY, HOURS, MINUTES, BILLABLE, LINE_ITEM ) ";
                sql += "VALUES ( ";
                sql += "null, ";
                sql += t.PatientId.ToString() + ", ";
                sql += t.ProjectId.ToString() + ", ";
                sql += t.ParentId.ToString() + ", ";
                // Text properties pass through Database.EscapeQuotes and are wrapped in single
                // quotes, while the four numbers are written unquoted as integer literals.
                sql += "'" + Database.EscapeQuotes(t.DateCreated) + "', ";
                sql += "'" + Database.EscapeQuotes(t.Completed) + "', ";
                sql += "'" + Database.EscapeQuotes(t.Title) + "', ";
                sql += "'" + Database.EscapeQuotes(t.Description) + "', ";
                sql += "'" + Database.EscapeQuotes(t.Priority) + "', ";
                sql += "'" + Database.EscapeQuotes(t.TargetDate) + "', ";
                sql += "'" + Database.EscapeQuotes(t.DateCompleted) + "', ";
                sql += "'" + Database.EscapeQuotes(t.Notes) + "', ";
                sql += "'" + Database.EscapeQuotes(t.DateStarted) + "', ";
                sql += "'" + Database.EscapeQuotes(t.Category) + "', ";
                sql += t.Hours.ToString() + ", ";
                sql += t.Minutes.ToString() + ", ";
                sql += "'" + Database.EscapeQuotes(t.Billable) + "', ";
                sql += "'" + Database.EscapeQuotes(t.LineItem) + "' ";
                sql += ")";

                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                cmd.ExecuteNonQuery();

                // MAX(ID) read straight after the insert is the new key as long as nothing else
                // inserts into this table in between.
                sql = "SELECT MAX(ID) AS MAX_ID FROM TIME_LOG_TASK";
                cmd = new SQLiteCommand(sql, conn);
                SQLiteDataReader reader = cmd.ExecuteReader();
                while (reader.Read()) {
                    result = (long)reader["MAX_ID"];
                }
            } catch (Exception e) {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
            }
            return (int)result;
        }



        /// <summary>
        /// Changes PROJECT_ID on one row. The arguments come as project then task, the reverse of
        /// UpdateParentId, so swapping them updates a different row. Rows whose PARENT_ID equals
        /// taskId keep their own PROJECT_ID.
        /// </summary>
        public static void UpdateProjectId(SQLiteConnection conn, long projectId, long taskId) {
            try {
                var sql = "UPDATE TIME_LOG_TASK SET PROJECT_ID = " + projectId.ToString() + " ";
                sql += " WHERE ID = " + taskId.ToString();
                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                cmd.ExecuteNonQuery();
            } catch (Exception e) {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
            }


        }


        /// <summary>
        /// Changes PARENT_ID on one row, and here the task id comes first. For draggedNodeTaskId 8
        /// and parentId 2 the statement reads UPDATE TIME_LOG_TASK SET PARENT_ID = 2 WHERE ID = 8.
        /// </summary>
        public static void UpdateParentId(SQLiteConnection conn, long draggedNodeTaskId, long parentId) {
            try {
                var sql = "UPDATE TIME_LOG_TASK SET PARENT_ID = " + parentId.ToString() + " ";
                sql += " WHERE ID = " + draggedNodeTaskId.ToString();
                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                cmd.ExecuteNonQuery();
            } catch (Exception e) {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
            }
        }



        /// <summary>
        /// Rewrites every column except ID and PATIENT_ID on the row matching t.Id, so a changed
        /// PatientId is not saved, and an Id with no row changes nothing. Completion fields are
        /// written from t as they stand. An object loaded before SetCompleted therefore puts back
        /// its old COMPLETED and DATE_COMPLETED values.
        /// </summary>
        public static void Update(SQLiteConnection conn, TimeLogTask t) {
            try {
                string sql = "UPDATE TIME_LOG_TASK SET ";
                sql += "PROJECT_ID = " + t.ProjectId.ToString() + ", ";
                sql += "PARENT_ID = " + t.ParentId .ToString() + ", ";
                sql += "DATE_CREATED = '" + Database.EscapeQuotes(t.DateCreated) + "',";
                sql += "COMPLETED = '" + Database.EscapeQuotes(t.Completed) + "', ";
                sql += "TITLE = '" + Database.EscapeQuotes(t.Title) + "', ";
                sql += "DESCRIPTION = '" + Database.EscapeQuotes(t.Description) + "', ";
                sql += "PRIORITY = '" + Database.EscapeQuotes(t.Priority) + "', ";
                sql += "TARGET_DATE = '" + Database.EscapeQuotes(t.TargetDate) + "', ";
                sql += "DATE_COMPLETED = '" + Database.EscapeQuotes(t.DateCompleted) + "', ";
                sql += "NOTES = '" + Database.EscapeQuotes(t.Notes) + "', ";
                sql += "DATE_STARTED = '" + Database.EscapeQuotes(t.DateStarted) + "', ";
                sql += "CATEGORY = '" + Database.EscapeQuotes(t.Category) + "', ";
                sql += "HOURS = " + t.Hours.ToString() + ", ";
                sql += "MINUTES = " + t.Minutes.ToString() + ", ";
                sql += "BILLABLE = '" + Database.EscapeQuotes(t.Billable) + "', ";
                sql += "LINE_ITEM = '" + Database.EscapeQuotes(t.LineItem) + "' ";
                sql += " WHERE ID = " + t.Id.ToString();

                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                cmd.ExecuteNonQuery();
            } catch (Exception e) {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
            }
        }


        /// <summary>
        /// Reads only t.Id. The object's Completed and DateCompleted keep their old values until
        /// the task is reloaded with GetById. The stamp is DateTime.Now.Ticks, local time counted
        /// in 100-nanosecond ticks, stored as decimal text.
        /// </summary>
        public static void SetCompleted(SQLiteConnection conn, TimeLogTask t) {
            try {
                string sql = "UPDATE TIME_LOG_TASK SET ";
                sql += "DATE_COMPLETED = '" + DateTime.Now.Ticks.ToString() + "', ";
                sql += "COMPLETED = 'YES' ";
                sql += " WHERE ID = " + t.Id.ToString();

                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                cmd.ExecuteNonQuery();
            } catch (Exception e) {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
            }
        }


        /// <summary>
        /// Loads every task of the project and marks each with its own UPDATE. Each task gets the
        /// DateTime.Now of its own call, so stamps can differ slightly, and tasks already completed
        /// get a fresh DATE_COMPLETED. SetCompleted reports its own errors, so one failed update
        /// does not stop the rest.
        /// </summary>
        public static void MarkAllCompletedByProjectId(SQLiteConnection conn, long projectId){

            try {
                List<TimeLogTask> taskList = GetTaskListByProjectId(conn, projectId);
                foreach (TimeLogTask t in taskList) {
                    SetCompleted(conn, t);
                }
            } catch (Exception e) {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
            }

        }
    }
}
