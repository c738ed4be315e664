using System;
using System.IO;
using System.Linq;
using Seldarel.AlnoNex;
using Xunit;

namespace AlnoNex.Tests
{
    [Collection("Main window")]
    public class ConfiguratorTests
    {
        private readonly MainWindow app;

        public ConfiguratorTests(MainWindow app)
        {
            this.app = app;
        }

        [Fact]
        public void Configurator_gets_the_radio_channel_and_the_receiver_table_fills_from_info_replies()
        {
            app.Configurator.WaitFor("configurator command 0x90 " + Global.Funkkanal);
            app.Configurator.WaitFor("configurator command 0x91 1");   // LED green

            // The repeater column is each node's NV 6. Receivers have no NV 6, so they show 0, and
            // repeater 2.000.002 shows 2. Firmware is high.low, so 0 and 95 give 0.95.
            string[][] expected =
            {
                new[] { Modul.SeriennummerToString(1000001, false), "0", "0.95" },
                new[] { Modul.SeriennummerToString(1000002, false), "0", "1.2" },
                new[] { Modul.SeriennummerToString(2000002, false), "2", "1.1" },
            };
            // Each expected row must be present, but other rows, such as repeater 2.000.001, may
            // also be in the grid.
            Assert.True(Device.Eventually(() => expected.All(row => app.Rows("dataGridView_Receiver").Any(r => r.SequenceEqual(row)))));
            Assert.Equal(new[] { "Serial number", "Repeater", "Firmware" }, app.Ui(() => app.Find<System.Windows.Forms.DataGridView>("dataGridView_Receiver").Columns.Cast<System.Windows.Forms.DataGridViewColumn>().Select(c => c.HeaderText).ToArray()));
        }

        [Fact]
        public void Unplugged_configurator_shows_not_attached_and_a_port_that_does_not_open_asks_retry_or_cancel()
        {
            try
            {
                app.Configurator.Dispose();
                Assert.True(Device.Eventually(() => app.Status == "Configurator not attached"));

                // A port that is listed but does not open.
                File.Delete("/dev/ttyUSB99");
                // The link points to nothing, so the name is listed as a port but opening it
                // fails. The delete just before it clears a link left by a run that stopped, since
                // ln refuses a name that already exists.
                System.Diagnostics.Process.Start("ln", "-s /nonexistent/port /dev/ttyUSB99").WaitForExit();
                app.Answer("Configurator detected", "Cancel");
                Assert.Equal("Configurator not attached", app.Status);
            }
            finally
            {
                File.Delete("/dev/ttyUSB99");
                // A port that goes away shows "not attached" whatever port is in use: the next
                // port comes after the listener has seen this one go.
                System.Threading.Thread.Sleep(2000);
                app.Connect();
            }
        }

        [Fact]
        public void Node_clock_is_set_and_read_back()
        {
            app.Configurator.Send("place 1.234.567");
            app.Configurator.WaitFor("placed on module 1234567");

            Assert.True(Global.setRTC(Class_TTP.KANAL.INDUKTIVSCHNITTSTELLE));
            DateTime rtc;
            Assert.True(Global.getRTC(out rtc, Class_TTP.KANAL.INDUKTIVSCHNITTSTELLE));
            Assert.InRange((DateTime.UtcNow - rtc).TotalSeconds, 0, 120);

            // Just after midnight the clock reads 00:00 at once.
            uint serial = 0;
            // These are BCD words. Word 66 sets minute 00 and second 05, word 68 sets day 15 and
            // hour 00, and word 71 sets year 2024 and month 03. Together they make the clock
            // 2024-03-15 00:00:05, which getRTC must return as midnight.
            foreach (var word in new[] { Tuple.Create(66, 0x0005), Tuple.Create(68, 0x1500), Tuple.Create(71, 0x2403) })
                Assert.True(Global.TTP.WriteNV((ushort)word.Item2, (byte)word.Item1, ref serial, Class_TTP.KANAL.INDUKTIVSCHNITTSTELLE));
            DateTime start = DateTime.UtcNow;
            Assert.True(Global.getRTC(out rtc, Class_TTP.KANAL.INDUKTIVSCHNITTSTELLE));
            Assert.Equal(new DateTime(2024, 3, 15), rtc);
            Assert.InRange((DateTime.UtcNow - start).TotalSeconds, 0, 10);
        }

        [Fact]
        public void Requests_fail_without_an_answer_and_carry_DLE_bytes_through()
        {
            ushort[] data;
            Assert.False(Global.TTP.ReadAdr(1000099, 4, 1, out data));

            app.Configurator.Send("place");
            app.Configurator.WaitFor("placed on nothing");
            uint serial = 0;
            ushort word;
            Assert.False(Global.TTP.ReadNV(0, 10, out word, ref serial, Class_TTP.KANAL.INDUKTIVSCHNITTSTELLE));
            Assert.True(Global.TTP.GetBatt(1234567) < 0);

            // 0x1010 and 0x0203 put DLE, STX and ETX bytes into the frames both ways.
            Assert.True(Global.TTP.WriteAdr(1000002, 500, new ushort[] { 0x1010, 0x0203 }));
            Assert.True(Global.TTP.ReadAdr(1000002, 500, 2, out data));
            Assert.Equal(new ushort[] { 0x1010, 0x0203 }, data);
        }
    }
}
