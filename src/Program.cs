/*
 * Starts on an STA thread, selects visual styles and GDI text rendering, then runs the message
 * loop until the Update window closes.
 */
using System;
using System.Windows.Forms;

namespace WindowsFormsApp1
{
    internal static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Update());
        }
    }
}
