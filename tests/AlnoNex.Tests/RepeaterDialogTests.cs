/*
 * Drives the repeater dialog against two repeaters, 2000001 and 2000002, of which the second
 * refuses changes. Checks what the dialog and the configurator report. Both tests work on the
 * window thread through the MainWindow fixture and answer the confirmation and transfer-error
 * boxes by their caption.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Seldarel.AlnoNex;
using Xunit;

namespace AlnoNex.Tests
{
    [Collection("Main window")]
    public class RepeaterDialogTests
    {
        private readonly MainWindow app;

        public RepeaterDialogTests(MainWindow app)
        {
            this.app = app;
        }

        [Fact]
        public void Repeater_dialog_sends_new_numbers_colours_doubles_and_reports_a_repeater_that_refuses()
        {
            app.Click(() => ProgramWindow.Raise(app.Form.toolStripStatusLabel_TTPstatus, "OnDoubleClick", System.EventArgs.Empty));
            Form dialog = app.WaitForWindow(f => f is Form_Repeater);
            string first = Modul.SeriennummerToString(2000001, false), second = Modul.SeriennummerToString(2000002, false);
            // Controls are named after each repeater's serial text; the test waits for the second
            // repeater's control before looking up either one.
            Assert.True(Device.Eventually(() => app.Ui(() => dialog.Controls.ContainsKey("numericUpDown_Repeaternummer_" + second))));
            NumericUpDown firstNumber = app.Ui(() => (NumericUpDown)dialog.Controls["numericUpDown_Repeaternummer_" + first]);
            NumericUpDown secondNumber = app.Ui(() => (NumericUpDown)dialog.Controls["numericUpDown_Repeaternummer_" + second]);
            Assert.True(app.Ui(() => dialog.Controls.Cast<Control>().Any(c => c.Visible && c.Text.Contains("Soll"))));

            // Two repeaters given the same number get a background other than SystemColors.Window,
            // and the colour returns to Window once the numbers differ.
            app.Ui(() => { firstNumber.Value = 4; secondNumber.Value = 4; });
            Assert.NotEqual(SystemColors.Window, app.Ui(() => firstNumber.BackColor));

            // The second repeater is locked in the installation: it keeps its number.
            app.Ui(() => { firstNumber.Value = 3; secondNumber.Value = 5; });
            Assert.Equal(SystemColors.Window, app.Ui(() => firstNumber.BackColor));
            app.Answer("Repeater", "Übernehmen");

            app.Configurator.WaitFor("repeater 2000001: NV 6 = 3");
            Assert.True(Device.Eventually(() => app.Ui(() => dialog.Controls["label_IstRepeaternummer_" + first].Text) == "3"));
            // The refusal of 2000002 shows up as a transfer error, allowed up to 40 seconds; after
            // it is cancelled, that repeater's actual number stays "2".
            app.Answer("Transfer error", "Cancel", 40);
            Assert.Equal("2", app.Ui(() => dialog.Controls["label_IstRepeaternummer_" + second].Text));
        }

        [Fact]
        public void Repeater_chosen_for_a_number_that_it_refuses_is_not_returned()
        {
            // chosen starts out non-null, so the final Assert.Null proves that UserSelection
            // returned null rather than never returning.
            Form_Repeater.Repeater chosen = new Form_Repeater.Repeater();
            bool returned = false;
            // UserSelection runs on the window thread through BeginInvoke; returned turns true
            // only once the call has come back.
            app.Click(() => { chosen = Global.form_repeater.UserSelection(6); returned = true; });
            // Requiring Visible keeps a hidden Form_Repeater from matching.
            Form dialog = app.WaitForWindow(f => f is Form_Repeater && f.Visible);
            string locked = "radioButton_Select_" + Modul.SeriennummerToString(2000002, false);
            Assert.True(Device.Eventually(() => app.Ui(() => dialog.Controls.ContainsKey(locked))));
            app.Ui(() => ((RadioButton)dialog.Controls[locked]).PerformClick());
            app.Answer("Repeater", "Übernehmen");

            app.Answer("Transfer error", "Cancel", 40);
            Assert.True(Device.Eventually(() => returned));
            Assert.Null(chosen);
        }
    }
}
