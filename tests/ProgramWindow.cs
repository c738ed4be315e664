using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace AlnoNex.Tests
{
    /// <summary>
    /// A program started through its own Main on a window thread, and what a user does to its
    /// windows.
    /// </summary>
    public class ProgramWindow
    {
        public readonly Form Window;

        public ProgramWindow(Assembly program)
        {
            var thread = new Thread(() => program.EntryPoint.Invoke(null, null)) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            Assert.True(Device.Eventually(() => Application.OpenForms.Count > 0), "no window opened");
            Window = Application.OpenForms[0];
            Assert.True(Device.Eventually(() => Window.IsHandleCreated && Ui(() => Window.Visible)), "window not shown");
        }

        public T Ui<T>(Func<T> function)
        {
            return (T)Window.Invoke(function);
        }

        public void Ui(Action action)
        {
            Window.Invoke(action);
        }

        /// <summary>
        /// Does on the window thread what a user's click does, without waiting for it to end.
        /// </summary>
        public void Click(Action action)
        {
            Window.BeginInvoke(action);
        }

        /// <summary>
        /// A real click at the control's middle: an exception from its handler is then handed on
        /// by the message loop, as for a user's click.
        /// </summary>
        public void ClickOnScreen(Control control)
        {
            System.Drawing.Point point = Ui(() => control.PointToScreen(new System.Drawing.Point(control.Width / 2, control.Height / 2)));
            System.Diagnostics.Process.Start("xdotool", "mousemove " + point.X + " " + point.Y + " click 1").WaitForExit();
        }

        public T Find<T>(string name) where T : Control
        {
            return Ui(() => (T)Window.Controls.Find(name, true)[0]);
        }

        /// <summary>
        /// Raises a control's event as the user's action does, through its protected On... method.
        /// </summary>
        public static void Raise(object control, string method, EventArgs e)
        {
            control.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { e.GetType() }, null).Invoke(control, new object[] { e });
        }

        /// <summary>
        /// The open window that match accepts, waiting for it up to the given seconds.
        /// </summary>
        public Form WaitForWindow(Func<Form, bool> match, int seconds = 15)
        {
            Form found = null;
            Device.Eventually(() => (found = Ui(() => Application.OpenForms.Cast<Form>().FirstOrDefault(match))) != null, seconds);
            Assert.True(found != null, "window not shown");
            return found;
        }

        /// <summary>
        /// Clicks a button of the message box or dialog with this caption, once it shows.
        /// </summary>
        public void Answer(string caption, string button, int seconds = 15)
        {
            Form box = WaitForWindow(f => f.Text == caption && f.Controls.OfType<Button>().Any(b => b.Text == button), seconds);
            Ui(() => box.Controls.OfType<Button>().First(b => b.Text == button).PerformClick());
        }
    }
}
