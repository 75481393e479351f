using System;
using System.Windows.Forms;

namespace TimeAndAttendance
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // The app ends when this form closes.
            Application.Run(new Main());
        }
    }
}
