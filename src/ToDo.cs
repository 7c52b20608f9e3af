using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.Reflection;

namespace ObmeLio
{
    class ToDo
    {
        private long id;
        private long patientId;
        private long projectId;
        /// <summary>
        /// Id of the parent to-do in the tree, written by Insert, Update and UpdateParentId.
        /// </summary>
        private long parentId;

        private string category;
        private string dateCreated;
        /// <summary>
        /// Set to 'YES' by SetCompleted; Insert stores an empty string when it is null.
        /// </summary>
        private string completed;
        private string title;
        private string description;
        private string priority;
        private string targetDate;
        /// <summary>
        /// After SetCompleted this holds DateTime.Now.Ticks as digits, not a formatted date.
        /// </summary>
        private string dateCompleted;
        private string dateStarted;
        private string notes;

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

        /// <summary>
        /// IF NOT EXISTS makes repeated calls harmless, and an existing table is left as it is even
        /// if its columns differ from these.
        /// </summary>
        public static void CreateTable( SQLiteConnection conn )
        {
            try
            {
                string sql;
                sql = "CREATE TABLE IF NOT EXISTS TODO ";
                sql += "(";
                // AUTOINCREMENT keeps SQLite from reusing IDs of deleted rows, so a stale
                // PARENT_ID never points at a newer, unrelated item.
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
                sql += "CATEGORY TEXT";
                sql += ")";
                SQLiteCommand cmd;
                cmd = new SQLiteCommand( sql, conn );
                cmd.ExecuteNonQuery();
                Debug.WriteLine( "TODO TABLE CREATED" );
            }
            catch( Exception err )
            {
                Util.Error( MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, err );
            }
        }

        /// <summary>
        /// Drops the table with every to-do in it; IF EXISTS avoids an error when the table is
        /// missing.
        /// </summary>
        public static void DropTable( SQLiteConnection conn )
        {
            try
            {
                string sql;
                sql = "DROP TABLE IF EXISTS TODO ";
                SQLiteCommand cmd;
                cmd = new SQLiteCommand( sql, conn );
                cmd.ExecuteNonQuery();
                Debug.WriteLine( "TODO TABLE DROPPED" );
            }
            catch( Exception err )
            {
                Util.Error( MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, err );
            }
        }

        /// <summary>
        /// No ORDER BY is given, so items come back in whatever order SQLite returns them.
        /// </summary>
        public static List<ToDo> GetToDoListByProjectId( SQLiteConnection conn, long projectId )
        {
            List<ToDo> todoList = new List<ToDo>();
            try
            {
                string sql = "SELECT * FROM TODO WHERE PROJECT_ID = " + projectId.ToString();
                SQLiteCommand cmd = new SQLiteCommand( sql, conn );
                SQLiteDataReader rdr = cmd.ExecuteReader();
                while( rdr.Read() )
                {
                    long tId = (long)rdr["ID"];
                    // Runs a second query on the same connection while rdr is still open, and the
                    // item is built from that query's row, not from rdr's columns.
                    ToDo t = ToDo.GetById( conn, tId );
                    todoList.Add( t );
                }
            }
            catch( Exception err )
            {
                Util.Error( MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, err );
            }

            return todoList;
        }

        public static List<ToDo> GetToDoListByParentId( SQLiteConnection conn, long parentId )
        {
            List<ToDo> todoList = new List<ToDo>();
            try
            {
                // Returns direct children only; deeper descendants need one call per level.
                string sql = "SELECT * FROM TODO WHERE PARENT_ID = " + parentId.ToString();
                SQLiteCommand cmd = new SQLiteCommand( sql, conn );
                SQLiteDataReader rdr = cmd.ExecuteReader();
                while( rdr.Read() )
                {
                    long tId = (long)rdr["ID"];
                    ToDo t = ToDo.GetById( conn, tId );
                    todoList.Add( t );
                }
            }
            catch( Exception err )
            {
                Util.Error( MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, err );
            }

            return todoList;
        }

