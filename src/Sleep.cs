// STUB: placeholder until the real class is written
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Windows.Forms;

namespace ObmeLio
{
    class Sleep { public long Id, PatientId; public string Date, FromTime, ToTime, Awakenings, Notes;
        public static void CreateTable(SQLiteConnection c) {} public static Sleep GetById(SQLiteConnection c, long p) { return null; } public static void Insert(SQLiteConnection c, Sleep p) {} public static void Update(SQLiteConnection c, Sleep p) {} }
}
