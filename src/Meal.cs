/*
 * Meal holds one MEAL table row as strings plus two long keys. Its static methods build SQL text
 * by concatenation and run it on whatever SQLiteConnection the caller passes in. CreateTable must
 * have run before the other database methods, and DropTable removes the table together with all
 * its rows. Insert lets SQLite assign the ID and then reads it back; GetById fills a Meal from a
 * row; Update and DeleteById address a row by ID; GetTotal sums one nutrient for today. Every
 * database method catches its own exceptions and hands them to Util.Error with its class and
 * method name, so callers get default or partial results instead of exceptions.
 */
using System;
using System.Data.SQLite;
using System.Diagnostics;
using System.Reflection;

namespace ObmeLio
{
    /// <summary>
    /// Each nutrient value is kept as text, the same as the TEXT columns hold it, and is parsed
    /// only when GetTotal sums it.
    /// </summary>
    class Meal
    {

        #region Attributes

        /// <summary>
        /// Stays 0 on a new Meal; Insert returns the new ID rather than storing it here, so a
        /// caller that needs it must set it.
        /// </summary>
        long id;


        /// <summary>
        /// Key of the owning patient, written unquoted into the SQL as a number.
        /// </summary>
        long patientId;
        /// <summary>
        /// Written as-is to MEAL_DATE; GetTotal compares that column as text against tick counts,
        /// and Database.FormatDate derives the list text from it.
        /// </summary>
        string mealDate;
        /// <summary>
        /// Not a table column: it is filled with Database.FormatDate(mealDate) when a row is read,
        /// and it is the text the meal list shows.
        /// </summary>
        string listDisplayMember;
        string mealType;
        string description;
        string amount;
        string timeOfDay;

        /// <summary>
        /// Nutrient amounts as text; GetTotal adds only the values that parse as whole numbers.
        /// </summary>
        string calories;
        string carbs;
        string sugar;
        string protein;
        string sodium;
        string notes;
        string cholesterol;

        #endregion Attributes

        #region Properties

        /// <summary>
        /// Plain pass-through properties; the database methods mix these with direct field access,
        /// and both reach the same fields.
        /// </summary>
        public long Id { get => id; set => id = value; }
        public long PatientId { get => patientId; set => patientId = value; }
        public String MealDate { get => mealDate; set => mealDate = value; }
        public String MealType { get => mealType; set => mealType = value; }
        public String Description { get => description; set => description = value; }
        public String Amount { get => amount; set => amount = value; }
        public String TimeOfDay { get => timeOfDay; set => timeOfDay = value; }
        public String Calories { get => calories; set => calories = value; }
        public String Carbs { get => carbs; set => carbs = value; }
        public String Sugar { get => sugar; set => sugar = value; }
        public string Sodium { get => sodium; set => sodium = value; }
        public string Notes { get => notes; set => notes = value; }
        public string ListDisplayMember { get => listDisplayMember; set => listDisplayMember = value; }
        public string Protein { get => protein; set => protein = value; }
        public string Cholesterol { get => cholesterol; set => cholesterol = value; }
        #endregion Properties



        public Meal()
        {
        }

        #region Utility Methods

        /// <summary>
        /// Builds one labelled line per field and writes the result with Debug.WriteLine, which is
        /// compiled in only when DEBUG is defined; a null string appears as nothing after its
        /// label.
        /// </summary>
        public void Dump()
        {
            string s = "Meal object ";
            s += "\n ID: " + this.Id.ToString();
            s += "\n PatientID: " + this.PatientId.ToString();

            s += "\n Meal Date: " + this.mealDate;
            s += "\n Meal Type: " + this.mealType;
            s += "\n Description: " + this.description;
            s += "\n Amount: " + this.amount;
            s += "\n Time Of Day: " + this.timeOfDay;

            s += "\n Calories: " + this.calories;
            s += "\n Carbs: " + this.carbs;
            s += "\n Sugar: " + this.sugar;
            s += "\n Sodium: " + this.sodium;
            s += "\n Protein: " + this.protein;
            s += "\n Notes: " + this.Notes;
            s += "\n Cholesterol: " + this.cholesterol;

                Debug.WriteLine(s);
        }

        #endregion Utility Methods

        #region Database Methods

