/*
 * Holds one chart point: its position, the 8x8 square it is drawn as, a 12x12 click area and the
 * popup text shown when it is clicked. Both rectangles share the top-left corner, so the click
 * area reaches 4 pixels past the square on the right and bottom.
 */
using System.Drawing;

namespace ObmeLio
{
    class Node
    {
        int xLocation;
        int yLocation;
        string displayText;
        Rectangle nodeRect;
        long medicationId;
        Rectangle tipRect;
        /// <summary>
        /// Series codes. Draw maps mood to yellow, stress to magenta and anxiety to aquamarine, the
        /// colors the graph page also uses for lines and legend.
        /// </summary>
        public const int NODE_TYPE_MOOD = 0;
        public const int NODE_TYPE_STRESS = 1;
        public const int NODE_TYPE_ANXIETY = 2;

        /// <summary>
        /// Leaves both rectangles empty, so such a node has no drawn area and Contains never
        /// matches a click in it.
        /// </summary>
        public Node()
        {
        }
        /// <summary>
        /// The rectangles are built once from the arguments; setting XLocation or YLocation later
        /// does not move them.
        /// </summary>
        public Node(int xLocation, int yLocation)
        {
            this.XLocation = xLocation;
            this.YLocation = yLocation;

            Point p = new Point(xLocation, yLocation);
            Size nodeSize = new Size(8, 8);
            nodeRect = new Rectangle(p, nodeSize);
            Size tipSize = new Size(12, 12);
            tipRect = new Rectangle(p, tipSize);
        }
        /// <summary>
        /// Fills the node's square in the color for nodeType.
        /// </summary>
        public void Draw(Graphics g, int nodeType)
        {
            SolidBrush s = null;
            if (nodeType == NODE_TYPE_MOOD)
            {
                s = new SolidBrush(Color.Yellow);
            }
            else if (nodeType == NODE_TYPE_ANXIETY)
            {
                s = new SolidBrush(Color.Aquamarine);
            }
            else if (nodeType == NODE_TYPE_STRESS)
            {
                s = new SolidBrush(Color.Magenta);
            }
            g.FillRectangle(s, nodeRect);
            s.Dispose();
        }
        public int XLocation
        {
            get => xLocation;
            set => xLocation = value;
        }
        public int YLocation
        {
            get => yLocation;
            set => yLocation = value;
        }
        public Rectangle NodeRect
        {
            get => nodeRect;
            set => nodeRect = value;
        }
        public string DisplayText
        {
            get => displayText;
            set => displayText = value;
        }
        public long MedicationId
        {
            get => medicationId;
            set => medicationId = value;
        }
        public Rectangle TipRect
        {
            get => tipRect;
            set => tipRect = value;
        }
    }
}
