using System;
using System.Windows.Forms;

namespace RenbeTo.Net
{
    /// <summary>
    /// Entry point of the program.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// Opens the main window and runs the message loop until it closes.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.Run(new ZalnevikMainView());
        }
    }
}
