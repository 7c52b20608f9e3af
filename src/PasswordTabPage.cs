// STUB: placeholder until the real class is written
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Windows.Forms;

namespace ObmeLio
{
    class PasswordTabPage : TabPage { public void SetActivePatientId(long id) {} public static void LoadList(string s) {} public static void UpdateMasterPasswordButtons() {} }
}
