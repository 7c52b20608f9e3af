// STUB: placeholder until the real class is written
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Windows.Forms;

namespace ObmeLio
{
    class SleepTabPage : TabPage { public void SetActivePatientId(long id) {} public static void LoadList() {} }
}
