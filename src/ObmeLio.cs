using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SQLite;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace ObmeLio
{
    /// <summary>
    /// Main window. It holds one connection, one tab control and one instance of each tab page in
    /// static fields, and those pages are reused for every patient. The *_TAB constants are the
    /// TabId values matched against CustomUseTab rows in ShowCustomTabs, and the THEME_* constants
    /// are the values stored per patient in the THEME table. DrawTab, SetTheme and
    /// InitThemeComboBox switch on the THEME_* constants, so changing a constant's value means
    /// changing any stored rows too. NUM_TABS counts the tab constants 0 to 19.
    /// </summary>
    public class ObmeLio : Form
    {
        /////////////////////////////////////////////////////////////////////////
        /// Global Variables
        /// 

        // Version number of this app
        public static String VERSION = "ObmeLio Version 1.0.9 beta";

        // Version number of the Database
        public static long DATABASE_VERSION;

        // Switch To Turn On/Off debug messages
        public static long DEBUG = 0;

        // Reference to the database connection
        public static SQLiteConnection conn = null;

        // Reference to the patient list box visible on the left hand side of the main dashboard
        private static ListBox patientListBox = null;

        // Reference to the top level tab control
        private static TabControl tabControl = null;

        // Each tab has it own object
        private static HealthTabPage healthTabPage = null;
        private static MedicationTabPage medicationTabPage = null;
        private static HealthGraphTabPage healthGraphTabPage = null;
        private static JournalTabPage journalTabPage = null;
        private static MealTabPage mealTabPage = null;
        private static ToDoTabPage todoTabPage = null;
        private static ExerciseTabPage exerciseTabPage = null;
        private static ExpensesTabPage expensesTabPage = null;
        private static ShoppingListTabPage shoppingListTabPage = null;
        private static ContactTabPage contactTabPage = null;
        private static GoalTabPage goalTabPage = null;
        private static PasswordTabPage passwordTabPage = null;
        private static ActivityTabPage activityTabPage = null;
        private static SleepTabPage sleepTabPage = null;
        private static BookmarkTabPage bookmarkTabPage = null;
        private static ScrapbookTabPage scrapbookTabPage = null;
        private static BackupTabPage backupTabPage = null;
        private static CalendarTabPage calendarTabPage = null;
        private static InteractionTabPage interactionTabPage = null;
        private static TimeLogTabPage timeLogTabPage = null;

        // Global Font
        Font globalFont = new Font("Microsoft Sans Serif", 12.0f, FontStyle.Regular);

        // The id of the patient that is currently active and whose data is visible in each tab of the tab control
        private static long activePatientId;

        // Button to customize what tabs to display
        private Button customizeButton = null;

        // Styling
        public const long THEME_CLASSIC = 0;
        public const long THEME_BLACK = 1;
        public const long THEME_WHITE = 2;
        public const long THEME_SUBMARINE = 3;

        // Current Theme
        public static long THEME_CURRENT = ObmeLio.THEME_WHITE;

        private ComboBox themeComboBox = null;

        private ProgressForm progress;

        // These constants represent our indexes in the tabpage array
        public const long HEALTH_TAB = 0;
        public const long MEDICATION_TAB = 1;
        public const long HEALTH_GRAPH_TAB = 2;
        public const long JOURNAL_TAB = 3;
        public const long MEAL_TAB = 4;
        public const long TODO_TAB = 5;
        public const long EXERCISE_TAB = 6;
        public const long EXPENSES_TAB = 7;
        public const long SHOPPING_LIST_TAB = 8;
        public const long CONTACTS_TAB = 9;
        public const long GOAL_TAB = 10;
        public const long PASSWORD_TAB = 11;
        public const long ACTIVITY_TAB = 12;
        public const long SLEEP_TAB = 13;
        public const long BOOKMARKS_TAB = 14;
        public const long SCRAPBOOK_TAB = 15;
        public const long BACKUP_TAB = 16;
        public const long CALENDAR_TAB = 17;
        public const long INTERACTION_TAB = 18;
        public const long TIME_TRACKER_TAB = 19;

        // This constant represents how many total tabs there are in our tabpage array
        public const long NUM_TABS = 20;

        // Main designer container object
        private System.ComponentModel.IContainer components = null;

        // Constructor
        public ObmeLio()
        {
            InitializeComponent();
            // The path is relative to the process working directory, so the icons folder must be
            // found from there or the constructor throws.
            this.Icon = new Icon(".\\icons\\app-icon.ico");
            // Runs in the constructor, before Load, so the Customize button exists before the tabs
            // and patient list are built.
            MakeButtons();
        }

        ///////////////////////////////////////////////////////////////////////////////
        /// Event Handler Methods
        /// 

        // Show about box
        private void ShowAboutBox(Object sender, EventArgs evt)
        {
            AboutBoxForm aboutBoxForm = new AboutBoxForm();
            aboutBoxForm.ShowDialog();
            aboutBoxForm.Dispose();
        }

        // When the add patient button is clicked, reset all the fields so adding a new patient
        // doesn't bring along the data from the last added patient
        private void AddNewPatientButtonClicked(Object sender, EventArgs e)
        {
            bool editButtonMode = false;
            // Id 0 opens the form for a new patient. The form is not modal here, unlike the
            // first-run case in ObmeLio_Load.
            AddPatientForm addPatientForm = new AddPatientForm(0, editButtonMode);
            addPatientForm.Show();
        }

        // When the delete patient button is clicked
        private void RemovePatientButtonClicked(Object sender, EventArgs evt)
        {
            // Confirmation is asked before checking the selection, so answering yes with nothing
            // selected deletes nothing.
            if (Util.AreYouSure("You are about to Delete a User/Patient, are you sure you want to do this?  This action cannot be undone.") == true)
            {
                int index = patientListBox.SelectedIndex;
                if (index != -1)
                {
                    // Get the selected patient
                    Patient selectedPatient = (Patient)patientListBox.SelectedItem;

                    // Delete from database
                    Patient.DeleteById(conn, selectedPatient.Id);

                    // Delete from list box
                    patientListBox.Items.RemoveAt(index);

                }

                // Selecting index 0 fires SelectedIndexChanged, so the first remaining patient
                // becomes active. An empty list leaves nothing selected.
                if (patientListBox.Items.Count > 0)
                {
                    // This will select the first item in the list
                    patientListBox.SelectedIndex = 0;
                }
            }
        }

        // This function refreshes the patients displayed in the patient list at the left of the application
        public static void LoadPatientList()
        {
            patientListBox.Items.Clear();

            // Sorted by last name, so index 0 is always the alphabetically first patient, and that
            // is the one selected after a reload or deletion.
            String sql = "SELECT * FROM PATIENT ORDER BY LAST_NAME ";
            SQLiteCommand cmd = new SQLiteCommand(sql, conn);
            SQLiteDataReader r = cmd.ExecuteReader();
            while (r.Read())
            {
                Patient patient = new Patient();

                // ID must come back as an integer and both names as non-NULL text, or these casts
                // throw.
                patient.Id = (long)r["ID"];
                patient.LastName = (String)r["LAST_NAME"];
                patient.FirstName = (String)r["FIRST_NAME"];
                // This is the list box DisplayMember, so LAST_NAME "Doe" and FIRST_NAME "Jane"
                // show as "Doe, Jane".
                patient.LastNameFirstName = patient.LastName + ", " + patient.FirstName;

                patientListBox.Items.Add(patient);
            }

            // Once the SelectedIndexChanged handler is attached, this selection makes the first
            // patient active and reloads every tab for them.
            if (patientListBox.Items.Count > 0)
            {
                // This will select the first item in the list and display his or her health info
                patientListBox.SelectedIndex = 0;
            }
        }

        // When the patient list is double clicked on
        private void PatientList_DoubleClicked(Object sender, MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                Debug.WriteLine("PatientLIstDoubleClicked() Mouse Double Clicked");

                // Is the mouse over a valid location in the list box ?
                int index = patientListBox.IndexFromPoint(e.Location);
                // IndexFromPoint returns -1 for a click below the last item. The patient used
                // below is SelectedItem, which the first click of the double-click has already
                // selected.
                if (index != -1)
                {
                    Patient selectedPatient = (Patient)patientListBox.SelectedItem;
                    setActivePatientId(selectedPatient.Id);

                    bool editButtonMode = false;
                    AddPatientForm addPatientForm = new AddPatientForm(selectedPatient.Id, editButtonMode);
                    addPatientForm.Show();
                }
                else
                {
                    //Not valid, so deselect
                    patientListBox.ClearSelected();
                }
            }
        }

        // This event gets fired when someone clicks on an item in the patient list. It does not get called when someone
        // double clicks so we only have to worry about loading for patients that have already been created
        private void PatientList_SelectedIndexChanged(Object sender, EventArgs e)
        {
            int index = patientListBox.SelectedIndex;
            // SelectedIndexChanged also fires with -1 when the list is cleared or deselected, so
            // that case must be ignored.
            if (index != -1)
            {
                Patient selectedPatient = (Patient)patientListBox.SelectedItem;
                if (selectedPatient.Id != activePatientId)
                {
                    setActivePatientId(selectedPatient.Id);
                }

                // Save the selected patient id
                activePatientId = selectedPatient.Id;

            }
        }


        /////////////////////////////////////////////////////////////////////////////////
        /// Generic Helper Methods
        private static void Connect()
        {
            try
            {
                // Create path ahead of time
                Directory.CreateDirectory(System.Environment.GetEnvironmentVariable("APPDATA") + "\\ObmeLio");

                string source = "Data Source=" + System.Environment.GetEnvironmentVariable("APPDATA")
                    + "\\ObmeLio\\obmelio.db";
                conn = new SQLiteConnection(source);
                conn.Open();
            }
            catch (Exception e)
            {
                Util.Error("Fatal Error in ObmeLio." + System.Reflection.MethodBase.GetCurrentMethod().Name, e);
                // Startup continues after this call returns, so conn may still be unopened when
                // the EULA check runs.
                Application.Exit();
            }
        }


        // Our EULA Agreeement
        private static bool eulaAgreed = false;
        /// <summary>
        /// The only way code outside this class can record the licence answer that
        /// ObmeLio_Load reads.
        /// </summary>
        public static void SetEulaAgreed(bool agreed)
        {
            eulaAgreed = agreed;
        }

        // This will return 1 if the user has agreed to our terms, otherwise 0 for not yet agreed
        private long CheckEULA()
        {
            long agree = 0;
            try
            {
                // First create the table
                Database.CreateEULATable(conn);
                String sql = "SELECT AGREE FROM EULA";
                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                SQLiteDataReader r = cmd.ExecuteReader();
                if (r.Read() == true)
                {
                    // The cast needs AGREE to be stored as an integer; any other stored type makes
                    // it throw and lands in the catch.
                    agree = (long)r["AGREE"];
                }
                else
                {
                    agree = 0;
                }
            }
            catch (System.Exception e)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
            }

            return agree;
        }

        // This will first connect to the database, check the EULA, build the user interface and 
        // possibly create a new patient
        private void ObmeLio_Load(System.Object sender, System.EventArgs e)
        {
            // The connection must be open before the licence check, because the acceptance is
            // stored in the database.
            Connect();

            //First check if the user has previously agreed to the EULA
            if(CheckEULA() == 0)
            {
                // Show the EULA Dialog
                EULAForm eulaForm = new EULAForm();
                // eulaAgreed is private and is only changed through SetEulaAgreed, so the dialog
                // has to call it before closing for startup to continue.
                eulaForm.ShowDialog();
                eulaForm.Dispose();

                // Our logic here, user either agreed to EULA or did not
                if(eulaAgreed == false)
                {
                    conn.Close();
                    Dispose();
                    // Application.Exit does not stop this method, so the return is what keeps the
                    // rest of startup from running without an accepted licence.
                    Application.Exit();
                    return;
                }
            }

            progress = new ProgressForm();
            progress.SetMaxSteps(7);
            progress.Show();
            progress.Step("Connecting to database");

            // This function will create the db file if the db does not exist, otherwise it will open the db and 
            // get it ready to receive queries
            progress.Step("Init Database");
            // Tables must exist before anything below queries them, including the patient list.
            InitDB();

            // Create the add new patient button
            progress.Step("Creating add new patient button");
            CreateAddNewPatientButton();

            // Create all the tabs
            progress.Step("Creating Tabs");
            // CreateTabs must run before CreatePatientList, because selecting a patient calls
            // SetActivePatientId on every tab page field, and those are null until the pages are
            // built.
            CreateTabs();
            // The dropdown is built before the patient list so themeComboBox is non-null when the
            // first patient is selected, and InitThemeComboBox can show that patient's theme.
            MakeThemeDropdown();

            // Create the patient list box
            progress.Step("Creating patient list");
            CreatePatientList();
            progress.Step("Complete");
            progress.Dispose();

            // If there is not already a patientId from a previous session, then there are no patients, 
            // so create a brand new patient
            if (patientListBox.Items.Count == 0)
            {
                // Id 0 opens the form for a new patient rather than an existing one.
                bool editButtonMode = false;
                AddPatientForm addPatientForm = new AddPatientForm(0, editButtonMode);
                addPatientForm.ShowDialog(this);
                addPatientForm.Dispose();
            }

        }

        // This function will create an object for each desired custom tab that a patient has
        // It should only be called upon loading ObmeLio or on change of what a patient wants
        // to view upon activePatient change
        public static void ShowCustomTabs()
        {
            // Clear all the tabs
            tabControl.TabPages.Clear();

            // First builds all the tabs
            List<CustomUseTab> tabs = CustomUseTab.GetAllByPatientId(conn, activePatientId);
            // Tabs appear in the order the CustomUseTab rows come back, not in switch order. A
            // TabId outside 0 to 19 is skipped, and a patient with no rows ends up with an empty
            // tab control. Each added page is re-themed because the theme may have changed since
            // the page was last shown.
            foreach(CustomUseTab tab in tabs)
            {
                switch (tab.TabId)
                {
                    case ObmeLio.MEAL_TAB:
                        tabControl.TabPages.Add(mealTabPage);
                        SetTheme(mealTabPage);
                        break;
                    case ObmeLio.HEALTH_TAB:
                        tabControl.TabPages.Add(healthTabPage);
                        SetTheme(healthTabPage);
                        break;
                    case ObmeLio.MEDICATION_TAB:
                        tabControl.TabPages.Add(medicationTabPage);
                        SetTheme(medicationTabPage);
                        break;
                    case ObmeLio.HEALTH_GRAPH_TAB:
                        tabControl.TabPages.Add(healthGraphTabPage);
                        SetTheme(healthGraphTabPage);
                        break;
                    case ObmeLio.JOURNAL_TAB:
                        tabControl.TabPages.Add(journalTabPage);
                        SetTheme(journalTabPage);
                        break;
                    case ObmeLio.TODO_TAB:
                        tabControl.TabPages.Add(todoTabPage);
                        SetTheme(todoTabPage);
                        break;
                    case ObmeLio.EXERCISE_TAB:
                        tabControl.TabPages.Add(exerciseTabPage);
                        SetTheme(exerciseTabPage);
                        break;
                    case ObmeLio.EXPENSES_TAB:
                        tabControl.TabPages.Add(expensesTabPage);
                        SetTheme(expensesTabPage);
                        break;
                    case ObmeLio.SHOPPING_LIST_TAB:
                        tabControl.TabPages.Add(shoppingListTabPage);
                        SetTheme(shoppingListTabPage);
                        break;
                    case ObmeLio.CONTACTS_TAB:
                        tabControl.TabPages.Add(contactTabPage);
                        SetTheme(contactTabPage);
                        break;
                    case ObmeLio.GOAL_TAB:
                        tabControl.TabPages.Add(goalTabPage);
                        SetTheme(goalTabPage);
                        break;
                    case ObmeLio.PASSWORD_TAB:
                        tabControl.TabPages.Add(passwordTabPage);
                        SetTheme(passwordTabPage);
                        break;
                    case ObmeLio.ACTIVITY_TAB:
                        tabControl.TabPages.Add(activityTabPage);
                        SetTheme(activityTabPage);
                        break;
                    case ObmeLio.SLEEP_TAB:
                        tabControl.TabPages.Add(sleepTabPage);
                        SetTheme(sleepTabPage);
                        break;
                    case ObmeLio.BOOKMARKS_TAB:
                        tabControl.TabPages.Add(bookmarkTabPage);
                        SetTheme(bookmarkTabPage);
                        break;
                    case ObmeLio.SCRAPBOOK_TAB:
                        tabControl.TabPages.Add(scrapbookTabPage);
                        SetTheme(scrapbookTabPage);
                        break;
                    case ObmeLio.BACKUP_TAB:
                        tabControl.TabPages.Add(backupTabPage);
                        SetTheme(backupTabPage);
                        break;
                    case ObmeLio.CALENDAR_TAB:
                        tabControl.TabPages.Add(calendarTabPage);
                        SetTheme(calendarTabPage);
                        break;
                    case ObmeLio.INTERACTION_TAB:
                        tabControl.TabPages.Add(interactionTabPage);
                        SetTheme(interactionTabPage);
                        break;
                    case ObmeLio.TIME_TRACKER_TAB:
                        tabControl.TabPages.Add(timeLogTabPage);
                        SetTheme(timeLogTabPage);
                        break;
                }

            }

        }

        // This function will load all data relevant to a patient id and execute the load method to display the data in form controls
        private void setActivePatientId(long id)
        {
            //Set patient id in all patient tabs
            long oldId = activePatientId;
            // The previous id is kept so the tab layout and theme are rebuilt only when the
            // patient really changes. activePatientId starts at 0, so the first patient selected
            // with a nonzero id always gets the rebuild.
            activePatientId = id;

            // Every page gets the id, including pages hidden for this patient. That way a page
            // added later by ShowCustomTabs already points at the right patient.
            medicationTabPage.SetActivePatientId(id);
            healthTabPage.SetActivePatientId(id);
            healthGraphTabPage.SetActivePatientId(id);
            journalTabPage.SetActivePatientId(id);
            mealTabPage.SetActivePatientId(id);
            todoTabPage.SetActivePatientId(id);
            exerciseTabPage.SetActivePatientId(id);
            expensesTabPage.SetActivePatientId(id);
            shoppingListTabPage.SetActivePatientId(id);
            contactTabPage.SetActivePatientId(id);
            goalTabPage.SetActivePatientId(id);
            passwordTabPage.SetActivePatientId(id);
            activityTabPage.SetActivePatientId(id);
            sleepTabPage.SetActivePatientId(id);
            bookmarkTabPage.SetActivePatientId(id);
            scrapbookTabPage.SetActivePatientId(id);
            backupTabPage.SetActivePatientId(id);
            calendarTabPage.SetActivePatientId(id);
            interactionTabPage.SetActivePatientId(id);
            timeLogTabPage.SetActivePatientId(id);


            if (oldId != activePatientId)
            {
                ShowCustomTabs();

                // Handle theme for patient change
                long theme = GetCurrentTheme(activePatientId);
                SetCurrentTheme(theme);
            }


            // Handle theme combo box
            if (themeComboBox != null)
            {
                // Setting SelectedItem fires ThemeChangedEvent whenever the shown item changes, so
                // switching patients also saves the theme to the THEME table and refreshes the
                // goal, shopping, contact and calendar pages. A patient with no stored theme is
                // shown as Classic here and gets a Classic row inserted.
                InitThemeComboBox();
            }
        }

        private void InitThemeComboBox()
        {

            // Init theme combo box
            // Any other stored value falls through and shows White.
            switch (THEME_CURRENT)
            {
                case THEME_BLACK: themeComboBox.SelectedItem = "Dark";
                    return;
                case THEME_CLASSIC: themeComboBox.SelectedItem = "Classic";
                    return;
                case THEME_SUBMARINE: themeComboBox.SelectedItem = "Submarine";
                    return;
                case THEME_WHITE: themeComboBox.SelectedItem = "White";
                    return;
            }

            themeComboBox.SelectedItem = "White";
            return;
        }
        private void SetCurrentTheme(long currentTheme)
        {

            THEME_CURRENT = currentTheme;
            SetTheme(this);

        }
    
        public static long GetCurrentTheme(long patientId)
        {
            
            Theme theme = Theme.GetByPatientId(conn, patientId);
            // -1 means no theme row is stored for this patient, which is treated as Classic.
            // THEME_CURRENT is also set here as a side effect, so every caller changes the global
            // theme.
            if(theme.CurrentTheme == -1)
            {
                THEME_CURRENT = THEME_CLASSIC;
            }
            else
            {
                THEME_CURRENT = theme.CurrentTheme;
            }
        
            return THEME_CURRENT;
        }


        private void MakeButtons()
        {
            customizeButton = new Button();
            customizeButton.Text = "Customize";
            customizeButton.Click += new EventHandler(CustomizeUseButtonClicked);
            customizeButton.Location = new Point(80, 450);
            Controls.Add(customizeButton);

        }

        private void CustomizeUseButtonClicked(object sender, EventArgs evt)
        {
            CustomUseTabSelectionForm custom = new CustomUseTabSelectionForm(activePatientId);
            custom.ShowDialog();
            custom.Dispose();
        }
      

        /////////////////////////////////////////////////////////////////////////
        private void CreateAddNewPatientButton()
        {

            // Create an about button
            Button btnAbout = UserInterface.GetIconizedButton(16, "About ObmeLio");
            btnAbout.Click += new EventHandler(ShowAboutBox);
            btnAbout.Location = new Point(20, 20);
            Controls.Add(btnAbout);

            // Create an add patient button positioned at point (80,20) on the form
            Button addPatientButton = UserInterface.GetIconizedButton(15, "Add a new user/patient");
            addPatientButton.Location = new Point(80, 20);
            addPatientButton.Click += new EventHandler(AddNewPatientButtonClicked);
            Controls.Add(addPatientButton);

            // Create a delete patient button positioned at point (130,20) on the form
            Button deletePatientButton = UserInterface.GetIconizedButton(Constants.IMAGE_TYPE.TRASH_CAN, "Delete a user/patient");
            deletePatientButton.Location = new Point(130, 20);
            deletePatientButton.Click += new EventHandler(RemovePatientButtonClicked);
            Controls.Add(deletePatientButton);


        }

        // Creates the patient list and makes it visible on the form
        private void CreatePatientList()
        {
            patientListBox = new ListBox();
            patientListBox.Size = new Size(200, 300);
            patientListBox.Location = new Point(20, 80);
            patientListBox.SelectionMode = SelectionMode.One;
            patientListBox.DisplayMember = "LastNameFirstName";
            patientListBox.ValueMember = "Id";
            // The selection LoadPatientList makes here happens before the SelectedIndexChanged
            // handler is attached below, so it does not switch the active patient.
            LoadPatientList();
            patientListBox.Font = globalFont;
            patientListBox.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(PatientList_DoubleClicked);
            Controls.Add(patientListBox);
            patientListBox.Visible = true;
            patientListBox.Focus();
            patientListBox.SelectedIndexChanged += new EventHandler(PatientList_SelectedIndexChanged);
            // The handler is attached by now, so clearing and then selecting index 0 fires
            // PatientList_SelectedIndexChanged, and that is where the first patient (by last name)
            // becomes active at startup.
            if (patientListBox.Items.Count > 0)
            {
                patientListBox.ClearSelected();  //This clears the last selected
                patientListBox.SetSelected(0, true); // Select this patient the first time through
                patientListBox.SelectedIndex = 0;  // and this one last. This makes sure the patient really, really gets selected
            }

            // Get the currently selected item (Logic is basically if only 1 patient, display that patient and if more than 1, 
            // selecte the first patient (db sorted on lastname))
            if (patientListBox.Items.Count > 0)
            {
                // This second setActivePatientId call gets the id already active, so
                // ShowCustomTabs and the theme reload are skipped and only the tab pages and theme
                // combo are refreshed.
                Patient selectedPatient = (Patient)patientListBox.SelectedItem;
                if (selectedPatient != null)
                {
                    setActivePatientId(selectedPatient.Id);
                }
            }
        }


        /// <summary>
        /// The order pages are added here is only what shows until ShowCustomTabs rebuilds the
        /// collection from the active patient's choices. It stays this way when there are no
        /// patients.
        /// </summary>
        private void CreateTabs()
        {
            // Create the tab control
            tabControl = new TabControl();
            tabControl.Location = new Point(230, 20);
            // With up to twenty tabs, headers wrap into extra rows instead of scrolling.
            tabControl.Multiline = true;
            tabControl.Size = new Size(700, 620);
            tabControl.Font = new Font("Microsoft Sans Serif", 10.0f, FontStyle.Regular);
            tabControl.DrawItem += new System.Windows.Forms.DrawItemEventHandler(DrawTab);
            // Owner drawing is required for DrawTab to be called. Fixed mode gives every tab
            // header the same size.
            tabControl.DrawMode = TabDrawMode.OwnerDrawFixed;

            // Create each tab
            healthTabPage = new HealthTabPage();
            medicationTabPage = new MedicationTabPage();
            healthGraphTabPage = new HealthGraphTabPage();
            journalTabPage = new JournalTabPage();
            mealTabPage = new MealTabPage();
            todoTabPage = new ToDoTabPage();
            exerciseTabPage = new ExerciseTabPage();
            expensesTabPage = new ExpensesTabPage();
            shoppingListTabPage = new ShoppingListTabPage();
            contactTabPage = new ContactTabPage();
            goalTabPage = new GoalTabPage();
            passwordTabPage = new PasswordTabPage();
            activityTabPage = new ActivityTabPage();
            sleepTabPage = new SleepTabPage();
            bookmarkTabPage = new BookmarkTabPage();
            scrapbookTabPage = new ScrapbookTabPage();
            backupTabPage = new BackupTabPage();
            calendarTabPage = new CalendarTabPage();
            interactionTabPage = new InteractionTabPage();
            timeLogTabPage = new TimeLogTabPage();

            // Add the tabs to the tab control   
            tabControl.Controls.Add(medicationTabPage);
            tabControl.Controls.Add(healthTabPage);
            tabControl.Controls.Add(healthGraphTabPage);
            tabControl.Controls.Add(journalTabPage);
            tabControl.Controls.Add(mealTabPage);
            tabControl.Controls.Add(todoTabPage);
            tabControl.Controls.Add(exerciseTabPage);
            tabControl.Controls.Add(expensesTabPage);
            tabControl.Controls.Add(shoppingListTabPage);
            tabControl.Controls.Add(contactTabPage);
            tabControl.Controls.Add(goalTabPage);
            tabControl.Controls.Add(passwordTabPage);
            tabControl.Controls.Add(activityTabPage);
            tabControl.Controls.Add(bookmarkTabPage);
            tabControl.Controls.Add(scrapbookTabPage);
            tabControl.Controls.Add(backupTabPage);
            tabControl.Controls.Add(calendarTabPage);
            tabControl.Controls.Add(interactionTabPage);
            tabControl.Controls.Add(sleepTabPage);
            tabControl.Controls.Add(timeLogTabPage);

            // Select the first tab
            tabControl.SelectedIndex = 0;
            // SelectedIndex is set before the SelectedIndexChanged handler is attached, so that
            // first selection does not run TabSelectedIndexChanged.
            tabControl.Visible = true;

            // Commit it to the form
            this.Controls.Add(tabControl);

            // Add an event handler
            tabControl.SelectedIndexChanged += new EventHandler(TabSelectedIndexChanged);

        }

        private void DrawTab(object sender, DrawItemEventArgs e)
        {

            // GetCurrentTheme reads the database and overwrites THEME_CURRENT, and this handler
            // runs for every tab header painted, so each paint does one read per tab.
            long currentTheme = GetCurrentTheme(activePatientId);


            // Set some settings to vary based on theme
            Color fontColor = Color.Black;
            Color backColor = Color.White;
            switch (currentTheme)
            {
                case THEME_WHITE:
                    fontColor = Color.Black;
                    backColor = Color.White;
                    break;
                case THEME_BLACK:
                    fontColor = Color.GreenYellow;
                    backColor = Color.Black;
                    break;
                case THEME_CLASSIC:
                    fontColor = SystemColors.ControlText;
                    backColor = SystemColors.Control;
                    break;
                case THEME_SUBMARINE:
                    fontColor = Color.OrangeRed;
                    backColor = Color.Black;
                    break;
                default: // default back to classic
                    fontColor = SystemColors.ControlText;
                    backColor = SystemColors.Control;
                    break;
            }

            // e.Index indexes the tab pages currently in the control, which ShowCustomTabs changes
            // per patient.
            TabPage tabPage = tabControl.TabPages[e.Index];

            e.Graphics.FillRectangle(new SolidBrush(backColor), e.Bounds);
            Rectangle paddedBounds = e.Bounds;
            // Selected tab text sits 2 pixels higher and the other tabs' text 1 pixel lower, all
            // shifted 1 pixel right.
            int yOffset = (e.State == DrawItemState.Selected) ? -2 : 1;
            paddedBounds.Offset(1, yOffset);
            TextRenderer.DrawText(e.Graphics, tabPage.Text, this.Font, paddedBounds, fontColor);
        }

        /////////////////////////////////////////////////////////////////////////
        // Called when someone clicks on a tab
        private void TabSelectedIndexChanged(System.Object sender, System.EventArgs e)
        {
            // The control is hidden while the selected page and all its children are recoloured,
            // so the changes are not painted one control at a time.
            tabControl.Visible = false;

            // This resets healthGraphTabPage and calendarTabPage to show new graph should they visit those tabs
            healthGraphTabPage.ResetAlreadyDrawn();
            calendarTabPage.ResetAlreadyDrawn();

            TabPage selectedTab = (sender as TabControl).SelectedTab;

            if (selectedTab != null)
            {
                SetTheme(selectedTab);
            }

            tabControl.Visible = true;
        }

        /////////////////////////////////////////////////////////////////////////
        // Create all the necessary tables if they do not already exist
        private void InitDB()
        {
            // The version check at the end runs after every CreateTable call, so DoMassUpdate
            // always sees all tables present.
            progress.Step("Initializing Database...");

            ///////////////////////////////////////////////////////////////
            // Init core user table (do not remove)
            Health.CreateTable(conn);
            Patient.CreateTable(conn);
            Medications.CreateTable(conn);
            progress.Step("");

            ///////////////////////////////////////////////////////////////
            // Init main menu tabs
            Journal.CreateTable(conn);
            Meal.CreateTable(conn);
            progress.Step("");

            ToDo.CreateTable(conn);
            ToDoProject.CreateTable(conn);
            progress.Step("");

            Exercise.CreateTable(conn);
            Expense.CreateTable(conn);
            ExpenseCategory.CreateTable(conn);
            progress.Step("");

            ///////////////////////////////////////////////////////////////
            // Shopping List
            ExpenseBalance.CreateTable(conn);
            ShoppingStore.CreateTable(conn);
            ShoppingItem.CreateTable(conn);
            Contact.CreateTable(conn);
            progress.Step("");

            ///////////////////////////////////////////////////////////////
            // Goals
            Goal.CreateTable(conn);
            GoalCategory.CreateTable(conn);
            GoalProgress.CreateTable(conn);
            progress.Step("");

            // Theme
            Theme.CreateTable(conn);
            progress.Step("");
            
            ///////////////////////////////////////////////////////////////
            // Passwords
            Password.CreateTable(conn);
            Activity.CreateTable(conn);
            Bookmark.CreateTable(conn);
            progress.Step("");

            // Custom User Tab
            CustomUseTab.CreateTable(conn);

            // To do categories
            ToDoCategory.CreateTable(conn);
            progress.Step("");

            // Goal categories
            GoalCategory.CreateTable(conn);
            progress.Step("");

            // Exercise categories
            ExerciseCategory.CreateTable(conn);
            progress.Step("");

            // Expense categories
            ExpenseCategory.CreateTable(conn);
            progress.Step("");

            // Activity categories
            ActivityCategory.CreateTable(conn);
            progress.Step("");

            // Bookmarks categories
            BookmarkCategory.CreateTable(conn);

            // Sleep Table
            Sleep.CreateTable(conn);

            // Scrapbook Related Tables
            ScrapbookBlob.CreateTable(conn);
            Scrapbook.CreateTable(conn);
            ScrapbookCategory.CreateTable(conn);

            // Calendar Appointment Table
            CalendarAppointment.CreateTable(conn);

            // Interaction Related Tables
            Interaction.CreateTable(conn);
            InteractionContact.CreateTable(conn);

            // Time Log Related Tables
            TimeLogTask.CreateTable(conn);
            TimeLogProject.CreateTable(conn);
            TimeLogCustomer.CreateTable(conn);
            TimeLogTaskCategory.CreateTable(conn);


            // Check if a database version has been stored, if not, create it on upgrade to 1.0.8
            if (Database.DoesTableExist(conn, "DATABASE_VERSION") == false)
            {
                // A database without a version table gets one now, and DoMassUpdate is not run on
                // this start.
                Database.CreateDatabaseVersionTable(conn);
            }
            else
            {
                // Check to see if a database update is needed
                long currentDatabaseVersion = Database.GetDatabaseVersion(conn);
                // Any mismatch triggers the update, whether the stored version is older or newer.
                if (currentDatabaseVersion != ObmeLio.DATABASE_VERSION)
                {
                    Database.DoMassUpdate(conn);
                }
            }

            progress.Step("Init Database Completed Successfully");

        }

        // Set styling factors
        private void ResetAllControlsBackColor(Control control)
        {
            control.BackColor = SystemColors.Control;
            control.ForeColor = SystemColors.ControlText;
            if (control.HasChildren)
            {
                foreach (Control childControl in control.Controls)
                {
                    ResetAllControlsBackColor(childControl);
                }
            }
        }

        // Sets the styling
        public static void SetTheme(Control control)
        {
            // The exact type is compared, so only plain Button instances keep system colours in
            // every theme; a subclass of Button is themed like any other control.
            if (control.GetType() != new Button().GetType()) // Buttons do not get colored background
            {

                switch (THEME_CURRENT)
                {
                    case THEME_WHITE:
                        control.BackColor = Color.White;
                        control.ForeColor = Color.Black;
                        break;
                    case THEME_BLACK:
                        control.BackColor = Color.Black;
                        control.ForeColor = Color.GreenYellow;
                        break;
                    case THEME_SUBMARINE:
                        control.ForeColor = Color.Red;
                        control.BackColor = Color.Black;
                        break;
                    case THEME_CLASSIC:
                        // The type comparisons are exact, so subclasses of these list-like
                        // controls get the Control background instead of white.
                        if ((control.GetType() == new ListBox().GetType()) ||
                            (control.GetType() == new DataGridView().GetType()) ||
                            (control.GetType() == new TreeView().GetType()) ||
                            (control.GetType() == new ListView().GetType()))
                        {
                            control.BackColor = Color.White;
                        }
                        else
                        {
                            control.BackColor = SystemColors.Control;
                        }
                        control.ForeColor = SystemColors.ControlText;

                        // Need to apply a workaround for forms that have a series of txt boxes that you want to be visible against 
                        // the form.
                        if (control.Parent != null)
                        {
                            if (!String.IsNullOrEmpty(control.Parent.Name))
                            {
                                // These names are matched against each form's Name property, so
                                // renaming a form or its Name drops it from this rule. Only text
                                // boxes whose direct parent is the form are covered; text boxes
                                // inside a panel or group box keep the Control background.
                                if (control.Parent.Name == "AddContactForm" ||
                                    control.Parent.Name == "AddBalanceForm" ||
                                    control.Parent.Name == "AddExerciseForm" ||
                                    control.Parent.Name == "AddExpenseForm" ||
                                    control.Parent.Name == "AddGoalForm" ||
                                    control.Parent.Name == "AddGoalProgressForm" ||
                                    control.Parent.Name == "AddMealForm" ||
                                    control.Parent.Name == "AddHealthForm" ||
                                    control.Parent.Name == "AddPatientForm" ||
                                    control.Parent.Name == "AddShoppingItemForm" ||
                                    control.Parent.Name == "AddSubToDoForm" ||
                                    control.Parent.Name == "AddToDoForm" ||
                                    control.Parent.Name == "AddToDoProjectForm" ||
                                    control.Parent.Name == "ExerciseManageCategoriesForm" ||
                                    control.Parent.Name == "ExpenseManageCategoriesForm" ||
                                    control.Parent.Name == "GoalManageCategoriesForm" ||
                                    control.Parent.Name == "ToDoManageCategoriesForm" ||
                                    control.Parent.Name == "MedicationTabPage" ||
                                    control.Parent.Name == "AddPasswordForm" ||
                                    control.Parent.Name == "AddMasterPasswordForm" ||
                                    control.Parent.Name == "ShowPasswordForm" ||
                                    control.Parent.Name == "ChangeMasterPasswordForm" ||
                                    control.Parent.Name == "CustomUseTabSelectionForm" ||
                                    control.Parent.Name == "AddPasswordForm" ||
                                    control.Parent.Name == "AddActivityForm" ||
                                    control.Parent.Name == "AddBookmarkForm" ||
                                    control.Parent.Name == "ActivitiesManageCategoriesForm" ||
                                    control.Parent.Name == "BookmarkManageCategoriesForm" ||
                                    control.Parent.Name == "AddSleepForm" ||
                                    control.Parent.Name == "PasswordGeneratorForm" ||
                                    control.Parent.Name == "ShoppingListTotalSpentByDateRangeForm" ||
                                    control.Parent.Name == "AddScrapbookForm" ||
                                    control.Parent.Name == "AddScrapbookNoteForm" ||
                                    control.Parent.Name == "AddBackupBatchForm" ||
                                    control.Parent.Name == "EnterMasterPasswordForm" ||
                                    control.Parent.Name == "ShowAllPasswords" ||
                                    control.Parent.Name == "AddCalendarAppointmentForm" ||
                                    control.Parent.Name == "CalendarAppointmentListForm" ||
                                    control.Parent.Name == "ErrorForm" ||
                                    control.Parent.Name == "AddInteractionForm" ||
                                    control.Parent.Name == "AboutBoxForm" ||
                                    control.Parent.Name == "AddShoppingStoreForm" ||
                                    control.Parent.Name == "AddTaskProjectForm" ||
                                    control.Parent.Name == "AddTaskForm" ||
                                    control.Parent.Name == "TaskTimerForm" ||
                                    control.Parent.Name == "AddCustomerForm" ||
                                    control.Parent.Name == "GenerateInvoiceForm" ||
                                    control.Parent.Name == "ManageTaskCategories"
                                    )
                                {
                                    if (control.GetType() == new TextBox().GetType())
                                    {
                                        control.BackColor = Color.White;
                                    }
                                }
                            }
                        }
                        break;


                }
            }
            else
            {
                // Plain buttons are reset to system colours whatever theme is active.
                control.BackColor = SystemColors.Control;
                control.ForeColor = SystemColors.ControlText;
            }

            // Set theme of all child controls

            if (control.HasChildren)
            {
                foreach (Control childControl in control.Controls)
                {
                    if (control.GetType() != new Button().GetType()) // Buttons do not get colored background
                    {
                        SetTheme(childControl);
                    }
                }
            }
        }

        private void MakeThemeDropdown()
        {
            Label themeLabel = new Label();
            themeLabel.Text = "Theme";
            themeLabel.Location = new Point(10, 540);
            // Shrinks the label 40 pixels from its default width so it stays left of the combo box
            // at x = 80.
            themeLabel.Width = themeLabel.Width - 40;
            Controls.Add(themeLabel);

            themeComboBox = new ComboBox();
            themeComboBox.Location = new Point(80, 540);
            // DropDownList stops free typing, so SelectedItem is always one of the four strings
            // added below.
            themeComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            // These strings must match those in InitThemeComboBox and ThemeChangedEvent exactly,
            // because the theme is picked by comparing them.
            themeComboBox.Items.Add("Dark");
            themeComboBox.Items.Add("White");
            themeComboBox.Items.Add("Classic");
            themeComboBox.Items.Add("Submarine");
            themeComboBox.SelectedIndexChanged += new EventHandler(ThemeChangedEvent);
            Controls.Add(themeComboBox);

        }
        /// <summary>
        /// This also fires on programmatic changes from InitThemeComboBox, not only on user picks.
        /// The new theme is applied to the whole form first, then written to the THEME table for
        /// the active patient.
        /// </summary>
        private void ThemeChangedEvent(Object sender, EventArgs evt)
        {
            string theme = (string)themeComboBox.SelectedItem;

            Theme themeEntity = new Theme();
            themeEntity.PatientId = activePatientId;

            if (theme.Equals("Dark"))
            {
                SetCurrentTheme(ObmeLio.THEME_BLACK);
                themeEntity.CurrentTheme = ObmeLio.THEME_BLACK;
            }
            else if (theme.Equals("White"))
            {
                SetCurrentTheme(ObmeLio.THEME_WHITE);
                themeEntity.CurrentTheme = ObmeLio.THEME_WHITE;
            }
            else if (theme.Equals("Classic"))
            {
                SetCurrentTheme(ObmeLio.THEME_CLASSIC);
                themeEntity.CurrentTheme = ObmeLio.THEME_CLASSIC;
            }
            else if (theme.Equals("Submarine"))
            {
                SetCurrentTheme(ObmeLio.THEME_SUBMARINE);
                themeEntity.CurrentTheme = ObmeLio.THEME_SUBMARINE;
            }

            // If it is not in the database, then insert it
            Theme dbTheme = Theme.GetByPatientId(ObmeLio.conn, activePatientId);

            // GetByPatientId reports -1 when the patient has no stored theme. That case needs an
            // Insert; otherwise the existing row's Id is copied so Update changes that row.
            if (dbTheme.CurrentTheme == -1)
            {
                Theme.Insert(ObmeLio.conn, themeEntity);
            }
            else // Update it to the new theme
            {
                themeEntity.Id = dbTheme.Id;
                Theme.Update(ObmeLio.conn, themeEntity);
            }

            // These calls are so that we don't have to go to the next tab and back to get the goals to refresh that tab with new theme
            GoalTabPage.LoadGoalProgressList();
            // These are static calls, so they refresh those pages even when the pages are not
            // shown.
            ShoppingListTabPage.LoadDataGridView();
            ContactTabPage.LoadList("");
            calendarTabPage.ResetAlreadyDrawn();
            
        }


        // When the form gets disposed, we need to close the connection to the database
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                components?.Dispose();
                // Errors from closing the connection are shown and not rethrown, so base.Dispose
                // still runs.
                try
                {
                    conn.Close();
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Error in ObmeLio.Dispose(): " + ex.Message);
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// All real setup waits for the Load event, so the database is not touched while the form
        /// is being constructed.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();

            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1000, 650);
            this.Name = "ObmeLio";
            this.Text = "ObmeLio";
            this.Load += new System.EventHandler(this.ObmeLio_Load);
            this.ResumeLayout(false);

        }


    }

}
