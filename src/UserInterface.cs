using System.Drawing;
using System.Windows.Forms;

namespace ObmeLio
{
    /// <summary>
    /// Builds the small picture buttons used by every tab and dialog.
    /// </summary>
    class UserInterface
    {
        /// <summary>
        /// Image indexes of GetIconizedButton, cast to int by the callers.
        /// </summary>
        public enum ButtonType
        {
            Delete = 0,
            Edit = 1,
            Add = 4,
            Export = 8
        }

        // Icon file for each image index; an empty name is an index that no button uses.
        private static readonly string[] iconFiles =
        {
            "delete.png", "edit.png", "save.png", "note.png", "add.png", "add_files.png",
            "batch.png", "folder.png", "export.png", "", "", "link.png", "", "add_project.png",
            "add_item.png", "add_patient.png", "about.png", "search.png"
        };

        private static ToolTip toolTip = new ToolTip();

        /// <summary>
        /// A plain Button, so SetTheme leaves it in the system colours.
        /// </summary>
        public static Button GetIconizedButton(int imageIndex, string hint)
        {
            Button button = new Button();
            button.Size = new Size(40, 40);
            button.Image = Image.FromFile("./icons/" + iconFiles[imageIndex]);
            SetHint(button, hint);
            return button;
        }

        /// <summary>
        /// Adds a label and a text box beside it on one row of a dialog, and returns the box.
        /// </summary>
        public static TextBox AddTextRow(Control parent, string text, int top)
        {
            Label label = new Label();
            label.Text = text;
            label.Width = 150;
            label.Location = new Point(50, top);
            parent.Controls.Add(label);

            TextBox textBox = new TextBox();
            textBox.Location = new Point(200, top);
            textBox.Width = 200;
            parent.Controls.Add(textBox);
            return textBox;
        }

        public static void SetHint(Control control, string hint)
        {
            toolTip.SetToolTip(control, hint);
        }
    }
}
