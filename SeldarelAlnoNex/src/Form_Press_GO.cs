/*
 * Shows a modal prompt until GO is pressed on the configurator or the user cancels. GetGo raises
 * the static waiting flag before the dialog opens. A 100 ms timer on the window thread polls that
 * flag and closes the dialog with OK once it is cleared from outside. GetGo lowers the flag again
 * after the dialog closes either way.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Seldarel.AlnoNex
{
    /// <summary>
    /// Asks to press GO on the configurator. Form_Main.parseProtokol clears waiting when the GO
    /// button message comes in.
    /// </summary>
    public class Form_Press_GO : Form
    {
        /// <summary>
        /// Volatile so the timer's reads see a clear made by another thread.
        /// </summary>
        public static volatile bool waiting = false;

        private Timer timer_Waiting;

        /// <summary>
        /// True once GO is pressed, false on Cancel.
        /// </summary>
        public static bool GetGo(string text)
        {
            // Set before the dialog opens, or the first tick would close it at once.
            waiting = true;
            using (Form_Press_GO form = new Form_Press_GO(text))
            {
                bool result = form.ShowDialog() == DialogResult.OK;
                // Lowered on Cancel too, so a GO arriving later finds no dialog waiting.
                waiting = false;
                return result;
            }
        }

        private Form_Press_GO(string text)
        {
            Label label_GO = new Label();
            Button button_Cancel = new Button();
            timer_Waiting = new Timer();

            label_GO.Location = new Point(12, 12);
            label_GO.Size = new Size(260, 40);
            label_GO.Text = text == "" ? language.PressGO : language.PressGO + "\r\n" + text;
            button_Cancel.DialogResult = DialogResult.Cancel;
            button_Cancel.Location = new Point(98, 60);
            button_Cancel.Size = new Size(96, 24);
            button_Cancel.Text = "Cancel";
            timer_Waiting.Interval = 100;
            timer_Waiting.Tick += timer_Waiting_Tick;
            timer_Waiting.Start();

            CancelButton = button_Cancel;
            ClientSize = new Size(284, 96);
            Controls.Add(label_GO);
            Controls.Add(button_Cancel);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "GO";
            TopMost = true;
        }

        private void timer_Waiting_Tick(object sender, EventArgs e)
        {
            if (waiting)
                return;
            // The timer is stopped first so it cannot tick again. Setting DialogResult is what
            // closes the modal dialog.
            timer_Waiting.Stop();
            DialogResult = DialogResult.OK;
        }

        protected override void Dispose(bool disposing)
        {
            // The timer is not in a components container, so it is disposed here.
            if (disposing)
                timer_Waiting.Dispose();
            base.Dispose(disposing);
        }
    }
}
