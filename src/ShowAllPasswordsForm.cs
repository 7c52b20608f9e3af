/*
 * Lists every stored password of one patient in a read-only grid, each decrypted with the master
 * password passed to the constructor. The constructor runs InitializeComponent, builds the Done
 * button, then the grid, then fills it with LoadList. It also hooks Resize so the grid and button
 * follow the form's size. Each row keeps its Password object in the hidden first column.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Reflection;

namespace ObmeLio
{
    public class ShowAllPasswordsForm : Form
    {
        /// <summary>
        /// Created in MakeGridView and null until then; HandleResize assumes it exists.
        /// </summary>
        DataGridView dataGridView = null;
        long activePatientId = 0;
        /// <summary>
        /// Key handed to StringCipher.Decrypt for every row; it is kept in this field for the
        /// form's lifetime.
        /// </summary>
        private string masterPassword;
        private Button doneButton;
        private IContainer components = null;

        public ShowAllPasswordsForm(long patientId, string masterPwd)
        {
            InitializeComponent();
            activePatientId = patientId;
            masterPassword = masterPwd;
            BuildLayout();

            // Attached after BuildLayout, so both controls exist before the first resize is
            // handled.
            Resize += new EventHandler(HandleResize);

            ObmeLio.SetTheme(this);
        }

        private void HandleResize(object sender, EventArgs e)
        {
            Form f = (Form)sender;

            // reset positions of controls
            dataGridView.Width = f.Size.Width - 100;
            dataGridView.Height = f.Size.Height - 100;
            doneButton.Location = new Point(Width - 120, Height - 80);
        }

        private void BuildLayout()
        {
            // The button is placed using the size InitializeComponent set. The grid's columns
            // exist before LoadList adds rows.
            MakeButtons();
            MakeGridView();
            LoadList();
        }

        private void MakeGridView()
        {
            try
            {
                dataGridView = new DataGridView();
                dataGridView.ColumnHeadersDefaultCellStyle.Font = new Font(dataGridView.Font, FontStyle.Bold);
                dataGridView.Location = new Point(10, 10);
                dataGridView.AllowUserToAddRows = false;
                dataGridView.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
                // Initially as wide as the form and 100 pixels shorter; HandleResize later
                // subtracts 100 from both width and height.
                dataGridView.Size = new Size(Width, Height - 100);
                dataGridView.EditMode = DataGridViewEditMode.EditProgrammatically;
                dataGridView.ScrollBars = ScrollBars.Both;
                // Five columns: hidden Id, then Username, Password, Link and Notes, matching the
                // row arrays in LoadList.
                dataGridView.ColumnCount = 5;
                dataGridView.Columns[0].Visible = false;
                dataGridView.GridColor = Color.Black;

                dataGridView.Columns[0].Name = "Id";
                dataGridView.Columns[1].Name = "Username";
                dataGridView.Columns[2].Name = "Password";
                dataGridView.Columns[3].Name = "Link";
                dataGridView.Columns[4].Name = "Notes";

                dataGridView.MultiSelect = false;
                dataGridView.Columns[3].Width = 350;    // url
                dataGridView.Columns[1].Width = 80; // uname
                dataGridView.Columns[4].Width = 450;    // notes

                for (int i = 0; i < dataGridView.ColumnCount; ++i)
                {
                    dataGridView.Columns[i].Frozen = false;
                }
                Controls.Add(dataGridView);
            }
            catch (Exception e)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
            }
        }

        private void LoadList()
        {
            try
            {
                // An empty search string is passed to get all of this patient's passwords.
                System.Collections.Generic.List<Password> pwds = Password.GetAllByPasswordSearch(ObmeLio.conn, activePatientId, "");
                if (pwds != null)
                {
                    int row = 0;
                    foreach (Password pwd in pwds)
                    {
                        // Uses the master password given to the constructor. If decryption throws,
                        // the catch below reports it and the remaining rows are not added.
                        string decryptedPassword = StringCipher.Decrypt(pwd.Pwd, masterPassword);
                        string[] cols = new string[] { pwd.Id.ToString(), pwd.Username, decryptedPassword, pwd.Url, pwd.Notes };
                        dataGridView.Rows.Add(cols);
                        // The Id text placed in column 0 is replaced by the Password object
                        // itself, so the hidden cell holds the whole record rather than its id.
                        dataGridView.Rows[row].Cells[0].Value = pwd;
                        // Rows are made read-only in addition to the grid's EditProgrammatically
                        // mode.
                        dataGridView.Rows[row].ReadOnly = true;

                        // Applies the same per-cell theme branches as the shopping grid, skipping
                        // the hidden column.
                        for (int i = 1; i < dataGridView.ColumnCount; i++)      // start at 1 because don't style the 'id' col
                        {
                            if (ObmeLio.GetCurrentTheme(activePatientId) == ObmeLio.THEME_BLACK)
                            {
                                dataGridView.BackgroundColor = Color.Black;
                                dataGridView.Rows[row].Cells[i].Style.BackColor = Color.Black;
                                dataGridView.Rows[row].Cells[i].Style.ForeColor = Color.GreenYellow;
                                dataGridView.Rows[row].Cells[i].Style.SelectionBackColor = Color.Black;
                                dataGridView.Rows[row].Cells[i].Style.SelectionForeColor = Color.Magenta;

                                dataGridView.GridColor = Color.White;
                            }
                            if (ObmeLio.GetCurrentTheme(activePatientId) == ObmeLio.THEME_SUBMARINE)
                            {
                                dataGridView.Rows[row].Cells[i].Style.BackColor = Color.Black;
                                dataGridView.Rows[row].Cells[i].Style.ForeColor = Color.OrangeRed;
                                dataGridView.Rows[row].Cells[i].Style.SelectionBackColor = Color.Black;
                                dataGridView.Rows[row].Cells[i].Style.SelectionForeColor = Color.Magenta;
                                dataGridView.RowHeadersDefaultCellStyle.BackColor = Color.Black;

                                dataGridView.GridColor = Color.White;
                            }
                            else if (ObmeLio.GetCurrentTheme(activePatientId) == ObmeLio.THEME_WHITE)
                            {
                                dataGridView.BackgroundColor = Color.White;
                                dataGridView.Rows[row].Cells[i].Style.BackColor = Color.White;
                                dataGridView.Rows[row].Cells[i].Style.ForeColor = Color.Black;
                                dataGridView.GridColor = Color.Black;
                            }
                            else if (ObmeLio.GetCurrentTheme(activePatientId) == ObmeLio.THEME_CLASSIC)
                            {
                                dataGridView.BackgroundColor = SystemColors.Control;
                                dataGridView.Rows[row].Cells[i].Style.BackColor = SystemColors.Control;
                                dataGridView.Rows[row].Cells[i].Style.ForeColor = SystemColors.ControlText;
                                dataGridView.GridColor = Color.Black;
                            }
                        }
                        row++;
                    }
                }
            }
            catch (Exception e)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
            }
        }

        private void MakeButtons()
        {
            doneButton = new Button();
            doneButton.Text = "Done";
            doneButton.Click += new EventHandler(DoneButtonClicked);
            // Placed using the outer form size set in InitializeComponent; HandleResize moves it
            // with the same offsets.
            doneButton.Location = new Point(Width - 120, Height - 80);
            Controls.Add(doneButton);
        }

        private void DoneButtonClicked(object sender, EventArgs evt)
        {
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(800, 450);
            Text = "Show All Passwords";
            Name = "ShowAllPasswords";
            StartPosition = FormStartPosition.Manual;
            Location = new Point(350, 40);
        }
    }
}
