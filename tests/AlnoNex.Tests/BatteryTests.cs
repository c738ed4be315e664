using System;
using System.Linq;
using System.Windows.Forms;
using Seldarel.AlnoNex;
using Xunit;

namespace AlnoNex.Tests
{
    [Collection("Main window")]
    public class BatteryTests
    {
        private readonly MainWindow app;

        public BatteryTests(MainWindow app)
        {
            this.app = app;
            // Module 1234569 comes from register 2000 of receiver 1.000.001 in the installation,
            // so its row shows that the module table has been read out before any test starts.
            Assert.True(Device.Eventually(() => app.RowOf("dataGridView_Module", 1234569) >= 0, 30), "module table not read out");
        }

        /// <summary>
        /// Clicks the module's row and returns at once, while the window goes on with the job.
        /// </summary>
        private void ClickModule(uint serial)
        {
            DataGridView modules = app.Find<DataGridView>("dataGridView_Module");
            int row = app.RowOf("dataGridView_Module", serial);
            app.Click(() => ProgramWindow.Raise(modules, "OnCellContentClick", new DataGridViewCellEventArgs(0, row)));
            app.WaitForWindow(f => f is Form_Press_GO);
        }

        [Fact]
        public void Battery_replacement_writes_todays_start_date_into_the_module_and_its_receiver()
        {
            DateTime today = DateTime.UtcNow.Date;
            int word = (today.Year - 2000) * 512 + today.Month * 32 + today.Day;
            app.Configurator.Send("place 1.234.567");
            app.Configurator.WaitFor("placed on module 1234567");

            ClickModule(1234567);
            app.Configurator.Send("go");

            app.Configurator.WaitFor("module 1234567: NV 8 = " + word);
            app.Configurator.WaitFor("module 1234567: NV 9 = 0");
            // Register 207 is the last word of this module's entry in receiver 1.000.001, which
            // starts at 200: the serial at 200 and 201, then 0 0 90 0 0 12399. The new date
            // replaces the 12399 that the installation put there.
            app.Configurator.WaitFor("receiver 1000001: register 207 = " + word);
            app.Configurator.WaitFor("receiver 1000001: register 79 = 1");
            Assert.True(Device.Eventually(() => app.Rows("dataGridView_Module")[app.RowOf("dataGridView_Module", 1234567)][1] == today.ToString("d")));
        }

        [Fact]
        public void Low_battery_asks_retry_or_cancel_and_a_cancelled_GO_changes_nothing()
        {
            app.Configurator.Send("place 1.234.568");
            app.Configurator.WaitFor("placed on module 1234568");
            ClickModule(1234568);
            app.Configurator.Send("go");
            // 45 is what module 1.234.568 holds at NV 10 in the installation, so the expected text
            // is the voltage the program derives from that value.
            app.Answer("Battery voltage " + Global.Batteriespannung(45).ToString("0.00") + " V", "Cancel");

            app.Configurator.Send("place 1.234.569");
            app.Configurator.WaitFor("placed on module 1234569");
            ClickModule(1234569);
            app.Answer("GO", "Cancel");
            app.Configurator.Send("go");
            app.Configurator.WaitFor("GO pressed");
            // This gives a GO that should not have been taken time to produce writes before the
            // output is checked.
            System.Threading.Thread.Sleep(2000);

            Assert.DoesNotContain(app.Configurator.Output, l => l.Contains("1234568: NV") || l.Contains("1234569: NV"));
            Assert.Empty(app.Ui(() => Application.OpenForms.OfType<Form_Press_GO>().ToArray()));
        }
    }
}
