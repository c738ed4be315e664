using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AlnoNex.Tests;
using TTR_Download;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TTRDownload.Tests
{
    /// <summary>
    /// TTRDownload as its Program starts it, with a receiver bootloader stand-in on one listed port,
    /// nothing behind another, and a configurator stand-in on a third.
    /// </summary>
    public sealed class DownloadWindow : ProgramWindow, IDisposable
    {
        public const string Bootloader = "/dev/ttyUSB81", Silent = "/dev/ttyUSB82";
        internal static Device Loader, Nothing, Configurator;

        /// <summary>
        /// Ports runs as the base constructor argument, so all three devices are set up before the
        /// base window starts.
        /// </summary>
        public DownloadWindow() : base(Ports())
        {
        }

        private static System.Reflection.Assembly Ports()
        {
            string data = Path.GetTempFileName();
            File.WriteAllText(data, "channel 7\n");
            // Made first, so that Mono lists its port after the others.
            Configurator = new Device("/dev/ttyUSB83", "configurator", data);
            Loader = new Device(Bootloader, "bootloader");
            Nothing = new Device(Silent, null);
            return typeof(Form_FirmwaredownloadTTx).Assembly;
        }

        public void Dispose()
        {
            // xUnit calls this once, after the last test in DownloadTests has finished.
            Loader.Dispose();
            Nothing.Dispose();
            Configurator.Dispose();
        }
    }

    public class DownloadTests : IClassFixture<DownloadWindow>
    {
        private readonly DownloadWindow app;
        private readonly ComboBox port;
        private readonly TextBox file;
        private readonly Button download;
        private readonly RichTextBox log;

        /// <summary>
        /// xUnit passes the same DownloadWindow to each test instance, so the controls are looked
        /// up again for every test but belong to one window.
        /// </summary>
        public DownloadTests(DownloadWindow app)
        {
            this.app = app;
            port = app.Find<ComboBox>("comboBox_COMPort");
            file = app.Find<TextBox>("textBox_Firmwaredatei");
            download = app.Find<Button>("button_Download");
            log = app.Find<RichTextBox>("richTextBox_Debug");
        }

        private void Choose(string portName, string fileName)
        {
            app.Ui(() => { port.SelectedItem = portName; file.Text = fileName; });
        }

        private Color ColorOf(string text)
        {
            return app.Ui(() =>
            {
                // Only the first occurrence of the text is selected, so the expected line must
                // already be in the log.
                log.Select(log.Text.IndexOf(text), text.Length);
                return log.SelectionColor;
            });
        }

        [Fact]
        public void Hex_file_goes_to_the_bootloader_line_by_line()
        {
            Choose(DownloadWindow.Bootloader, Device.HexFile(300));
            app.Ui(() => download.PerformClick());

            // The device's report is awaited first, so the log checks below run after the whole
            // image has been sent.
            DownloadWindow.Loader.WaitFor("Image received: 301 records");
            string text = app.Ui(() => log.Text);
            Assert.Contains("Waiting for program...", text);
            Assert.Contains("Image received (301 records)", text);
            // With 300 records, more than 50 dots shows progress was reported many times, not once
            // at the end.
            Assert.True(text.Count(c => c == '.') > 50, "progress dots");
            Assert.Equal(Color.Blue, ColorOf("Image received"));
            // The progress bar is expected to be back at zero once the download has finished.
            Assert.Equal(0, app.Ui(() => app.Find<ProgressBar>("progressBar").Value));

            // A file with LF line ends goes through as well.
            Choose(DownloadWindow.Bootloader, LineFeedsOnly(Device.HexFile(320)));
            app.Click(() => download.PerformClick());
            DownloadWindow.Loader.WaitFor("Image received: 321 records");
            // This log line is checked through Device.Eventually, not read once.
            Assert.True(Device.Eventually(() => app.Ui(() => log.Text).Contains("Image received (321 records)")));
            Assert.DoesNotContain("FAILED", app.Ui(() => log.Text));
        }

        private static string LineFeedsOnly(string file)
        {
            // The file is rewritten in place and the same path is returned, so the call can sit
            // inside Choose.
            File.WriteAllText(file, File.ReadAllText(file).Replace("\r\n", "\n"));
            return file;
        }

        [Fact]
        public void Bad_record_ends_in_red_and_a_port_without_device_fails()
        {
            Choose(DownloadWindow.Bootloader, Device.HexFile(40, true));
            app.Ui(() => download.PerformClick());
            Assert.Equal(Color.Red, ColorOf("Image corrupted"));

            Choose(DownloadWindow.Silent, Device.HexFile(40));
            app.Click(() => download.PerformClick());
            // The failure dialog is answered before the log is read.
            app.Answer("Update FAILED", "OK", 30);
            Assert.Contains("Update FAILED: Timeout", app.Ui(() => log.Text));
        }

        [Fact]
        public void Cancel_ends_a_running_download_as_failed()
        {
            Choose(DownloadWindow.Bootloader, Device.HexFile(5000));
            app.Click(() => download.PerformClick());
            Assert.True(Device.Eventually(() => app.Ui(() => log.Text).Contains("Sending Firmware")));

            // Cancel is pressed while the long 5000-record download is still running.
            app.ClickOnScreen(app.Find<Button>("button_Cancel"));
            app.Answer("Update FAILED", "OK");
            Assert.Contains("Update FAILED: Abbruch", app.Ui(() => log.Text));
            // The bootloader must never have reported the full 5001-record image.
            Assert.DoesNotContain(DownloadWindow.Loader.Output, l => l.Contains("5001 records"));
        }

        [Fact]
        public void Download_needs_an_existing_hex_file_and_a_port()
        {
            // A window made as Program makes it has the first listed port selected.
            Form_FirmwaredownloadTTx fresh = app.Ui(() => new Form_FirmwaredownloadTTx(Form_FirmwaredownloadTTx.TTTyp.TTRE, "COM1:"));
            // The port passed to the constructor is not the one selected. The first name from
            // GetPortNames is.
            Assert.Equal(System.IO.Ports.SerialPort.GetPortNames()[0], app.Ui(() => ((ComboBox)fresh.Controls["comboBox_COMPort"]).SelectedItem));
            app.Ui(() => fresh.Dispose());
            // The version line tells the day the program was built.
            string built = File.GetLastWriteTime(typeof(Form_FirmwaredownloadTTx).Assembly.Location).ToString("dd/MM/yyyy");
            Assert.Contains(" (" + built + " ", app.Ui(() => app.Find<TextBox>("txtVersion").Text));

            // The .txt copy has valid content but the wrong extension, and hex + "x.hex" names a
            // file that does not exist.
            string hex = Device.HexFile(1), txt = Path.ChangeExtension(hex, ".txt");
            File.Copy(hex, txt);
            Choose(DownloadWindow.Bootloader, txt);
            Assert.False(app.Ui(() => download.Enabled));
            Choose(DownloadWindow.Bootloader, hex + "x.hex");
            Assert.False(app.Ui(() => download.Enabled));
            Choose(DownloadWindow.Bootloader, hex);
            Assert.True(app.Ui(() => download.Enabled));
            // Clearing the port selection must disable the button even with a valid file.
            app.Ui(() => port.SelectedIndex = -1);
            Assert.False(app.Ui(() => download.Enabled));
        }

        /// <summary>
        /// The configurator's own firmware, for a caller that passes TTTyp.TTP and its port.
        /// </summary>
        [Fact]
        public void Configurator_firmware_goes_to_the_port_the_caller_passed()
        {
            Device configurator = DownloadWindow.Configurator;
            // Because the configurator's port is not first in the list, the check below can only
            // pass if the form takes the port it was given.
            Assert.NotEqual(configurator.Port, System.IO.Ports.SerialPort.GetPortNames()[0]);
            Form_FirmwaredownloadTTx ttp = app.Ui(() => new Form_FirmwaredownloadTTx(Form_FirmwaredownloadTTx.TTTyp.TTP, configurator.Port));
            app.Ui(() => ttp.Show());
            Assert.Equal(configurator.Port, app.Ui(() => ttp.Controls["comboBox_COMPort"].Text));
            app.Ui(() => ttp.Controls["textBox_Firmwaredatei"].Text = Device.HexFile(60));
            app.Ui(() => ((Button)ttp.Controls["button_Download"]).PerformClick());
            configurator.WaitFor("flash: image received, 61 records");

            app.Ui(() => ttp.Controls["textBox_Firmwaredatei"].Text = LineFeedsOnly(Device.HexFile(70)));
            app.Click(() => ((Button)ttp.Controls["button_Download"]).PerformClick());
            configurator.WaitFor("flash: image received, 71 records", 40);
            // This form is separate from the fixture window, so the test disposes it itself.
            app.Ui(() => ttp.Dispose());
        }
    }
}
