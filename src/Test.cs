/*
 * Holds an integer and a string behind plain properties, and Write sends "Success" to debug
 * output.
 */
namespace ObmeLio
{
    using System.Diagnostics;

    class Test
    {
        private int myInt;
        private string myString;

        public Test()
        {

        }

        public int MyInt {
            get { return myInt;  }
            set { myInt = value; }
        }

        public string MyString {
            get { return myString; }
            set { myString = value; }
        }

        public void Write() {
            Debug.WriteLine("Success");
        }

    }
}
