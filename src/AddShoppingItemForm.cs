// STUB: placeholder until the real class is written
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Windows.Forms;

namespace ObmeLio
{
    public class AddShoppingItemForm : Form { public AddShoppingItemForm(long a, long b, long c) {} public static void LoadCategories() {} public static void LoadExerciseCategories() {} }
}
