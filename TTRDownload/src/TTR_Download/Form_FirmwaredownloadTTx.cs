/*
 * Sends a chosen .hex firmware file line by line over a serial port at 38400 baud to a device of
 * one of two types, with a progress bar and a colored log. The constructor sets up the port list
 * and file filter for the type; edits to the file box or port choice go through
 * checkDownloadPossible to enable Download, which runs ttreDownload or ttpDownload on the UI
 * thread. Both routines write each non-comment line followed by CR and wait for an ASCII ACK (6)
 * before the next one, keeping the window responsive with Application.DoEvents. Both then restore
 * the controls and close the port, whether or not an exception occurred.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Windows.Forms;
using System.Threading;
using System.Reflection;
using System.Linq;
using System.Drawing;

//
// Firmwaredownload für die Geräte der TTRE- und TTP-Serie
//

namespace TTR_Download
{
    public partial class Form_FirmwaredownloadTTx : Form
    {
        /// <summary>
        /// Chooses the file filter, whether a port may be picked, and which download routine
        /// Download runs.
        /// </summary>
        public enum TTTyp : int
        {
            TTRE,
            TTP,
        }
        /// <summary>
        /// ASCII control codes, used here only to build the TTP exit sequence.
        /// </summary>
        const byte STX = 2;
        const byte ETX = 3;
        const byte DLE = 16;

        const byte KANAL_TRANSCEIVER = 0;
        const byte KANAL_INDUKTIVSCHNITTSTELLE = 1;
        const byte KANAL_SONSTIGES = 2;

        private TTTyp tttyp;

        public Form_FirmwaredownloadTTx(TTTyp tttyp, string comPort)
        {
            
            Assembly assembly = Assembly.GetExecutingAssembly();

            Version ver = assembly.GetName().Version;
            // Uses the assembly's Build as days and Revision as two-second steps, so a Revision of
            // 1800 adds 3600 seconds, one hour.
            DateTime buildTime = new DateTime(2000, 1, 1).AddDays(ver.Build).AddSeconds(ver.Revision * 2);


            // Any failure here is swallowed and leaves the form partly set up.
            try
            {
                // Adds an hour when the current date, not the build date, falls in daylight saving
                // time.
                if (TimeZone.IsDaylightSavingTime(DateTime.Now, TimeZone.CurrentTimeZone.GetDaylightChanges(DateTime.Now.Year)))
                    buildTime = buildTime.AddHours(1);

                // Set before InitializeComponent so that ApplyResources loads the control texts
                // for this culture.
                System.Threading.Thread.CurrentThread.CurrentUICulture = System.Windows.Forms.Application.CurrentCulture;
                InitializeComponent();
                txtVersion.Text = ver + " (" + buildTime.ToString("dd/MM/yyyy  HH:mm:ss") + " )";
                this.tttyp = tttyp;

                comboBox_COMPort.Items.AddRange(SerialPort.GetPortNames());

                // A TTP device needs no port choice, so the combo box is disabled and
                // checkDownloadPossible ignores the selection.
                if (tttyp == TTTyp.TTP)
                {
                    comboBox_COMPort.Enabled = false;
                    openFileDialog_Firmwaredatei.Filter = "TTP-Firmware|TTP_*.hex";
                    this.Text = "Firmwaredownload Configurator";
                }
                else
                    openFileDialog_Firmwaredatei.Filter = "TTR-Firmware|TTR_*.hex|Flash löschen|clearflash*.hex";

                comboBox_COMPort.Text = comPort;
                // Selects the passed port where the list holds it, else the first listed port; the
                // comPort text set just before is only kept when no ports exist.
                if (comboBox_COMPort.Items.Count > 0)
                    comboBox_COMPort.SelectedIndex = Math.Max(0, comboBox_COMPort.Items.IndexOf(comPort));

                openFileDialog_Firmwaredatei.InitialDirectory = @"c:\testprogramme\ttr\firmware";

            }
            catch
            { }
        }

        private void button_openFile_Click(object sender, EventArgs e)
        {
            if (openFileDialog_Firmwaredatei.ShowDialog() == DialogResult.Cancel)
                return;

            textBox_Firmwaredatei.Text = openFileDialog_Firmwaredatei.FileName;
        }

        private void textBox_Firmwaredatei_TextChanged(object sender, EventArgs e)
        {
            button_Download.Enabled = checkDownloadPossible();
        }

        private void comboBox_COMPort_SelectedIndexChanged(object sender, EventArgs e)
        {
            button_Download.Enabled = checkDownloadPossible();
        }

        /// <summary>
        /// An empty or invalid path makes FileInfo throw, which is caught and yields false. The
        /// extension test is case-sensitive, so a name ending in ".HEX" keeps Download disabled.
        /// </summary>
        private bool checkDownloadPossible()
        {
            try
            {
                FileInfo fileInfo = new FileInfo(textBox_Firmwaredatei.Text);
                if (fileInfo.Exists && fileInfo.Extension == ".hex" && (((comboBox_COMPort.SelectedItem != null) || tttyp == TTTyp.TTP)))
                    return true;
            }
            catch 
            { }

            return false;
        }

        private void button_Download_Click(object sender, EventArgs e)
        {
            richTextBox_Debug.Text = "";

            if (tttyp == TTTyp.TTRE)
                ttreDownload();

            if (tttyp == TTTyp.TTP)
                ttpDownload();
        }

        /// <summary>
        /// Appends text, colors just the appended range, then puts the caret at the end and scrolls
        /// to it.
        /// </summary>
        private void Debug(string text, Color color)
        {
            int posstart = richTextBox_Debug.TextLength;            
            richTextBox_Debug.AppendText(text);
            
            richTextBox_Debug.Select(posstart, text.Length);
            richTextBox_Debug.SelectionColor = color;

            richTextBox_Debug.Select(posstart + text.Length, 0);
            richTextBox_Debug.ScrollToCaret();
        }

        private void ttreDownload()
        {
            StreamReader reader = null;
            SerialPort port = null;

            try
            {
                string line;
                string rx = "";
                int i;
                long filepos = 0;

                FileInfo fileInfo = new FileInfo(textBox_Firmwaredatei.Text);
                reader = new StreamReader(textBox_Firmwaredatei.Text);

                progressBar.Value = 0;

                if(richTextBox_Debug.TextLength > 0)
                    Debug("\r\n\r\n", Color.Black);

                Debug("Opening " + (string)comboBox_COMPort.SelectedItem + "\r\n", Color.Black);
                port = new SerialPort((string)comboBox_COMPort.SelectedItem, 38400);
                port.Open();


                button_Download.Enabled = false;
                button_Cancel.Enabled = true;
                button_openFile.Enabled = false;
                textBox_Firmwaredatei.Enabled = false;
                comboBox_COMPort.Enabled = false;


                // Neu 15.05.2020
                port.DiscardInBuffer();
                // After the reset command, the device must send at least one byte within 250 polls
                // of 40 ms, about 10 s, or the download stops with "Timeout".
                port.Write("res1\r");
                Debug("res1\r\n", Color.Green);


                // wait for answer
                i = 0;
                while (i < 250 && port.BytesToRead == 0)
                {   
                    i++;
                    Thread.Sleep(40);
                }

                if (i == 250)
                    throw new Exception("Timeout");



                i = 0;
                // The counter goes back to 0 after every received chunk, so this ends on the
                // prompt or after about 400 quiet polls of 25 ms. If the prompt never comes, no
                // exception is thrown and sending starts anyway.
                while (i < 400)
                {
                    i++;
                    if (port.BytesToRead > 0)
                    {
                        string rx1 = port.ReadExisting();
                        rx += rx1;
                        i = 0;

                        Debug(rx1, Color.Blue);
                        if (rx.Contains("Waiting for program..."))
                            break;
                    }
                    else
                        Thread.Sleep(25);
                }

                port.DiscardInBuffer();
                Debug("Sending Firmware\r\n", Color.Black);

                while (!reader.EndOfStream)
                {
                    line = reader.ReadLine();

                    // Empty lines and lines starting with ';' are not sent; the empty test must
                    // come first so that line[0] is never read on an empty string.
                    if (line != "" && line[0] != ';')
                    {
                        port.Write(line + "\r");

                        rx = "";
                        // rx holds only the latest chunk read, so the wait ends when a chunk
                        // containing ACK arrives. After 5000 tries without one, i is 5000 and the
                        // download fails with "Timeout".
                        for (i = 0; !rx.Contains((char)6) && i < 5000; i++)
                        {
                            Application.DoEvents();

                            if (port.BytesToRead > 0)
                                rx = port.ReadExisting();
                            else
                                Thread.Sleep(1);
                        }

                        if (i == 5000)
                            throw new System.Exception("Timeout");
                    }

                    // Assumes CRLF line ends: a 43-char line adds 45 bytes, and in a 4500-byte
                    // file the bar moves 1 percent. With LF line ends the count runs ahead of the
                    // file, so it stops at 100.
                    filepos += line.Length + 2;

                    // Integer division truncates, so 45 of 4500 bytes gives 1 and 44 gives 0. An
                    // empty file never gets here because the loop body does not run.
                    int newpercent = (int)Math.Min(100, 100 * filepos / fileInfo.Length);

                    // A dot is logged only when the percentage changes, so at most about 100 dots
                    // appear.
                    if (progressBar.Value != newpercent)
                    {
                        progressBar.Value = newpercent;
                        Debug(".", Color.Green);
                    }

                    Application.DoEvents();
                }
                Debug("\r\n", Color.Green);
                


                Thread.Sleep(500);

                // Keeps reading the device's closing messages until ten quiet 250 ms polls in a
                // row, about 2.5 s after the last chunk. A chunk containing "corrupted" is shown
                // in red.
                i = 0;
                while (i < 10)
                {
                    Thread.Sleep(250);
                    i++;

                    if (port.BytesToRead > 0)
                    {
                        rx = port.ReadExisting();

                        if (rx.Contains("corrupted"))
                            Debug(rx, Color.Red);
                        else
                            Debug(rx, Color.Blue);

                        i = 0;
                    }
                }
                
            }
            catch (Exception e)
            {
                // Timeouts, file and port errors, and an exception thrown by the Cancel handler
                // during a DoEvents call all end up here.
                Debug("\r\nUpdate FAILED: " + e.Message + "\r\n", Color.Red);
                MessageBox.Show(e.Message, "Update FAILED", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            // Runs after both success and failure; the port is closed last, in its own try, so an
            // error from Close cannot escape.
            if (reader != null)
            {
                reader.Close();
            }

            progressBar.Value = 0;

            button_Download.Enabled = true;
            button_Cancel.Enabled = false;
            button_openFile.Enabled = true;
            textBox_Firmwaredatei.Enabled = true;
            comboBox_COMPort.Enabled = true;

            try
            {
                if (port != null)
                {
                    port.Close();
                    Debug((string)comboBox_COMPort.SelectedItem + " Closed", Color.Black);
                }
            }
            catch
            { }
        }

        private void ttpDownload()
        {
            StreamReader reader = null;
            SerialPort port = null;

            try
            {
                string line, rx;
                int i;
                long filepos = 0;

                FileInfo fileInfo = new FileInfo(textBox_Firmwaredatei.Text);
                reader = new StreamReader(textBox_Firmwaredatei.Text);

                progressBar.Value = 0;

                // Only the Download, open file and file box controls are changed here; Cancel and
                // the port box stay disabled throughout the TTP download.
                port = new SerialPort((string)comboBox_COMPort.SelectedItem, 38400);
                port.Open();

                button_Download.Enabled = false;
                button_Cancel.Enabled = false;
                button_openFile.Enabled = false;
                textBox_Firmwaredatei.Enabled = false;
                comboBox_COMPort.Enabled = false;


                // Neu 14.05.2020
                // Exit Full Flash
                byte[] bytes = new byte[] { STX, STX, 240, DLE, ETX };
                // After sending the exit sequence, the port is closed for 8 s and reopened.
                // Pending input is then discarded so that no leftover byte can be read as an ACK.
                port.Write(bytes, 0, 5);
                Thread.Sleep(200);
                port.Close();

                Thread.Sleep(8000);
                port.Open();
                Thread.Sleep(500);
                port.DiscardInBuffer();
                Thread.Sleep(500);
                // Ende neu


                while (!reader.EndOfStream)
                {
                    line = reader.ReadLine();

                    if (line != "" && line[0] != ';')
                    {
                        port.Write(line + "\r");

                        rx = "";
                        i = 0;
                        // Unlike the TTRE loop, this one sleeps 1 ms on every try, even after data
                        // arrives, and fails after 2000 tries without ACK.
                        while ((!rx.Contains((char)6)) && i < 2000)  // d.h. bis OK gesendet wurde
                        {
                            Application.DoEvents();

                            if (port.BytesToRead > 0)
                                rx = port.ReadExisting();

                            i++;
                            Application.DoEvents();
                            Thread.Sleep(1);
                        }

                        if (i == 2000)
                            throw new System.Exception("timeout");

                        // Only sent lines count toward progress here, so comment and empty lines
                        // never move the bar.
                        filepos += (line.Length + 2);

                        progressBar.Value = (int)Math.Min(100, 100 * filepos / fileInfo.Length);
                        Application.DoEvents();
                    }
                }

                // die letzte Zeile ist immer eine CRC-Zeile, sie wird erst verarbeitet
                // wenn die ~letzte Adresszeile bestätigt wird
                port.Write(new byte[] {0},0,1);  // Neu 14.05.2020

                // The 8 s wait that follows happens before any controls are enabled again.
                port.Close();

                // neu ab 14.05.2020 - 15 -> 8 Sek
                Thread.Sleep(8000);


        

            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "Update FAILED", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            if (reader != null)
            {
                reader.Close();
            }


            progressBar.Value = 0;
            button_Download.Enabled = true;
            button_Cancel.Enabled = false;
            button_openFile.Enabled = true;
            textBox_Firmwaredatei.Enabled = true;
            // The port box stays disabled, as the constructor set it for TTP.
            comboBox_COMPort.Enabled = false;

            try
            {
                if (port != null)
                {
                    port.Close();
                }
            }
            catch
            { }
        }

        private void button_Cancel_Click(object sender, EventArgs e)
        {
            // The message is not shown by this form; the exception leaves the handler and ends a
            // running download (see the Program setup).
            throw new Exception("Abbruch");            
        }

    }
}
