/*
 * Runs AiBallDemoForm as the main window on an STA thread until it closes.
 */
using System;
using System.Windows.Forms;

namespace AiBallMultiview
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new AiBallDemoForm());
        }
    }
}
