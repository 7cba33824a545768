using System;
using System.Windows.Forms;

namespace SendToCOM
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [MTAThread]
        static void Main()
        {
           // Runs the port form; the process ends when that form closes.
           Application.Run(new frmSendToCOM());
        }
    }
}
