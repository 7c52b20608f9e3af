using System;
using System.Drawing;
using System.Windows.Forms;

namespace ObmeLio
{
    /// <summary>
    /// Static helpers shared by every tab and dialog: error reports, the delete question, the
    /// master password check and the icons shown for stored files.
    /// </summary>
    class Util
    {
        /// <summary>
        /// Shows the error form modally and returns once it is closed, so the caller goes on.
        /// </summary>
        public static void Error(string msg, Exception e)
        {
            ErrorForm errorForm = new ErrorForm(msg, e);
            errorForm.ShowDialog();
            errorForm.Dispose();
        }

        public static bool AreYouSure()
        {
            return AreYouSure("Are you sure?");
        }

        /// <summary>
        /// True only when Yes is clicked.
        /// </summary>
        public static bool AreYouSure(string message)
        {
            return MessageBox.Show(message, "ObmeLio", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
        }

        /// <summary>
        /// False when the patient has no master password yet.
        /// </summary>
        public static bool VerifyMasterPassword(string typed, long patientId)
        {
            Password master = Password.GetMasterByPatientId(ObmeLio.conn, patientId);
            if (master == null)
            {
                return false;
            }
            return SecurePasswordHasher.Verify(typed, master.Pwd);
        }

        /// <summary>
        /// The icon for a stored file that is not an image, by its lower-case extension. Never
        /// null: unknown extensions get the generic file icon.
        /// </summary>
        public static Image GetFileImageByExtension(string ext)
        {
            string name = "file.png";
            switch (ext)
            {
                case ".pdf":
                    name = "pdf.png";
                    break;
                case ".obmelio":
                    name = "note.png";
                    break;
            }
            return Image.FromFile("./icons/" + name);
        }
    }
}
