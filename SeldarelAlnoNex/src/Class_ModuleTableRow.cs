/*
 * Holds one row of the module table for a bound DataGridView: a module's ID, its receiver, the
 * receiver register that holds its start date, the decoded start date and a battery byte.
 * Startdate and Batt raise PropertyChanged only on a real change, and the event carries the
 * TabCol_ constants, not the property names. ID, ReceiverID and ModbusStartDateAddr are fixed at
 * construction and hidden from the grid. SetColumns gives the grid's columns those same constants
 * as names.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Seldarel.AlnoNex
{
    class Class_ModuleTableRow : INotifyPropertyChanged
    {
        public static string TabCol_ID = "TabCol_ID";

        public static string TabCol_Startdate = "TabCol_Startdate";

        public static string TabCol_Batt = "TabCol_Batt";

        private uint _ID;

        private uint _ReceiverID;

        private ushort _ModbusStartDateAddr;

        private DateTime _Startdate;

        private byte _Batt;

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// StartdateWord is packed as Global.dWort2Zeitstempel decodes it; an invalid word gives
        /// DateTime.MinValue.
        /// </summary>
        public Class_ModuleTableRow(uint ReceiverID, ushort ModbusStartDateAddr, uint ID, ushort StartdateWord, byte Batt)
        {
            this._ReceiverID = ReceiverID;
            this._ModbusStartDateAddr = ModbusStartDateAddr;
            this._ID = ID;
            Global.dWort2Zeitstempel(StartdateWord, 0, out this._Startdate);
            this._Batt = Batt;
        }

        /// <summary>
        /// Derived from _ID on every read and never stored, so it raises no change event.
        /// </summary>
        public string Seriennummer => Modul.SeriennummerToString(this._ID, false);

        public DateTime Startdate
        {
            get => this._Startdate;
            set
            {
                // Assigning the value it already holds raises no event, so rebinding with equal
                // data does not make the grid redraw.
                if (this._Startdate != value)
                {
                    this._Startdate = value;
                    // The event names the column constant, not "Startdate"; a listener must
                    // compare against TabCol_Startdate.
                    this.NotifyPropertyChanged(TabCol_Startdate);
                }
            }
        }

        public byte Batt
        {
            get => this._Batt;
            set
            {
                if (this._Batt != value)
                {
                    this._Batt = value;
                    this.NotifyPropertyChanged(TabCol_Batt);
                }
            }
        }

        [Browsable(false)]
        public uint ID => this._ID;

        [Browsable(false)]
        public uint ReceiverID => this._ReceiverID;

        /// <summary>
        /// The receiver's register that holds this module's start date.
        /// </summary>
        [Browsable(false)]
        public ushort ModbusStartDateAddr => this._ModbusStartDateAddr;

        /// <summary>
        /// Expects the three columns in the order ID, Startdate, Batt.
        /// </summary>
        internal static void SetColumns(DataGridView ModuleTable)
        {
            ModuleTable.Columns[0].Name = TabCol_ID;
            ModuleTable.Columns[0].HeaderText = language.ModuleID;
            ModuleTable.Columns[0].MinimumWidth = 80;
            ModuleTable.Columns[1].Name = TabCol_Startdate;
            ModuleTable.Columns[1].HeaderText = language.Startdate;
            // "d" shows the culture's short date, so a start date that decoded to
            // DateTime.MinValue is shown as that date, not as blank.
            ModuleTable.Columns[1].DefaultCellStyle.Format = "d";
            ModuleTable.Columns[1].MinimumWidth = 80;
            ModuleTable.Columns[2].Name = TabCol_Batt;
            ModuleTable.Columns[2].HeaderText = language.Battery;
            ModuleTable.Columns[2].MinimumWidth = 40;
            // Runs after the columns are renamed and sized.
            Global.RestoreColumnDividerWidth(ModuleTable);
        }
    }
}
