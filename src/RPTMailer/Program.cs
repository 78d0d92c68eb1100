using System;
using System.Windows.Forms;

namespace RPTMailer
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
            // Form1's Load handler does all the work; the form has no controls.
            Application.Run(new Form1());
        }
    }
}
