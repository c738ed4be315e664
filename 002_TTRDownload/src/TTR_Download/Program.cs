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
            // Always starts in TTRE mode; "COM1:" is displayed only until the constructor picks
            // the first listed port.
            Application.Run(new Form_FirmwaredownloadTTx(Form_FirmwaredownloadTTx.TTTyp.TTRE, "COM1:"));
        }
    }
}