        /// <summary>
        /// IF NOT EXISTS lets this run at every start without touching existing rows. AUTOINCREMENT
        /// makes SQLite hand out IDs larger than any used before, which Insert relies on when it
        /// reads MAX(ID) back. The column names here must match the literal names used in every
        /// SELECT, INSERT and UPDATE text.
        /// </summary>
        public static void CreateTable(SQLiteConnection conn)
        {
            try
            {
                // Create the table for storing meals
                string query = "CREATE TABLE IF NOT EXISTS MEAL ";
                query += "(";
                query += "ID INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, ";
                query += "PATIENT_ID INTEGER, ";
                query += "MEAL_DATE TEXT, ";
                query += "MEAL_TYPE TEXT, ";
                query += "DESCRIPTION TEXT, ";
                query += "AMOUNT TEXT, ";
                query += "TIME_OF_DAY TEXT, ";
                query += "CALORIES TEXT, ";
                query += "CARBS TEXT, ";
                query += "SUGAR TEXT, ";
                query += "SODIUM TEXT, ";
                query += "PROTEIN TEXT, ";
                query += "CHOLESTEROL TEXT, ";
                query += "NOTES TEXT ";
                query += ")";
                SQLiteCommand command = new SQLiteCommand(query, conn);
                command.ExecuteNonQuery();
                Debug.WriteLine("MEAL TABLE CREATED");
            }
            catch (Exception ex)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name
                  + "." + MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Removes the table with every row in it; CreateTable must run again before any other
        /// database method can succeed.
        /// </summary>
        public static void DropTable(SQLiteConnection conn)
        {
            try
            {
                string query = "DROP TABLE IF EXISTS MEAL ";
                SQLiteCommand command = new SQLiteCommand(query, conn);
                command.ExecuteNonQuery();
                Debug.WriteLine("MEAL TABLE DROPPED");
            }
            catch (Exception ex)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name
                  + "." + MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// The id is a long, so it enters the SQL as plain digits; an id with no matching row
        /// deletes nothing and raises no error.
        /// </summary>
        public static void DeleteById(SQLiteConnection conn, long id)
        {
            try
            {
                string query = "DELETE FROM MEAL WHERE ID = " + id;
                SQLiteCommand command = new SQLiteCommand(query, conn);
                command.ExecuteNonQuery();
            }catch(Exception ex)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name
                  + "." + MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Returns a new Meal in every case: with no matching row it keeps default values (Id 0,
        /// strings null), and if a read or cast fails midway, the fields set so far are kept. A
        /// NULL column cannot be cast to string, so such a row throws and ends in the catch.
        /// </summary>
        public static Meal GetById(SQLiteConnection conn, long id)
        {
            Meal meal = new Meal();
            try
            {
                string query = "SELECT * FROM MEAL WHERE ID = " + id;
                SQLiteCommand command = new SQLiteCommand(query, conn);
                SQLiteDataReader reader = command.ExecuteReader();
                // ID is the primary key, so this loop runs at most once.
                while (reader.Read())
                {


                    // Id is copied from the argument, not read from the row.
                    meal.Id = id;
                    meal.PatientId = (long)reader["PATIENT_ID"];
                    meal.mealDate = (string)reader["MEAL_DATE"];
                    meal.MealType = (string)reader["MEAL_TYPE"];
                    meal.description = (string)reader["DESCRIPTION"];
                    meal.amount = (string)reader["AMOUNT"];
                    meal.timeOfDay = (string)reader["TIME_OF_DAY"];

                    meal.calories = (string)reader["CALORIES"];
                    meal.carbs = (string)reader["CARBS"];
                    meal.sugar = (string)reader["SUGAR"];
                    meal.sodium = (string)reader["SODIUM"];
                    meal.protein = (string)reader["PROTEIN"];
                    meal.cholesterol = (string)reader["CHOLESTEROL"];
                    meal.Notes = (string)reader["NOTES"];

                    meal.ListDisplayMember = Database.FormatDate(meal.mealDate);
                }
            }catch(Exception ex)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name
                  + "." + MethodBase.GetCurrentMethod().Name, ex);
            }

            return meal;
        }

        /// <summary>
        /// Passes null for ID so SQLite assigns the next one, then runs SELECT MAX(ID) on the same
        /// command to learn it. Every text value goes through Database.EscapeQuotes and is wrapped
        /// in single quotes. Returns 0 if anything throws. Example: if the largest ID so far was
        /// 41, the new row gets 42 and 42 is returned.
        /// </summary>
        public static int Insert(SQLiteConnection conn, Meal m)
        {
            long newRecordId = 0;
            try
            {
                // Insert new record
                string query = "INSERT INTO MEAL ( ";
                // The column order here must match the order of the values appended below.
                query += "ID, PATIENT_ID, MEAL_DATE, MEAL_TYPE, DESCRIPTION, AMOUNT, TIME_OF_DAY, CALORIES, CARBS, SUGAR, SODIUM, PROTEIN, CHOLESTEROL, NOTES ) ";
                query += "VALUES ( ";
                query += "null, ";
                query += m.PatientId + ", ";
                query += "'" + Database.EscapeQuotes(m.MealDate) + "', ";
                query += "'" + Database.EscapeQuotes(m.MealType) + "', ";
                query += "'" + Database.EscapeQuotes(m.Description) + "', ";
                query += "'" + Database.EscapeQuotes(m.Amount) + "', ";
                query += "'" + Database.EscapeQuotes(m.TimeOfDay) + "', ";
                query += "'" + Database.EscapeQuotes(m.Calories) + "', ";
                query += "'" + Database.EscapeQuotes(m.Carbs) + "', ";
                query += "'" + Database.EscapeQuotes(m.Sugar) + "', ";
                query += "'" + Database.EscapeQuotes(m.Sodium) + "', ";
                query += "'" + Database.EscapeQuotes(m.Protein) + "', ";
                query += "'" + Database.EscapeQuotes(m.Cholesterol) + "', ";
                query += "'" + Database.EscapeQuotes(m.Notes) + "' ";
                query += ")";
                using SQLiteCommand command = new SQLiteCommand(query, conn);
                command.ExecuteNonQuery();
                // END Insert new record

                // Retrieve the ID of the last-inserted record.
                query = "SELECT MAX(ID) AS MAX_ID FROM MEAL";
                // Reusing the command only replaces its text; the read runs on the same connection
                // that has just written the row.
                command.CommandText = query;
                using SQLiteDataReader reader = command.ExecuteReader();
                while (reader.Read())
                {
                    newRecordId = (long)reader["MAX_ID"];
                }
            }
            catch (Exception ex)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name
                  + "." + MethodBase.GetCurrentMethod().Name, ex);
            }
            // The long is narrowed with an unchecked cast to int, so only IDs within int range
            // come back unchanged.
            return (int)newRecordId;
        }

