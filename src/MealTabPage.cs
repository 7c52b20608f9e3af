/*
 * MealTabPage is a Windows Forms tab that lists one patient's meals on the left and shows the
 * selected meal's values in read-only text boxes on the right. SetActivePatientId sets the shared
 * patient ID and reloads the list from the MEAL table through ObmeLio.conn. Selecting an entry
 * copies that Meal into the boxes and enables Edit and Delete. Adding and editing open an
 * AddMealForm, deleting removes both the row and the list entry, and Today's Totals sums the
 * nutrient columns through Meal.GetTotal. The list box, the buttons and the patient ID are static,
 * so LoadMealList works without an instance and all instances share them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SQLite;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace ObmeLio
{
    class MealTabPage : TabPage
    {

        /// <summary>
        /// Patient whose meals are listed; 0 until SetActivePatientId is called, then used for
        /// every query and passed to every AddMealForm.
        /// </summary>
        static long activePatientId = 0;

        /// <summary>
        /// Static so the static LoadMealList can refill it; BuildLayout creates it, so a
        /// MealTabPage must exist before LoadMealList runs, and building a second one replaces it.
        /// </summary>
        static ListBox mealListBox = null;

        /// <summary>
        /// Per-instance detail boxes, all read-only; they only mirror the selected Meal and are
        /// never written back.
        /// </summary>
        TextBox mealDateTextBox = null;
        TextBox mealTypeTextBox = null;
        TextBox descriptionTextBox = null;
        TextBox amountTextBox = null;
        TextBox timeOfDayTextBox = null;
        TextBox caloriesTextBox = null;
        TextBox carbsTextBox = null;
        TextBox sugarTextBox = null;
        TextBox sodiumTextBox = null;
        TextBox proteinTextBox = null;
        TextBox cholesterolTextBox = null;
        TextBox notesTextBox = null;

        /// <summary>
        /// Static like the list box, so LoadMealList can disable Edit and Delete when no entry is
        /// selected.
        /// </summary>
        static Button addNewButton = null;
        static Button editButton = null;
        static Button removeButton = null;


        /// <summary>
        /// BuildLayout creates every control, so the fields above are non-null only after
        /// construction.
        /// </summary>
        public MealTabPage()
        {
            this.Text = "Meals";
            BuildLayout();
        }

        /// <summary>
        /// Clearing the items first leaves the list empty, so LoadMealList does not restore an old
        /// selection but disables Edit and Delete instead.
        /// </summary>
        public void SetActivePatientId(long id)
        {
            activePatientId = id;
            mealListBox.Items.Clear();
            ClearAllFields();
            LoadMealList();
        }

        /// <summary>
        /// Empties all twelve detail boxes; it does the same as ClearData.
        /// </summary>
        void ClearAllFields()
        {
            mealDateTextBox.Text = string.Empty;
            mealTypeTextBox.Text = string.Empty;
            descriptionTextBox.Text = string.Empty;
            amountTextBox.Text = string.Empty;
            timeOfDayTextBox.Text = string.Empty;
            caloriesTextBox.Text = string.Empty;
            carbsTextBox.Text = string.Empty;
            sugarTextBox.Text = string.Empty;
            sodiumTextBox.Text = string.Empty;
            proteinTextBox.Text = string.Empty;
            notesTextBox.Text = string.Empty;
            cholesterolTextBox.Text = string.Empty;
        }

        /// <summary>
        /// Rebuilds the list from every MEAL row of activePatientId, in the order SQLite returns
        /// them, on the shared ObmeLio.conn. If the list had items, the selected position is
        /// remembered and set again afterwards, which raises SelectedIndexChanged and refreshes the
        /// boxes; the restore goes by position, not by meal Id. Unlike Meal.GetById, this method
        /// catches nothing, so a NULL column or a database error reaches the caller.
        /// </summary>
        public static void LoadMealList()
        {
            int selectedIndex = -1;

            // With an empty list, selectedIndex stays -1 and the else branch below disables the
            // buttons.
            if (mealListBox.Items.Count > 0)
            {
                selectedIndex = mealListBox.SelectedIndex;
                mealListBox.Items.Clear();
            }


            string query = "SELECT * FROM MEAL WHERE PATIENT_ID = " + activePatientId;
            using SQLiteCommand command = new SQLiteCommand(query, ObmeLio.conn);
            using SQLiteDataReader reader = command.ExecuteReader();
            while (reader.Read())
            {
                Meal m = new Meal();

                // Id is read from the row here, whereas GetById copies its argument.
                m.Id = (long)reader["ID"];
                m.PatientId = (long)reader["PATIENT_ID"];
                m.MealDate = (string)reader["MEAL_DATE"];
                m.MealType = (string)reader["MEAL_TYPE"];
                m.Description = (string)reader["DESCRIPTION"];
                m.Amount = (string)reader["AMOUNT"];
                m.TimeOfDay = (string)reader["TIME_OF_DAY"];

                m.Calories = (string)reader["CALORIES"];
                m.Carbs = (string)reader["CARBS"];
                m.Sugar = (string)reader["SUGAR"];
                m.Sodium = (string)reader["SODIUM"];
                m.Protein = (string)reader["PROTEIN"];
                m.Cholesterol = (string)reader["CHOLESTEROL"];
                m.Notes = (string)reader["NOTES"];

                // ListDisplayMember is the property named as DisplayMember in BuildLayout, so this
                // date text is what each entry shows.
                m.ListDisplayMember = Database.FormatDate(m.MealDate);

                mealListBox.Items.Add(m);
            }

        // Example: if the third entry was selected before the reload, index 2 is selected again
        // afterwards.
        if (selectedIndex > -1)
            {
                mealListBox.SelectedIndex = selectedIndex;
            }
        else
            {
                editButton.Enabled = false;
                removeButton.Enabled = false;
            }
        }

        /// <summary>
        /// Same action as EditButtonClicked; Show opens the form modeless, so this tab does not
        /// wait for it or reload afterwards.
        /// </summary>
        void ListDoubleClicked(Object sender, EventArgs e)
        {
            Meal m = (Meal)mealListBox.SelectedItem;
            if (m != null)
            {
                AddMealForm f = new AddMealForm(activePatientId, m.Id);
                f.Show();
            }
        }

        void AddNewButtonClicked(object sender, EventArgs e)
        {
            // Passes 0 where the edit paths pass the selected Meal's Id.
            AddMealForm f = new AddMealForm(activePatientId, 0);
            f.Show();
        }

        void EditButtonClicked(object sender, EventArgs e)
        {
            Meal m = (Meal)mealListBox.SelectedItem;
            if (m != null)
            {
                AddMealForm f = new AddMealForm(activePatientId, m.Id);
                f.Show();
            }
        }

        void RemoveButtonClicked(object sender, EventArgs e)
        {
            // The row is deleted only after Util.AreYouSure returns true and an entry is selected.
            // The list entry is then removed by index instead of reloading, so the list stays in
            // step without another query.
            if (Util.AreYouSure())
            {
                Meal m = (Meal)mealListBox.SelectedItem;
                int i = mealListBox.SelectedIndex;

                if (m != null && i != -1)
                {
                    Meal.DeleteById(ObmeLio.conn, m.Id);
                    ClearData();
                    mealListBox.Items.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Clears the same twelve boxes as ClearAllFields; used after a delete so the removed meal
        /// no longer shows.
        /// </summary>
        void ClearData()
        {
            mealDateTextBox.Text = string.Empty;
            mealTypeTextBox.Text = string.Empty;
            descriptionTextBox.Text = string.Empty;
            amountTextBox.Text = string.Empty;
            timeOfDayTextBox.Text = string.Empty;
            caloriesTextBox.Text = string.Empty;
            carbsTextBox.Text = string.Empty;
            sugarTextBox.Text = string.Empty;
            sodiumTextBox.Text = string.Empty;
            proteinTextBox.Text = string.Empty;
            cholesterolTextBox.Text = string.Empty;
            notesTextBox.Text = string.Empty;
        }

        /// <summary>
        /// Fills the boxes from the Meal object already held in the list, so no query runs. The
        /// date goes through Database.FormatDate like the list text; the other values show as
        /// stored.
        /// </summary>
        void SelectedIndexChanged(object sender, EventArgs e)
        {
            int selectedIndex = mealListBox.SelectedIndex;
            if (selectedIndex == -1)
            {
                // Do nothing as we are likely in the process of refreshing the list.
            }
            else
            { 
                Meal m = (Meal)mealListBox.SelectedItem;

                mealDateTextBox.Text = Database.FormatDate(m.MealDate);
                mealTypeTextBox.Text = m.MealType;
                descriptionTextBox.Text = m.Description;
                amountTextBox.Text = m.Amount;
                timeOfDayTextBox.Text = m.TimeOfDay;
                caloriesTextBox.Text = m.Calories;
                carbsTextBox.Text = m.Carbs;
                sugarTextBox.Text = m.Sugar;
                sodiumTextBox.Text = m.Sodium;
                proteinTextBox.Text = m.Protein;
                cholesterolTextBox.Text = m.Cholesterol;
                notesTextBox.Text = m.Notes;

                editButton.Enabled = true;
                removeButton.Enabled = true;
            }
        }

        /// <summary>
        /// Fixed pixel layout: the list at x 10, labels at x 300, boxes at x 400, one row every 35
        /// pixels from y 35. Example: the rows land at 35, 70, 105 and so on, Calories at 210 with
        /// Today's Totals beside it at x 520, and Notes at 420 in a box 100 pixels high.
        /// </summary>
        void BuildLayout()
        {
            this.Font = new Font("Microsoft Sans Serif", 10, FontStyle.Regular);

            // List
            mealListBox = new ListBox();
            mealListBox.Size = new Size(280, 450);
            mealListBox.Location = new Point(10, 40);
            mealListBox.ScrollAlwaysVisible = true;
            // ValueMember and DisplayMember name Meal properties by string, so renaming Id or
            // ListDisplayMember changes what the list shows without any compile error.
            mealListBox.ValueMember = "Id";
            mealListBox.DisplayMember = "ListDisplayMember";
            mealListBox.Font = new Font("Courier New", 12, FontStyle.Regular);
            mealListBox.SelectedIndexChanged += new System.EventHandler(SelectedIndexChanged);
            mealListBox.MouseDoubleClick += new MouseEventHandler(ListDoubleClicked);
            this.Controls.Add(mealListBox);

            // Buttons
            addNewButton = UserInterface.GetIconizedButton(Constants.IMAGE_TYPE.CREATE_NEW, "Add Meal");
            // The three buttons sit in one row below the list at y 490, 80 pixels apart.
            addNewButton.Location = new Point(40, 490);
            addNewButton.Click += new System.EventHandler(AddNewButtonClicked);
            this.Controls.Add(addNewButton);

            editButton = UserInterface.GetIconizedButton(Constants.IMAGE_TYPE.EDIT, "Edit");
            editButton.Location = new Point(120, 490);
            editButton.Click += new System.EventHandler(EditButtonClicked);
            this.Controls.Add(editButton);

            removeButton = UserInterface.GetIconizedButton(Constants.IMAGE_TYPE.TRASH_CAN, "Delete");
            removeButton.Location = new Point(200, 490);
            removeButton.Click += new System.EventHandler(RemoveButtonClicked);
            this.Controls.Add(removeButton);

            // Details for selected item from the list.
            // Header
            int currentY = 35;

            Label dateLabel = new Label();
            dateLabel.Text = "Meal Date";
            dateLabel.Location = new Point(300, currentY);
            this.Controls.Add(dateLabel);

            mealDateTextBox = new TextBox();
            // Widens the box while keeping its current default height.
            mealDateTextBox.Size = new System.Drawing.Size(200, mealDateTextBox.Height);
            mealDateTextBox.Location = new Point(400, currentY);
            mealDateTextBox.ReadOnly = true;
            this.Controls.Add(mealDateTextBox);

            currentY += 35;
            Label mealTypeLabel = new Label();
            mealTypeLabel.Text = "Meal Type";
            mealTypeLabel.Location = new Point(300, currentY);
            this.Controls.Add(mealTypeLabel);

            mealTypeTextBox = new TextBox();

            mealTypeTextBox.Location = new Point(400, currentY);
            mealTypeTextBox.ReadOnly = true;
            this.Controls.Add(mealTypeTextBox);

            currentY += 35;
            Label descriptionLabel = new Label();
            descriptionLabel.Text = "Description";
            descriptionLabel.Location = new Point(300, currentY);
            this.Controls.Add(descriptionLabel);

            descriptionTextBox = new TextBox();
            descriptionTextBox.Location = new Point(400, currentY);
            descriptionTextBox.Size = new System.Drawing.Size(230, descriptionTextBox.Height);
            descriptionTextBox.ReadOnly = true;
            this.Controls.Add(descriptionTextBox);

            currentY += 35;
            Label amountLabel = new Label();
            amountLabel.Text = "Amount";
            amountLabel.Location = new Point(300, currentY);
            this.Controls.Add(amountLabel);

            amountTextBox = new TextBox();
            amountTextBox.Location = new Point(400, currentY);
            amountTextBox.ReadOnly = true;
            this.Controls.Add(amountTextBox);

            currentY += 35;
            Label timeOfDayLabel = new Label();
            timeOfDayLabel.Text = "Time of Day";
            timeOfDayLabel.Location = new Point(300, currentY);
            this.Controls.Add(timeOfDayLabel);

            timeOfDayTextBox = new TextBox();
            timeOfDayTextBox.Location = new Point(400, currentY);
            timeOfDayTextBox.ReadOnly = true;
            this.Controls.Add(timeOfDayTextBox);

            currentY += 35;
            Label caloriesLabel = new Label();
            caloriesLabel.Text = "Calories";
            caloriesLabel.Location = new Point(300, currentY);
            this.Controls.Add(caloriesLabel);

            caloriesTextBox = new TextBox();
            caloriesTextBox.Location = new Point(400, currentY);
            caloriesTextBox.ReadOnly = true;
            this.Controls.Add(caloriesTextBox);

            // Not stored in a field; its only link to the page is the ShowTodaysTotals handler.
            Button calculateButton = new Button();
            calculateButton.Text = "Today's Totals";
            calculateButton.Width += 50;
            calculateButton.Location = new Point(470 + 50, currentY);
            calculateButton.Click += new System.EventHandler(ShowTodaysTotals);
            this.Controls.Add(calculateButton);


            currentY += 35;
            Label carbsLabel = new Label();
            carbsLabel.Text = "Carbs";
            carbsLabel.Location = new Point(300, currentY);
            this.Controls.Add(carbsLabel);

            carbsTextBox = new TextBox();
            carbsTextBox.Location = new Point(400, currentY);
            carbsTextBox.ReadOnly = true;
            this.Controls.Add(carbsTextBox);

            currentY += 35;
            Label sugarLabel = new Label();
            sugarLabel.Text = "Sugar";
            sugarLabel.Location = new Point(300, currentY);
            this.Controls.Add(sugarLabel);

            sugarTextBox = new TextBox();
            sugarTextBox.Location = new Point(400, currentY);
            sugarTextBox.ReadOnly = true;
            this.Controls.Add(sugarTextBox);

            currentY += 35;
            Label sodiumLabel = new Label();
            sodiumLabel.Text = "Sodium";
            sodiumLabel.Location = new Point(300, currentY);
            this.Controls.Add(sodiumLabel);

            sodiumTextBox = new TextBox();
            sodiumTextBox.Location = new Point(400, currentY);
            sodiumTextBox.ReadOnly = true;
            this.Controls.Add(sodiumTextBox);

            currentY += 35;
            Label proteinLabel = new Label();
            proteinLabel.Text = "Protein";
            proteinLabel.Location = new Point(300, currentY);
            this.Controls.Add(proteinLabel);

            proteinTextBox = new TextBox();
            proteinTextBox.Location = new Point(400, currentY);
            proteinTextBox.ReadOnly = true;
            this.Controls.Add(proteinTextBox);

            currentY += 35;
            Label cholesterolLabel = new Label();
            cholesterolLabel.Text = "Cholesterol";
            cholesterolLabel.Location = new Point(300, currentY);
            this.Controls.Add(cholesterolLabel);

            cholesterolTextBox = new TextBox();
            cholesterolTextBox.Location = new Point(400, currentY);
            cholesterolTextBox.ReadOnly = true;
            this.Controls.Add(cholesterolTextBox);


            currentY += 35;
            Label notesLabel = new Label();
            notesLabel.Text = "Notes";
            notesLabel.Location = new Point(300, currentY);
            this.Controls.Add(notesLabel);

            notesTextBox = new TextBox();
            // Multiline with vertical scrolling so longer notes fit the 250 by 100 box.
            notesTextBox.Size = new System.Drawing.Size(250, 100);
            notesTextBox.Multiline = true;
            notesTextBox.WordWrap = true;
            notesTextBox.ScrollBars = ScrollBars.Vertical;
            notesTextBox.Location = new Point(400, currentY);
            notesTextBox.ReadOnly = true;
            this.Controls.Add(notesTextBox);
        }



        /// <summary>
        /// Runs one Meal.GetTotal query per nutrient. The names passed must match MEAL columns,
        /// since GetTotal puts them into the SQL unquoted. Values that are not whole numbers count
        /// as zero.
        /// </summary>
        void ShowTodaysTotals(Object sender, EventArgs evt)
        {
            string message = "Today's Totals: " + Environment.NewLine + Environment.NewLine;

            // Each GetTotal call reads the clock itself, so each range ends at the moment of its
            // own call; a query that fails before reading any row shows 0.
            long calorieTotal = Meal.GetTotal(ObmeLio.conn, activePatientId, "CALORIES");

            message += "CALORIES: " + calorieTotal.ToString() + Environment.NewLine;
            message += "CARBS: " + Meal.GetTotal(ObmeLio.conn, activePatientId, "CARBS").ToString() + Environment.NewLine;
           
            message += "SUGAR: " + Meal.GetTotal(ObmeLio.conn, activePatientId, "SUGAR").ToString() + Environment.NewLine;
            message += "SODIUM: " + Meal.GetTotal(ObmeLio.conn, activePatientId, "SODIUM").ToString() + Environment.NewLine;
            message += "PROTEIN: " + Meal.GetTotal(ObmeLio.conn, activePatientId, "PROTEIN").ToString() + Environment.NewLine;
            message += "CHOLESTEROL: " + Meal.GetTotal(ObmeLio.conn, activePatientId, "CHOLESTEROL").ToString() + Environment.NewLine;
        
            // Shown without an owner window and modal, so the page waits until the box is closed.
            MessageBox.Show(message);
        }

    }
}
