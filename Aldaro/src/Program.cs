using System;
using System.Windows.Forms;

namespace Aldaro
{
    static class Program
    {
        /// <summary>
        /// The GUI's start: MainForm asks for the service's address itself (ConnectForm) before
        /// its window is built.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
        }
    }
}
