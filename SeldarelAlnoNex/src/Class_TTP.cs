using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace Seldarel.AlnoNex
{
    /// <summary>
    /// The configurator (TTP) on its serial port. Frames are STX STX, channel, message, DLE ETX;
    /// a DLE inside the channel or message is sent twice. The first byte of a message is its
    /// PTYPE. A request waits for its answer; every other message is raised as MessageReceived.
    /// </summary>
    public class Class_TTP
    {
        const byte STX = 2;
        const byte ETX = 3;
        const byte DLE = 16;

        /// <summary>
        /// Longest wait for the answer to one request.
        /// </summary>
        const int ANTWORTZEIT = 1000;

        /// <summary>
        /// Non-volatile word of a module that holds its battery capacity (see Global.Batteriespannung).
        /// </summary>
        const byte NV_BATTERIE = 10;

        public enum KANAL : byte
        {
            TRANSCEIVER = 0,
            INDUKTIVSCHNITTSTELLE = 1,
            SONSTIGES = 2,
        }

        public enum PTYPE : byte
        {
            // Messages of the nodes and the configurator
            eDATA = 0x01,
            eINF = 0x02,        // info reply: type, serial (4), firmware low, firmware high, repeater number, reserved (14)
            eBUTTON = 0x03,     // GO button: byte 1 == 1 when pressed
            eNV = 0x04,         // type, serial (4), address, word (2)
            eADR = 0x05,        // type, serial (4), register (2), count, words (2 * count)
            eTTP = 0x06,        // type, command, result

            // Commands to the nodes: type, serial (4), address, word (2), acknowledge
            ecINF = 0x81,
            ecNVR = 0x82,
            ecNVW = 0x83,
            // Register commands to a receiver: type, serial (4), register (2), count, words (2 * count)
            ecADR = 0x84,
            ecADW = 0x85,

            // Commands to the configurator itself, on KANAL.SONSTIGES
            ecKANAL = 0x90,
            ecLED = 0x91,
            ecBEEP = 0x92,
            ecSIGNAL = 0x93,
            ecBINAER = 0x94,
            ecVERSION = 0x95,
        }

        public enum LEDSTATE : byte
        {
            FREE,
            GREEN,
        }

        private SerialPort port;
        private string mPortName = "";

        /// <summary>
        /// One request at a time: the readout worker and the window thread both call in.
        /// </summary>
        private readonly object requestLocker = new object();
        private readonly object answerLocker = new object();
        private readonly AutoResetEvent answerReceived = new AutoResetEvent(false);
        private Predicate<byte[]> expectedAnswer;
        private byte[] answer;

        public event EventHandler<MessageReceived_EventArgs> MessageReceived;

        public string PortName
        {
            get { return mPortName; }
        }

        public bool PortOpen(string Name)
        {
            PortClose(false);
            mPortName = Name;

            try
            {
                SerialPort newPort = new SerialPort(Name, 38400);
                newPort.ReadTimeout = 100;
                newPort.Open();
                port = newPort;
            }
            catch (Exception ex)
            {
                Global.debug(ex);
                return false;
            }

            // A background thread, so that it does not keep the program alive.
            Thread reader = new Thread(ReadFrames) { Name = "TTPReader", IsBackground = true };
            reader.Start(port);
            return true;
        }

        /// <summary>
        /// Meldung: a port that fails to close is also reported in a message box.
        /// </summary>
        public void PortClose(bool Meldung)
        {
            SerialPort oldPort = port;
            port = null;
            if (oldPort == null)
                return;

            try
            {
                oldPort.Close();
            }
            catch (Exception ex)
            {
                Global.debug(ex);
                if (Meldung)
                    MessageBox.Show(ex.Message);
            }
        }

        private void ReadFrames(object state)
        {
            SerialPort readPort = (SerialPort)state;
            List<byte> frame = null;
            int last = -1;
            bool dle = false;

            while (readPort.IsOpen)
            {
                int b;
                try
                {
                    b = readPort.ReadByte();
                }
                catch (TimeoutException)
                {
                    continue;
                }
                catch (Exception)
                {
                    break;
                }

                if (frame == null)
                {
                    if (b == STX && last == STX)
                    {
                        frame = new List<byte>();
                        dle = false;
                    }
                    last = b;
                }
                else if (dle)
                {
                    dle = false;
                    if (b == DLE)
                        frame.Add(DLE);
                    else
                    {
                        if (b == ETX)
                            FrameReceived(frame.ToArray());
                        frame = null;
                        last = b;
                    }
                }
                else if (b == DLE)
                    dle = true;
                else
                    frame.Add((byte)b);
            }
        }

        private void FrameReceived(byte[] frame)
        {
            if (frame.Length < 2)
                return;

            byte[] message = new byte[frame.Length - 1];
            Array.Copy(frame, 1, message, 0, message.Length);

            lock (answerLocker)
            {
                if (expectedAnswer != null && expectedAnswer(message))
                {
                    expectedAnswer = null;
                    answer = message;
                    answerReceived.Set();
                    return;
                }
            }

            try
            {
                EventHandler<MessageReceived_EventArgs> handler = MessageReceived;
                if (handler != null)
                    handler(this, new MessageReceived_EventArgs(message));
            }
            catch (Exception ex)
            {
                Global.debug(ex);
            }
        }

        private bool Send(KANAL Kanal, byte[] message)
        {
            byte[] frame = new byte[4 + 2 * (message.Length + 1)];
            int n = 0;
            frame[n++] = STX;
            frame[n++] = STX;
            foreach (byte b in new byte[] { (byte)Kanal }.Concat(message))
            {
                if (b == DLE)
                    frame[n++] = DLE;
                frame[n++] = b;
            }
            frame[n++] = DLE;
            frame[n++] = ETX;

            SerialPort sendPort = port;
            if (sendPort == null)
                return false;

            try
            {
                sendPort.Write(frame, 0, n);
                return true;
            }
            catch (Exception ex)
            {
                Global.debug(ex);
                return false;
            }
        }

        /// <summary>
        /// Sends a message and returns the first message that isAnswer accepts, or null when none
        /// comes in time.
        /// </summary>
        private byte[] Request(KANAL Kanal, byte[] message, Predicate<byte[]> isAnswer)
        {
            lock (requestLocker)
            {
                lock (answerLocker)
                {
                    answer = null;
                    expectedAnswer = isAnswer;
                    answerReceived.Reset();
                }

                if (Send(Kanal, message))
                    answerReceived.WaitOne(ANTWORTZEIT);

                lock (answerLocker)
                {
                    expectedAnswer = null;
                    return answer;
                }
            }
        }

        private static byte[] NodeMessage(PTYPE Typ, uint Seriennummer, ushort Wert, byte Adresse, bool Quittung)
        {
            return new byte[] { (byte)Typ, (byte)Seriennummer, (byte)(Seriennummer >> 8), (byte)(Seriennummer >> 16), (byte)(Seriennummer >> 24), Adresse, (byte)Wert, (byte)(Wert >> 8), (byte)(Quittung ? 1 : 0) };
        }

        private static byte[] RegisterMessage(PTYPE Typ, uint Seriennummer, ushort Register, byte Anzahl, ushort[] Daten)
        {
            byte[] message = new byte[8 + 2 * Daten.Length];
            Array.Copy(NodeMessage(Typ, Seriennummer, 0, 0, false), message, 5);
            message[5] = (byte)Register;
            message[6] = (byte)(Register >> 8);
            message[7] = Anzahl;
            for (int i = 0; i < Daten.Length; i++)
            {
                message[8 + 2 * i] = (byte)Daten[i];
                message[9 + 2 * i] = (byte)(Daten[i] >> 8);
            }
            return message;
        }

        /// <summary>
        /// One radio message; uint.MaxValue addresses every device on the channel.
        /// </summary>
        public bool SendMessageRF(PTYPE Typ, uint Seriennummer, ushort Wert, byte Adresse, bool Quittung)
        {
            return Send(KANAL.TRANSCEIVER, NodeMessage(Typ, Seriennummer, Wert, Adresse, Quittung));
        }

        /// <summary>
        /// Reads Anzahl registers of a receiver over radio; false when no answer comes.
        /// </summary>
        public bool ReadAdr(uint Seriennummer, ushort Register, byte Anzahl, out ushort[] Daten)
        {
            Daten = null;
            byte[] a = Request(KANAL.TRANSCEIVER, RegisterMessage(PTYPE.ecADR, Seriennummer, Register, Anzahl, new ushort[0]), m => IsRegisterAnswer(m, Seriennummer, Register, Anzahl));
            if (a == null)
                return false;

            Daten = new ushort[Anzahl];
            for (int i = 0; i < Anzahl; i++)
                Daten[i] = Global.uint16(a, 8 + 2 * i);
            return true;
        }

        public bool WriteAdr(uint Seriennummer, ushort Register, ushort[] Daten)
        {
            return Request(KANAL.TRANSCEIVER, RegisterMessage(PTYPE.ecADW, Seriennummer, Register, (byte)Daten.Length, Daten), m => IsRegisterAnswer(m, Seriennummer, Register, Daten.Length)) != null;
        }

        private static bool IsRegisterAnswer(byte[] m, uint Seriennummer, ushort Register, int Anzahl)
        {
            return m.Length == 8 + 2 * Anzahl && m[0] == (byte)PTYPE.eADR && Global.uInt32(m, 1) == Seriennummer && Global.uint16(m, 5) == Register && m[7] == Anzahl;
        }

        /// <summary>
        /// Reads a non-volatile word of a node, with Wiederholungen more tries. Seriennummer 0
        /// asks the node under the configurator on the inductive channel; the serial of the node
        /// that answered is handed back.
        /// </summary>
        public bool ReadNV(byte Wiederholungen, byte Adresse, out ushort Wert, ref uint Seriennummer, KANAL Kanal)
        {
            return NV(PTYPE.ecNVR, 0, Adresse, out Wert, ref Seriennummer, Kanal, Wiederholungen);
        }

        public bool WriteNV(ushort Wert, byte Adresse, ref uint Seriennummer, KANAL Kanal)
        {
            return WriteNV(ref Wert, Adresse, ref Seriennummer, Kanal, 0);
        }

        /// <summary>
        /// Writes a non-volatile word, with Wiederholungen more tries; Wert is handed back as the
        /// node took it.
        /// </summary>
        public bool WriteNV(ref ushort Wert, byte Adresse, ref uint Seriennummer, KANAL Kanal, byte Wiederholungen)
        {
            return NV(PTYPE.ecNVW, Wert, Adresse, out Wert, ref Seriennummer, Kanal, Wiederholungen);
        }

        private bool NV(PTYPE Typ, ushort Wert, byte Adresse, out ushort Antwort, ref uint Seriennummer, KANAL Kanal, byte Wiederholungen)
        {
            uint serial = Seriennummer;
            byte[] a = null;
            for (int i = 0; i <= Wiederholungen && a == null; i++)
                a = Request(Kanal, NodeMessage(Typ, serial, Wert, Adresse, true), m => m.Length == 8 && m[0] == (byte)PTYPE.eNV && m[5] == Adresse && (serial == 0 || Global.uInt32(m, 1) == serial));

            Antwort = 0;
            if (a == null)
                return false;

            Seriennummer = Global.uInt32(a, 1);
            Antwort = Global.uint16(a, 6);
            return true;
        }

        /// <summary>
        /// True when the node under the configurator is the one with this serial. Signal: the
        /// configurator signals the result.
        /// </summary>
        public bool configuratorIsPlacedOnNode(uint Seriennummer, bool Signal)
        {
            uint placed = 0;
            ushort Wert;
            // Any word will do: the answer carries the serial of the node.
            bool result = ReadNV(0, 0, out Wert, ref placed, KANAL.INDUKTIVSCHNITTSTELLE) && placed == Seriennummer;
            if (Signal)
                SignalState(result);
            return result;
        }

        /// <summary>
        /// Battery voltage of the node under the configurator; negative when the read fails.
        /// </summary>
        public double GetBatt(uint Seriennummer)
        {
            ushort Kapazitaet;
            if (!ReadNV(0, NV_BATTERIE, out Kapazitaet, ref Seriennummer, KANAL.INDUKTIVSCHNITTSTELLE))
                return -1;
            return Global.Batteriespannung(Kapazitaet);
        }

        private byte[] Command(PTYPE Befehl, params byte[] Daten)
        {
            byte[] message = new byte[Daten.Length + 1];
            message[0] = (byte)Befehl;
            Daten.CopyTo(message, 1);
            return Request(KANAL.SONSTIGES, message, m => m.Length >= 2 && m[0] == (byte)PTYPE.eTTP && m[1] == (byte)Befehl);
        }

        public bool SetChannelRF(byte Funkkanal)
        {
            byte[] a = Command(PTYPE.ecKANAL, Funkkanal);
            return a != null && a.Length == 3 && a[2] == Funkkanal;
        }

        public bool SetLED(LEDSTATE Zustand, ushort Dauer)
        {
            return Command(PTYPE.ecLED, (byte)Zustand, (byte)Dauer, (byte)(Dauer >> 8)) != null;
        }

        public bool Beep()
        {
            return Command(PTYPE.ecBEEP) != null;
        }

        public bool SignalState(bool ok)
        {
            return Command(PTYPE.ecSIGNAL, (byte)(ok ? 1 : 0)) != null;
        }

        public bool BinaryMode
        {
            set { Command(PTYPE.ecBINAER, (byte)(value ? 1 : 0)); }
        }

        public bool ReadFirmwareVersionTTP(out string Version)
        {
            byte[] a = Command(PTYPE.ecVERSION);
            Version = a == null ? "" : Encoding.ASCII.GetString(a, 2, a.Length - 2);
            return a != null;
        }
    }

    public class MessageReceived_EventArgs : EventArgs
    {
        public MessageReceived_EventArgs(byte[] Message)
        {
            this.Message = Message;
        }

        /// <summary>
        /// The message without its channel; byte 0 is its PTYPE.
        /// </summary>
        public byte[] Message { get; private set; }
    }
}
