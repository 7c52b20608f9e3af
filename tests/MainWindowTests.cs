/*
 * Tests the main window itself: its start state, a first start in a separate application domain,
 * and adding, editing and deleting patients. It also covers the per-patient choice of tabs and
 * themes, and the closing and collecting of dialogs. It shares AppFixture with the other "App"
 * tests, so steps that change shared state (selection, Enabled, theme, tabs) put it back or don't
 * depend on it. Count runs SQL on the main window's connection with @id bound. FirstStartRunner
 * runs a second copy with its own statics on a fresh data folder, leaving the running copy's
 * database alone.
 */
using System;
using System.Data.SQLite;
using System.IO;
using System.Threading;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace ObmeLio.Tests
{
    [Collection("App")]
    public class MainWindowTests
    {
        private readonly AppFixture app;
        /// <summary>
        /// The main window's type, used to read its static fields.
        /// </summary>
        private static readonly Type Main = typeof(global::ObmeLio.ObmeLio);

        public MainWindowTests(AppFixture app)
        {
            this.app = app;
        }

        private static SQLiteConnection Conn => global::ObmeLio.ObmeLio.conn;

        private static ComboBox ThemeBox(AppFixture app) => AppFixture.Field<ComboBox>(app.Main, "themeComboBox");

        private static long Count(string sql, long id = 0)
        {
            var cmd = new SQLiteCommand(sql, Conn);
            cmd.Parameters.AddWithValue("@id", id);
            return Convert.ToInt64(cmd.ExecuteScalar());
        }

        /// <summary>
        /// The main window's tab control, read as a field of its type.
        /// </summary>
        private static TabControl Tabs => (TabControl)AppFixture.Field(Main, "tabControl");

        private static T Ctl<T>(object form, string name) => AppFixture.Field<T>(form, name);

        /// <summary>
        /// Clicks the first button with exactly that text; First throws if there is none.
        /// </summary>
        private static void ClickButton(Form form, string text)
        {
            AppFixture.Click(AppFixture.AllControls(form).OfType<Button>().First(b => b.Text == text));
        }

        // The form the main window opened with Show()
        private static AddPatientForm OpenedPatientForm()
        {
            return Application.OpenForms.OfType<AddPatientForm>().Last();
        }

        /// <summary>
        /// Selects the patient, scrolls them to the top of the list and double-clicks 5 pixels in
        /// from the left of their row, at half its height, so the click falls on that item.
        /// </summary>
        private void DoubleClickPatient(long id)
        {
            app.SelectPatient(id);
            app.Run(() =>
            {
                ListBox list = app.PatientListBox;
                list.TopIndex = list.SelectedIndex;
                Rectangle r = list.GetItemRectangle(list.SelectedIndex);
                AppFixture.Call(app.Main, "PatientList_DoubleClicked", list,
                    new MouseEventArgs(MouseButtons.Left, 2, r.X + 5, r.Y + r.Height / 2, 0));
            });
        }

        [Fact]
        public void ReturningUserStartsWithTheirPatientAndTabs()
        {
            // Other tests may have changed the selection since the start
            var names = app.Run(() => app.PatientListBox.Items.Cast<Patient>().Select(p => p.LastName).ToList());
            Assert.Equal(names.OrderBy(n => n, StringComparer.Ordinal), names);
            app.SelectPatient(app.PatientId);
            Assert.Equal(app.PatientId, app.SelectedPatientId());
            // A patient with no tab choice of their own gets all 20 pages.
            Assert.Equal(20, app.Run(() => Tabs.TabPages.Count));
            Assert.Empty(app.TakeDialogs());
        }

        // Runs a second copy of the program in its own application domain (own static fields) on
        // a fresh data folder, answering the licence and the first patient's form as a person would.
        public class FirstStartRunner : MarshalByRefObject
        {
            /// <summary>
            /// Runs the program on its own STA thread, which WinForms needs. A timer polling every
            /// 100 ms answers whatever forms are open, and each step is added to result. Join waits
            /// at most 60000 ms; on timeout "timeout" is appended to what was logged so far.
            /// </summary>
            public string Start(string eulaButton)
            {
                string result = "";
                var thread = new Thread(() =>
                {
                    try
                    {
                        var main = new global::ObmeLio.ObmeLio();
                        bool shown = false;
                        // Set once the main window is first shown, which ends the run on the next
                        // tick.
                        main.Shown += (s, e) => shown = true;
                        var timer = new System.Windows.Forms.Timer { Interval = 100 };
                        timer.Tick += (s, e) =>
                        {
                            foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                            {
                                // The licence form is answered with the button passed in.
                                if (f is EULAForm)
                                {
                                    ClickButton(f, eulaButton);
                                    result += "licence;";
                                }
                                else if (f is AddPatientForm && f.Modal)
                                {
                                    Ctl<TextBox>(f, "firstNameTextBox").Text = "Fay";
                                    Ctl<TextBox>(f, "lastNameTextBox").Text = "First";
                                    AppFixture.Click(Ctl<Button>(f, "saveButton"));
                                    result += "patient form;";
                                }
                                else if (f.Modal)
                                {
                                    result += f.GetType().Name + ";";
                                    f.Close();
                                }
                            }
                            if (shown)
                            {
                                // The runner's domain has its own statics, so this reads that
                                // copy's patient list and tabs, not the shared window's.
                                result += "shown " + string.Join(",", ((ListBox)AppFixture.Field(Main, "patientListBox")).Items.Cast<Patient>().Select(p => p.LastNameFirstName))
                                    + " with " + Tabs.TabPages.Count + " tabs, enabled " + main.Enabled + ";";
                                // Ends Application.Run on this thread, after which "ended" is
                                // logged.
                                Application.ExitThread();
                            }
                        };
                        timer.Start();
                        Application.Run(main);
                        // Also reached when the program closes itself, as after Disagree.
                        result += "ended";
                    }
                    catch (Exception e)
                    {
                        // The exception text goes into result, so a failed assertion shows it.
                        result += e.ToString();
                    }
                });
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
                return thread.Join(60000) ? result : result + "timeout";
            }
        }

        [Fact]
        public void FirstStartAsksForTheLicenceThenForTheFirstPatient()
        {
            // A new folder each run, so the program sees a first start.
            string dataDir = Path.Combine(Path.GetTempPath(), "obmelio-first-" + Guid.NewGuid().ToString("N"));
            string appData = Environment.GetEnvironmentVariable("APPDATA");
            // APPDATA is set before the runner is made, so the copy in the new domain uses the
            // fresh folder. The finally block restores it and unloads the domain even if the start
            // fails.
            Func<string, string> start = button =>
            {
                AppDomain domain = AppDomain.CreateDomain("FirstStart", null, AppDomain.CurrentDomain.SetupInformation);
                try
                {
                    Environment.SetEnvironmentVariable("APPDATA", dataDir);
                    // FirstStartRunner is a MarshalByRefObject, so it lives in the new domain and
                    // this is a proxy; the string comes back by value.
                    var runner = (FirstStartRunner)domain.CreateInstanceAndUnwrap(typeof(FirstStartRunner).Assembly.FullName, typeof(FirstStartRunner).FullName);
                    return runner.Start(button);
                }
                finally
                {
                    Environment.SetEnvironmentVariable("APPDATA", appData);
                    AppDomain.Unload(domain);
                }
            };
            Func<string, long> count = sql =>
            {
                // Opens the database file the second copy wrote under the fresh folder, separate
                // from the shared connection.
                using (var conn = new SQLiteConnection("Data Source=" + dataDir + "\\ObmeLio\\obmelio.db"))
                {
                    conn.Open();
                    return Convert.ToInt64(new SQLiteCommand(sql, conn).ExecuteScalar());
                }
            };

            // Disagree ends the program before any table but the licence's is made
            Assert.Equal("licence;ended", start("Disagree"));
            // Disagree stores no licence row.
            Assert.Equal(0, count("SELECT COUNT(*) FROM EULA"));
            Assert.Equal(0, count("SELECT COUNT(*) FROM sqlite_master WHERE name = 'PATIENT'"));

            // The next start asks again; Agree is stored and the first patient's form follows
            Assert.Equal("licence;patient form;shown First, Fay with 20 tabs, enabled True;ended", start("Agree"));
            Assert.Equal(1, count("SELECT COUNT(*) FROM EULA WHERE AGREE = 1"));
            // The first patient gets one row per tab.
            Assert.Equal(20, count("SELECT COUNT(*) FROM CUSTOM_USE_TAB"));
        }

        [Fact]
        public void AddPatientListsThemWithAllTabsAndDefaultCategories()
        {
            // Drops older boxes, so the Empty check at the end covers only this test.
            app.TakeDialogs();
            long id = app.Run(() =>
            {
                // The handler opens the patient form with Show, not modally, so it is found among
                // the open forms.
                AppFixture.Call(app.Main, "AddNewPatientButtonClicked", null, EventArgs.Empty);
                AddPatientForm form = OpenedPatientForm();
                Ctl<TextBox>(form, "firstNameTextBox").Text = "Nora";
                Ctl<TextBox>(form, "lastNameTextBox").Text = "Newcomb";
                Ctl<TextBox>(form, "cityTextBox").Text = "Lyon";
                AppFixture.Click(Ctl<Button>(form, "saveButton"));
                // Saving closes and disposes the form.
                Assert.True(form.IsDisposed);
                // With the default @id of 0 this is the largest patient id, the patient just
                // saved.
                return Count("SELECT MAX(ID) FROM PATIENT WHERE ID > @id");
            });
            app.Run(() =>
            {
                Assert.Contains("Newcomb, Nora", app.PatientListBox.Items.Cast<Patient>().Select(p => p.LastNameFirstName));
                Assert.Equal("Lyon", Patient.GetById(Conn, id).City);
                Assert.Equal(20, Count("SELECT COUNT(*) FROM CUSTOM_USE_TAB WHERE PATIENT_ID = @id", id));
                // Every category table gets exactly one "NO CATEGORY" row for the new patient.
                foreach (string table in new[] { "TODO_CATEGORY", "GOAL_CATEGORY", "EXERCISE_CATEGORY", "EXPENSE_CATEGORY",
                    "ACTIVITY_CATEGORY", "BOOKMARK_CATEGORY", "SCRAPBOOK_CATEGORY" })
                {
                    Assert.Equal(1, Count("SELECT COUNT(*) FROM " + table + " WHERE NAME = 'NO CATEGORY' AND PATIENT_ID = @id", id));
                }
            });
            app.SelectPatient(id);
            app.Run(() =>
            {
                Assert.Equal(20, Tabs.TabPages.Count);
                AddGoalForm goalForm = new AddGoalForm(id, 0);
                // The goal form's combo box is read as a field of its type.
                Assert.Contains("NO CATEGORY", AppFixture.Field<ComboBox>(typeof(AddGoalForm), "categoryComboBox").Items.Cast<string>());
                goalForm.Dispose();
                // The task form adds "NO CATEGORY" itself, so it is offered once
                using (AddTaskForm taskForm = new AddTaskForm(0, id, 0, 0))
                {
                    // The task form fills its categories when the box is clicked; its own "NO
                    // CATEGORY" must not be listed twice.
                    AppFixture.Call(taskForm, "CategoryComboBoxClicked", null, EventArgs.Empty);
                    Assert.Equal(new[] { "NO CATEGORY" }, Ctl<ComboBox>(taskForm, "categoryComboBox").Items.Cast<string>());
                }
            });
            Assert.Empty(app.TakeDialogs());
        }

        [Fact]
        public void DoubleClickEditsThePatientWithoutAddingOne()
        {
            long id = app.NewPatient("Ed", "Editable");
            app.TakeDialogs();
            DateTime dob = new DateTime(1980, 5, 17);
            DoubleClickPatient(id);
            long patients = app.Run(() =>
            {
                // Patient count before saving, to show the edit adds no row.
                long before = Count("SELECT COUNT(*) FROM PATIENT WHERE ID > @id");
                AddPatientForm form = OpenedPatientForm();
                Assert.Equal("Ed", Ctl<TextBox>(form, "firstNameTextBox").Text);
                Assert.Equal("Editable", Ctl<TextBox>(form, "lastNameTextBox").Text);
                Ctl<TextBox>(form, "lastNameTextBox").Text = "Edited";
                Ctl<TextBox>(form, "emailTextBox").Text = "ed@example.org";
                // The date of birth is stored as ticks in a string, which is parsed back below.
                Ctl<DateTimePicker>(form, "dobDateTimePicker").Value = dob;
                AppFixture.Click(Ctl<Button>(form, "saveButton"));
                return before;
            });
            app.Run(() =>
            {
                Patient p = Patient.GetById(Conn, id);
                Assert.Equal("Edited", p.LastName);
                Assert.Equal("ed@example.org", p.Email);
                Assert.Equal(dob.Date, new DateTime(long.Parse(p.DOB)).Date);
                // The count is unchanged, so the save updated the patient.
                Assert.Equal(patients, Count("SELECT COUNT(*) FROM PATIENT WHERE ID > @id"));
                Assert.Equal(20, Count("SELECT COUNT(*) FROM CUSTOM_USE_TAB WHERE PATIENT_ID = @id", id));
                Assert.Contains("Edited, Ed", app.PatientListBox.Items.Cast<Patient>().Select(x => x.LastNameFirstName));
                // Opened again, the form shows the stored date of birth
                using (AddPatientForm again = new AddPatientForm(id, false))
                {
                    Assert.Equal(dob.Date, Ctl<DateTimePicker>(again, "dobDateTimePicker").Value.Date);
                }
            });
            Assert.Empty(app.TakeDialogs());
        }

        [Fact]
        public void InvoiceEditOfSenderRefreshesTheInvoiceAddress()
        {
            long id = app.NewPatient("Ivy", "Invoicer");
            app.TakeDialogs();
            app.Run(() =>
            {
                // The invoice is made for this patient; its Edit button opens the sender's patient
                // form.
                GenerateInvoiceForm invoice = new GenerateInvoiceForm(id, 0, 0);
                ClickButton(invoice, "Edit");
                AddPatientForm form = OpenedPatientForm();
                Ctl<TextBox>(form, "addr1TextBox").Text = "12 Harbour Road";
                AppFixture.Click(Ctl<Button>(form, "saveButton"));
                // After the save, the open invoice's sender box shows the new address line.
                Assert.Contains("12 Harbour Road", AppFixture.Field<TextBox>(typeof(GenerateInvoiceForm), "fromTextBox").Text);
                invoice.Dispose();
            });
            Assert.Empty(app.TakeDialogs());
        }

        [Fact]
        public void DeletePatientAfterTheQuestionRemovesTheirRows()
        {
            long id = app.NewPatient("Dee", "Doomed");
            app.SelectPatient(id);
            app.TakeDialogs();
            app.Run(() =>
            {
                // One health row, to check that deleting the patient also removes it.
                Count("INSERT INTO HEALTH (PATIENT_ID, HEALTH_DATE, NOTES) VALUES (@id, '0', 'x')", id);
            });

            // No keeps the patient
            app.Answer("No");
            app.Run(() => AppFixture.Call(app.Main, "RemovePatientButtonClicked", null, EventArgs.Empty));
            // The No answer's question is the only box.
            Assert.Single(app.TakeDialogs());
            Assert.Equal(1, app.Run(() => Count("SELECT COUNT(*) FROM PATIENT WHERE ID = @id", id)));

            app.Answer("Yes");
            app.Run(() => AppFixture.Call(app.Main, "RemovePatientButtonClicked", null, EventArgs.Empty));
            var dialogs = app.TakeDialogs();
            Assert.Single(dialogs);
            // No error box was shown during the delete.
            Assert.DoesNotContain(dialogs, d => d.StartsWith("ErrorForm"));
            app.Run(() =>
            {
                Assert.Equal(0, Count("SELECT COUNT(*) FROM PATIENT WHERE ID = @id", id));
                // Their health and tab rows are removed too.
                Assert.Equal(0, Count("SELECT COUNT(*) FROM HEALTH WHERE PATIENT_ID = @id", id));
                Assert.Equal(0, Count("SELECT COUNT(*) FROM CUSTOM_USE_TAB WHERE PATIENT_ID = @id", id));
                Assert.DoesNotContain(id, app.PatientListBox.Items.Cast<Patient>().Select(p => p.Id));
                // The first remaining patient becomes the active one
                Assert.Equal(0, app.PatientListBox.SelectedIndex);
                // The active patient field follows the new selection.
                Assert.Equal(((Patient)app.PatientListBox.SelectedItem).Id, AppFixture.Field<long>(Main, "activePatientId"));
            });
        }

        [Fact]
        public void CustomizeShowsOnlyTheChosenTabs()
        {
            long id = app.NewPatient("Cus", "Tomizer");
            app.SelectPatient(id);
            app.TakeDialogs();
            app.Run(() =>
            {
                CustomUseTabSelectionForm form = new CustomUseTabSelectionForm(id);
                // The form fits inside the screen's client area.
                AppFixture.AssertInsideClientArea(form);
                // A patient who never chose tabs has every box checked.
                Assert.True(Ctl<CheckBox>(form, "sleepCheckBox").Checked);
                // Clear all unchecks every box, then only two are checked again.
                Ctl<RadioButton>(form, "clearAllRadioButton").Checked = true;
                Ctl<CheckBox>(form, "journalCheckBox").Checked = true;
                Ctl<CheckBox>(form, "sleepCheckBox").Checked = true;
                AppFixture.Click(Ctl<Button>(form, "saveButton"));

                // Only the two chosen pages remain, compared by type name in sorted order.
                Assert.Equal(new[] { "JournalTabPage", "SleepTabPage" },
                    Tabs.TabPages.Cast<TabPage>().Select(t => t.GetType().Name).OrderBy(n => n).ToArray());
                // Only the chosen tabs are stored.
                Assert.Equal(2, Count("SELECT COUNT(*) FROM CUSTOM_USE_TAB WHERE PATIENT_ID = @id", id));
            });
            // Another patient keeps all tabs, and coming back shows the choice again
            app.SelectPatient(app.PatientId);
            Assert.Equal(20, app.Run(() => Tabs.TabPages.Count));
            app.SelectPatient(id);
            Assert.Equal(2, app.Run(() => Tabs.TabPages.Count));
            Assert.Empty(app.TakeDialogs());

            // The Customize button's dialog opens with that choice; saving it keeps it
            app.Answer("Save");
            app.Run(() =>
            {
                // Enabled is set first, so the check below shows the handler leaves the window
                // usable after its dialog.
                app.Main.Enabled = true;
                AppFixture.Call(app.Main, "CustomizeUseButtonClicked", null, EventArgs.Empty);
            });
            // The one recorded box is the customize form itself.
            Assert.StartsWith("CustomUseTabSelectionForm", Assert.Single(app.TakeDialogs()));
            app.Run(() =>
            {
                Assert.Equal(2, Tabs.TabPages.Count);
                Assert.True(app.Main.Enabled);
            });
        }

        [Fact]
        public void ThemesApplyAndAreStoredPerPatient()
        {
            long first = app.NewPatient("Thea", "Themed");
            long second = app.NewPatient("Theo", "Themed");
            app.SelectPatient(first);
            app.TakeDialogs();
            // Each entry pairs a theme name with its stored number and the window's expected
            // background.
            var themes = new[] { ("Dark", 1L, Color.Black), ("White", 2L, Color.White), ("Classic", 0L, SystemColors.Control), ("Submarine", 3L, Color.Black) };
            foreach (var (name, value, back) in themes)
            {
                app.Run(() =>
                {
                    ThemeBox(app).SelectedItem = name;
                    // Choosing a theme sets the static current theme and stores it for the
                    // selected patient.
                    Assert.Equal(value, global::ObmeLio.ObmeLio.THEME_CURRENT);
                    Assert.Equal(value, Theme.GetByPatientId(Conn, first).CurrentTheme);
                    Assert.Equal(back.ToArgb(), app.Main.BackColor.ToArgb());
                });
            }

            // The second patient's own choice must not change the first patient's.
            app.SelectPatient(second);
            app.Run(() => ThemeBox(app).SelectedItem = "Dark");
            app.SelectPatient(first);
            app.Run(() =>
            {
                // Coming back to the first patient restores their last theme, and the second
                // patient's choice stays stored.
                Assert.Equal("Submarine", ThemeBox(app).SelectedItem);
                Assert.Equal(3L, global::ObmeLio.ObmeLio.THEME_CURRENT);
                Assert.Equal(1L, Theme.GetByPatientId(Conn, second).CurrentTheme);
                // Classic is restored, so later tests see the default colours.
                ThemeBox(app).SelectedItem = "Classic";
            });
            Assert.Empty(app.TakeDialogs());
        }

        [Fact]
        public void DialogsClosedAfterAMessageBoxAreDisposedAndCollectingLeavesTheProgramRunning()
        {
            long id = app.NewPatient("Gil", "Collector");
            app.SelectPatient(id);
            // Earlier tests may have left the window disabled.
            app.Run(() => app.Main.Enabled = true);
            app.TakeDialogs();
            object bookmarks = AppFixture.Field(Main, "bookmarkTabPage");
            object scrapbooks = AppFixture.Field(Main, "scrapbookTabPage");
            // Three rounds, each saving an empty bookmark and an empty scrapbook: Save raises a
            // message box, and both it and the dialog are closed.
            for (int i = 0; i < 3; i++)
            {
                // Save with an empty title; the box and then the dialog are closed
                app.Answer("Save");
                app.Run(() => AppFixture.Call(bookmarks, "AddNewButtonClicked", null, EventArgs.Empty));
                Assert.True(app.LastModal is AddBookmarkForm && app.LastModal.IsDisposed);
                app.Answer("Save");
                app.Run(() => AppFixture.Call(scrapbooks, "AddScrapbookButtonClicked", null, EventArgs.Empty));
                Assert.True(app.LastModal is AddScrapbookForm && app.LastModal.IsDisposed);
            }
            // Two message boxes per round, three rounds: 6.
            Assert.Equal(6, app.TakeDialogs().Count(d => d.StartsWith("MessageBoxForm")));
            // Collecting and running finalizers repeatedly clears out the closed dialogs; the
            // window must still be enabled afterwards.
            for (int i = 0; i < 3; i++)
            {
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
            Assert.True(app.Run(() => app.Main.Enabled));
        }

        [Fact]
        public void AboutBoxShowsTheVersion()
        {
            app.TakeDialogs();
            // Other tests' dialogs may have left it disabled
            app.Run(() => app.Main.Enabled = true);
            // The about box is closed with its OK button.
            app.Answer("OK");
            app.Run(() => AppFixture.Call(app.Main, "ShowAboutBox", null, EventArgs.Empty));
            string about = Assert.Single(app.TakeDialogs());
            Assert.StartsWith("AboutBoxForm", about);
            // The box's text contains the program's VERSION constant.
            Assert.Contains(global::ObmeLio.ObmeLio.VERSION, about);
            // Its OK button leaves the main window usable
            Assert.True(app.Run(() => app.Main.Enabled));
        }
    }
}
