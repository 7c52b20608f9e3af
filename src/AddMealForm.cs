/*
 * A Windows Forms dialog that creates a meal record for a patient, or edits an existing one. The
 * constructor builds every control in code. When a nonzero meal id is given, it reads that meal
 * through ObmeLio.conn and copies its fields into the controls. On Save the controls are gathered
 * into a new Meal, and each filled nutrient box must parse as an integer. The record then goes to
 * Meal.Update for a nonzero id or to Meal.Insert for zero, after which MealTabPage.LoadMealList
 * refreshes the list and the form closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ObmeLio {
	public class AddMealForm : Form{

		private System.Windows.Forms.DateTimePicker dateTimePicker;
		private System.Windows.Forms.ComboBox mealTypeComboBox;
		private System.Windows.Forms.TextBox descriptionTextBox;
		private System.Windows.Forms.TextBox amountTextBox;
		private System.Windows.Forms.ComboBox timeOfDayComboBox;
		private System.Windows.Forms.TextBox caloriesTextBox;
		private System.Windows.Forms.TextBox carbsTextBox;
		private System.Windows.Forms.TextBox sugarTextBox;
		private System.Windows.Forms.TextBox sodiumTextBox;
		private System.Windows.Forms.TextBox proteinTextBox;
		private System.Windows.Forms.TextBox notesTextBox;
		private System.Windows.Forms.TextBox cholesterolTextBox;
		/// <summary>
		/// Patient that every saved meal is assigned to, taken from the constructor.
		/// </summary>
		long		activePatientId;
		/// <summary>
		/// Zero means a new meal; any other value is the id of the meal to load and later update.
		/// </summary>
		long		editMealId = 0;

		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Order matters here: BuildLayout creates the controls that LoadDataForEdit writes into,
		/// so loading first would hit null fields. ObmeLio.SetTheme is called only once all
		/// controls exist.
		/// </summary>
		public AddMealForm(long activePatientID, long mealId) {
			activePatientId = activePatientID;
			editMealId = mealId;
			InitializeComponent();
			this.Name = "AddMealForm";
			BuildLayout();
			if(editMealId != 0) {
				LoadDataForEdit();
			}
			ObmeLio.SetTheme(this);
		}

		private void LoadDataForEdit() {
			if(editMealId != 0) {
				Meal meal = Meal.GetById(ObmeLio.conn,editMealId);
				// MealDate holds a DateTime tick count as text, the same form SaveButtonClicked
				// writes. long.Parse throws if the stored text is not a whole number.
				dateTimePicker.Value = new DateTime(long.Parse(meal.MealDate));
				// The stored text is matched by equality against the entries added in BuildLayout,
				// so only an exact match shows as selected.
				mealTypeComboBox.SelectedItem = meal.MealType;
				descriptionTextBox.Text = meal.Description;
				amountTextBox.Text = meal.Amount;
				timeOfDayComboBox.SelectedItem = meal.TimeOfDay;
				caloriesTextBox.Text = meal.Calories;
				carbsTextBox.Text = meal.Carbs;
				sugarTextBox.Text = meal.Sugar;
				sodiumTextBox.Text = meal.Sodium;
				proteinTextBox.Text = meal.Protein;
				cholesterolTextBox.Text = meal.Cholesterol;
				notesTextBox.Text = meal.Notes;
			}
		}

		private void AddNewMealForm_Load(object sender,EventArgs e) {
			BuildLayout();
			if(editMealId != 0) {
				LoadDataForEdit();
			}
		}
		/// <summary>
		/// Each row puts a label at x=100 and its input at x=200, and yPos grows by 30 per row from
		/// 30. For example, Meal Date sits at 30, Meal Type at 60, and so on, until Notes lands at
		/// 360.
		/// </summary>
		private void BuildLayout() {
			this.Font = new System.Drawing.Font("Microsoft Sans Serif",10,System.Drawing.FontStyle.Regular);
			int yPos = 30;
			Label mealDateLabel = new Label();
			mealDateLabel.Text = "Meal Date";
			mealDateLabel.Location = new Point(100,yPos);
			this.Controls.Add(mealDateLabel);
			dateTimePicker = new DateTimePicker();
			// Widens the picker by 40 pixels past its default width so the full date fits.
			dateTimePicker.Width += 40;
			dateTimePicker.Location = new Point(200,yPos);
			this.Controls.Add(dateTimePicker);
			yPos += 30;

			string[] mealTypeItems = {
				"Breakfast",
				"Lunch",
				"Dinner",
				"Snack",
				"Beverage",
				"Smoothie",
				"Water",
				"Vitamins",
				"Other"
			};

			Label mealTypeLabel = new Label();
			mealTypeLabel.Text = "Meal Type";
			mealTypeLabel.Location = new Point(100,yPos);
			this.Controls.Add(mealTypeLabel);

			mealTypeComboBox = new ComboBox();
			mealTypeComboBox.Location = new Point(200,yPos);
			mealTypeComboBox.Enabled = true;
			// DropDownList stops free typing, so SelectedItem is always either one of these
			// strings or null when nothing is picked.
			mealTypeComboBox.DropDownStyle = ComboBoxStyle.DropDownList;

			mealTypeComboBox.Items.AddRange(mealTypeItems);
			this.Controls.Add(mealTypeComboBox);
			yPos += 30;

			Label descriptionLabel = new Label();
			descriptionLabel.Text = "Description";
			descriptionLabel.Location = new Point(100,yPos);
			this.Controls.Add(descriptionLabel);

			descriptionTextBox = new TextBox();
			descriptionTextBox.Location = new Point(200,yPos);
			descriptionTextBox.Size = new Size(230,descriptionTextBox.Height);
			descriptionTextBox.Enabled = true;

			this.Controls.Add(descriptionTextBox);

			yPos += 30;

			Label amountLabel = new Label();
			amountLabel.Text = "Amount";
			amountLabel.Location = new Point(100,yPos);
			this.Controls.Add(amountLabel);

			amountTextBox = new TextBox();
			amountTextBox.Location = new Point(200,yPos);
			amountTextBox.Enabled = true;

			this.Controls.Add(amountTextBox);

			yPos += 30;
			// Entries run in 15-minute steps from noon, through midnight, to 11:45 am, giving 96
			// entries in all. The chosen display string itself is what gets saved.
			string[] timeOfDayItems = {
				"12:00 pm (noon)", "12:15 pm", "12:30 pm", "12:45 pm",
				"1:00 pm", "1:15 pm", "1:30 pm", "1:45 pm",
				"2:00 pm", "2:15 pm", "2:30 pm", "2:45 pm",
				"3:00 pm", "3:15 pm", "3:30 pm", "3:45 pm",
				"4:00 pm", "4:15 pm", "4:30 pm", "4:45 pm",
				"5:00 pm", "5:15 pm", "5:30 pm", "5:45 pm",
				"6:00 pm", "6:15 pm", "6:30 pm", "6:45 pm",
				"7:00 pm", "7:15 pm", "7:30 pm", "7:45 pm",
				"8:00 pm", "8:15 pm", "8:30 pm", "8:45 pm",
				"9:00 pm", "9:15 pm", "9:30 pm", "9:45 pm",
				"10:00 pm", "10:15 pm", "10:30 pm", "10:45 pm",
				"11:00 pm", "11:15 pm", "11:30 pm", "11:45 pm",
				"12:00 am (midnite)", "12:15 am", "12:30 am", "12:45 am",
				"1:00 am", "1:15 am", "1:30 am", "1:45 am",
				"2:00 am", "2:15 am", "2:30 am", "2:45 am",
				"3:00 am", "3:15 am", "3:30 am", "3:45 am",
				"4:00 am", "4:15 am", "4:30 am", "4:45 am",
				"5:00 am", "5:15 am", "5:30 am", "5:45 am",
				"6:00 am", "6:15 am", "6:30 am", "6:45 am",
				"7:00 am", "7:15 am", "7:30 am", "7:45 am",
				"8:00 am", "8:15 am", "8:30 am", "8:45 am",
				"9:00 am", "9:15 am", "9:30 am", "9:45 am",
				"10:00 am", "10:15 am", "10:30 am", "10:45 am",
				"11:00 am", "11:15 am", "11:30 am", "11:45 am"
			};

			Label timeOfDayLabel = new Label();
			timeOfDayLabel.Text = "Time of Day";
			timeOfDayLabel.Location = new Point(100,yPos);
			this.Controls.Add(timeOfDayLabel);

			timeOfDayComboBox = new ComboBox();
			timeOfDayComboBox.Location = new Point(200,yPos);
			timeOfDayComboBox.Enabled = true;

			timeOfDayComboBox.Items.AddRange(timeOfDayItems);
			timeOfDayComboBox.DropDownStyle = ComboBoxStyle.DropDownList;

			this.Controls.Add(timeOfDayComboBox);

			yPos += 30;

			Label caloriesLabel = new Label();
			caloriesLabel.Text = "Calories";
			caloriesLabel.Location = new Point(100,yPos);
			this.Controls.Add(caloriesLabel);

			caloriesTextBox = new TextBox();
			caloriesTextBox.Location = new Point(200,yPos);
			caloriesTextBox.Enabled = true;

			this.Controls.Add(caloriesTextBox);

			yPos += 30;

			Label carbsLabel = new Label();
			carbsLabel.Text = "Carbs";
			carbsLabel.Location = new Point(100,yPos);
			this.Controls.Add(carbsLabel);

			carbsTextBox = new TextBox();
			carbsTextBox.Location = new Point(200,yPos);
			carbsTextBox.Enabled = true;

			this.Controls.Add(carbsTextBox);

			yPos += 30;

			Label sugarLabel = new Label();
			sugarLabel.Text = "Sugar";
			sugarLabel.Location = new Point(100,yPos);
			this.Controls.Add(sugarLabel);

			sugarTextBox = new TextBox();
			sugarTextBox.Location = new Point(200,yPos);
			sugarTextBox.Enabled = true;

			this.Controls.Add(sugarTextBox);

			yPos += 30;

			Label sodiumLabel = new Label();
			sodiumLabel.Text = "Sodium";
			sodiumLabel.Location = new Point(100,yPos);
			this.Controls.Add(sodiumLabel);

			sodiumTextBox = new TextBox();
			sodiumTextBox.Location = new Point(200,yPos);
			sodiumTextBox.Enabled = true;

			this.Controls.Add(sodiumTextBox);

			yPos += 30;

			Label proteinLabel = new Label();
			proteinLabel.Text = "Protein";
			proteinLabel.Location = new Point(100,yPos);
			this.Controls.Add(proteinLabel);

			proteinTextBox = new TextBox();
			proteinTextBox.Location = new Point(200,yPos);
			proteinTextBox.Enabled = true;

			this.Controls.Add(proteinTextBox);

			yPos += 30;

			Label cholesterolLabel = new Label();
			cholesterolLabel.Text = "Cholesterol";
			cholesterolLabel.Location = new Point(100,yPos);
			this.Controls.Add(cholesterolLabel);

			cholesterolTextBox = new TextBox();
			cholesterolTextBox.Location = new Point(200,yPos);
			cholesterolTextBox.Enabled = true;

			this.Controls.Add(cholesterolTextBox);

			yPos += 30;

			Label notesLabel = new Label();
			notesLabel.Text = "Notes";
			notesLabel.Location = new Point(100,yPos);
			this.Controls.Add(notesLabel);

			notesTextBox = new TextBox();
			notesTextBox.Size = new Size(250,100);
			notesTextBox.Multiline = true;
			notesTextBox.WordWrap = true;
			notesTextBox.ScrollBars = ScrollBars.Vertical;
			notesTextBox.Location = new Point(200,yPos);
			notesTextBox.ReadOnly = false;

			this.Controls.Add(notesTextBox);

			// Notes starts at 360 and is 100 tall, so it ends at 460. Adding 10 here and 100 below
			// places both buttons at y=470, just under the notes box and inside the 510-pixel
			// client height.
			yPos += 10;

			Button cancelButton = new Button();
			cancelButton.Click += new EventHandler(CancelButtonClicked);
			cancelButton.Text = "Cancel";
			cancelButton.Location = new Point(80,yPos + 100);
			this.Controls.Add(cancelButton);

			Button saveButton = new Button();
			saveButton.Text = "Save";
			saveButton.Location = new Point(400,yPos + 100);
			saveButton.Click += new EventHandler(SaveButtonClicked);
			this.Controls.Add(saveButton);

		}

		/// <summary>
		/// Copying editMealId into meal.Id lets Meal.Update target the existing row, while a new
		/// meal keeps id 0. An unselected combo box casts to null.
		/// </summary>
		private void SaveButtonClicked(Object sender,EventArgs evt) {
			Meal meal = new Meal();
			meal.Id = editMealId;
			meal.PatientId = activePatientId;
			meal.MealDate = dateTimePicker.Value.Ticks.ToString();
			meal.MealType = (string)mealTypeComboBox.SelectedItem;
			meal.Description = descriptionTextBox.Text;
			meal.Amount = amountTextBox.Text;
			meal.TimeOfDay = (string)timeOfDayComboBox.SelectedItem;

			// An empty nutrient box leaves that field unset on the new Meal. A filled box is
			// parsed and written back, so " 0042" is saved as "42". Text like "4.5", or a value
			// beyond the int range, throws; the user sees a message and nothing is saved. The same
			// pattern repeats for each nutrient below.
			if(!string.IsNullOrEmpty(caloriesTextBox.Text)) {
				try {
					meal.Calories = int.Parse(caloriesTextBox.Text).ToString();
				}
				catch(Exception) {
					MessageBox.Show("Calories must be Numeric");
					return;
				}
			}
			if(!string.IsNullOrEmpty(carbsTextBox.Text)) {
				try {
					meal.Carbs = int.Parse(carbsTextBox.Text).ToString();
				}
				catch(Exception) {
					MessageBox.Show("Carbs must be Numeric");
					return;
				}
			}
			if(!string.IsNullOrEmpty(sugarTextBox.Text)) {
				try {
					meal.Sugar = int.Parse(sugarTextBox.Text).ToString();
				}
				catch(Exception) {
					MessageBox.Show("Sugar must be Numeric");
					return;
				}
			}
			if(!string.IsNullOrEmpty(sodiumTextBox.Text)) {
				try {
					meal.Sodium = int.Parse(sodiumTextBox.Text).ToString();
				}
				catch(Exception) {
					MessageBox.Show("Sodium must be Numeric");
					return;
				}
			}
			if(!string.IsNullOrEmpty(proteinTextBox.Text)) {
				try {
					meal.Protein = int.Parse(proteinTextBox.Text).ToString();
				}
				catch(Exception) {
					MessageBox.Show("Protein must be Numeric");
					return;
				}
			}
			if(!string.IsNullOrEmpty(cholesterolTextBox.Text)) {
				try {
					meal.Cholesterol = int.Parse(cholesterolTextBox.Text).ToString();
				}
				catch(Exception) {
					MessageBox.Show("Cholesterol must be Numeric");
					return;
				}
			}
			meal.Notes = notesTextBox.Text;
			// The same id test as in the constructor decides between updating and inserting.
			if(editMealId != 0) {
				Meal.Update(ObmeLio.conn,meal);
			}
			else {
				Meal.Insert(ObmeLio.conn,meal);
			}
			// Refreshes the meal list shown on the tab page so the saved meal appears before this
			// form closes.
			MealTabPage.LoadMealList();
			this.Close();
		}

		private void CancelButtonClicked(Object sender,EventArgs e) {
			this.Close();
		}

		/// <summary>
		/// Disposes the designer container when managed resources are released, then lets Form
		/// dispose the controls.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if(disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Sets a 500x510 client area and places the form manually at left 300, top 80 instead of
		/// letting Windows choose.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(500,510);
			this.Text = "Add New Meal";
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Top = 80;
			this.Left = 300;
		}
	}

}