        /// <summary>
        /// Overwrites every column of the row whose ID equals m.Id, PATIENT_ID included. An m.Id of
        /// 0 matches no AUTOINCREMENT row, so nothing changes and no error is raised.
        /// </summary>
        static public void Update(SQLiteConnection conn, Meal m)
        {
            try
            {
                string query = "UPDATE MEAL SET ";
                query += "MEAL_DATE = '" + Database.EscapeQuotes(m.MealDate) + "', ";
                query += "MEAL_TYPE = '" + Database.EscapeQuotes(m.MealType) + "', ";
                query += "DESCRIPTION = '" + Database.EscapeQuotes(m.Description) + "', ";
                query += "AMOUNT = '" + Database.EscapeQuotes(m.Amount) + "', ";
                query += "TIME_OF_DAY = '" + Database.EscapeQuotes(m.TimeOfDay) + "', ";

                query += "CALORIES = '" + Database.EscapeQuotes(m.Calories) + "', ";
                query += "CARBS = '" + Database.EscapeQuotes(m.Carbs) + "', ";
                query += "SUGAR = '" + Database.EscapeQuotes(m.Sugar) + "', ";
                query += "SODIUM = '" + Database.EscapeQuotes(m.Sodium) + "', ";
                query += "PROTEIN = '" + Database.EscapeQuotes(m.Protein) + "', ";
                query += "CHOLESTEROL = '" + Database.EscapeQuotes(m.Cholesterol) + "', ";
                query += "NOTES = '" + Database.EscapeQuotes(m.Notes) + "', ";

                // The last SET item carries no trailing comma because the WHERE clause follows it.
                query += "PATIENT_ID = " + m.PatientId + " ";
                query += " WHERE ID = " + m.Id;
                SQLiteCommand command = new SQLiteCommand(query, conn);
                command.ExecuteNonQuery();
            }catch(Exception ex)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name
                  + "." + MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// columnName goes into the SQL unquoted, both as the selected column and in the null
        /// filter, so it must be a MEAL column name. Only rows whose MEAL_DATE text lies between
        /// today's midnight and now, both as DateTime tick counts, are summed. Example: values
        /// '300', '', 'abc' and '250' give 550, because the empty one is skipped and 'abc' fails to
        /// parse and is dropped by the inner catch.
        /// </summary>
        static public long GetTotal(SQLiteConnection conn, long patientId, string columnName)
        {
            long total = 0;
            try
            {
                // Ticks of local midnight and of the current moment; written as text, they are
                // compared with the stored MEAL_DATE character by character.
                long fromDate = DateTime.Today.Ticks;
                long toDate = DateTime.Now.Ticks;

                string query = "SELECT " + columnName + " FROM MEAL WHERE PATIENT_ID = " + patientId + " AND MEAL_DATE >= '" + fromDate.ToString() + "' AND MEAL_DATE <= '" + toDate.ToString() + "'  AND " + columnName + " IS NOT NULL ";
                SQLiteCommand command = new SQLiteCommand(query, conn);
                SQLiteDataReader reader = command.ExecuteReader();
                while (reader.Read())
                {
                    try
                    {
                        // The IS NOT NULL filter in the query keeps DBNull away from this cast.
                        string s = (string)reader[columnName];
                        if (string.IsNullOrEmpty(s))
                        {
                            // Do nothing as the value is null.
                        }
                        else
                        {
                            // Int64.Parse throws on decimals such as '12.5' and on overflow; the
                            // inner catch then skips only that row.
                            total += Int64.Parse(s);
                        }
                    }
                    catch (Exception)
                    {
                        // Do nothing as this exception can be safely ignored.
                    }
                }
            }catch(Exception ex)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name
                  + "." + MethodBase.GetCurrentMethod().Name, ex);

            }
            // 0 when no row matches or the query fails before any row is read.
            return total;
        }
        #endregion Database Methods

    }
}
