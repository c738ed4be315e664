using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using Seldarel.AlnoNex;
using Xunit;

// Global is static and its window thread is one: every test of AlnoNex Service runs in one collection.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AlnoNex.Tests
{
    [CollectionDefinition("Main window")]
    public class MainWindowCollection : ICollectionFixture<MainWindow> { }

    /// <summary>
    /// AlnoNex Service as its Program starts it: Form_Main on its own window thread. Its configurator is
    /// the stand-in with the installation below, reported by TTP_Listener when its port appears.
    /// </summary>
    public sealed class MainWindow : ProgramWindow, IDisposable
    {
        public const string Installation = @"
channel {channel}
receiver 1.000.001 0.95
reg 4 0
reg 200 s1.234.567 0 0 90 0 0 12399
reg 210 s1.234.568 0 0 45 0 0 11300
reg 2000 s1.234.569 0 0 80 0 0 0 12001
reg 2300 s1.234.570 0 0 75 0 0 0 0 0 12100
# all seven repeater slots taken
reg 1000 s9.000.001 1 0 0 s9.000.002 1 0 0 s9.000.003 1 0 0 s9.000.004 1 0 0 s9.000.005 1 0 0 s9.000.006 1 0 0 s9.000.007 1
receiver 1.000.002 1.2
reg 4 256
reg 3000 s1.234.571 12372 0 0 0 85
repeater 2.000.001 1.1
nv 6 1
repeater 2.000.002 1.1 locked
nv 6 2
module 1.234.567
nv 10 90
clock 2024-03-15 12:00
module 1.234.568
nv 10 45
module 1.234.569
nv 10 80
";
        public static readonly string DebugFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "AlnoNex");

        internal Device Configurator;
        // A receiver's bootloader on a port that is there before the program starts, so that the
        // configurator's listener passes it over.
        internal static Device Bootloader;
        private int portNumber = 70;

        public MainWindow() : base(LastSession())
        {
            Assert.True(Device.Eventually(() => Global.actionList != null), "InitAlnoNex did not run");
            Connect();
        }

        public Form_Main Form
        {
            get { return (Form_Main)Window; }
        }

        private static Assembly LastSession()
        {
            // What the last session left: its size and position, and debug files to rotate.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Seldarel\AlnoNexService"))
            {
                key.SetValue(Global.LAST_SELECTED_SIZE, "{Width=700, Height=500}");
                key.SetValue(Global.LAST_SELECTED_XPOS, "40");
                key.SetValue(Global.LAST_SELECTED_YPOS, "30");
                key.SetValue(Global.LAST_SELECTED_CULTURE, "");
            }
            Directory.CreateDirectory(DebugFolder);
            foreach (string file in Directory.GetFiles(DebugFolder, "AlnoNexServiceDebug_*"))
                File.Delete(file);
            File.WriteAllBytes(Path.Combine(DebugFolder, "AlnoNexServiceDebug.txt"), new byte[3 * 1024 * 1024]);
            File.WriteAllText(Path.Combine(DebugFolder, "oldAlnoNexServiceDebug.txt"), "");
            Bootloader = new Device("/dev/ttyS70", "bootloader");
            return typeof(Form_Main).Assembly;
        }

        public string Port
        {
            get { return "/dev/ttyUSB" + portNumber; }
        }

        /// <summary>
        /// Plugs in the configurator stand-in, on a port name of its own each time, and waits for
        /// the connection.
        /// </summary>
        public void Connect()
        {
            portNumber++;
            string data = Path.Combine(Path.GetTempPath(), "installation-" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllText(data, Installation.Replace("{channel}", Global.Funkkanal.ToString()));
            Configurator = new Device(Port, "configurator", data);
            Assert.True(Device.Eventually(() => Status == "Configurator on " + Port, 20), "not connected: " + Status);
        }

        public string Status
        {
            get { return Ui(() => Form.toolStripStatusLabel_TTPstatus.Text); }
        }

        /// <summary>
        /// The grid's rows as shown: the formatted text of each cell.
        /// </summary>
        public string[][] Rows(string grid)
        {
            DataGridView view = Find<DataGridView>(grid);
            return Ui(() => view.Rows.Cast<DataGridViewRow>().Select(r => r.Cells.Cast<DataGridViewCell>().Select(c => Convert.ToString(c.FormattedValue)).ToArray()).ToArray());
        }

        public int RowOf(string grid, uint serial)
        {
            return Array.FindIndex(Rows(grid), r => r[0] == Modul.SeriennummerToString(serial, false));
        }

        /// <summary>
        /// Closes the window as the user does; Global.Break then saves its size and position.
        /// </summary>
        public void Dispose()
        {
            string size = Ui(() => Form.Size.ToString());
            Ui(() => Form.Close());
            Configurator.Dispose();
            Bootloader.Dispose();
            Assert.Equal(size, Global.registryGetOption(Global.LAST_SELECTED_SIZE));
        }
    }
}
