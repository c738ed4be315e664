/*
 * Holds one receiver's identity, repeater number and firmware version as a row object for a
 * receiver DataGridView, and names and captions that grid's first three columns. RepNum and
 * SetFirmware raise PropertyChanged only when a value really changes. The event carries the
 * TabCol_ column-name constant, not the property name. ID and Update carry Browsable(false), which
 * keeps them out of automatically generated grid columns.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace Seldarel.AlnoNex
{
    class Class_ReceiverTableRow : INotifyPropertyChanged
    {
        public static DateTime LastTimestamp = DateTime.MinValue;

        public static string TabCol_ID = "TabCol_ID";

        public static string TabCol_RepNum = "TabCol_RepNum";

        public static string TabCol_Firmware = "TabCol_Firmware";

        private uint _ID;

        private byte _RepNum;

        private byte _FirmwareHi;

        private byte _FirmwareLo;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with the given name; with no subscribers the call does nothing.
        /// </summary>
        private void NotifyPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        public static void Init()
        {
        }

        public Class_ReceiverTableRow(uint ID, byte RepNum, byte fwHi, byte fwLo)
        {
            this._ID = ID;
            this._RepNum = RepNum;
            this._FirmwareHi = fwHi;
            this._FirmwareLo = fwLo;
        }

        /// <summary>
        /// Both bytes are compared, so a repeated report of the same version raises no event; a
        /// change in either byte raises one event for the firmware column.
        /// </summary>
        public void SetFirmware(byte fwHi, byte fwLo)
        {
            if (this._FirmwareHi != fwHi || this._FirmwareLo != fwLo)
            {
                this._FirmwareHi = fwHi;
                this._FirmwareLo = fwLo;
                this.NotifyPropertyChanged(TabCol_Firmware);
            }
        }

        public string Seriennummer => Modul.SeriennummerToString(this._ID, false);

        public byte RepNum
        {
            get => this._RepNum;
            set
            {
                if (this._RepNum != value)
                {
                    this._RepNum = value;
                    this.NotifyPropertyChanged(TabCol_RepNum);
                }
            }
        }

        /// <summary>
        /// The low byte is not zero-padded: hi 1 with lo 5 gives "1.5", and lo 50 gives "1.50".
        /// </summary>
        public string Firmware => this._FirmwareHi.ToString() + "." + this._FirmwareLo;

        /// <summary>
        /// True only for a high byte of 0 with a low byte below 89: 0.88 gives true, while 0.89 and
        /// 1.0 give false.
        /// </summary>
        [Browsable(false)]
        public bool Update => this._FirmwareHi == 0 && this._FirmwareLo < 89;

        [Browsable(false)]
        public uint ID => this._ID;

        /// <summary>
        /// Assumes the grid already has at least three columns, in the order ID, repeater number,
        /// firmware. It renames them to the TabCol_ constants and sets their localized header texts
        /// and minimum widths.
        /// </summary>
        internal static void SetColumns(DataGridView ReceiverTable)
        {
            // Mono's DataGridView makes its columns anew when its handle is created, which on a
            // hidden tab page happens only once the page is shown: the handle is made first.
            IntPtr handle = ReceiverTable.Handle;
            ReceiverTable.Columns[0].Name = TabCol_ID;
            ReceiverTable.Columns[0].HeaderText = language.ModuleID;
            ReceiverTable.Columns[0].MinimumWidth = 80;
            ReceiverTable.Columns[1].Name = TabCol_RepNum;
            ReceiverTable.Columns[1].HeaderText = language.RepNum;
            ReceiverTable.Columns[1].MinimumWidth = 40;
            ReceiverTable.Columns[2].Name = TabCol_Firmware;
            ReceiverTable.Columns[2].HeaderText = language.Firmware;
            ReceiverTable.Columns[2].MinimumWidth = 60;
            Global.RestoreColumnDividerWidth(ReceiverTable);
        }

        public enum Columns
        {
            TabCol_ID,
            TabCol_RepNum,
            TabCol_Firmware
        }
    }
}
