using System;
using System.Windows.Forms;

namespace Seldarel.AlnoNex
{
    static class Program
    {
        /// <summary>
        /// Der Haupteinstiegspunkt für die Anwendung.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Cancel in the firmware download dialog throws in its click handler to end the
            // download loop, so exceptions from event handlers are thrown on, as TTRDownload does.
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.ThrowException);
            Application.ThreadException += (sender, e) => { throw e.Exception; };
            Application.Run(new Form_Main());
        }
    }
}
