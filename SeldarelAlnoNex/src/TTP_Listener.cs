using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using Microsoft.Win32;

namespace Seldarel.AlnoNex
{
    /// <summary>
    /// Reports the configurator's port as it comes and goes. The serial ports are polled on a
    /// Windows Forms timer, so the events arrive on the window thread as device notifications
    /// would.
    /// </summary>
    public class TTP_Listener
    {
        private readonly EventHandler<TTP_EventArgs> attached;
        private readonly EventHandler<TTP_EventArgs> queryDetach;
        private readonly EventHandler<TTP_EventArgs> detached;
        private readonly List<string> ports = new List<string>();

        /// <summary>
        /// Ports taken back by ReAdd while no longer listed; they are not reported gone again.
        /// </summary>
        private readonly List<string> readded = new List<string>();
        private readonly System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();

        public TTP_Listener(EventHandler<TTP_EventArgs> Attached, EventHandler<TTP_EventArgs> QueryDetach, EventHandler<TTP_EventArgs> Detached, EventHandler<PowerMode_EventArgs> PowerModeChanged)
        {
            attached = Attached;
            queryDetach = QueryDetach;
            detached = Detached;

            // Of the ports present at start only USB serial ports are taken as a configurator.
            ports.AddRange(SerialPort.GetPortNames().Where(p => !p.ToUpper().Contains("USB")));

            SystemEvents.PowerModeChanged += (sender, e) =>
            {
                if (e.Mode != PowerModes.StatusChange)
                    PowerModeChanged(this, new PowerMode_EventArgs(e.Mode == PowerModes.Suspend));
            };

            timer.Interval = 1000;
            timer.Tick += timer_Tick;
            timer.Start();
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            string[] present = SerialPort.GetPortNames();

            foreach (string port in present.Where(p => !ports.Contains(p)).ToArray())
            {
                ports.Add(port);
                attached(this, new TTP_EventArgs(port));
            }

            readded.RemoveAll(p => present.Contains(p));
            foreach (string port in ports.Where(p => !present.Contains(p) && !readded.Contains(p)).ToArray())
            {
                ports.Remove(port);
                queryDetach(this, new TTP_EventArgs(port));
                detached(this, new TTP_EventArgs(port));
            }
        }

        /// <summary>
        /// Takes a port back as attached, without reporting it again.
        /// </summary>
        public void ReAdd(string PortName)
        {
            if (!ports.Contains(PortName))
                ports.Add(PortName);
            readded.Add(PortName);
        }
    }

    public class TTP_EventArgs : EventArgs
    {
        public TTP_EventArgs(string PortName)
        {
            this.PortName = PortName;
        }

        public string PortName { get; private set; }
    }

    public class PowerMode_EventArgs : EventArgs
    {
        public PowerMode_EventArgs(bool Suspend)
        {
            this.Suspend = Suspend;
        }

        public bool Suspend { get; private set; }
    }
}
