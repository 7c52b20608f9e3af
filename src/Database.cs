/*
 * Static helpers for the data code: doubling single quotes for SQL text, turning stored tick
 * counts into display strings, checking whether a table exists, reading the schema version, and
 * creating and filling the DATABASE_VERSION and EULA tables. Methods that touch the database run
 * on a connection the caller owns and hand exceptions to Util.Error, while the date formatters
 * show a message box; either way the caller gets a default value such as false, 0 or an empty
 * string on failure.
 */
using System;
using System.Data.SQLite;
using System.Diagnostics;
using System.Windows.Forms;
using System.Reflection;

namespace ObmeLio
{
    class Database
    {

        /// <summary>
        /// Doubles each single quote so the text can sit inside a quoted SQL literal, turning it's
        /// into it''s; null or empty input gives an empty string.
        /// </summary>
        public static string EscapeQuotes(string s)
        {
            //SQLite unique prefix escape character is double single quotes ''
            string escaped = "";

            if (!String.IsNullOrEmpty(s))
            {
                escaped = s.Replace("'", "''"); //single quote unique prefix in SQLite
            }

            return escaped;
        }

        public static string FormatDate(string strMillis)
        {
            string strFormattedDate = "";

            try
            {
                if (String.IsNullOrEmpty(strMillis))
                {
                    return "";
                }

                // The parsed number is taken as DateTime ticks, units of 100 nanoseconds counted
                // from the start of year 1.
                Int64 millis = Int64.Parse(strMillis);
                DateTime dt = new DateTime(millis);

                //get 3 letter abbreviation of day of week
                string dayOfWeek = dt.DayOfWeek.ToString();
                // DayOfWeek.ToString gives the English enum name, so the first three letters give
                // Mon, Tue and so on in any culture, while the month abbreviation and AM or PM
                // that follow come from the current culture.
                string shortDayOfWeek = dayOfWeek.Substring(0, 3);
                strFormattedDate = shortDayOfWeek + " ";

                strFormattedDate += dt.ToString("MMM-dd-yyyy hh:mm tt");
            }
            catch (Exception)
            {
                // Text that is not a whole number, or a tick count outside DateTime's range, ends
                // up here; the user sees a message box and the result stays empty.
                Debug.WriteLine("Error in Database.FormatDate: strMillis = " + strMillis);
                MessageBox.Show("Error in Database.FormatDate(): strMillis: " + strMillis);
            }

            return strFormattedDate;
        }

        /// <summary>
        /// Same tick parsing as FormatDate, but gives only month abbreviation, day and four-digit
        /// year, with no weekday or time.
        /// </summary>
        public static string FormatShortDate(string strMillis)
        {
            string strFormattedDate = "";
  
            try
            {
                if (String.IsNullOrEmpty(strMillis))
                {
                    return "";
                }

                Int64 millis = Int64.Parse(strMillis);
                DateTime dt = new DateTime(millis);

                strFormattedDate = dt.ToString("MMM-dd-yyyy");       
            }
            catch (Exception e)
            {
                MessageBox.Show("Database.FormatShortDate() Error: " + e.Message);
            }

            return strFormattedDate;
        }

        /// <summary>
        /// Looks the name up in sqlite_master, the catalog of the connection's main database; a
        /// null name is bound as an empty string, and any error leaves the result false.
        /// </summary>
        public static bool DoesTableExist(SQLiteConnection conn, string tableName)
        {
            bool exists = false;

            try
            {
                string sql = "SELECT name FROM sqlite_master WHERE type = 'table' AND name = @tableName ";
                using SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                cmd.Parameters.AddWithValue("@tableName", tableName ?? "");
                using SQLiteDataReader rdr = cmd.ExecuteReader();

                if (rdr.Read()) //row was read
                {
                    exists = true;
                }

            }
            catch (Exception e)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
            }

           return exists;

        }

        /// <summary>
        /// Takes the highest VERSION_NUMBER, so extra rows holding lower numbers do not change the
        /// result. A missing table is reported through Util.Error and yields 0; an empty table
        /// makes MAX return NULL, which the Int64 cast rejects, so that case also ends at 0.
        /// </summary>
        public static long GetDatabaseVersion(SQLiteConnection conn)
        {   long version = 0;

            try
            {
                string sql = "SELECT MAX(VERSION_NUMBER) AS VERSION FROM DATABASE_VERSION ";
                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                SQLiteDataReader rdr = cmd.ExecuteReader();

                if (rdr.Read()) 
                {
                    version = (Int64)rdr["VERSION"];
                }

            }
            catch (Exception e)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
            }

            return version;
        }

        /// <summary>
        /// Creates the table if absent, then appends a row with version 1; a second call adds
        /// another 1, which the MAX in GetDatabaseVersion absorbs.
        /// </summary>
        public static void CreateDatabaseVersionTable(SQLiteConnection conn)
        {
            try
            {
                string sql = "CREATE TABLE IF NOT EXISTS DATABASE_VERSION ( ";
                sql = sql + "VERSION_NUMBER   INTEGER";
                sql = sql + ")";

                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                cmd.ExecuteNonQuery();

                //insert row 1
                sql = "INSERT INTO DATABASE_VERSION (VERSION_NUMBER) VALUES (1) ";
                cmd = new SQLiteCommand(sql, conn);
                cmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);

            }
        }


        /// <summary>
        /// Reads DATABASE_VERSION and returns early when it holds no rows; a missing table is
        /// reported through Util.Error.
        /// </summary>
        public static void DoMassUpdate(SQLiteConnection conn)
        {
            try
            {
                string sql = "SELECT * FROM DATABASE_VERSION";
                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                SQLiteDataReader rdr = cmd.ExecuteReader();

                if (rdr != null)
                {
                    if (!rdr.Read())
                    {
                        return;
                    }
                }
            }
            catch (Exception e)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
            }
        }

        /// <summary>
        /// Single-column table that records agreement; IF NOT EXISTS keeps any rows already there.
        /// </summary>
        public static void CreateEULATable(SQLiteConnection conn)
        {
            try
            {
                string sql = "CREATE TABLE IF NOT EXISTS EULA ( ";
                sql = sql + "AGREE   INTEGER";
                sql = sql + ")";

                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                cmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);

            }
        }
        /// <summary>
        /// Appends a row with AGREE = 1 on every call, so repeated agreement adds rows instead of
        /// updating one.
        /// </summary>
        public static void SetEulaAgreedToTrue(SQLiteConnection conn)
        {
            try
            {
                string sql = "INSERT INTO EULA (AGREE) VALUES (1) ";
                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                cmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);

            }
        }

    }
}
