/*
 * Named integers the password tab passes to pick its trash, edit and create-new icons; values 2
 * and 3 have no name here.
 */
namespace ObmeLio
{
    class Constants
    {
        /// <summary>
        /// Image indexes for UserInterface.GetIconizedButton.
        /// </summary>
        public class IMAGE_TYPE
        {
            public const int TRASH_CAN = 0;
            public const int EDIT = 1;
            public const int CREATE_NEW = 4;
        }
    }
}
