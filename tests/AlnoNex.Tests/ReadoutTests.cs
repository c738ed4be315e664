/*
 * Checks what the main window shows once it has read the attached receivers, how a repeater is
 * placed in receiver slots, and how an outdated receiver is handled. Each test polls with
 * Device.Eventually, since the program updates its UI later on its own threads. The
 * outdated-receiver test feeds hand-built info replies straight into parseProtokol and then drives
 * the firmware download window.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Seldarel.AlnoNex;
using Xunit;

namespace AlnoNex.Tests
{
    /// <summary>
    /// Every class in the "Main window" collection shares one MainWindow fixture, and xUnit runs
    /// them one after another, so a test sees the state that earlier tests left.
    /// </summary>
    [Collection("Main window")]
    public class ReadoutTests
    {
        private readonly MainWindow app;

        public ReadoutTests(MainWindow app)
        {
            this.app = app;
        }

        /// <summary>
        /// Uses the current culture's short date pattern, so the expected cells follow the culture
        /// the test runs in rather than a fixed pattern.
        /// </summary>
        private static string Date(int year, int month, int day)
        {
            return new DateTime(year, month, day).ToString("d");
        }

        [Fact]
        public void Readout_fills_the_module_table_from_the_four_tables_of_each_receiver()
        {
            string[][] expected =
            {
                new[] { Modul.SeriennummerToString(1234567, false), Date(2024, 3, 15), "90" },
                new[] { Modul.SeriennummerToString(1234568, false), Date(2022, 1, 4), "45" },
                new[] { Modul.SeriennummerToString(1234569, false), Date(2023, 7, 1), "80" },
                new[] { Modul.SeriennummerToString(1234570, false), Date(2023, 10, 4), "75" },
                new[] { Modul.SeriennummerToString(1234571, false), Date(2024, 2, 20), "85" },
            };
            // Each expected row must appear somewhere in the module grid within 30 seconds, in any
            // order and among other rows. On failure the message lists every grid row, with its
            // cells joined by " | ".
            Assert.True(Device.Eventually(() => expected.All(row => app.Rows("dataGridView_Module").Any(r => r.SequenceEqual(row))), 30),
                string.Join("\n", app.Rows("dataGridView_Module").Select(r => string.Join(" | ", r))));
            Assert.True(Device.Eventually(() => app.Ui(() => app.Form.toolStripStatusLabel_action.Text == "" && app.Form.progressBar_main.Value == 0)));
        }

        [Fact]
        public void Repeater_goes_into_the_receiver_after_one_whose_slots_are_full()
        {
            ushort[] slots = null;
            // Polls for up to 20 seconds until the read succeeds and both word 0 and word 5 are
            // non-zero. The second slot starts at word 5, so this means both repeaters have been
            // placed.
            Assert.True(Device.Eventually(() => Global.TTP.ReadAdr(1000002, 1000, 10, out slots) && slots[0] != 0 && slots[5] != 0, 20));
            // A serial spans two words, low word first: 2000001 is 0x1E8481, stored as 0x8481 and
            // then 0x001E.
            uint[] serials = { (uint)(slots[0] + (slots[1] << 16)), (uint)(slots[5] + (slots[6] << 16)) };
            Assert.Equal(new uint[] { 2000001, 2000002 }, serials.OrderBy(s => s));
            // Word 2 of the first slot is 1 when that slot holds 2000001 and 2 when it holds
            // 2000002, whichever order the two arrived in.
            Assert.Equal(serials[0] == 2000001 ? 1 : 2, slots[2]);

            // The full receiver keeps its slots as they were.
            Assert.True(Global.TTP.ReadAdr(1000001, 1000, 2, out slots));
            Assert.Equal(9000001u, (uint)(slots[0] + (slots[1] << 16)));
        }

        /// <summary>
        /// An info reply of a receiver below firmware 0.89, then the same receiver updated.
        /// </summary>
        [Fact]
        public void Outdated_receiver_hides_the_battery_tab_and_its_row_opens_the_firmware_download()
        {
            // Builds a 22-byte info reply. Byte 0 holds the packet type, bytes 1 to 4 hold serial
            // 1000009 from BitConverter (low byte first on little-endian hosts), and bytes 5 and 6
            // hold the low and high version bytes.
            Func<byte, byte, MessageReceived_EventArgs> info = (high, low) =>
            {
                byte[] message = new byte[22];
                message[0] = (byte)Class_TTP.PTYPE.eINF;
                BitConverter.GetBytes(1000009u).CopyTo(message, 1);
                message[5] = low;
                message[6] = high;
                return new MessageReceived_EventArgs(message);
            };
            TabControl tabs = app.Find<TabControl>("tabControl_Main");
            Func<bool> batteryTab = () => app.Ui(() => tabs.TabPages.ContainsKey("tabPage_BatReplace"));

            app.Form.parseProtokol(info(0, 85));
            // Low byte 85 makes the outdated reply: the battery tab must disappear while the
            // receiver still gets its grid row.
            Assert.True(Device.Eventually(() => !batteryTab() && app.RowOf("dataGridView_Receiver", 1000009) >= 0));

            DataGridView receivers = app.Find<DataGridView>("dataGridView_Receiver");
            int row = app.RowOf("dataGridView_Receiver", 1000009);
            // Click queues the cell click without waiting, so the test thread stays free while the
            // handler opens the download window.
            app.Click(() => ProgramWindow.Raise(receivers, "OnCellClick", new DataGridViewCellEventArgs(0, row)));
            Form download = app.WaitForWindow(f => f is TTR_Download.Form_FirmwaredownloadTTx);

            // A download started there and cancelled ends as failed; this window goes on.
            app.Ui(() => { ((ComboBox)download.Controls["comboBox_COMPort"]).SelectedItem = MainWindow.Bootloader.Port; download.Controls["textBox_Firmwaredatei"].Text = Device.HexFile(5000); });
            app.Click(() => ((Button)download.Controls["button_Download"]).PerformClick());
            Assert.True(Device.Eventually(() => app.Ui(() => download.Controls["richTextBox_Debug"].Text).Contains("Sending Firmware")));
            // Cancel is clicked on screen so that an exception from its handler passes through the
            // message loop, as it would for a user.
            app.ClickOnScreen(download.Controls["button_Cancel"]);
            app.Answer("Update FAILED", "OK");
            Assert.Contains("Update FAILED: Abbruch", app.Ui(() => download.Controls["richTextBox_Debug"].Text));
            Assert.True(Device.Eventually(() => app.Ui(() => !download.Visible)));
            // After the cancelled download, the status line names the configurator port again, and
            // no configurator output line contains that command text.
            Assert.Equal("Configurator on " + app.Port, app.Status);
            Assert.DoesNotContain(app.Configurator.Output, l => l.Contains("command 0x91 0"));

            app.Form.parseProtokol(info(0, 95));
            Assert.True(Device.Eventually(batteryTab));
        }
    }
}
