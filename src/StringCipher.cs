// STUB: placeholder until the real class is written
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Windows.Forms;

namespace ObmeLio
{
    class StringCipher { public static string Encrypt(string a, string b) { return null; } public static string Decrypt(string a, string b) { return null; } }
}
