/*
 * Shows a modal dialog listing the repeaters heard over the radio link and writes target repeater
 * numbers back to them. A 5-second timer asks for repeater info through Global.TTP, and each
 * answer reaches RepeaterInfo. RepeaterInfo updates or appends an entry in the static RepeaterList
 * and adds a row of four controls named after the repeater's serial string; later lookups find
 * those controls by name. Each entry keeps a target (Soll) and a reported (Ist) number, and
 * checkValid tints duplicate targets. After OK, a 2.5-second timer resends every mismatch for a
 * limited number of ticks, re-requests info and finally reports the outcome through
 * Global.TTPSignalState.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace Seldarel.AlnoNex
{
    public class Form_Repeater : Form
    {
        /// <summary>
        /// One entry of RepeaterList, read and changed in place by the timers, the dialog handlers
        /// and UserSelection. Valid turns false once the repeater has been silent for two minutes,
        /// which leaves it out of sending, error checks and duplicate checks.
        /// </summary>
        public class Repeater
        {
            public uint Seriennummer;

            public DateTime LastSeen;

            public string FirmwareVersion;

            public byte SollRepeaternummer;

            public byte IstRepeaternummer;

            public bool Valid;
        }

        private delegate void RepeaterInfo_delegate(uint Seriennummer, byte Repeaternummer, string Firmwareversion);

        /// <summary>
        /// Number of send ticks before timer_SetRepeaterInfo_Tick checks the result; the retry path
        /// resets the counter to 4 instead.
        /// </summary>
        private const byte SetRepeaterInfoTrys = 5;

        /// <summary>
        /// Static, so repeaters and their targets persist from one opening of the dialog to the
        /// next and are shared by every instance of the form.
        /// </summary>
        private static List<Repeater> RepeaterList;

        private byte SetRepeaterInfoTryCount = SetRepeaterInfoTrys;

        /// <summary>
        /// -1 means free editing, as in UserDialog. Any other value is the fixed number that
        /// UserSelection assigns, and it hides the per-row up-down controls.
        /// </summary>
        private int mFixRepeaternumber = -1;

        private IContainer components;

        private Label label_Seriennummerüberschrift;

        private Label label_repeaternummer_SollIst;

        private Button button_OK;

        private Button button_Cancel;

        private System.Windows.Forms.Timer timer_GetRepeaterInfo;

        private System.Windows.Forms.Timer timer_SetRepeaterInfo;

        private Label label_repeaternummer;

        /// <summary>
        /// Remembered so that rows added later by AddRepeater get the same radio-button visibility
        /// as the existing rows.
        /// </summary>
        private bool mSelectVisible;

        /// <summary>
        /// Affects every RadioButton on the form; only the run-time repeater rows contain such
        /// buttons.
        /// </summary>
        private bool SelectVisible {
            set {
                mSelectVisible = value;
                foreach (Control control in this.Controls)
                {
                    if (control is RadioButton)
                    {
                        control.Visible = value;
                    }
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(Form_Repeater));
            this.label_Seriennummerüberschrift = new Label();
            this.label_repeaternummer_SollIst = new Label();
            this.button_OK = new Button();
            this.button_Cancel = new Button();
            this.timer_GetRepeaterInfo = new System.Windows.Forms.Timer(this.components);
            this.timer_SetRepeaterInfo = new System.Windows.Forms.Timer(this.components);
            this.label_repeaternummer = new Label();
            base.SuspendLayout();
            this.label_Seriennummerüberschrift.AutoSize = true;
            this.label_Seriennummerüberschrift.ImeMode = ImeMode.NoControl;
            this.label_Seriennummerüberschrift.Location = new Point(25, 10);
            this.label_Seriennummerüberschrift.Name = "label_Seriennummerüberschrift";
            this.label_Seriennummerüberschrift.Size = new Size(65, 13);
            this.label_Seriennummerüberschrift.TabIndex = 6;
            this.label_Seriennummerüberschrift.Text = "Repeater ID";
            this.label_repeaternummer_SollIst.AutoSize = true;
            this.label_repeaternummer_SollIst.ImeMode = ImeMode.NoControl;
            this.label_repeaternummer_SollIst.Location = new Point(112, 10);
            this.label_repeaternummer_SollIst.Name = "label_repeaternummer_SollIst";
            this.label_repeaternummer_SollIst.Size = new Size(99, 26);
            this.label_repeaternummer_SollIst.TabIndex = 7;
            this.label_repeaternummer_SollIst.Text = "Repeater - Nummer\r\n    Soll            Ist";
            this.button_OK.Anchor = AnchorStyles.Bottom;
            this.button_OK.DialogResult = DialogResult.OK;
            this.button_OK.ImeMode = ImeMode.NoControl;
            this.button_OK.Location = new Point(12, 83);
            this.button_OK.Name = "button_OK";
            this.button_OK.Size = new Size(96, 24);
            this.button_OK.TabIndex = 8;
            this.button_OK.Text = "Übernehmen";
            this.button_OK.UseVisualStyleBackColor = true;
            this.button_OK.Click += this.button_OK_Click;
            this.button_Cancel.Anchor = AnchorStyles.Bottom;
            this.button_Cancel.DialogResult = DialogResult.Cancel;
            this.button_Cancel.ImeMode = ImeMode.NoControl;
            this.button_Cancel.Location = new Point(114, 83);
            this.button_Cancel.Name = "button_Cancel";
            this.button_Cancel.Size = new Size(96, 24);
            this.button_Cancel.TabIndex = 9;
            this.button_Cancel.Text = "Abbrechen";
            this.button_Cancel.UseVisualStyleBackColor = true;
            this.button_Cancel.Click += this.button_Cancel_Click;
            this.timer_GetRepeaterInfo.Interval = 5000;
            this.timer_GetRepeaterInfo.Tick += this.timer_GetRepeaterInfo_Tick;
            this.timer_SetRepeaterInfo.Interval = 2500;
            this.timer_SetRepeaterInfo.Tick += this.timer_SetRepeaterInfo_Tick;
            this.label_repeaternummer.AutoSize = true;
            this.label_repeaternummer.ImeMode = ImeMode.NoControl;
            this.label_repeaternummer.Location = new Point(123, 10);
            this.label_repeaternummer.Name = "label_repeaternummer";
            this.label_repeaternummer.Size = new Size(88, 13);
            this.label_repeaternummer.TabIndex = 10;
            this.label_repeaternummer.Text = "Repeaternummer";
            base.AcceptButton = this.button_OK;
            base.AutoScaleDimensions = new SizeF(6f, 13f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.CancelButton = this.button_Cancel;
            base.ClientSize = new Size(226, 119);
            base.Controls.Add(this.label_repeaternummer);
            base.Controls.Add(this.button_Cancel);
            base.Controls.Add(this.button_OK);
            base.Controls.Add(this.label_repeaternummer_SollIst);
            base.Controls.Add(this.label_Seriennummerüberschrift);
            base.FormBorderStyle = FormBorderStyle.FixedSingle;
            base.Icon = (Icon)resources.GetObject("$this.Icon");
            base.MaximizeBox = false;
            base.MinimizeBox = false;
            base.Name = "Form_Repeater";
            base.ShowInTaskbar = false;
            this.Text = "Repeater";
            base.TopMost = true;
            base.FormClosing += this.Form_Repeater_FormClosing;
            base.Load += this.Form_Repeater_Load;
            base.ResumeLayout(false);
            base.PerformLayout();
        }

        public Form_Repeater()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Opens the dialog for editing each repeater's target number directly. The write-back is
        /// started by button_OK_Click and runs on timer_SetRepeaterInfo after this method returns.
        /// </summary>
        internal void UserDialog()
        {
            this.label_repeaternummer.Visible = false;
            this.label_repeaternummer_SollIst.Visible = true;
            this.SelectVisible = false;
            this.mFixRepeaternumber = -1;
            this.numericUpDown_Repeaternummer_Enabled = true;
            // Calling the tick handler directly sends the first info request at once, instead of
            // after the 5-second interval.
            this.timer_GetRepeaterInfo_Tick(null, null);
            this.timer_GetRepeaterInfo.Start();
            this.SetRepeaterInfoTryCount = SetRepeaterInfoTrys;
            this.showDialog();
        }

        /// <summary>
        /// Hides the up-down controls when a fixed number is set. Controls are matched by name
        /// prefix because the rows are created at run time.
        /// </summary>
        private DialogResult showDialog()
        {
            foreach (Control control in this.Controls)
            {
                if (control.Name.Contains("numericUpDown_Repeaternummer"))
                {
                    control.Visible = (this.mFixRepeaternumber == -1);
                }
            }
            return base.ShowDialog();
        }

        private void Form_Repeater_Load(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Lets the user pick one repeater and assigns it Repeaternummer. It returns null on
        /// Cancel, when no radio button is checked, or when the repeater's reported number (Ist)
        /// differs from Repeaternummer once sending ends.
        /// </summary>
        internal Repeater UserSelection(byte Repeaternummer)
        {
            this.label_repeaternummer.Visible = true;
            this.label_repeaternummer_SollIst.Visible = false;
            this.SelectVisible = true;
            this.mFixRepeaternumber = Repeaternummer;
            this.numericUpDown_Repeaternummer_Enabled = false;
            this.radioButton_Select_Uncheck();
            this.timer_GetRepeaterInfo_Tick(null, null);
            this.timer_GetRepeaterInfo.Start();
            // OK starts disabled; radioButton_Select_Click enables it once a repeater has been
            // picked.
            this.button_OK.Enabled = false;
            this.SetRepeaterInfoTryCount = SetRepeaterInfoTrys;
            Repeater result;
            if (this.showDialog() == DialogResult.Cancel)
            {
                result = null;
            }
            else
            {
                // The OK click has already started timer_SetRepeaterInfo. It is stopped here so
                // that the selected repeater's new target is set before the next send.
                this.timer_SetRepeaterInfo.Stop();
                Repeater repeater = null;
                foreach (Control control in this.Controls)
                {
                    if (control is RadioButton && ((RadioButton)control).Checked)
                    {
                        // Radio buttons carry the serial number as a boxed uint in Tag.
                        repeater = this.getRepeater((uint)control.Tag);
                    }
                }
                if (repeater == null)
                {
                    result = null;
                }
                else
                {
                    repeater.SollRepeaternummer = Repeaternummer;
                    this.timer_SetRepeaterInfo.Start();
                    // Blocks until the send sequence ends, pumping messages so that timer ticks
                    // and incoming RepeaterInfo calls still run. The sequence ends when a tick
                    // stops the timer, either because nothing is left to send or after the final
                    // check.
                    while (this.timer_SetRepeaterInfo.Enabled)
                    {
                        Application.DoEvents();
                        Thread.Sleep(100);
                    }
                    // Success is judged only from the last reported number: a target of 3 with Ist
                    // 3 returns the entry, while Ist still at 0 returns null.
                    if (repeater.IstRepeaternummer != Repeaternummer)
                    {
                        result = null;
                    }
                    else
                    {
                        result = repeater;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Enables or disables every NumericUpDown on the form; only the run-time repeater rows
        /// contain such controls.
        /// </summary>
        private bool numericUpDown_Repeaternummer_Enabled { 
            set
            {
                foreach (Control control in this.Controls)
                {
                    if (control.GetType() == typeof(NumericUpDown))
                    {
                        control.Enabled = value;
                    }
                }
            }
        }

        private void radioButton_Select_Uncheck()
        {
            foreach (Control control in this.Controls)
            {
                if (control.GetType() == typeof(RadioButton))
                {
                    ((RadioButton)control).Checked = false;
                }
            }
        }

        /// <summary>
        /// Finds the row's Ist label by its generated name and shows the reported number; nothing
        /// happens if no such row exists.
        /// </summary>
        private void UpdateRepeater(uint Seriennummer, byte Repeaternummer)
        {
            string text = Modul.SeriennummerToString(Seriennummer, false);
            foreach (Control control in this.Controls)
            {
                if (control.Name == "label_IstRepeaternummer_" + text)
                {
                    control.Text = Repeaternummer.ToString();
                    break;
                }
            }
        }

        /// <summary>
        /// Builds one row from an Ist label, a target up-down, a serial label and a select radio
        /// button. Each control is named with the serial string, and the up-down and radio button
        /// are also tagged with the raw serial number. Call it before the entry is appended to
        /// RepeaterList, because the row position and form height use the current count.
        /// </summary>
        private void AddRepeater(uint Seriennummer, byte Repeaternummer)
        {
            Label label = new Label();
            NumericUpDown numericUpDown = new NumericUpDown();
            Label label2 = new Label();
            RadioButton radioButton = new RadioButton();
            numericUpDown.BeginInit();
            label.AutoSize = true;
            // Rows are 26 pixels apart: with two repeaters already listed, the third row's labels
            // go at y = 42 + 2·26 = 94.
            label.Location = new Point(35, 42 + Form_Repeater.RepeaterList.Count * 26);
            label.Name = "label_Seriennummer_" + Modul.SeriennummerToString(Seriennummer, false);
            label.Size = new Size(76, 13);
            label.TabIndex = 0;
            label.Text = Modul.SeriennummerToString(Seriennummer, false);
            numericUpDown.Location = new Point(135, 40 + Form_Repeater.RepeaterList.Count * 26);
            // Gives a range of 0 to 7, since Minimum keeps its default of 0.
            numericUpDown.Maximum = 7m;
            numericUpDown.Name = "numericUpDown_Repeaternummer_" + Modul.SeriennummerToString(Seriennummer, false);
            numericUpDown.Size = new Size(38, 20);
            numericUpDown.TabIndex = 3;
            numericUpDown.Tag = Seriennummer;
            numericUpDown.Value = Repeaternummer;
            numericUpDown.ValueChanged += new EventHandler(this.numericUpDown_Repeaternummer_ValueChanged);
            numericUpDown.Enabled = true;
            // Hidden when UserSelection has fixed the number, matching what showDialog does for
            // older rows.
            numericUpDown.Visible = (this.mFixRepeaternumber == -1);
            label2.AutoSize = true;
            label2.Location = new Point(192, 42 + Form_Repeater.RepeaterList.Count * 26);
            label2.Name = "label_IstRepeaternummer_" + Modul.SeriennummerToString(Seriennummer, false);
            label2.Size = new Size(13, 13);
            label2.TabIndex = 4;
            label2.Text = Repeaternummer.ToString();
            radioButton.Location = new Point(15, 42 + Form_Repeater.RepeaterList.Count * 26);
            radioButton.Name = "radioButton_Select_" + Modul.SeriennummerToString(Seriennummer, false);
            radioButton.Size = new Size(14, 13);
            radioButton.Click += new EventHandler(this.radioButton_Select_Click);
            radioButton.Visible = this.mSelectVisible;
            radioButton.Tag = Seriennummer;
            base.Controls.AddRange(new Control[]
            {
                label2,
                numericUpDown,
                label,
                radioButton
            });
            numericUpDown.EndInit();
            // Grows the form by one row: the first repeater gives a height of 146, the second 172.
            base.Height = 146 + Form_Repeater.RepeaterList.Count * 26;
        }

        private void radioButton_Select_Click(object sender, EventArgs e)
        {
            this.button_OK.Enabled = true;
        }

        /// <summary>
        /// Searches linearly by serial number and returns null if the number is unknown.
        /// </summary>
        private Repeater getRepeater(uint Seriennummer)
        {
            foreach (Repeater repeater in Form_Repeater.RepeaterList)
            {
                if (repeater.Seriennummer == Seriennummer)
                {
                    return repeater;
                }
            }
            return null;
        }

        /// <summary>
        /// Copies the edited value into the entry's target and rechecks duplicates. Nothing is sent
        /// until a send sequence reads the target.
        /// </summary>
        private void numericUpDown_Repeaternummer_ValueChanged(object sender, EventArgs e)
        {
            NumericUpDown numericUpDown = (NumericUpDown)sender;
            uint seriennummer = (uint)numericUpDown.Tag;
            for (int i = 0; i < Form_Repeater.RepeaterList.Count; i++)
            {
                if (Form_Repeater.RepeaterList[i].Seriennummer == seriennummer)
                {
                    Form_Repeater.RepeaterList[i].SollRepeaternummer = (byte)numericUpDown.Value;
                    this.checkValid();
                    break;
                }
            }
        }

        /// <summary>
        /// Besides requesting info, this ages out repeaters. Any valid entry not heard from for
        /// more than two minutes becomes invalid, and its whole row is disabled until RepeaterInfo
        /// hears it again.
        /// </summary>
        private void timer_GetRepeaterInfo_Tick(object sender, EventArgs e)
        {
            if (Global.TTP != null)
            {
                Global.TTP.SendMessageRF(Class_TTP.PTYPE.ecINF, uint.MaxValue, 0, byte.MaxValue, false);
                Global.debug("Requesting Repeater Info");
            }
            for (int i = 0; i < Form_Repeater.RepeaterList.Count; i++)
            {
                // Example: an entry last seen 121 seconds ago has LastSeen plus two minutes in the
                // past, so it is invalidated; at 119 seconds it stays valid.
                if (Form_Repeater.RepeaterList[i].LastSeen.AddMinutes(2.0) < DateTime.UtcNow && Form_Repeater.RepeaterList[i].Valid)
                {
                    Repeater repeater = Form_Repeater.RepeaterList[i];
                    string value = Modul.SeriennummerToString(repeater.Seriennummer, false);
                    foreach (Control control in this.Controls)
                    {
                        // Contains matches all four controls of the row, since each of their names
                        // ends with the serial string.
                        if (control.Name.Contains(value))
                        {
                            control.Enabled = false;
                        }
                    }
                    repeater.Valid = false;
                    Form_Repeater.RepeaterList[i] = repeater;
                    this.checkValid();
                }
            }
        }

        /// <summary>
        /// Entry point for repeater reports, callable from any thread. A known serial updates Ist,
        /// the label and LastSeen, and revives an invalid entry; an unknown serial gets a new row
        /// and entry. FirmwareVersion is stored only when an entry is created.
        /// </summary>
        internal void RepeaterInfo(uint Seriennummer, byte Repeaternummer, string Firmwareversion)
        {
            Global.debug("RepeaterInfo : " + Modul.SeriennummerToString(Seriennummer, false) + " RepNum = " + Repeaternummer + " Firmware = " + Firmwareversion);
            try
            {
                // Reposts the call to the form's thread and returns. If the check or BeginInvoke
                // throws, the exception is logged and processing continues on the calling thread.
                if (base.InvokeRequired)
                {
                    base.BeginInvoke(new Form_Repeater.RepeaterInfo_delegate(this.RepeaterInfo), new object[]
                    {
                        Seriennummer,
                        Repeaternummer,
                        Firmwareversion
                    });
                    return;
                }
            }
            catch (Exception ex)
            {
                Global.debug(ex);
            }
            Repeater repeater = new Repeater();
            for (int i = 0; i < Form_Repeater.RepeaterList.Count; i++)
            {
                if (Form_Repeater.RepeaterList[i].Seriennummer == Seriennummer)
                {
                    repeater = Form_Repeater.RepeaterList[i];
                    repeater.IstRepeaternummer = Repeaternummer;
                    this.UpdateRepeater(Seriennummer, Repeaternummer);
                    repeater.LastSeen = DateTime.UtcNow;
                    if (!repeater.Valid)
                    {
                        repeater.Valid = true;
                        string value = Modul.SeriennummerToString(Form_Repeater.RepeaterList[i].Seriennummer, false);
                        foreach (Control control in this.Controls)
                        {
                            if (control.Name.Contains(value))
                            {
                                control.Enabled = true;
                            }
                        }
                        this.checkValid();
                    }
                    Form_Repeater.RepeaterList[i] = repeater;
                    return;
                }
            }
            this.AddRepeater(Seriennummer, Repeaternummer);
            repeater.Seriennummer = Seriennummer;
            repeater.IstRepeaternummer = Repeaternummer;
            // The target starts equal to the reported number, so nothing is sent to a new repeater
            // until its target is changed.
            repeater.SollRepeaternummer = Repeaternummer;
            repeater.LastSeen = DateTime.UtcNow;
            repeater.FirmwareVersion = Firmwareversion;
            repeater.Valid = true;
            Form_Repeater.RepeaterList.Add(repeater);
            this.checkValid();
        }

        /// <summary>
        /// Stops info polling and starts the write-back; the dialog then closes through the
        /// button's DialogResult.
        /// </summary>
        private void button_OK_Click(object sender, EventArgs e)
        {
            this.timer_GetRepeaterInfo.Stop();
            this.timer_SetRepeaterInfo.Start();
        }

        private void button_Cancel_Click(object sender, EventArgs e)
        {
            this.timer_GetRepeaterInfo.Stop();
        }

        /// <summary>
        /// Runs every 2.5 seconds after OK. Each tick resends ecNVW to every valid entry whose Ist
        /// differs from its target, then requests fresh info so that replies can update Ist before
        /// the next tick.
        /// </summary>
        private void timer_SetRepeaterInfo_Tick(object sender, EventArgs e)
        {
            bool sent = false;
            // This is a post-decrement on a byte. Starting at 5, the ticks that see 5, 4, 3, 2 and
            // 1 send, and the sixth tick, seeing 0, checks the outcome. The counter wraps to 255
            // there; a retry then resets it, otherwise it stays as the sequence ends.
            if (this.SetRepeaterInfoTryCount-- == 0)
            {
                this.timer_SetRepeaterInfo.Stop();
                string text = language.Form_Repeater_Uebertragungsfehler_Konfiguration + "\n\r";
                bool failed = false;
                int i = 0;
                while (i < Form_Repeater.RepeaterList.Count)
                {
                    // Collects every valid entry still off target into one message, with an extra
                    // line for each whose target is 0.
                    if (Form_Repeater.RepeaterList[i].IstRepeaternummer != Form_Repeater.RepeaterList[i].SollRepeaternummer && Form_Repeater.RepeaterList[i].Valid)
                    {
                        text += "\n\r" + language.Form_Repeater_Uebertragungsfehler_Modul.Replace("<Seriennummer>", Modul.SeriennummerToString(Form_Repeater.RepeaterList[i].Seriennummer, false)).Replace("<Soll>", Form_Repeater.RepeaterList[i].SollRepeaternummer.ToString() + "\t").Replace("<Ist>", Form_Repeater.RepeaterList[i].IstRepeaternummer.ToString()) + "\n\r";
                        if (Form_Repeater.RepeaterList[i].SollRepeaternummer == 0)
                        {
                            text = text + language.Form_Repeater_Uebertragungsfehler_nur_lokal + "\n\r";
                        }
                        failed = true;
                    }
                    i++;
                }
                if (failed)
                {
                    if (MessageBox.Show(text, language.Form_Repeater_Uebertragungsfehler, MessageBoxButtons.RetryCancel, MessageBoxIcon.Hand) == DialogResult.Cancel)
                    {
                        Global.TTPSignalState(false);
                        return;
                    }
                    // On Retry, this tick still falls through and sends, then four further ticks
                    // send before the next check.
                    this.SetRepeaterInfoTryCount = 4;
                    this.timer_SetRepeaterInfo.Start();
                }
                else
                {
                    Global.TTPSignalState(true);
                    return;
                }
            }
            for (int j = 0; j < Form_Repeater.RepeaterList.Count; j++)
            {
                if (Form_Repeater.RepeaterList[j].IstRepeaternummer != Form_Repeater.RepeaterList[j].SollRepeaternummer && Form_Repeater.RepeaterList[j].Valid)
                {
                    // The two calls differ only in their fourth argument, chosen by whether the
                    // target is 0.
                    if (Form_Repeater.RepeaterList[j].SollRepeaternummer == 0)
                    {
                        Global.TTP.SendMessageRF(Class_TTP.PTYPE.ecNVW, Form_Repeater.RepeaterList[j].Seriennummer, Form_Repeater.RepeaterList[j].SollRepeaternummer, 6, true);
                    }
                    else
                    {
                        Global.TTP.SendMessageRF(Class_TTP.PTYPE.ecNVW, Form_Repeater.RepeaterList[j].Seriennummer, Form_Repeater.RepeaterList[j].SollRepeaternummer, 134, true);
                    }
                    sent = true;
                }
            }
            // Nothing left to send ends the sequence, and the counter shows whether anything was
            // sent earlier. On the first tick it has just dropped from 5 to 4, so no signal is
            // raised; on any later tick, or after a retry, it is below 4 and success is signalled.
            if (!sent)
            {
                this.timer_SetRepeaterInfo.Stop();
                if (this.SetRepeaterInfoTryCount < 4)
                {
                    Global.TTPSignalState(true);
                }
                return;
            }
            // Only reached when something was sent; the fresh info lets the next tick see whether
            // the repeaters took the new number.
            if (Global.TTP != null)
            {
                Global.TTP.SendMessageRF(Class_TTP.PTYPE.ecINF, uint.MaxValue, 0, byte.MaxValue, false);
                Global.debug("Requesting Repeater Info");
            }
        }

        /// <summary>
        /// Compares every pair of valid entries by target number. A valid entry sharing its target
        /// with another valid entry gets a tinted up-down, and every other entry gets the normal
        /// window colour. Invalid entries are ignored on both sides of the comparison.
        /// </summary>
        private void checkValid()
        {
            for (int i = 0; i < Form_Repeater.RepeaterList.Count; i++)
            {
                bool duplicate = false;
                if (Form_Repeater.RepeaterList[i].Valid)
                {
                    for (int j = 0; j < Form_Repeater.RepeaterList.Count; j++)
                    {
                        if (i != j && Form_Repeater.RepeaterList[j].Valid && Form_Repeater.RepeaterList[i].SollRepeaternummer == Form_Repeater.RepeaterList[j].SollRepeaternummer)
                        {
                            // The tint is red 255, green target·20, blue 0: two repeaters both set
                            // to 3 show (255, 60, 0), and two both set to 0 show pure red.
                            this.SetNumericUpDown_Repeaternummer(Form_Repeater.RepeaterList[i].Seriennummer, Color.FromArgb(255, Form_Repeater.RepeaterList[i].SollRepeaternummer * 20, 0));
                            duplicate = true;
                        }
                    }
                    if (!duplicate)
                    {
                        this.SetNumericUpDown_Repeaternummer(Form_Repeater.RepeaterList[i].Seriennummer, SystemColors.Window);
                    }
                }
                else
                {
                    this.SetNumericUpDown_Repeaternummer(Form_Repeater.RepeaterList[i].Seriennummer, SystemColors.Window);
                }
            }
        }

        /// <summary>
        /// Sets the colour of the row's up-down, which is found by its exact generated name.
        /// </summary>
        private void SetNumericUpDown_Repeaternummer(uint Seriennummer, Color color)
        {
            string value = Modul.SeriennummerToString(Seriennummer, false);
            foreach (Control control in this.Controls)
            {
                if (control.Name == "numericUpDown_Repeaternummer_" + value)
                {
                    control.BackColor = color;
                }
            }
        }

        /// <summary>
        /// Only the polling timer is stopped here; a send sequence started by OK keeps running
        /// after the dialog closes.
        /// </summary>
        private void Form_Repeater_FormClosing(object sender, FormClosingEventArgs e)
        {
            this.timer_GetRepeaterInfo.Stop();
        }

        /// <summary>
        /// Creates the shared list once, before the type is first used.
        /// </summary>
        static Form_Repeater()
        {
            Form_Repeater.RepeaterList = new List<Repeater>();
        }
    }
}
