// STUB: placeholder until the real class is written
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Windows.Forms;

namespace ObmeLio
{
    class Password { public long Id, PatientId, Type; public string Title, Pwd, Url, Username, Notes;
        public static void CreateTable(SQLiteConnection c) {} public static Password GetMasterByPatientId(SQLiteConnection c, long p) { return null; }
        public static Password GetById(SQLiteConnection c, long p) { return null; } public static void Insert(SQLiteConnection c, Password p) {} public static void Update(SQLiteConnection c, Password p) {}
        public static void DeleteById(SQLiteConnection c, long p) {} public static List<Password> GetAllByPasswordSearch(SQLiteConnection c, long p, string s) { return null; } }
}
