/*
 * Draws one month of a patient's mood, stress and anxiety levels as a line chart on a tab page,
 * and shows a record's details when its point is clicked. Paint_Event does not draw with the
 * Graphics that Paint supplies; it draws through one made by CreateGraphics. The alreadyDrawn flag
 * stops repeated Paint events from redrawing, and each setting change clears that flag and calls
 * Invalidate. The month and year boxes and SetActivePatientId set searchTicks, and each series
 * method loads records through Health.GetHealthListLast31Days, turns each one into a Node and
 * keeps the nodes in a list. Mouse_Clicked_Event hit-tests those lists, so it only finds what the
 * last paint stored.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace ObmeLio
{
    class HealthGraphTabPage : TabPage
    {
        /// <summary>
        /// Patient whose records are charted; it is set only through SetActivePatientId and is
        /// passed with searchTicks to each series query.
        /// </summary>
        private long activePatientId;
        /// <summary>
        /// Surface shared by every drawing helper. DrawBlackBackgroundRect replaces it with a new
        /// CreateGraphics each time, so it must run before any axis, node or line is drawn.
        /// </summary>
        private Graphics g;
        private ComboBox monthComboBox;
        private ComboBox yearComboBox;
        /// <summary>
        /// While true, Paint_Event skips all drawing. Every change that should alter the chart
        /// (patient, month or year, series checkboxes) clears this before calling Invalidate, or
        /// the old picture stays. Erasing the background clears it too.
        /// </summary>
        private bool alreadyDrawn;
        /// <summary>
        /// Ticks of midnight on the first day of the chosen month, e.g. March 2024 gives new
        /// DateTime(2024, 3, 1).Ticks; passed to Health.GetHealthListLast31Days by all three series
        /// methods.
        /// </summary>
        private long searchTicks;
        private CheckBox stressCheckBox;
        private CheckBox anxietyCheckBox;
        private CheckBox moodCheckBox;
        /// <summary>
        /// Clears the flag without calling Invalidate, so the chart is redrawn only on the next
        /// Paint that the caller or Windows raises.
        /// </summary>
        public void ResetAlreadyDrawn()
        {
            alreadyDrawn = false;
        }
        /// <summary>
        /// Erasing the background (the page uncovered, restored or resized) wipes the chart drawn
        /// through CreateGraphics, so the Paint that follows must draw it again.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            base.OnPaintBackground(e);
            alreadyDrawn = false;
        }
        /// <summary>
        /// Nodes from the last drawing of each series, kept for hit-testing in Mouse_Clicked_Event;
        /// each Draw*Nodes method clears and refills only its own list.
        /// </summary>
        List<Node> moodNodeList = new List<Node>();
        List<Node> stressNodeList = new List<Node>();
        List<Node> anxietyNodeList = new List<Node>();
        public HealthGraphTabPage()
        {
            alreadyDrawn = false;
            BuildLayout();
            Font = new Font("Microsoft Sans Serif", 10, FontStyle.Regular);
        }
        /// <summary>
        /// Switches patient and resets the search month to the current one, e.g. any day in June
        /// gives 1 June at 00:00; the combo boxes keep whatever they show.
        /// </summary>
        public void SetActivePatientId(long id)
        {
            alreadyDrawn = false;
            this.activePatientId = id;
            DateTime d = DateTime.Now;
            int m = d.Month;
            int y = d.Year;
            d = new DateTime(y, m, 1);
            this.searchTicks = d.Ticks;
            Invalidate();
        }
        private void MakeYearComboBox()
        {
            yearComboBox = new ComboBox();
            Point p = new Point(540, 480);
            yearComboBox.Location = p;
            // Fixed range of 31 entries, 2020 through 2050 inclusive.
            for (int i = 2020; i <= 2050; i++)
            {
                yearComboBox.Items.Add(i.ToString());
            }
            yearComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            string currentYear = DateTime.Now.ToString("yyyy", System.Globalization.CultureInfo.InvariantCulture);
            // FindString matches by prefix; if the current year lies outside 2020-2050 it returns
            // -1 and no year is selected.
            yearComboBox.SelectedIndex = yearComboBox.FindString(currentYear);
            // Subscribed after the initial selection, so setting SelectedIndex above does not fire
            // the handler during construction.
            yearComboBox.SelectedIndexChanged +=
                    new EventHandler(DateComboBoxSelectedIndexChanged);
            Controls.Add(yearComboBox);
        }
        private void MakeMonthComboBox()
        {
            string[] months = new string[12] { "January",
                                 "February",
                                 "March",
                                 "April",
                                 "May",
                                 "June",
                                 "July",
                                 "August",
                                 "September",
                                 "October",
                                 "November",
                                 "December"
                               };
            Point p = new Point(400, 480);
            monthComboBox = new ComboBox();
            monthComboBox.Location = p;
            monthComboBox.Items.AddRange(months);
            monthComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            // Invariant culture gives English month names that match the list entries, whatever
            // the user's locale.
            string month = DateTime.Now.ToString("MMMM", System.Globalization.CultureInfo.InvariantCulture);
            monthComboBox.SelectedIndex = monthComboBox.FindString(month);
            // Attached after SelectedIndex is set: BuildLayout creates this box before
            // yearComboBox, so firing DateComboBoxSelectedIndexChanged at this point would read a
            // null yearComboBox.
            monthComboBox.SelectedIndexChanged +=
                      new EventHandler(DateComboBoxSelectedIndexChanged);
            Controls.Add(monthComboBox);
        }
        /// <summary>
        /// Shared by both combo boxes. It rebuilds searchTicks from the two selections, e.g. index
        /// 2 (March) and "2024" give 1 March 2024, then forces a full redraw.
        /// </summary>
        private void DateComboBoxSelectedIndexChanged(object sender, EventArgs e)
        {
            int monthIndex = monthComboBox.SelectedIndex;
            string selectedYear = (string)yearComboBox.SelectedItem;
            // SelectedIndex is zero-based while DateTime months are one-based.
            int month = monthIndex + 1;
            int year = int.Parse(selectedYear);
            DateTime d = new DateTime(year, month, 1);
            searchTicks = d.Ticks;
            alreadyDrawn = false;
            Invalidate();
        }
        private void BuildLayout()
        {
            Text = "Health-Graph";
            MakeMonthComboBox();
            MakeYearComboBox();
            Paint += new PaintEventHandler(Paint_Event);
            MouseClick += new MouseEventHandler(Mouse_Clicked_Event);

            // Each series checkbox starts checked and redraws through CheckBoxChanged; Paint_Event
            // reads Checked when the repaint runs.
            stressCheckBox = new CheckBox();
            stressCheckBox.Checked = true;
            stressCheckBox.Click += new EventHandler(CheckBoxChanged);
            stressCheckBox.Width += 50;
            stressCheckBox.Text = "Stress Levels";
            stressCheckBox.Location = new System.Drawing.Point(50, 550);
            Controls.Add(stressCheckBox);

            anxietyCheckBox = new CheckBox();
            anxietyCheckBox.Checked = true;
            anxietyCheckBox.Click += new EventHandler(CheckBoxChanged);
            anxietyCheckBox.Width += 50;
            anxietyCheckBox.Text = "Anxiety Levels";
            anxietyCheckBox.Location = new System.Drawing.Point(230, 550);
            Controls.Add(anxietyCheckBox);

            moodCheckBox = new CheckBox();
            moodCheckBox.Checked = true;
            moodCheckBox.Click += new EventHandler(CheckBoxChanged);
            moodCheckBox.Width += 50;
            moodCheckBox.Text = "Mood Levels";
            moodCheckBox.Location = new System.Drawing.Point(400, 550);
            Controls.Add(moodCheckBox);
        }
        private void CheckBoxChanged(object sender, EventArgs evt)
        {
            // Clearing the flag before Invalidate is what lets the next Paint redraw with the new
            // set of series.
            alreadyDrawn = false;
            Invalidate();
        }
        /// <summary>
        /// Lists are searched in the order mood, stress, anxiety. A later list is searched only
        /// when no node in an earlier one was hit, so where series overlap the mood popup wins.
        /// Within one list, every node containing the point shows its own box. Each list is
        /// searched through a copy, because a repaint while a box is open refills the lists.
        /// </summary>
        private void Mouse_Clicked_Event(object sender, MouseEventArgs e)
        {
            bool found = false;
            // Client coordinates of the page, the same space the nodes were drawn in through
            // CreateGraphics.
            Point localClick = new Point(e.X, e.Y);

            foreach (Node n in moodNodeList.ToArray())
            {
                if (n.TipRect.Contains(localClick))
                {
                    found = true;
                    MessageBox.Show(n.DisplayText);
                }
            }

            if (!found)
            {
                foreach (Node n in stressNodeList.ToArray())
                {
                    if (n.TipRect.Contains(localClick))
                    {
                        found = true;
                        MessageBox.Show(n.DisplayText);
                    }
                }
            }

            if (!found)
            {
                foreach (Node n in anxietyNodeList.ToArray())
                {
                    if (n.TipRect.Contains(localClick))
                    {
                        MessageBox.Show(n.DisplayText);
                    }
                }
            }
        }
        private void Paint_Event(object sender, PaintEventArgs e)
        {
            if (alreadyDrawn)
            {
                return;
            }
            // Background and axes come first because DrawBlackBackgroundRect also creates g, which
            // every later step draws with.
            DrawBlackBackgroundRect();
            DrawXaxis();
            DrawYaxis();
            // Mood must stay first: DrawMoodNodes repaints the background and axes, which would
            // cover any series drawn before it.
            if (moodCheckBox.Checked)
                DrawMoodNodes();
            if (stressCheckBox.Checked)
                DrawStressNodes();
            if (anxietyCheckBox.Checked)
                DrawAnxietyNodes();
            // Set only after a full draw. Until something clears it, further Paint events leave
            // the screen as it is.
            alreadyDrawn = true;
        }
        /// <summary>
        /// Draws one segment of a series in its color; nodeType picks the pen with the same colors
        /// as Node.Draw.
        /// </summary>
        private void ConnectNodes(int nodeType, Graphics g, Node n1, Node n2)
        {
            Pen pen = null;

            if (nodeType == (Node.NODE_TYPE_MOOD))
            {
                pen = new Pen(Color.Yellow, 1);
            }
            else if (nodeType == (Node.NODE_TYPE_STRESS))
            {
                pen = new Pen(Color.Magenta);
            }
            else if (nodeType == (Node.NODE_TYPE_ANXIETY))
            {
                pen = new Pen(Color.Aquamarine);
            }

            // The +2 moves both endpoints from each node's top-left corner into its 8x8 square.
            Point fromPoint = new Point(n1.XLocation + 2, n1.YLocation + 2);
            Point toPoint = new Point(n2.XLocation + 2, n2.YLocation + 2);
            g.DrawLine(pen, fromPoint, toPoint);
        }

        private void DrawBlackBackgroundRect()
        {
            int extra = 42; //this allows graph to be drawn fully
            //point is upper left of rect
            Rectangle rect = new Rectangle(0, 0, Width, Height - extra);
            g = CreateGraphics();
            SolidBrush s = new SolidBrush(Color.Black);
            Pen pen = new Pen(s);
            g.FillRectangle(s, rect);
            s.Dispose();
            pen.Dispose();
            s = new SolidBrush(Color.YellowGreen);
            // Hint text sits 200 pixels left of the right edge, so it follows the page width.
            Point p = new Point(Width - 200, 20);
            Font font = new Font("Microsoft Sans Serif", 10, FontStyle.Regular);
            g.DrawString("Click on any node for more info", font, s, p);

            s = new SolidBrush(Color.Yellow);
            // Legend entries are stacked 20 pixels apart on the left, in the colors Node.Draw uses
            // for each series.
            p = new Point(80, 460);
            g.DrawString("Mood", font, s, p);
            s.Dispose();

            s = new SolidBrush(Color.Aquamarine);
            p = new Point(80, 480);
            g.DrawString("Anxiety", font, s, p);
            s.Dispose();

            s = new SolidBrush(Color.Magenta);
            p = new Point(80, 500);
            g.DrawString("Stress", font, s, p);
            s.Dispose();
        }
        private void DrawXaxis()
        {
            SolidBrush s = new SolidBrush(Color.Red);
            Pen pen = new Pen(s);
            // y = 240 is where level 0 lands in DrawNodeAtLevel (row 6 times 40), so this line
            // marks the zero level.
            g.DrawLine(pen, 30, 240, Width, 240);
            pen.Dispose();
            s.Dispose();
        }
        private void DrawYaxis()
        {
            SolidBrush s = new SolidBrush(Color.Red);
            Pen pen = new Pen(s);
            // Vertical axis at x = 40, which is also where the first node of each series is
            // placed.
            g.DrawLine(pen, 40, 0, 40, Height - 50);
            s.Dispose();
            pen.Dispose();
        }
        /// <summary>
        /// Places one node, with level picking the row and offset the column, and draws it. It then
        /// adds a tick and label for that level on the vertical axis and returns the node so the
        /// caller can fill in its text.
        /// </summary>
        private Node DrawNodeAtLevel(int nodeType, int level, int offset)
        {
            int offsetBase = 20; //number of pixels to indent left to right
            int verticalLineOffset = 40; //number of pixels between levels

            int saveLevel = level;
            // Flips the scale so that higher levels sit higher: +5 goes to row 1, 0 to row 6 and
            // -5 to row 11. Values outside -5..+5 are used as the row unchanged.
            switch (level)
            {
                case 1:
                    level = 5;
                    break;
                case 2:
                    level = 4;
                    break;
                case 3:
                    level = 3;
                    break;
                case 4:
                    level = 2;
                    break;
                case 5:
                    level = 1;
                    break;
                case 0:
                    level = 6;
                    break;
                case -5:
                    level = 11;
                    break;
                case -4:
                    level = 10;
                    break;
                case -3:
                    level = 9;
                    break;
                case -2:
                    level = 8;
                    break;
                case -1:
                    level = 7;
                    break;

            }
            int nodeX = 30;
            if (offset == 0)   //first node  drawn at horizontal offset = 1
            {
                offset = 1;
            }
            // nodeY becomes the node's y and nodeX its x, as passed to the Node constructor.
            int nodeY = level * verticalLineOffset;
            // Columns are 20 pixels apart starting at x = 40: offset 1 gives 40, offset 2 gives
            // 60, offset 31 gives 640. The position follows list order, not the record's date.
            nodeX = (offset * offsetBase) + 20;
            Node node = new Node(nodeX, nodeY);
            node.Draw(g, nodeType);

            SolidBrush s = new SolidBrush(Color.Red);
            Pen pen = new Pen(s);
            // Tick runs from x = 30 to the axis at 40. Ticks and labels appear only for levels
            // some node uses, and are drawn again for each such node.
            g.DrawLine(pen, 30, nodeY, 40, nodeY);
            Point p = new Point(5, nodeY - 5);
            Font f = new Font("Microsoft Sans Serif", 10, FontStyle.Regular);
            string levelLabel = "";
            // Positive levels get an explicit plus sign, e.g. 3 becomes "+3"; 0 and negative
            // levels print as they are.
            if (saveLevel > 0)
            {
                levelLabel = "+" + saveLevel.ToString();
            }
            else
            {
                levelLabel = saveLevel.ToString();
            }
            g.DrawString(levelLabel, f, s, p);
            s.Dispose();
            pen.Dispose();

            return node;
        }
        /// <summary>
        /// Draws the mood series, joining consecutive points, and refills moodNodeList; Paint_Event
        /// calls it before the other series.
        /// </summary>
        private void DrawMoodNodes()
        {
            // This also creates a fresh g through DrawBlackBackgroundRect, and the node and line
            // calls below use that g.
            DrawBlackBackgroundRect();
            DrawXaxis();
            DrawYaxis();
            moodNodeList.Clear();

            int offset = 1;

            List<Health> healthList =
                    Health.GetHealthListLast31Days(ObmeLio.conn, activePatientId, searchTicks);

            // Placeholder for the previous node; the offset != 1 check keeps it from ever being
            // connected.
            Node prevNode = new Node(0, 0);
            foreach (Health h in healthList)
            {
                // A level that is not a whole number makes int.Parse throw, and the exception
                // leaves Paint_Event before alreadyDrawn is set.
                int lev = int.Parse(h.MoodLevel);
                Node n = DrawNodeAtLevel(Node.NODE_TYPE_MOOD, lev, offset);
                // One medication lookup per record; its Medication and Notes fields fill part of
                // the popup.
                Medications m = Medications.GetById(ObmeLio.conn, h.MedicationId);
                n.DisplayText = Database.FormatDate(h.HealthDate) +
                                Environment.NewLine + Environment.NewLine +
                                "Mood Level:  " + h.MoodLevel +
                                Environment.NewLine + Environment.NewLine +
                                "Anxiety Level:  " + h.AnxietyLevel +
                                Environment.NewLine + Environment.NewLine +
                                "Stress Level:  " + h.StressLevel +
                                Environment.NewLine + Environment.NewLine +
                                "Weight:  " + h.Weight +
                                Environment.NewLine + Environment.NewLine +
                                "Medications: " + Environment.NewLine + m.Medication +
                                Environment.NewLine + Environment.NewLine;
                // Only the mood popup adds the A1C line, and only when the record has a value.
                if (!string.IsNullOrEmpty(h.A1c))
                {
                    n.DisplayText = n.DisplayText + "A1C: " + h.A1c +
                                    Environment.NewLine + Environment.NewLine;
                }
                // The notes shown here are the medication record's m.Notes, not the health
                // record's h.Notes.
                n.DisplayText = n.DisplayText + "Notes: " +
                                Environment.NewLine + m.Notes +
                                Environment.NewLine + Environment.NewLine;

                // Links each node to the one before it, so n records give n - 1 segments.
                if (offset != 1)
                {
                    ConnectNodes(Node.NODE_TYPE_MOOD, g, prevNode, n);
                }
                prevNode = n;
                moodNodeList.Add(n);
                offset++;
            }
        }
        /// <summary>
        /// Same steps as DrawMoodNodes, for the stress level, but without redrawing the background
        /// and with no A1C line in the popup.
        /// </summary>
        private void DrawStressNodes()
        {
            stressNodeList.Clear();
            int offset = 1;

            List<Health> healthList =
                    Health.GetHealthListLast31Days(ObmeLio.conn, activePatientId, searchTicks);

            Node prevNode = new Node(0, 0);
            foreach (Health h in healthList)
            {
                int lev = int.Parse(h.StressLevel);
                Node n = DrawNodeAtLevel(Node.NODE_TYPE_STRESS, lev, offset);
                Medications m = Medications.GetById(ObmeLio.conn, h.MedicationId);
                n.DisplayText = Database.FormatDate(h.HealthDate) +
                                Environment.NewLine + Environment.NewLine +
                                "Mood Level:  " + h.MoodLevel +
                                Environment.NewLine + Environment.NewLine +
                                "Anxiety Level:  " + h.AnxietyLevel +
                                Environment.NewLine + Environment.NewLine +
                                "Stress Level:  " + h.StressLevel +
                                Environment.NewLine + Environment.NewLine +
                                "Weight:  " + h.Weight +
                                Environment.NewLine + Environment.NewLine +
                                "Medications: " + Environment.NewLine + m.Medication +
                                Environment.NewLine + Environment.NewLine +
                                "Notes: " +
                                Environment.NewLine + m.Notes +
                                Environment.NewLine + Environment.NewLine;
                if (offset != 1)
                {
                    ConnectNodes(Node.NODE_TYPE_STRESS, g, prevNode, n);
                }
                prevNode = n;
                stressNodeList.Add(n);
                offset++;
            }
        }
        /// <summary>
        /// Anxiety counterpart of DrawStressNodes. It is drawn last, so where series overlap its
        /// points and lines lie on top.
        /// </summary>
        private void DrawAnxietyNodes()
        {
            anxietyNodeList.Clear();

            int offset = 1;

            List<Health> healthList =
                    Health.GetHealthListLast31Days(ObmeLio.conn, activePatientId, searchTicks);

            Node prevNode = new Node(0, 0);
            foreach (Health h in healthList)
            {
                int lev = int.Parse(h.AnxietyLevel);
                Node n = DrawNodeAtLevel(Node.NODE_TYPE_ANXIETY, lev, offset);
                Medications m = Medications.GetById(ObmeLio.conn, h.MedicationId);
                n.DisplayText = Database.FormatDate(h.HealthDate) +
                                Environment.NewLine + Environment.NewLine +
                                "Mood Level:  " + h.MoodLevel +
                                Environment.NewLine + Environment.NewLine +
                                "Anxiety Level:  " + h.AnxietyLevel +
                                Environment.NewLine + Environment.NewLine +
                                "Stress Level:  " + h.StressLevel +
                                Environment.NewLine + Environment.NewLine +
                                "Weight:  " + h.Weight +
                                Environment.NewLine + Environment.NewLine +
                                "Medications: " + Environment.NewLine + m.Medication +
                                Environment.NewLine + Environment.NewLine +
                                "Notes: " + Environment.NewLine + m.Notes +
                                Environment.NewLine + Environment.NewLine;
                if (offset != 1)
                {
                    ConnectNodes(Node.NODE_TYPE_ANXIETY, g, prevNode, n);
                }
                prevNode = n;
                anxietyNodeList.Add(n);
                offset++;
            }
        }
    }
}
