/*
 * Starts the program by enabling visual styles, making controls default to GDI text rendering, and
 * running MainForm's message loop until the form closes.
 */
using System;
using System.Windows.Forms;

namespace BelvaTo
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
        }
    }
}
