/*
 * Starts the application by turning on Windows Forms visual styles, creating a TAWS_RMI and
 * calling its MainLoop, then pumping window messages until TAWS_RMI.running becomes false.
 */
using System;
using System.Windows.Forms;
using SDL2;

namespace TAWS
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

            TAWS_RMI taws = new TAWS_RMI();
            taws.MainLoop();

            while (TAWS_RMI.running)
            {
                Application.DoEvents();
            }
        }

    }
}
