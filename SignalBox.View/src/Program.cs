/*
 * Runs the main window on the application's message loop.
 */
using System;
using System.Windows.Forms;

namespace SignalBox.View
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new Form1());
        }
    }
}