        public static ToDo GetById( SQLiteConnection conn, long id )
        {
            ToDo t = new ToDo();
            try
            {
                string sql;
                sql = "SELECT * FROM TODO WHERE ID = " + id.ToString();
                SQLiteCommand cmd;
                cmd = new SQLiteCommand( sql, conn );
                SQLiteDataReader rdr = cmd.ExecuteReader();
                while( rdr.Read() )
                {
                    t.Id = id;
                    // INTEGER columns come back as long and TEXT columns as string; a NULL in any
                    // of them makes its cast throw, which leaves the fields before it filled and
                    // the rest at their defaults.
                    t.PatientId = (long)rdr["PATIENT_ID"];
                    t.ProjectId = (long)rdr["PROJECT_ID"];
                    t.ParentId = (long)rdr["PARENT_ID"];
                    t.DateCreated = (string)rdr["DATE_CREATED"];
                    t.Completed = (string)rdr["COMPLETED"];
                    t.Title = (string)rdr["TITLE"];
                    t.Description = (string)rdr["DESCRIPTION"];
                    t.Priority = (string)rdr["PRIORITY"];
                    t.TargetDate = (string)rdr["TARGET_DATE"];
                    t.DateCompleted = (string)rdr["DATE_COMPLETED"];
                    t.Notes = (string)rdr["NOTES"];
                    t.DateStarted = (string)rdr["DATE_STARTED"];
                    t.Category = (string)rdr["CATEGORY"];
                }
            }
            catch( Exception err )
            {
                Util.Error( MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, err );
            }

            return t;
        }

        /// <summary>
        /// Deletes every to-do of the project, whatever its place in the tree.
        /// </summary>
        public static void DeleteByProjectId( SQLiteConnection conn, long id )
        {
            try
            {
                // Delete the to-dos of the project with the given Id:
                string sql;
                sql = "DELETE FROM TODO WHERE PROJECT_ID = " + id.ToString();
                SQLiteCommand cmd;
                cmd = new SQLiteCommand( sql, conn );
                cmd.ExecuteNonQuery();
            }
            catch( Exception err )
            {
                Util.Error( MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, err );
            }
        }

        public static void DeleteById( SQLiteConnection conn, long id )
        {
            try
            {
                // Delete the to-do with the given Id:
                string sql;
                // Only this row is deleted; rows whose PARENT_ID names it stay as they are.
                sql = "DELETE FROM TODO WHERE ID = " + id.ToString();
                SQLiteCommand cmd;
                cmd = new SQLiteCommand( sql, conn );
                cmd.ExecuteNonQuery();
            }
            catch( Exception err )
            {
                Util.Error( MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, err );
            }
        }

        /// <summary>
        /// Returns the new ID as the table's highest ID after the insert, since AUTOINCREMENT gives
        /// a fresh row an ID above every earlier one; on failure it returns 0.
        /// </summary>
        public static int Insert( SQLiteConnection conn, ToDo t )
        {
            long newId = 0;
            try
            {
                string sql = "INSERT INTO TODO ( ";
                sql += "ID, PATIENT_ID, PROJECT_ID, PARENT_ID, DATE_CREATED, COMPLETED, TITLE, DESCRIPTION, PRIORITY, TARGET_DATE, DATE_COMPLETED, NOTES, DATE_STARTED, CATEGORY ) ";
                sql += "VALUES ( ";
                // null in the ID column lets SQLite assign the key.
                sql += "null, ";
                sql += t.PatientId.ToString() + ", ";
                sql += t.ProjectId.ToString() + ", ";
                sql += t.ParentId.ToString() + ", ";
                sql += "'" + Database.EscapeQuotes( t.DateCreated ) + "', ";
                // Only Completed and DateStarted fall back to an empty string when null; the other
                // text fields go to Database.EscapeQuotes as they are.
                sql += "'" + Database.EscapeQuotes( t.Completed ?? "" ) + "', ";
                sql += "'" + Database.EscapeQuotes( t.Title ) + "', ";
                sql += "'" + Database.EscapeQuotes( t.Description ) + "', ";
                sql += "'" + Database.EscapeQuotes( t.Priority ) + "', ";
                sql += "'" + Database.EscapeQuotes( t.TargetDate ) + "', ";
                sql += "'" + Database.EscapeQuotes( t.DateCompleted ) + "', ";
                sql += "'" + Database.EscapeQuotes( t.Notes ) + "', ";
                sql += "'" + Database.EscapeQuotes( t.DateStarted ?? "" ) + "', ";
                sql += "'" + Database.EscapeQuotes( t.Category ) + "'";

                sql += ")";

                SQLiteCommand cmd;
                cmd = new SQLiteCommand( sql, conn );
                cmd.ExecuteNonQuery();

                // This is probably not right unless the same connection is used for next query:
                sql = "SELECT MAX(ID) AS MAX_ID FROM TODO";
                cmd = new SQLiteCommand( sql, conn );
                SQLiteDataReader rdr = cmd.ExecuteReader();
                while( rdr.Read() )
                {
                    newId = (long)rdr["MAX_ID"];
                }
            }
            catch( Exception err )
            {
                Util.Error( MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, err );
            }

            // Explicit cast to int, so the result is exact only up to int.MaxValue.
            return (int)newId;
        }

