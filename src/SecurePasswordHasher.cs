// STUB: placeholder until the real class is written
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Windows.Forms;

namespace ObmeLio
{
    class SecurePasswordHasher { public static string Hash(string a) { return null; } public static bool Verify(string a, string b) { return false; } }
}
