/*
 * Starts the application on an STA thread with visual styles and runs Form1 as the main window
 * until it closes.
 */
using System;
using System.Windows.Forms;

namespace TALVALIO
{
    static class Program
    {
        /// <summary>
        /// Główny punkt wejścia dla aplikacji.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Form1());
        }
    }
}
