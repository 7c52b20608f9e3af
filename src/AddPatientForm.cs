// STUB: placeholder until the real class is written
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Windows.Forms;

namespace ObmeLio
{
    public class AddPatientForm : Form { public AddPatientForm(long a, bool b) {} public static void LoadCategories() {} public static void LoadExerciseCategories() {} }
}
