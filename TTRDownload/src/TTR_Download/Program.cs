using System;
using System.Windows.Forms;

namespace TTR_Download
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
            // Cancel throws in its click handler to end the download loop that waits in
            // Application.DoEvents, so exceptions from event handlers are thrown on, not reported;
            // Mono ignores the mode and calls the handler.
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.ThrowException);
            Application.ThreadException += (sender, e) => { throw e.Exception; };
            // Always starts in TTRE mode; "COM1:" is displayed only until the constructor picks
            // the first listed port.
            Application.Run(new Form_FirmwaredownloadTTx(Form_FirmwaredownloadTTx.TTTyp.TTRE, "COM1:"));
        }
    }
}
