/*
 * Runs the main window. It lists receivers and repeaters heard over the radio protocol, reads each
 * receiver's module tables into a grid, and records a module's battery replacement from that grid.
 * A timer sends info requests, and 22-byte info packets reach RepeaterInfo on the UI thread, which
 * adds or updates receiver rows, enrols repeaters in receivers and starts the background readout.
 * The readout worker hands module rows over through ReportProgress, so ModuleTab is only changed
 * on the UI thread. Handlers that talk to devices directly pause the worker through the
 * ReadOutBreak counter and resume it in a finally block.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

using TTR_Download;

namespace Seldarel.AlnoNex
{
    public partial class Form_Main : Form
    {
        /// <summary>
        /// Receiver kind, taken from bit 8 (value 256) of register 4 at the start of each
        /// receiver's readout. TTR4 gets a last table of 100 entries instead of 50, which also
        /// changes the progress total.
        /// </summary>
        public enum TTRType
        {
            /// <summary>
            /// Held only until register 4 has been read; a receiver whose register read fails is
            /// skipped before the kind is used.
            /// </summary>
            Unknown,
            TTR,
            TTR4
        }

        /// <summary>
        /// If Global.StaticsInit fails, the constructor returns before InitializeComponent runs, so
        /// the form is left without its designer controls.
        /// </summary>
        public Form_Main()
        {
            if (!Global.StaticsInit())
                return;
            Global.InitCulture();
            InitializeComponent();
        }

        /// <summary>
        /// Module rows shown in dataGridView_Module, matched by their Seriennummer string; rows are
        /// added only in the ProgressChanged handler.
        /// </summary>
        BindingList<Class_ModuleTableRow> ModuleTab = new BindingList<Class_ModuleTableRow>();

        /// <summary>
        /// One row per receiver or repeater heard in an info packet, matched by Seriennummer;
        /// RepNum 0 marks a receiver and any other value a repeater.
        /// </summary>
        BindingList<Class_ReceiverTableRow> ReceiverTab = new BindingList<Class_ReceiverTableRow>();

        /// <summary>
        /// Setup is left to timer_Start, which fires 200 ms later, so Load returns before
        /// Global.InitAlnoNex runs.
        /// </summary>
        private void Form_Main_Load(object sender, EventArgs e)
        {
            timer_Start.Start();
        }

        private void timer_Start_Tick(object sender, EventArgs e)
        {
            // Stopped first so the setup runs only once.
            timer_Start.Stop();
            // Registers parseProtokol as the handler for incoming messages and hands the debug box
            // and the status label to Global.
            Global.InitAlnoNex(this, new Global.parseProtokol_delegate(parseProtokol), this.textBox_debug, this.toolStripStatusLabel_TTPstatus);
            dataGridView_Module.DataSource = new BindingSource(ModuleTab, null);
            Class_ModuleTableRow.SetColumns(dataGridView_Module);
            // Keeps a reference to the battery tab, because RepeaterInfo may remove it from
            // TabPages and later add this same page back.
            tabPage_BatReplaceBackup = tabPage_BatReplace;
            dataGridView_Receiver.DataSource = new BindingSource(ReceiverTab, null);
            Class_ReceiverTableRow.SetColumns(dataGridView_Receiver);

            // The first info request goes out after 5 seconds; ReceiverReadOut and the worker's
            // completion handler change the interval later.
            this.timer_GetInf.Start();
        }

        /// <summary>
        /// Dispatches on the first byte, the packet type. Exceptions, such as one from an empty
        /// message, are logged and not passed back to the caller.
        /// </summary>
        public void parseProtokol(MessageReceived_EventArgs Message)
        {
            try
            {
                byte[] txd = Message.Message;
                switch ((Class_TTP.PTYPE)Message.Message[0])
                {
                    case Class_TTP.PTYPE.eDATA:
                        this.eData(Message);
                        break;

                    case Class_TTP.PTYPE.eINF:
                        this.eInfData(Message);
                        break;

                    case Class_TTP.PTYPE.eBUTTON:
                        // A button packet whose second byte is 1 releases the wait in
                        // Form_Press_GO by clearing its waiting flag.
                        if (txd[1] == 1)
                            if (Form_Press_GO.waiting == true)
                                Form_Press_GO.waiting = false;
                        break;

                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                debug(ex.Message);
            }
        }

        private delegate void eInfData_delegate(MessageReceived_EventArgs Message);

        /// <summary>
        /// Ignores any info packet that is not exactly 22 bytes long. When called off the UI
        /// thread, it re-posts itself with BeginInvoke and returns, so RepeaterInfo and the grids
        /// are touched only on the UI thread.
        /// </summary>
        private void eInfData(MessageReceived_EventArgs Message)
        {
            if (Message.Message.Length != 22)
                return;

            if (this.InvokeRequired)
            {
                try
                {
                    this.BeginInvoke(new eInfData_delegate(eInfData), new object[] { Message });
                }
                catch (Exception ex)
                {
                    debug(ex);
                }
                return;
            }
            byte[] txd = Message.Message;
            // Bytes 1 to 4 give the serial, byte 7 the repeater number, and bytes 6 and 5 the high
            // and low version. The repeater form gets the version as text, for example 2.7 for
            // byte 6 = 2 and byte 5 = 7.
            UInt32 id = Global.uInt32(txd, 1);
            Global.form_repeater.RepeaterInfo(id, txd[7], txd[6] + "." + txd[5]);
            this.RepeaterInfo(id, txd[7], txd[6], txd[5]);
        }

        /// <summary>
        /// Linear search by the formatted serial string, since rows store Seriennummer as text;
        /// returns null when no row matches.
        /// </summary>
        private Class_ReceiverTableRow ReceiverTabContains(UInt32 Seriennummer)
        {
            string Serial = Modul.SeriennummerToString(Seriennummer, false);
            foreach (Class_ReceiverTableRow receiver in ReceiverTab)
                if (receiver.Seriennummer == Serial)
                    return receiver;
            return null;
        }

        /// <summary>
        /// Same search over ModuleTab; callers pass the grid's ID cell text, which must equal the
        /// row's Seriennummer.
        /// </summary>
        private Class_ModuleTableRow ModulTabContains(string Seriennummer)
        {
            foreach (Class_ModuleTableRow module in ModuleTab)
                if (module.Seriennummer == Seriennummer)
                    return module;
            return null;
        }

        /// <summary>
        /// Adds or refreshes the row. For a repeater, it then enrols the repeater in every
        /// receiver. It updates the battery tab's visibility and starts a readout.
        /// </summary>
        private void RepeaterInfo(UInt32 Seriennummer, byte Repeaternummer, byte VerHi, byte VerLo)
        {
            Class_ReceiverTableRow row = this.ReceiverTabContains(Seriennummer);
            if (row == null)
                this.ReceiverTab.Add(new Class_ReceiverTableRow(Seriennummer, Repeaternummer, VerHi, VerLo));
            else
            {
                row.SetFirmware(VerHi, VerLo);
                row.RepNum = Repeaternummer;
            }

            // For a repeater, the readout is paused while each receiver's seven repeater slots are
            // read and written. It is resumed in finally even if a transfer throws.
            if (Repeaternummer != 0) // Repeater
            {
                try
                {
                    BreakReadout();

                    // prüfe ob id schon zugefügt wurde

                    ushort[] Data;
                    foreach (Class_ReceiverTableRow res in this.ReceiverTab)
                        if (res.RepNum == 0) // Nur für Receiver
                        {
                            bool StillIn = false;
                            short EmptyPos = -1;
                            // Slot i starts at 1000 + i * 5, so the slots lie at 1000, 1005, up to
                            // 1030. A slot that cannot be read counts neither as free nor as a
                            // match.
                            for (short i = 0; i < 7; i++)
                            {
                                if (Global.TTP.ReadAdr(res.ID, (ushort)(1000 + i * 5), 2, out Data) == false)
                                    continue;
                                // Word 0 is the low half and word 1 the high half, so 0x1234 and
                                // 0x0001 give 0x00011234. A zero serial marks a free slot, and
                                // only the first free slot is remembered.
                                UInt32 SNr = Data[0] + (UInt32)(Data[1] << 16);
                                if (SNr == 0 && EmptyPos == -1)
                                    EmptyPos = i;
                                if (SNr == Seriennummer)
                                {
                                    StillIn = true;
                                    break;
                                }
                            }
                            // A receiver that already holds the repeater, or has no free slot, is
                            // skipped; the remaining receivers are still checked.
                            if (StillIn || EmptyPos == -1)
                                continue;

                            // Writes the low word, the high word and the repeater number into the
                            // first free slot.
                            Data = new ushort[] { (ushort)(Seriennummer & 0xffff), (ushort)(Seriennummer >> 16), Repeaternummer };
                            Global.TTP.WriteAdr(res.ID, (ushort)(1000 + EmptyPos * 5), Data);
                        }

                }
                finally
                {
                    this.GoReadout();
                }
            }

            // The battery tab is shown only while no receiver row has Update set. It is added or
            // removed only when its current presence differs from that.
            bool FwOK = true;
            foreach (Class_ReceiverTableRow receiver in this.ReceiverTab)
                if (receiver.Update)
                    FwOK = false;
            if (this.tabControl_Main.TabPages.ContainsKey("tabPage_BatReplace") != FwOK)
            {
                if (FwOK)
                    tabControl_Main.TabPages.Add(tabPage_BatReplaceBackup);
                else
                    tabControl_Main.TabPages.Remove(tabPage_BatReplace);
            }

            // Runs after every info packet, but ReceiverReadOut does nothing while a readout is
            // still running.
            this.ReceiverReadOut();
        }

        /// <summary>
        /// Restarts timer_GetInf with a two-minute interval before starting the worker, which
        /// pushes back the next info request. The completion handler then sets one minute.
        /// </summary>
        private void ReceiverReadOut()
        {
            if (this.backgroundWorker_ReadOut.IsBusy)
                return;
            this.timer_GetInf.Stop();
            this.timer_GetInf.Interval = 120000;
            this.timer_GetInf.Start();
            this.backgroundWorker_ReadOut.RunWorkerAsync();
        }

        private void eData(MessageReceived_EventArgs Message)
        {
            try
            {
                if (this.InvokeRequired)
                {
                    this.BeginInvoke(new eData_delegate(eData), new object[] { Message });
                    return;
                }
            }
            catch (Exception ex)
            {
                debug(ex);
            }
        }
        delegate void eData_delegate(MessageReceived_EventArgs Message);

        private void debug(Exception ex)
        {
            Global.debug(ex);
        }

        private void debug(string msg)
        {
            Global.debug(msg);
        }

        /// <summary>
        /// Sends an ecINF request addressed to uint.MaxValue on each tick; eINF packets that come
        /// in are handled by eInfData.
        /// </summary>
        private void timer_GetInf_Tick(object sender, EventArgs e)
        {
            Global.TTP.SendMessageRF(Class_TTP.PTYPE.ecINF, uint.MaxValue, 0, byte.MaxValue, false);
        }

        /// <summary>
        /// Double-clicking the protocol status label opens the repeater form's dialog.
        /// </summary>
        private void toolStripStatusLabel_TTPstatus_DoubleClick(object sender, EventArgs e)
        {
            Global.form_repeater.UserDialog();
        }

        private void Form_Main_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Sets the shared Global.Break flag as soon as the window starts closing.
            Global.Break = true;
        }

        /// <summary>
        /// Only a receiver row flagged with Update opens the firmware download dialog. The ID cell
        /// text is turned back into a serial for the lookup, and the modal dialog is disposed once
        /// it closes.
        /// </summary>
        private void dataGridView_Receiver_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex < 0)
                return;
            UInt32 id = Modul.StringToSeriennummer((string)dataGridView_Receiver.Rows[e.RowIndex].Cells[Class_ReceiverTableRow.TabCol_ID].Value);
            Class_ReceiverTableRow row = ReceiverTabContains(id);
            if (row == null)
                return;
            if (!row.Update)
                return;
            Form_FirmwaredownloadTTx downloadForm = new Form_FirmwaredownloadTTx(Form_FirmwaredownloadTTx.TTTyp.TTRE, "");
            downloadForm.ShowDialog();
            downloadForm.Dispose();
        }

        /// <summary>
        /// Pause counter for the readout worker, which waits while it is above zero. Each
        /// BreakReadout must be matched by a GoReadout, so overlapping pauses keep the worker
        /// waiting until the last one ends.
        /// </summary>
        int ReadOutBreak = 0;
                
        private void BreakReadout()
        {
            System.Threading.Interlocked.Increment(ref ReadOutBreak);
        }

        /// <summary>
        /// Clamps at zero so an extra GoReadout cannot leave the counter negative, which would make
        /// the next BreakReadout have no effect.
        /// </summary>
        private void GoReadout()
        {
            System.Threading.Interlocked.Decrement(ref ReadOutBreak);
            if (ReadOutBreak < 0)
                ReadOutBreak = 0;
        }

        /// <summary>
        /// Reads the module tables of each receiver that has RepNum 0 and no Update flag, one
        /// receiver after another. Each of four tables is read entry by entry: a failed read counts
        /// in Errs and moves on, and a zero serial counts as empty. Found modules go to the UI
        /// thread as ReportProgress user state.
        /// </summary>
        private void backgroundWorker_ReadOut_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // Copied on the UI thread, which adds the rows.
            List<Class_ReceiverTableRow> rows = (List<Class_ReceiverTableRow>)this.Invoke(new Func<List<Class_ReceiverTableRow>>(() => new List<Class_ReceiverTableRow>(this.ReceiverTab)));

            int Fails = 0;
            foreach (Class_ReceiverTableRow row in rows)
                if (!row.Update)
                    if (row.RepNum == 0)
                    {
                        UInt32 SeriNr = row.ID;
                        Global.actionList.Add("Readout Receiver " + Modul.SeriennummerToString(SeriNr, false));
                        e.Result = SeriNr;
                        TTRType TTRtype = TTRType.Unknown;

                        int Errs = 0;
                        int Nerrs = 0;

                        try
                        {
                            ushort[] Data;
                            // Register 4 decides the receiver kind. If it cannot be read, the
                            // receiver is skipped and its action entry removed.
                            if (!Global.TTP.ReadAdr(SeriNr, 4, 1, out Data))
                            {
                                Global.actionList.Remove("Readout Receiver " + Modul.SeriennummerToString(SeriNr, false));
                                continue;
                            }
                            TTRtype = ((Data[0] & 256) == 0) ? TTRType.TTR : TTRType.TTR4;

                            // The progress total is the sum of the table sizes: 80 + 30 + 30 + 50
                            // = 190 for TTR and 240 for TTR4. For example, TTR entry 40 of the
                            // first table reports 100 * 40 / 190, truncated to 21.
                            double tot = 140 + ((TTRtype == TTRType.TTR) ? 50 : 100);
                            Fails = 0;
                            // First table: 80 entries of 8 words at 200 + i * 10. The row gets the
                            // address of word 7 together with that word's value.
                            for (int i = 0; i < 80; i++)
                            {
                                if (!Global.TTP.ReadAdr(SeriNr, (ushort)(200 + i * 10), 8, out Data))
                                {
                                    // A failed read skips the pause and cancel checks below and
                                    // leaves the run of empty entries unchanged.
                                    Errs++;
                                    continue;
                                }
                                Nerrs++;
                                UInt32 snr = Data[0] + (UInt32)(Data[1] << 16);
                                if (snr == 0)
                                {
                                    backgroundWorker_ReadOut.ReportProgress((int)(100.0 * i / tot));
                                    // Three empty entries in a row end the table; a non-empty
                                    // entry resets the run.
                                    if (++Fails == 3)
                                        break;
                                }
                                else
                                {
                                    backgroundWorker_ReadOut.ReportProgress((int)(100.0 * i / tot), new Class_ModuleTableRow(SeriNr, (ushort)(200 + i * 10 + 7), snr, Data[7], (byte)(Data[4] & 255)));
                                    Fails = 0;
                                }
                                // Waits in one-second steps while a pause is active, and still
                                // ends the work if cancellation is requested.
                                while (ReadOutBreak > 0)
                                {
                                    if (backgroundWorker_ReadOut.CancellationPending)
                                    {
                                        e.Cancel = true;
                                        return;
                                    }
                                    System.Threading.Thread.Sleep(1000);
                                }
                                if (backgroundWorker_ReadOut.CancellationPending)
                                {
                                    e.Cancel = true;
                                    return;
                                }
                            }

                            Fails = 0;
                            // Second table: 30 entries of 9 words at 2000 + i * 10, with progress
                            // offset 80; word 8 and its address go to the row.
                            for (int i = 0; i < 30; i++)
                            {
                                if (!Global.TTP.ReadAdr(SeriNr, (ushort)(2000 + i * 10), 9, out Data))
                                {
                                    Errs++;
                                    continue;
                                }
                                Nerrs++;
                                UInt32 snr = Data[0] + (UInt32)(Data[1] << 16);
                                if (snr == 0)
                                {
                                    backgroundWorker_ReadOut.ReportProgress((int)(100.0 * (i + 80) / tot));
                                    if (++Fails == 3)
                                        break;
                                }
                                else
                                {
                                    backgroundWorker_ReadOut.ReportProgress((int)(100.0 * (i + 80) / tot), new Class_ModuleTableRow(SeriNr, (ushort)(2000 + i * 10 + 8), snr, Data[8], (byte)(Data[4] & 255)));
                                    Fails = 0;
                                }
                                while (ReadOutBreak > 0)
                                {
                                    if (backgroundWorker_ReadOut.CancellationPending)
                                    {
                                        e.Cancel = true;
                                        return;
                                    }
                                    System.Threading.Thread.Sleep(1000);
                                }
                                if (backgroundWorker_ReadOut.CancellationPending)
                                {
                                    e.Cancel = true;
                                    return;
                                }
                            }

                            Fails = 0;
                            // Third table: 30 entries of 11 words at 2300 + i * 11, with progress
                            // offset 110; word 10 and its address go to the row.
                            for (int i = 0; i < 30; i++)
                            {
                                if (!Global.TTP.ReadAdr(SeriNr, (ushort)(2300 + i * 11), 11, out Data))
                                {
                                    Errs++;
                                    continue;
                                }
                                Nerrs++;
                                UInt32 snr = Data[0] + (UInt32)(Data[1] << 16);
                                if (snr == 0)
                                {
                                    backgroundWorker_ReadOut.ReportProgress((int)(100.0 * (i + 110) / tot));
                                    if (++Fails == 3)
                                        break;
                                }
                                else
                                {
                                    backgroundWorker_ReadOut.ReportProgress((int)(100.0 * (i + 110) / tot), new Class_ModuleTableRow(SeriNr, (ushort)(2300 + i * 11 + 10), snr, Data[10], (byte)(Data[4] & 255)));
                                    Fails = 0;
                                }
                                while (ReadOutBreak > 0)
                                {
                                    if (backgroundWorker_ReadOut.CancellationPending)
                                    {
                                        e.Cancel = true;
                                        return;
                                    }
                                    System.Threading.Thread.Sleep(1000);
                                }
                                if (backgroundWorker_ReadOut.CancellationPending)
                                {
                                    e.Cancel = true;
                                    return;
                                }
                            }

                            Fails = 0;
                            // Last table: 50 entries for TTR or 100 for TTR4, 7 words each at 3000
                            // + i * 20, with offset 140. Word 2 and its address go to the row, and
                            // the low byte comes from word 6 rather than word 4.
                            for (int i = 0; i < ((TTRtype == TTRType.TTR) ? 50 : 100); i++)
                            {
                                if (!Global.TTP.ReadAdr(SeriNr, (ushort)(3000 + i * 20), 7, out Data))
                                {
                                    Errs++;
                                    continue;
                                }
                                Nerrs++;
                                UInt32 snr = Data[0] + (UInt32)(Data[1] << 16);
                                if (snr == 0)
                                {
                                    backgroundWorker_ReadOut.ReportProgress((int)(100.0 * (i + 140) / tot));
                                    if (++Fails == 3)
                                        break;
                                }
                                else
                                {
                                    backgroundWorker_ReadOut.ReportProgress((int)(100.0 * (i + 140) / tot), new Class_ModuleTableRow(SeriNr, (ushort)(3000 + i * 20 + 2), snr, Data[2], (byte)(Data[6] & 255)));
                                    Fails = 0;
                                }
                                while (ReadOutBreak > 0)
                                {
                                    if (backgroundWorker_ReadOut.CancellationPending)
                                    {
                                        e.Cancel = true;
                                        return;
                                    }
                                    System.Threading.Thread.Sleep(1000);
                                }
                                if (backgroundWorker_ReadOut.CancellationPending)
                                {
                                    e.Cancel = true;
                                    return;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // An exception ends this receiver's readout; the next receiver is read.
                            Global.debug(ex);
                        }
                        // Logs the counts of successful and failed reads for this receiver, then
                        // resets the progress bar and removes its action entry. This also happens
                        // when an exception ended the readout.
                        Global.debug(row.Seriennummer + ": " + Nerrs + " / " + Errs);
                        Global.setProgressBar(0);
                        Global.actionList.Remove("Readout Receiver " + Modul.SeriennummerToString(SeriNr, false));
                    }
        }

        /// <summary>
        /// Runs on the UI thread. A report without user state only moves the progress bar. A module
        /// already listed by serial keeps its row and takes only the new Startdate and Batt.
        /// </summary>
        private void backgroundWorker_ReadOut_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            Global.setProgressBar(e.ProgressPercentage);
            if (e.UserState == null)
                return;
            Class_ModuleTableRow newRow = (Class_ModuleTableRow)e.UserState;
            Class_ModuleTableRow row = ModulTabContains(newRow.Seriennummer);
            if (row == null)
            {
                ModuleTab.Add(newRow);
                return;
            }
            row.Startdate = newRow.Startdate;
            row.Batt = newRow.Batt;
        }

        /// <summary>
        /// Sets the info request interval to one minute after each readout, whether it finished,
        /// was cancelled or failed.
        /// </summary>
        private void backgroundWorker_ReadOut_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            this.timer_GetInf.Stop();
            this.timer_GetInf.Interval = 60000;
            this.timer_GetInf.Start();
        }

        /// <summary>
        /// Records a battery change for the clicked module. It pauses the readout, asks for the GO
        /// button and checks that the configurator is placed on the module. It then checks the
        /// battery voltage and writes the start date to the module and to its receiver. Each Cancel
        /// returns early, and finally resumes the readout and restores the cursor in every case.
        /// </summary>
        private void dataGridView_Module_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex < 0)
                return;

            BreakReadout();
            try
            {
                // The ID cell text must match a row's Seriennummer; if none matches, the handler
                // ends.
                Class_ModuleTableRow mitem = ModulTabContains((string)dataGridView_Module.Rows[e.RowIndex].Cells[Class_ModuleTableRow.TabCol_ID].Value);
                if (mitem == null)
                    return;
                UInt32 SeriNr = mitem.ID;

                // GO-Button

                if (!Form_Press_GO.GetGo(""))
                    return;

                // Bericht an Empfänger, um Repeater zu aktivieren

                if (!Global.TTP.configuratorIsPlacedOnNode(SeriNr, true))
                    return;

                // abfrage der Batteriespannung
                this.Cursor = Cursors.WaitCursor;
                double BattV;
                // Loops until the voltage is above 3.4 V. A negative value is treated as a failed
                // read and a value from 0 to 3.4 as too low; both offer Retry or Cancel.
                for (; ; )
                {
                    BattV = Global.TTP.GetBatt(SeriNr);

                    Global.debug("Battery " + mitem.Seriennummer + ": " + BattV.ToString("0.00") + "V");

                    if (BattV > 3.4)
                        break;
                    else if (BattV < 0)
                    {
                        if (MessageBox.Show(language.BattReadFailed, language.Form_LogIt_Kommunikationsfehler, MessageBoxButtons.RetryCancel, MessageBoxIcon.Hand) == DialogResult.Cancel)
                            return;
                    }
                    else
                    {
                        // spg. zu niedrig, abbruch/schleife
                        if (MessageBox.Show(language.BattSpgLo, language.BattSpgLoHeader.Replace("<batteriespannung>", BattV.ToString("0.00")), MessageBoxButtons.RetryCancel, MessageBoxIcon.Hand) == DialogResult.Cancel)
                            return;
                    }
                }


                // schreibe batterieStartdatum
                Global.TTP.WriteNV((ushort)(SeriNr & 0xffff), 13, ref SeriNr, Class_TTP.KANAL.INDUKTIVSCHNITTSTELLE);
                DateTime date = DateTime.UtcNow;
                // Packs the UTC date into 16 bits: day in bits 0 to 4, month in bits 5 to 8, and
                // years since 2000 from bit 9 upward.
                ushort StartDate = (ushort)((date.Year - 2000) * 512 + date.Month * 32 + date.Day);
                // Retries until the module accepts the date or the user cancels; a cancel here
                // leaves the write to NV 13 in place.
                while (!Global.TTP.WriteNV(StartDate, 8, ref SeriNr, Class_TTP.KANAL.INDUKTIVSCHNITTSTELLE))
                {
                    if (MessageBox.Show(language.WriteModuleStartDateFailed, language.Form_LogIt_Kommunikationsfehler, MessageBoxButtons.RetryCancel, MessageBoxIcon.Hand) == DialogResult.Cancel)
                        return;
                }

                // reset anzahlBatteriewechsel
                Global.TTP.WriteNV(0, 9, ref SeriNr, Class_TTP.KANAL.INDUKTIVSCHNITTSTELLE);

                // schreibe tmpBatterieStartdatum in Receiver
                while (!Global.TTP.WriteAdr(mitem.ReceiverID, mitem.ModbusStartDateAddr, new ushort[] { StartDate }))
                {
                    if (MessageBox.Show(language.WriteTTRStartDateFailed, language.Form_LogIt_Kommunikationsfehler, MessageBoxButtons.RetryCancel, MessageBoxIcon.Hand) == DialogResult.Cancel)
                        return;
                }

                // schreibe tmpAnzahlBatteriewechsel = 1 in Receiver
                while (!Global.TTP.WriteAdr(mitem.ReceiverID, 79, new ushort[] { 1 }))
                {
                    if (MessageBox.Show(language.WriteTTRStartDateFailed, language.Form_LogIt_Kommunikationsfehler, MessageBoxButtons.RetryCancel, MessageBoxIcon.Hand) == DialogResult.Cancel)
                        return;
                }

                // Updates the grid row directly, so the new date shows without waiting for the
                // next readout.
                mitem.Startdate = date;

                Global.Beep();
            }
            finally
            {
                this.GoReadout();
                this.Cursor = Cursors.Default;
            }
        }
    }
}
