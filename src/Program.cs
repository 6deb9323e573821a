/*
 * Runs the demo's main form as the application's message loop.
 */
using System;
using System.Windows.Forms;

namespace HFReaderDemo
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new frmHFReaderDemo());
        }
    }
}
