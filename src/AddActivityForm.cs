// STUB: placeholder until the real class is written
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Windows.Forms;

namespace ObmeLio
{
    public class AddActivityForm : Form { public AddActivityForm(long a, long b) {} public static void LoadCategories() {} public static void LoadExerciseCategories() {} }
}
