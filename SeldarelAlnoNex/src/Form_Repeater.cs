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
        /// One entry per serial number in RepeaterList. Valid drops to false after two minutes
        /// without a report.
        /// </summary>
        public class Repeater
        {
            public uint Seriennummer;

            public DateTime LastSeen;

            public string FirmwareVersion;

            public byte SollReapeaternumer;

            public byte IstRepeaternummer;

            public bool Valid;
        }

        private delegate void RepeaterInfo_delegate(uint Seriennummer, byte Repeaternummer, string Firmwareversion);

        private const byte SetRepeaterInfoTrys = 5;

        /// <summary>
        /// Static, so the list of known repeaters outlives each dialog instance, while the row
        /// controls belong to the form they were added to.
        /// </summary>
        private static List<Repeater> RepeaterList;

        private byte SetRepeaterInfoTryCount = 5;

        /// <summary>
        /// -1 means the user sets numbers freely. Any other value is the number UserSelection
        /// assigns.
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

        private Label label1;

        private Button button1;

        private Button button2;

        private Label label2;

        private Label label3;

        private bool mSelectVisible;

        /// <summary>
        /// The value is kept in mSelectVisible so radio buttons added later by AddRepeater match
        /// it.
        /// </summary>
        private bool SelectVisible {
            set {
                mSelectVisible = value;
                foreach (Control control in this.Controls)
                {
                    bool flag = control is RadioButton;
                    if (flag)
                    {
                        control.Visible = value;
                    }
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            bool flag = disposing && this.components != null;
            if (flag)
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
            this.label1 = this.label_repeaternummer;
            this.button1 = this.button_Cancel;
            this.button2 = this.button_OK;
            this.label2 = this.label_repeaternummer_SollIst;
            this.label3 = this.label_Seriennummerüberschrift;
            base.SuspendLayout();
            this.label_Seriennummerüberschrift.Location = new Point(0, 0);
            this.label_Seriennummerüberschrift.Name = "label_Seriennummerüberschrift";
            this.label_Seriennummerüberschrift.Size = new Size(100, 23);
            this.label_Seriennummerüberschrift.TabIndex = 4;
            this.label_repeaternummer_SollIst.Location = new Point(0, 0);
            this.label_repeaternummer_SollIst.Name = "label_repeaternummer_SollIst";
            this.label_repeaternummer_SollIst.Size = new Size(100, 23);
            this.label_repeaternummer_SollIst.TabIndex = 3;
            this.button_OK.DialogResult = DialogResult.OK;
            this.button_OK.Location = new Point(0, 0);
            this.button_OK.Name = "button_OK";
            this.button_OK.Size = new Size(75, 23);
            this.button_OK.TabIndex = 2;
            this.button_OK.UseVisualStyleBackColor = true;
            this.button_OK.Click += this.button_OK_Click;
            this.button_Cancel.DialogResult = DialogResult.Cancel;
            this.button_Cancel.Location = new Point(0, 0);
            this.button_Cancel.Name = "button_Cancel";
            this.button_Cancel.Size = new Size(75, 23);
            this.button_Cancel.TabIndex = 1;
            this.button_Cancel.UseVisualStyleBackColor = true;
            this.button_Cancel.Click += this.button_Cancel_Click;
            this.timer_GetRepeaterInfo.Interval = 5000;
            this.timer_GetRepeaterInfo.Tick += this.timer_GetRepeaterInfo_Tick;
            this.timer_SetRepeaterInfo.Interval = 2500;
            this.timer_SetRepeaterInfo.Tick += this.timer_SetRepeaterInfo_Tick;
            this.label_repeaternummer.Location = new Point(0, 0);
            this.label_repeaternummer.Name = "label_repeaternummer";
            this.label_repeaternummer.Size = new Size(100, 23);
            this.label_repeaternummer.TabIndex = 0;
            this.label1.AutoSize = true;
            this.label1.ImeMode = ImeMode.NoControl;
            this.label1.Location = new Point(123, 10);
            this.label1.Name = "label1";
            this.label1.Size = new Size(88, 13);
            this.label1.TabIndex = 10;
            this.label1.Text = "Repeaternummer";
            this.button1.Anchor = AnchorStyles.Bottom;
            this.button1.DialogResult = DialogResult.Cancel;
            this.button1.ImeMode = ImeMode.NoControl;
            this.button1.Location = new Point(114, 83);
            this.button1.Name = "button1";
            this.button1.Size = new Size(96, 24);
            this.button1.TabIndex = 9;
            this.button1.Text = "Abbrechen";
            this.button1.UseVisualStyleBackColor = true;
            this.button2.Anchor = AnchorStyles.Bottom;
            this.button2.DialogResult = DialogResult.OK;
            this.button2.ImeMode = ImeMode.NoControl;
            this.button2.Location = new Point(12, 83);
            this.button2.Name = "button2";
            this.button2.Size = new Size(96, 24);
            this.button2.TabIndex = 8;
            this.button2.Text = "Übernehmen";
            this.button2.UseVisualStyleBackColor = true;
            this.label2.AutoSize = true;
            this.label2.ImeMode = ImeMode.NoControl;
            this.label2.Location = new Point(112, 10);
            this.label2.Name = "label2";
            this.label2.Size = new Size(99, 26);
            this.label2.TabIndex = 7;
            this.label2.Text = "Repeater - Nummer\r\n    Soll            Ist";
            this.label3.AutoSize = true;
            this.label3.ImeMode = ImeMode.NoControl;
            this.label3.Location = new Point(25, 10);
            this.label3.Name = "label3";
            this.label3.Size = new Size(65, 13);
            this.label3.TabIndex = 6;
            this.label3.Text = "Repeater ID";
            base.AcceptButton = this.button_OK;
            base.AutoScaleDimensions = new SizeF(6f, 13f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.CancelButton = this.button_Cancel;
            base.ClientSize = new Size(226, 119);
            base.Controls.Add(this.label1);
            base.Controls.Add(this.button1);
            base.Controls.Add(this.button2);
            base.Controls.Add(this.label2);
            base.Controls.Add(this.label3);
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

        internal void UserDialog()
        {
            this.label_repeaternummer.Visible = false;
            this.label_repeaternummer_SollIst.Visible = true;
            this.SelectVisible = false;
            this.mFixRepeaternumber = -1;
            this.numericUpDown_Reapeaternumer_Enabled = true;
            // Runs one tick at once so the first request goes out without waiting the 5000 ms
            // interval.
            this.timer_GetRepeaterInfo_Tick(null, null);
            this.timer_GetRepeaterInfo.Start();
            // The send timer counts this down, so it is reset on every opening.
            this.SetRepeaterInfoTryCount = 5;
            this.showDialog();
        }

        private DialogResult showDialog()
        {
            foreach (Control control in this.Controls)
            {
                // Up-downs are found by name, and they are shown only when no fixed number is
                // being assigned.
                bool flag = control.Name.Contains("numericUpDown_Reapeaternumer");
                if (flag)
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
            this.mFixRepeaternumber = (int)Repeaternummer;
            this.numericUpDown_Reapeaternumer_Enabled = false;
            this.radioButton_Select_Uncheck();
            this.timer_GetRepeaterInfo_Tick(null, null);
            this.timer_GetRepeaterInfo.Start();
            // OK stays disabled until a radio button is clicked.
            this.button_OK.Enabled = false;
            this.SetRepeaterInfoTryCount = 5;
            bool flag = this.showDialog() == DialogResult.Cancel;
            Repeater result;
            if (flag)
            {
                result = null;
            }
            else
            {
                // Clicking OK already started the send timer. It is stopped here because Soll is
                // not yet set on the chosen repeater.
                this.timer_SetRepeaterInfo.Stop();
                Repeater repeater = null;
                foreach (Control control in this.Controls)
                {
                    bool flag2 = control is RadioButton && ((RadioButton)control).Checked;
                    if (flag2)
                    {
                        repeater = this.getRepeater((uint)control.Tag);
                    }
                }
                bool flag3 = repeater == null;
                if (flag3)
                {
                    result = null;
                }
                else
                {
                    repeater.SollReapeaternumer = Repeaternummer;
                    this.timer_SetRepeaterInfo.Start();
                    // The send timer ticks only through the message loop, so the loop pumps
                    // messages until the timer stops itself. That happens when all valid repeaters
                    // match, or when the user cancels after the retries run out.
                    while (this.timer_SetRepeaterInfo.Enabled)
                    {
                        Application.DoEvents();
                        Thread.Sleep(100);
                    }
                    bool flag4 = repeater.IstRepeaternummer != Repeaternummer;
                    if (flag4)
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

        private bool numericUpDown_Reapeaternumer_Enabled { 
            set
            {
                foreach (Control control in this.Controls)
                {
                    // An exact type match leaves subclasses of NumericUpDown untouched.
                    bool flag = control.GetType() == typeof(NumericUpDown);
                    if (flag)
                    {
                        ((NumericUpDown)control).Enabled = value;
                    }
                }
            }
        }

        private void radioButton_Select_Uncheck()
        {
            foreach (Control control in this.Controls)
            {
                bool flag = control.GetType() == typeof(RadioButton);
                if (flag)
                {
                    ((RadioButton)control).Checked = false;
                }
            }
        }

        private void UpdateRepeater(uint Seriennummer, byte Repeaternummer)
        {
            string text = Modul.SeriennummerToString(Seriennummer, false);
            foreach (Control control in this.Controls)
            {
                // Controls are found by a name that embeds the serial number string. Only the
                // first match is updated.
                bool flag = control.Name == "label_IstRepeaternummer_" + text;
                if (flag)
                {
                    control.Text = Repeaternummer.ToString();
                    break;
                }
            }
        }

        private void AddRepeater(uint Seriennummer, byte Repeaternummer)
        {
            Label label = new Label();
            NumericUpDown numericUpDown = new NumericUpDown();
            Label label2 = new Label();
            RadioButton radioButton = new RadioButton();
            numericUpDown.BeginInit();
            label.AutoSize = true;
            // The row index is the list count before this repeater is added. The third repeater
            // (Count 2) sits at y = 42 + 2 * 26 = 94.
            label.Location = new Point(35, 42 + Form_Repeater.RepeaterList.Count * 26);
            label.Name = "label_Seriennummer_" + Modul.SeriennummerToString(Seriennummer, false);
            label.Size = new Size(76, 13);
            label.TabIndex = 0;
            label.Text = Modul.SeriennummerToString(Seriennummer, false);
            numericUpDown.Location = new Point(135, 40 + Form_Repeater.RepeaterList.Count * 26);
            // Soll values the user can pick are 0..7.
            numericUpDown.Maximum = 7m;
            numericUpDown.Name = "numericUpDown_Reapeaternumer_" + Modul.SeriennummerToString(Seriennummer, false);
            numericUpDown.Size = new Size(38, 20);
            numericUpDown.TabIndex = 3;
            numericUpDown.Tag = Seriennummer;
            // Value is set before the handler is attached, so the initial value does not count as
            // a user change.
            numericUpDown.Value = (decimal)Repeaternummer;
            // Until RepeaterInfo adds the entry after this returns, the handler finds no matching
            // serial number and changes nothing.
            numericUpDown.ValueChanged += new EventHandler(this.numericUpDown_Reapeaternumer_ValueChanged);
            numericUpDown.Enabled = true;
            // Rows added while the dialog is open follow the current mode for up-down and radio
            // visibility.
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
            // The form height grows by 26 per row. For the third repeater it is 146 + 52 = 198.
            base.Height = 146 + Form_Repeater.RepeaterList.Count * 26;
        }

        private void radioButton_Select_Click(object sender, EventArgs e)
        {
            this.button_OK.Enabled = true;
        }

        private Repeater getRepeater(uint Seriennummer)
        {
            foreach (Repeater repeater in Form_Repeater.RepeaterList)
            {
                bool flag = repeater.Seriennummer == Seriennummer;
                if (flag)
                {
                    return repeater;
                }
            }
            return null;
        }

        private void numericUpDown_Reapeaternumer_ValueChanged(object sender, EventArgs e)
        {
            NumericUpDown numericUpDown = (NumericUpDown)sender;
            // Tag holds the serial number as a boxed uint.
            uint seriennummer = (uint)numericUpDown.Tag;
            Repeater repeater = new Repeater();
            for (int i = 0; i < Form_Repeater.RepeaterList.Count; i++)
            {
                bool flag = Form_Repeater.RepeaterList[i].Seriennummer == seriennummer;
                if (flag)
                {
                    Repeater repeater2 = Form_Repeater.RepeaterList[i];
                    repeater2.SollReapeaternumer = (byte)numericUpDown.Value;
                    Form_Repeater.RepeaterList[i] = repeater2;
                    this.checkValid();
                    break;
                }
            }
        }

        private void timer_GetRepeaterInfo_Tick(object sender, EventArgs e)
        {
            // Without Global.TTP no request is sent, but the staleness check below still runs.
            bool flag = Global.TTP != null;
            if (flag)
            {
                Global.TTP.SendMessageRF(Class_TTP.PTYPE.ecINF, uint.MaxValue, 0, byte.MaxValue, false);
                Global.debug("Requesting Repeater Info");
            }
            for (int i = 0; i < Form_Repeater.RepeaterList.Count; i++)
            {
                // A valid repeater with no report for 2 minutes is marked invalid and its controls
                // are disabled. At 5000 ms per tick, that is 24 ticks.
                bool flag2 = Form_Repeater.RepeaterList[i].LastSeen.AddMinutes(2.0) < DateTime.UtcNow && Form_Repeater.RepeaterList[i].Valid;
                if (flag2)
                {
                    Repeater repeater = Form_Repeater.RepeaterList[i];
                    string value = Modul.SeriennummerToString(repeater.Seriennummer, false);
                    foreach (Control control in this.Controls)
                    {
                        bool flag3 = control.Name.Contains(value);
                        if (flag3)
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

        internal void RepeaterInfo(uint Seriennummer, byte Repeaternummer, string Firmwareversion)
        {
            Global.debug(string.Concat(new object[]
            {
                "RepeaterInfo : ",
                Modul.SeriennummerToString(Seriennummer, false),
                " RepNum = ",
                Repeaternummer,
                " Firmware = ",
                Firmwareversion
            }));
            // Calls from another thread are re-posted to the UI thread. If the check or
            // BeginInvoke throws, the exception is only logged and processing continues on the
            // calling thread.
            try
            {
                bool invokeRequired = base.InvokeRequired;
                if (invokeRequired)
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
                bool flag = Form_Repeater.RepeaterList[i].Seriennummer == Seriennummer;
                if (flag)
                {
                    repeater = Form_Repeater.RepeaterList[i];
                    repeater.IstRepeaternummer = Repeaternummer;
                    this.UpdateRepeater(Seriennummer, Repeaternummer);
                    repeater.LastSeen = DateTime.UtcNow;
                    // Only a repeater coming back from Valid == false has its controls re-enabled
                    // and the duplicate colouring recomputed.
                    bool flag2 = !repeater.Valid;
                    if (flag2)
                    {
                        repeater.Valid = true;
                        string value = Modul.SeriennummerToString(Form_Repeater.RepeaterList[i].Seriennummer, false);
                        foreach (Control control in this.Controls)
                        {
                            bool flag3 = control.Name.Contains(value);
                            if (flag3)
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
            // AddRepeater must run before the Add below, because it positions the new row by the
            // current RepeaterList.Count.
            this.AddRepeater(Seriennummer, Repeaternummer);
            repeater.Seriennummer = Seriennummer;
            repeater.IstRepeaternummer = Repeaternummer;
            // Soll starts equal to the reported number, so nothing is sent for this repeater until
            // the user changes it.
            repeater.SollReapeaternumer = Repeaternummer;
            repeater.LastSeen = DateTime.UtcNow;
            repeater.FirmwareVersion = Firmwareversion;
            repeater.Valid = true;
            Form_Repeater.RepeaterList.Add(repeater);
            this.checkValid();
        }

        private void button_OK_Click(object sender, EventArgs e)
        {
            // Dialogs shown with ShowDialog are hidden, not disposed, on close, so sending
            // continues after the form closes.
            this.timer_GetRepeaterInfo.Stop();
            this.timer_SetRepeaterInfo.Start();
        }

        private void button_Cancel_Click(object sender, EventArgs e)
        {
            this.timer_GetRepeaterInfo.Stop();
        }

        /// <summary>
        /// The counter is post-decremented, so exhaustion is seen on the tick that reads 0. From 5,
        /// the ticks read 5, 4, 3, 2 and 1 and send each time, and the sixth tick reports. The
        /// stored value has already wrapped to 255 by then; both dialog entry points reset it to 5.
        /// </summary>
        private void timer_SetRepeaterInfo_Tick(object sender, EventArgs e)
        {
            bool flag = false;
            byte setRepeaterInfoTryCount = this.SetRepeaterInfoTryCount;
            this.SetRepeaterInfoTryCount = (byte)(setRepeaterInfoTryCount - 1);
            bool flag2 = setRepeaterInfoTryCount == 0;
            if (flag2)
            {
                this.timer_SetRepeaterInfo.Stop();
                string text = language.Form_Repeater_Uebertragungsfehler_Konfiguration + "\n\r";
                bool flag3 = false;
                int i = 0;
                while (i < Form_Repeater.RepeaterList.Count)
                {
                    bool flag4 = Form_Repeater.RepeaterList[i].IstRepeaternummer != Form_Repeater.RepeaterList[i].SollReapeaternumer && Form_Repeater.RepeaterList[i].Valid;
                    if (flag4)
                    {
                        text = string.Concat(new string[]
                        {
                            text,
                            "\n\r",
                            language.Form_Repeater_Uebertragungsfehler_Modul.Replace("<Seriennummer>", Modul.SeriennummerToString(Form_Repeater.RepeaterList[i].Seriennummer, false)).Replace("<Soll>", Form_Repeater.RepeaterList[i].SollReapeaternumer.ToString() + "\t").Replace("<Ist>", Form_Repeater.RepeaterList[i].IstRepeaternummer.ToString()),
                            "\n\r"
                        });
                        // A mismatch with Soll 0 adds the extra local-only note to the message.
                        bool flag5 = Form_Repeater.RepeaterList[i].SollReapeaternumer == 0;
                        if (flag5)
                        {
                            text = text + language.Form_Repeater_Uebertragungsfehler_nur_lokal + "\n\r";
                        }
                        flag3 = true;
                    }
                    i++;
                }
                bool flag6 = flag3;
                if (flag6)
                {
                    bool flag7 = MessageBox.Show(text, language.Form_Repeater_Uebertragungsfehler, MessageBoxButtons.RetryCancel, MessageBoxIcon.Hand) == DialogResult.Cancel;
                    if (flag7)
                    {
                        Global.TTPSignalState(false);
                        return;
                    }
                    // A retry sends again in this same tick, then on ticks reading 4 to 1. That
                    // makes five rounds before the next report.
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
                bool flag8 = Form_Repeater.RepeaterList[j].IstRepeaternummer != Form_Repeater.RepeaterList[j].SollReapeaternumer && Form_Repeater.RepeaterList[j].Valid;
                if (flag8)
                {
                    bool flag9 = Form_Repeater.RepeaterList[j].SollReapeaternumer == 0;
                    if (flag9)
                    {
                        Global.TTP.SendMessageRF(Class_TTP.PTYPE.ecNVW, Form_Repeater.RepeaterList[j].Seriennummer, (ushort)Form_Repeater.RepeaterList[j].SollReapeaternumer, 6, true);
                    }
                    else
                    {
                        Global.TTP.SendMessageRF(Class_TTP.PTYPE.ecNVW, Form_Repeater.RepeaterList[j].Seriennummer, (ushort)Form_Repeater.RepeaterList[j].SollReapeaternumer, 134, true);
                    }
                    flag = true;
                }
            }
            bool flag10 = !flag;
            if (flag10)
            {
                this.timer_SetRepeaterInfo.Stop();
                // The first tick leaves the counter at 4. So success is signalled only when at
                // least one send round happened before everything matched.
                bool flag11 = this.SetRepeaterInfoTryCount < 4;
                if (flag11)
                {
                    Global.TTPSignalState(true);
                }
                return;
            }
            // Requesting repeater info after each send round lets RepeaterInfo refresh Ist before
            // the next comparison 2500 ms later.
            bool flag12 = Global.TTP != null;
            if (flag12)
            {
                Global.TTP.SendMessageRF(Class_TTP.PTYPE.ecINF, uint.MaxValue, 0, byte.MaxValue, false);
                Global.debug("Requesting Repeater Info");
            }
        }

        /// <summary>
        /// Colours the up-down of each valid repeater whose Soll equals that of another valid
        /// repeater. Invalid repeaters neither count as duplicates nor stay coloured.
        /// </summary>
        private void checkValid()
        {
            for (int i = 0; i < Form_Repeater.RepeaterList.Count; i++)
            {
                bool flag = false;
                bool valid = Form_Repeater.RepeaterList[i].Valid;
                if (valid)
                {
                    for (int j = 0; j < Form_Repeater.RepeaterList.Count; j++)
                    {
                        bool flag2 = i != j && Form_Repeater.RepeaterList[j].Valid && Form_Repeater.RepeaterList[i].SollReapeaternumer == Form_Repeater.RepeaterList[j].SollReapeaternumer;
                        if (flag2)
                        {
                            // Red is fixed and green is Soll * 20, so each duplicate group gets
                            // its own hue. For example, Soll 3 gives (255, 60, 0). Green stays
                            // within 0..255 only for Soll up to 12; the up-down caps user values
                            // at 7.
                            this.SetNumericUpDown_Reapeaternumer(Form_Repeater.RepeaterList[i].Seriennummer, Color.FromArgb(255, (int)(Form_Repeater.RepeaterList[i].SollReapeaternumer * 20), 0));
                            flag = true;
                        }
                    }
                    bool flag3 = !flag;
                    if (flag3)
                    {
                        this.SetNumericUpDown_Reapeaternumer(Form_Repeater.RepeaterList[i].Seriennummer, SystemColors.Window);
                    }
                }
                else
                {
                    this.SetNumericUpDown_Reapeaternumer(Form_Repeater.RepeaterList[i].Seriennummer, SystemColors.Window);
                }
            }
        }

        private void SetNumericUpDown_Reapeaternumer(uint Seriennummer, Color color)
        {
            string value = Modul.SeriennummerToString(Seriennummer, false);
            foreach (Control control in this.Controls)
            {
                bool flag = control.Name == "numericUpDown_Reapeaternumer_" + value;
                if (flag)
                {
                    control.BackColor = color;
                }
            }
        }

        /// <summary>
        /// Only polling stops here; the send timer keeps running.
        /// </summary>
        private void Form_Repeater_FormClosing(object sender, FormClosingEventArgs e)
        {
            this.timer_GetRepeaterInfo.Stop();
        }

        static Form_Repeater()
        {
            Form_Repeater.RepeaterList = new List<Repeater>();
        }
    }
}
