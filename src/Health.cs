/*
 * Holds one HEALTH table row: mood, anxiety and stress levels, a date, notes, a medication id and
 * vital readings. Static methods create or drop the table and insert, update, delete and read rows
 * over a caller-supplied SQLiteConnection. Reads copy each column into a new Health. Writes put
 * the integer columns and ID into the SQL text as numbers and pass the text columns as named
 * parameters. Each static method catches its own exceptions and hands them to Util.Error with a
 * "Health.MethodName" label built through reflection, so callers see no exception and
 * value-returning methods return what they had built so far. CreateTable has to have run before
 * the other queries can find the table.
 */
using System;
using System.Data.SQLite;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ObmeLio
{
    /// <summary>
    /// Plain data holder whose properties mirror the HEALTH columns one to one, apart from
    /// MoodLevelAndDate, which has no column and is filled only when rows are read as a list.
    /// </summary>
    class Health
    {
        /// <summary>
        /// Zero on a new object; Insert ignores it and lets SQLite assign the key, while Update
        /// uses it to choose which row to overwrite.
        /// </summary>
        private long id;                // primary key
        private long patientId;
        private string moodLevel;
        private string anxietyLevel;
        private string stressLevel;
        /// <summary>
        /// Kept as text, yet GetHealthListLast31Days compares this column against DateTime tick
        /// counts and passes it to Database.FormatDate.
        /// </summary>
        private string healthDate;
        private string notes;
        /// <summary>
        /// Written into the SQL as a number rather than a parameter; 0 on a new object.
        /// </summary>
        private long medicationId;
        private string bloodPressure;
        private string pulse;
        private string weight;
        private string a1c;
        /// <summary>
        /// Display string, the mood level, then four spaces, then the formatted date; set only by
        /// GetHealthListLast31Days and never saved.
        /// </summary>
        private string moodLevelAndDate;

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

        public string MoodLevel
        {
            get
            {
                return moodLevel;
            }
            set
            {
                moodLevel = value;
            }
        }

        public string AnxietyLevel
        {
            get
            {
                return anxietyLevel;
            }
            set
            {
                anxietyLevel = value;
            }
        }

        public string HealthDate
        {
            get
            {
                return healthDate;
            }
            set
            {
                healthDate = value;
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

        public long MedicationId
        {
            get
            {
                return medicationId;
            }
            set
            {
                medicationId = value;
            }
        }

        public string BloodPressure
        {
            get
            {
                return bloodPressure;
            }
            set
            {
                bloodPressure = value;
            }
        }

        public string Pulse
        {
            get
            {
                return pulse;
            }
            set
            {
                pulse = value;
            }
        }

        public string Weight
        {
            get
            {
                return weight;
            }
            set
            {
                weight = value;
            }
        }

        public string MoodLevelAndDate
        {
            get
            {
                return moodLevelAndDate;
            }
            set
            {
                moodLevelAndDate = value;
            }
        }

        public string StressLevel
        {
            get
            {
                return stressLevel;
            }

            set
            {
                stressLevel = value;
            }
        }

        public string A1c
        {
            get
            {
                return a1c;
            }

            set
            {
                a1c = value;
            }
        }

        public Health()
        {
        }

        /// <summary>
        /// Writes every stored column to the debug output, one labeled line each; MoodLevelAndDate
        /// is not included.
        /// </summary>
        public void Dump()
        {
            string msg = "Health Object: " +
                "\n ID: " + Id.ToString() +
                "\n PATIENT_ID " + PatientId.ToString() +
                "\n MOOD_LEVEL " + MoodLevel +
                "\n ANXIETY_LEVEL " + AnxietyLevel +
                "\n STRESS_LEVEL " + StressLevel +
                "\n HEALTH_DATE " + HealthDate +
                "\n NOTES " + Notes +
                "\n MEDICATION_ID " + MedicationId.ToString() +
                "\n BLOOD_PRESSURE " + BloodPressure +
                "\n PULSE " + Pulse +
                "\n WEIGHT " + Weight +
                "\n A1C " + A1c;
            System.Diagnostics.Debug.WriteLine(msg);
        }

        /// <summary>
        /// IF NOT EXISTS makes repeated calls harmless, and AUTOINCREMENT lets SQLite hand out IDs
        /// that are not reused after rows are deleted.
        /// </summary>
        public static void CreateTable(SQLiteConnection conn)
        {
            try {
                string sqlText = "CREATE TABLE IF NOT EXISTS HEALTH ";
                sqlText += "(";
                sqlText += "ID INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, ";
                sqlText += "PATIENT_ID INTEGER, ";
                sqlText += "MOOD_LEVEL TEXT, ";
                sqlText += "ANXIETY_LEVEL TEXT, ";
                sqlText += "STRESS_LEVEL TEXT, ";
                sqlText += "HEALTH_DATE TEXT, ";
                sqlText += "NOTES TEXT, ";
                sqlText += "MEDICATION_ID INTEGER, ";
                sqlText += "BLOOD_PRESSURE TEXT, ";
                sqlText += "PULSE TEXT, ";
                sqlText += "WEIGHT TEXT, ";
                sqlText += "A1C TEXT ";
                sqlText += ")";

                SQLiteCommand command = new SQLiteCommand(sqlText, conn);
                command.ExecuteNonQuery();
                System.Diagnostics.Debug.WriteLine("HEALTH TABLE CREATED");

            } catch (Exception ex) {
                Util.Error(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }



        /// <summary>
        /// Removes the row with the given key; an id that matches no row deletes nothing and raises
        /// no error.
        /// </summary>
        public static void DeleteById(SQLiteConnection conn, long id)
        {
            try {
                string sqlText = "DELETE FROM HEALTH WHERE ID = " + id.ToString();
                SQLiteCommand command = new SQLiteCommand(sqlText, conn);
                command.ExecuteNonQuery();

            } catch (Exception ex) {
                Util.Error(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Deletes the table together with all its rows, and IF EXISTS keeps a second call from
        /// failing; CreateTable must run again before any other method here can work.
        /// </summary>
        public static void DropTable(SQLiteConnection conn)
        {
            try {
                string sqlText = "DROP TABLE IF EXISTS HEALTH ";
                SQLiteCommand command = new SQLiteCommand(sqlText, conn);
                command.ExecuteNonQuery();
                System.Diagnostics.Debug.WriteLine("HEALTH TABLE DROPPED");

            } catch (Exception ex) {
                Util.Error(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Returns the patient's rows whose HEALTH_DATE lies in the closed window from searchTicks
        /// to 31 days later, oldest first. On an error the list holds whatever rows were read
        /// before it, possibly none.
        /// </summary>
        public static List<Health> GetHealthListLast31Days(SQLiteConnection conn, long patientId, long searchTicks)
        {
            List<Health> list = new List<Health>();
            long toTicks;

            // get day records from db for the 31 days starting at searchTicks
            DateTime searchDate = new DateTime(searchTicks);
            // One day is 864,000,000,000 ticks, so the window spans 26,784,000,000,000 ticks;
            // starting at midnight on 1 March it ends at midnight on 1 April, and since both
            // bounds are inclusive an entry stamped exactly then is also returned.
            toTicks = searchDate.AddDays(31).Ticks;

            try {
                string sqlText = string.Format("SELECT * FROM HEALTH WHERE PATIENT_ID = {0} ", patientId);
                sqlText += " AND HEALTH_DATE >= " + searchTicks + " AND HEALTH_DATE <= " + toTicks + " ";
                sqlText += " ORDER BY HEALTH_DATE ";

                using SQLiteCommand command = new SQLiteCommand(sqlText, conn);
                using SQLiteDataReader reader = command.ExecuteReader();
                // Each column is cast straight to long or string; a NULL comes back as DBNull, so
                // the cast throws, the loop stops at that row and the earlier rows stay in the
                // list.
                while (reader.Read()) {
                    Health item = new Health();
                    item.Id = (long)reader["ID"];
                    item.MedicationId = (long)reader["MEDICATION_ID"];
                    item.PatientId = (long)reader["PATIENT_ID"];
                    item.MoodLevel = (string)reader["MOOD_LEVEL"];
                    item.AnxietyLevel = (string)reader["ANXIETY_LEVEL"];
                    item.StressLevel = (string)reader["STRESS_LEVEL"];
                    item.HealthDate = (string)reader["HEALTH_DATE"];
                    item.Notes = (string)reader["NOTES"];
                    item.MedicationId = (long)reader["MEDICATION_ID"];
                    item.BloodPressure = (string)reader["BLOOD_PRESSURE"];
                    item.Pulse = (string)reader["PULSE"];
                    item.Weight = (string)reader["WEIGHT"];
                    item.A1c = (string)reader["A1C"];

                    // Built from the raw reader values, not the item's properties, passing the
                    // stored date text through Database.FormatDate; a mood of "Good" gives "Good",
                    // four spaces, then that formatted date.
                    item.MoodLevelAndDate = (string)reader["MOOD_LEVEL"] + "    " + Database.FormatDate((string)reader["HEALTH_DATE"]);
                    list.Add(item);
                }
            } catch (Exception ex) {
                Util.Error(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
            return list;
        }

        /// <summary>
        /// Overwrites every column of the row whose ID equals mood.Id with the object's values; an
        /// Id that matches no row changes nothing.
        /// </summary>
        public static void Update(SQLiteConnection conn, Health mood)
        {
            try {
                string sqlText = "UPDATE HEALTH SET ";
                sqlText += "HEALTH_DATE = @HEALTH_DATE, ";
                sqlText += "MOOD_LEVEL = @MOOD_LEVEL,";
                sqlText += "ANXIETY_LEVEL = @ANXIETY_LEVEL, ";
                sqlText += "STRESS_LEVEL = @STRESS_LEVEL, ";
                sqlText += "NOTES = @NOTES, ";
                sqlText += "HEALTH_DATE = @HEALTH_DATE, ";
                sqlText += "PATIENT_ID = " + mood.PatientId.ToString() + ", ";
                sqlText += "MEDICATION_ID = " + mood.MedicationId.ToString() + ", ";
                sqlText += "BLOOD_PRESSURE = @BLOOD_PRESSURE, ";
                sqlText += "PULSE = @PULSE, ";
                sqlText += "WEIGHT = @WEIGHT, ";
                sqlText += "A1C = @A1C ";
                // The WHERE clause alone picks the row; without it every row in the table would be
                // overwritten.
                sqlText += " WHERE ID = " + mood.Id.ToString();

                SQLiteCommand command = new SQLiteCommand(sqlText, conn);
                command.Parameters.AddWithValue("@HEALTH_DATE", mood.HealthDate);
                command.Parameters.AddWithValue("@MOOD_LEVEL", mood.MoodLevel);
                command.Parameters.AddWithValue("@ANXIETY_LEVEL", mood.AnxietyLevel);
                command.Parameters.AddWithValue("@STRESS_LEVEL", mood.StressLevel);
                command.Parameters.AddWithValue("@NOTES", mood.Notes);
                command.Parameters.AddWithValue("@BLOOD_PRESSURE", mood.BloodPressure);
                command.Parameters.AddWithValue("@PULSE", mood.Pulse);
                command.Parameters.AddWithValue("@WEIGHT", mood.Weight);
                command.Parameters.AddWithValue("@A1C", mood.A1c);
                command.ExecuteNonQuery();
            } catch (Exception ex) {
                Util.Error(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Returns a fresh Health filled from the row with this ID; when no row matches, it comes
        /// back with Id 0, numeric fields 0 and strings null. MoodLevelAndDate is never set here.
        /// </summary>
        public static Health GetById(SQLiteConnection conn, long id)
        {
            Health item = new Health();
            try {
                string sqlText = "SELECT * FROM HEALTH WHERE ID = " + id.ToString();
                SQLiteCommand command = new SQLiteCommand(sqlText, conn);
                SQLiteDataReader reader = command.ExecuteReader();

                // ID is the primary key, so this loop runs at most once.
                while (reader.Read()) {
                    // Id is copied from the argument inside the loop, so the returned Id is 0
                    // whenever no row was read.
                    item.Id = id;
                    item.MoodLevel = (string)reader["MOOD_LEVEL"];
                    item.AnxietyLevel = (string)reader["ANXIETY_LEVEL"];
                    item.StressLevel = (string)reader["STRESS_LEVEL"];
                    item.HealthDate = (string)reader["HEALTH_DATE"];
                    item.PatientId = (long)reader["PATIENT_ID"];
                    item.Notes = (string)reader["NOTES"];
                    item.MedicationId = (long)reader["MEDICATION_ID"];
                    item.BloodPressure = (string)reader["BLOOD_PRESSURE"];
                    item.Pulse = (string)reader["PULSE"];
                    item.Weight = (string)reader["WEIGHT"];
                    item.A1c = (string)reader["A1C"];
                }
            } catch (Exception ex) {
                Util.Error(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
            return item;
        }

        /// <summary>
        /// Adds mood as a new row and returns the ID SQLite gave it, read back as the largest ID in
        /// the table; 0 means the insert or the read-back threw.
        /// </summary>
        public static int Insert(SQLiteConnection conn, Health mood)
        {
            long insertId = 0;
            try {
                string sqlText = "INSERT INTO HEALTH ( ";
                sqlText += "ID, PATIENT_ID, MOOD_LEVEL, ANXIETY_LEVEL, STRESS_LEVEL, HEALTH_DATE, NOTES, MEDICATION_ID, BLOOD_PRESSURE, PULSE, WEIGHT, A1C ) ";
                sqlText += "VALUES ( ";
                // Passing null for the AUTOINCREMENT key makes SQLite choose the next ID, so
                // mood.Id plays no part in the insert.
                sqlText += "null, ";
                sqlText += mood.PatientId.ToString() + ", ";
                sqlText += "@MOOD_LEVEL, ";
                sqlText += "@ANXIETY_LEVEL, ";
                sqlText += "@STRESS_LEVEL, ";
                sqlText += "@HEALTH_DATE, ";
                sqlText += "@NOTES, ";
                sqlText += mood.MedicationId.ToString() + ", ";
                sqlText += "@BLOOD_PRESSURE, ";
                sqlText += "@PULSE, ";
                sqlText += "@WEIGHT, ";
                sqlText += "@A1C ";
                sqlText += ")";

                SQLiteCommand command = new SQLiteCommand(sqlText, conn);
                command.Parameters.AddWithValue("@MOOD_LEVEL", mood.MoodLevel);
                command.Parameters.AddWithValue("@ANXIETY_LEVEL", mood.AnxietyLevel);
                command.Parameters.AddWithValue("@STRESS_LEVEL", mood.StressLevel);
                command.Parameters.AddWithValue("@HEALTH_DATE", mood.HealthDate);
                command.Parameters.AddWithValue("@NOTES", mood.Notes);
                command.Parameters.AddWithValue("@BLOOD_PRESSURE", mood.BloodPressure);
                command.Parameters.AddWithValue("@PULSE", mood.Pulse);
                command.Parameters.AddWithValue("@WEIGHT", mood.Weight);
                command.Parameters.AddWithValue("@A1C", mood.A1c);
                command.ExecuteNonQuery();

                // With AUTOINCREMENT the new row holds the largest ID, so MAX(ID) read straight
                // after the insert yields it; if IDs 1 to 4 were ever used, the new row is 5 and
                // MAX_ID reads 5.
                sqlText = "SELECT MAX(ID) as MAX_ID FROM HEALTH";
                command = new SQLiteCommand(sqlText, conn);
                SQLiteDataReader reader = command.ExecuteReader();
                while (reader.Read()) {
                    insertId = (long)reader["MAX_ID"];
                }
            } catch (Exception ex) {
                Util.Error(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
            // The cast to int keeps the low 32 bits of the key, so the value equals the row ID
            // only while IDs stay within int range.
            return (int)insertId;
        }
    }
}
