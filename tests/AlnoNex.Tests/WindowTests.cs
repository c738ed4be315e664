/*
 * Checks the main window's title, its stored size and position, and its tabs. Also checks the
 * debug tab, the debug file rotation, and the language choice stored in the registry along with
 * the restart prompt. Calls that show a message box are queued with Click and the box is answered
 * by its caption, because Invoke would wait on the box.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Seldarel.AlnoNex;
using Xunit;

namespace AlnoNex.Tests
{
    [Collection("Main window")]
    public class WindowTests
    {
        private readonly MainWindow app;

        public WindowTests(MainWindow app)
        {
            this.app = app;
        }

        [Fact]
        public void Window_opens_titled_with_its_last_size_and_position()
        {
            // The expected title is the product attribute of the program's assembly.
            string product = ((System.Reflection.AssemblyProductAttribute)typeof(Form_Main).Assembly.GetCustomAttributes(typeof(System.Reflection.AssemblyProductAttribute), false)[0]).Product;
            Assert.Equal(product, app.Ui(() => app.Form.Text));
            Assert.Equal(new Size(700, 500), app.Ui(() => app.Form.Size));
            Assert.Equal(new Point(40, 30), app.Ui(() => app.Form.Location));
            // The captions are sorted, so only the set of tabs matters, not their order.
            Assert.Equal(new[] { "Battery replacement", "Debug", "Receivers" }, app.Ui(() => app.Find<TabControl>("tabControl_Main").TabPages.Cast<TabPage>().Select(p => p.Text).OrderBy(t => t).ToArray()));
        }

        [Fact]
        public void Debug_text_goes_to_the_debug_tab_and_old_debug_files_are_rotated()
        {
            // At start there must be exactly one time-stamped debug file and no "old" debug file.
            Assert.False(File.Exists(Path.Combine(MainWindow.DebugFolder, "oldAlnoNexServiceDebug.txt")));
            Assert.Single(Directory.GetFiles(MainWindow.DebugFolder, "AlnoNexServiceDebug_*.txt"));

            // Debug_Mode is a shared flag, switched back off in finally so later tests do not log.
            Global.Debug_Mode = true;
            try
            {
                Global.debug("probe\r\nsecond line");
            }
            finally
            {
                Global.Debug_Mode = false;
            }
            // Continuation lines are indented under the text, past the time stamp.
            Assert.True(Device.Eventually(() => app.Ui(() => app.Form.textBox_debug.Text).Contains("probe")));
            Assert.Contains("\t\t    second line", app.Ui(() => app.Form.textBox_debug.Text));
        }

        [Fact]
        public void Language_choice_is_stored_and_a_restart_is_offered()
        {
            try
            {
                app.Click(() => Global.SetCurrentCulture(Global.CULTURE.Deutsch));
                app.Answer("Language changed", "Cancel");
                Assert.Equal("de", Global.registryGetOption(Global.LAST_SELECTED_CULTURE));
            }
            finally
            {
                app.Click(() => Global.SetCurrentCulture(Global.CULTURE.AutoDetect));
                app.Answer("Language changed", "Cancel");
            }
            Assert.Equal("", Global.registryGetOption(Global.LAST_SELECTED_CULTURE));

            // An option under a root path of the caller's goes under the root's last key.
            string[] root = { "Software", "Seldarel" };
            // The value is written through registrySetOption, then read back both through the
            // program and directly under the current user's hive.
            Assert.True(Global.registrySetOption("probe", "1", root));
            Assert.Equal("1", Global.registryGetOption("probe", root));
            using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Seldarel", true))
            {
                Assert.Equal("1", key.GetValue("probe"));
                // The probe value is deleted so that later runs start without it.
                key.DeleteValue("probe");
            }
        }
    }
}