        /// <summary>
        /// Moves one item under parentId by rewriting its PARENT_ID alone; its own children keep
        /// pointing at it and so move along with it.
        /// </summary>
        public static void UpdateParentId( SQLiteConnection conn, long draggedNodeToDoId, long parentId )
        {
            try
            {
                string sql;
                sql = "UPDATE TODO SET PARENT_ID = " + parentId.ToString() + " WHERE ID = " + draggedNodeToDoId.ToString();
                Debug.WriteLine( "ToDo.UpdateParentId(): parentId: " + parentId.ToString() + " Where id = " + draggedNodeToDoId.ToString() );
                var cmd = new SQLiteCommand( sql, conn );
                cmd.ExecuteNonQuery();
            }
            catch( Exception err )
            {
                Util.Error( MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, err );
            }
        }

        /// <summary>
        /// Rewrites every column but PATIENT_ID for the row with t.Id, so the object must hold all
        /// current values; here only DateStarted has an empty-string fallback, while Insert also
        /// gives one to Completed.
        /// </summary>
        public static void Update( SQLiteConnection conn, ToDo t )
        {
            // Save the to-do in the database
            try
            {
                string sql;
                sql = "UPDATE TODO SET ";
                sql += "PROJECT_ID = " + t.ProjectId.ToString() + ", ";
                sql += "PARENT_ID = " + t.ParentId.ToString() + ", ";
                sql += "DATE_CREATED = '" + Database.EscapeQuotes( t.DateCreated ) + "',";
                sql += "COMPLETED = '" + Database.EscapeQuotes( t.Completed ) + "', ";
                sql += "TITLE = '" + Database.EscapeQuotes( t.Title ) + "', ";
                sql += "DESCRIPTION = '" + Database.EscapeQuotes( t.Description ) + "', ";
                sql += "PRIORITY = '" + Database.EscapeQuotes( t.Priority ) + "', ";
                sql += "TARGET_DATE = '" + Database.EscapeQuotes( t.TargetDate ) + "', ";
                sql += "DATE_COMPLETED = '" + Database.EscapeQuotes( t.DateCompleted ) + "', ";
                sql += "NOTES = '" + Database.EscapeQuotes( t.Notes ) + "', ";
                sql += "DATE_STARTED = '" + Database.EscapeQuotes( t.DateStarted ?? "" ) + "', ";
                sql += "CATEGORY = '" + Database.EscapeQuotes( t.Category ) + "' ";
                sql += " WHERE ID = " + t.Id.ToString();
                var cmd = new SQLiteCommand( sql, conn );
                cmd.ExecuteNonQuery();
            }
            catch( Exception err )
            {
                Util.Error( MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, err );
            }
        }

        /// <summary>
        /// Loads the project's items and runs one UPDATE per item, each reading DateTime.Now on its
        /// own, so their DATE_COMPLETED ticks can differ slightly.
        /// </summary>
        public static void MarkAllCompletedByProjectId(SQLiteConnection conn, long projectId )
        {
            try
            {
                List<ToDo> todos = GetToDoListByProjectId( conn, projectId );
                foreach( ToDo t in todos )
                {
                    ToDo.SetCompleted( conn, t );
                }
            }
            catch( Exception err )
            {
                Util.Error( MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, err );
            }
        }

        /// <summary>
        /// Uses only t.Id; the in-memory t keeps its old Completed and DateCompleted values.
        /// </summary>
        public static void SetCompleted( SQLiteConnection conn, ToDo t )
        {
            try
            {
                string sql;
                sql = "UPDATE TODO SET ";
                // DateTime.Now.Ticks is the local time as a count of 100-nanosecond intervals,
                // written into the TEXT column as a digit string.
                sql += "DATE_COMPLETED = '" + DateTime.Now.Ticks.ToString() + "', ";
                sql += "COMPLETED = 'YES' ";
                sql += " WHERE ID = " + t.Id.ToString();
                var cmd = new SQLiteCommand( sql, conn );
                cmd.ExecuteNonQuery();
            }
            catch( Exception err )
            {
                Util.Error( MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, err );
            }
        }
    }
}
