using System;
using System.Windows.Forms;

namespace GLSharp_Demo1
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
            // Must run before any window is created.
            Application.SetCompatibleTextRenderingDefault(false);
            // Pumps messages until Form1 closes.
            Application.Run(new Form1());
        }
    }
}
