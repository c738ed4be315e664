// Stand-in for the configurator (TTP) and the radio installation behind it: receivers, repeaters
// and battery modules. Not the device's firmware: a plain program that answers the frames that
// Class_TTP sends, from the state that it loads from a data file (see installation.txt) and keeps
// in memory; every change is printed. Frames: STX STX, channel, message, DLE ETX, a DLE in the
// data sent twice. The frame STX STX 240 DLE ETX starts the flash mode (TTRDownload's configurator
// download): each line is checked and acknowledged as the bootloader stand-in does, a 0 byte ends it.
// Lines on standard input: "go" presses the GO button, "place <serial>" places the configurator
// on that node, "place" alone lifts it off.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text;

namespace Stubs
{
    class Configurator
    {
        const byte STX = 2, ETX = 3, DLE = 16, FLASH = 240;
        const byte RADIO = 0, INDUCTIVE = 1, CONFIGURATOR = 2;
        const byte eINF = 0x02, eBUTTON = 0x03, eNV = 0x04, eADR = 0x05, eTTP = 0x06;
        const byte ecINF = 0x81, ecNVR = 0x82, ecNVW = 0x83, ecADR = 0x84, ecADW = 0x85, ecKANAL = 0x90, ecVERSION = 0x95;

        // Non-volatile words with a meaning of their own: the repeater number, and the node clock
        // (read: minutes of the day at 65, date word at 66; written in BCD: minute and second at 66,
        // day and hour at 68, year and month at 71).
        const byte NV_REPEATERNUMBER = 6, NV_MINUTES = 65, NV_DATE = 66, NV_DAY_HOUR = 68, NV_YEAR_MONTH = 71;

        class Node
        {
            public string Kind;
            public uint Serial;
            public byte FirmwareHigh, FirmwareLow;
            public bool Locked;
            public Dictionary<int, ushort> Registers = new Dictionary<int, ushort>();
            public Dictionary<int, ushort> NV = new Dictionary<int, ushort>();
            // Without a "clock" line the clock runs from the current time (UTC), as a set clock would.
            public TimeSpan ClockOffset;

            public DateTime Clock { get { return DateTime.UtcNow + ClockOffset; } }
            public bool OnRadio { get { return Kind != "module"; } }
            public override string ToString() { return Kind + " " + Serial; }
        }

        private readonly SerialPort port;
        private readonly List<Node> nodes = new List<Node>();
        private readonly object sendLock = new object();
        private byte installationChannel;
        private byte channel;
        private Node placed;

        public Configurator(string portName, string dataFile)
        {
            port = new SerialPort(portName, 38400);
            Load(dataFile);
        }

        /// <summary>
        /// Lines: "channel n"; "receiver|repeater|module serial [firmware] [locked]"; then for the
        /// node above them "reg address word..." (a word "s1234567" stands for a serial, low word
        /// first), "nv address word" and "clock yyyy-MM-dd HH:mm". '#' starts a comment.
        /// </summary>
        private void Load(string dataFile)
        {
            foreach (string raw in File.ReadAllLines(dataFile))
            {
                string[] w = raw.Split('#')[0].Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (w.Length == 0)
                    continue;
                Node node = nodes.LastOrDefault();
                switch (w[0])
                {
                    case "channel":
                        installationChannel = byte.Parse(w[1]);
                        break;
                    case "receiver":
                    case "repeater":
                    case "module":
                        node = new Node { Kind = w[0], Serial = ParseSerial(w[1]), Locked = w.Contains("locked") };
                        if (w.Length > 2 && w[2].Contains("."))
                        {
                            node.FirmwareHigh = byte.Parse(w[2].Split('.')[0]);
                            node.FirmwareLow = byte.Parse(w[2].Split('.')[1]);
                        }
                        nodes.Add(node);
                        break;
                    case "reg":
                        int address = int.Parse(w[1]);
                        foreach (string word in w.Skip(2))
                        {
                            if (word.StartsWith("s"))
                            {
                                uint serial = ParseSerial(word.Substring(1));
                                node.Registers[address++] = (ushort)serial;
                                node.Registers[address++] = (ushort)(serial >> 16);
                            }
                            else
                                node.Registers[address++] = ushort.Parse(word);
                        }
                        break;
                    case "nv":
                        node.NV[int.Parse(w[1])] = ushort.Parse(w[2]);
                        break;
                    case "clock":
                        node.ClockOffset = DateTime.Parse(w[1] + " " + w[2]) - DateTime.UtcNow;
                        break;
                    default:
                        throw new InvalidDataException("unknown line: " + raw);
                }
            }
        }

        private static uint ParseSerial(string text)
        {
            return uint.Parse(text.Replace(".", ""));
        }

        public void Run()
        {
            port.Open();
            Console.WriteLine("configurator on " + port.PortName + ", " + nodes.Count + " nodes on channel " + installationChannel);
            new System.Threading.Thread(ReadCommands) { IsBackground = true }.Start();

            List<byte> frame = null;
            StringBuilder line = null;
            bool corrupted = false;
            int records = 0, last = -1;
            bool dle = false;

            while (true)
            {
                int b = port.ReadByte();

                if (line != null)
                {
                    // Flash mode: lines ending in CR, each acknowledged; a 0 byte ends the mode.
                    if (b == 0)
                    {
                        Console.WriteLine("flash: image " + (corrupted ? "corrupted" : "received") + ", " + records + " records");
                        line = null;
                    }
                    else if (b == '\r')
                    {
                        byte type;
                        corrupted |= !HexRecord.Check(line.ToString(), out type);
                        records++;
                        line.Clear();
                        Send(new byte[] { 6 });
                    }
                    else if (b != '\n')
                        line.Append((char)b);
                    continue;
                }

                if (frame == null)
                {
                    if (b == STX && last == STX)
                    {
                        frame = new List<byte>();
                        dle = false;
                    }
                    last = b;
                    continue;
                }

                if (dle)
                {
                    dle = false;
                    if (b == DLE)
                    {
                        frame.Add(DLE);
                        continue;
                    }
                    if (b == ETX && frame.Count == 1 && frame[0] == FLASH)
                    {
                        Console.WriteLine("flash mode");
                        line = new StringBuilder();
                        corrupted = false;
                        records = 0;
                    }
                    else if (b == ETX && frame.Count > 1)
                        Handle(frame[0], frame.Skip(1).ToArray());
                    frame = null;
                    last = b;
                }
                else if (b == DLE)
                    dle = true;
                else
                    frame.Add((byte)b);
            }
        }

        private void ReadCommands()
        {
            string command;
            while ((command = Console.ReadLine()) != null)
            {
                string[] w = command.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (w.Length == 1 && w[0] == "go")
                {
                    Console.WriteLine("GO pressed");
                    SendFrame(CONFIGURATOR, new byte[] { eBUTTON, 1 });
                }
                else if (w.Length > 0 && w[0] == "place")
                {
                    placed = w.Length > 1 ? nodes.FirstOrDefault(n => n.Serial == ParseSerial(w[1])) : null;
                    Console.WriteLine(placed == null ? "placed on nothing" : "placed on " + placed);
                }
                else if (w.Length > 0)
                    Console.WriteLine("commands: go | place <serial> | place");
            }
        }

        private void Handle(byte kanal, byte[] m)
        {
            if (kanal == CONFIGURATOR)
            {
                List<byte> answer = new List<byte> { eTTP, m[0] };
                if (m[0] == ecKANAL)
                {
                    channel = m[1];
                    answer.Add(channel);
                }
                else if (m[0] == ecVERSION)
                    answer.AddRange(Encoding.ASCII.GetBytes("TTP stand-in 1.0"));
                Console.WriteLine("configurator command 0x" + m[0].ToString("X2") + " " + string.Join(" ", m.Skip(1)));
                SendFrame(kanal, answer.ToArray());
                return;
            }

            if (m.Length < 5)
                return;
            uint serial = BitConverter.ToUInt32(m, 1);
            IEnumerable<Node> targets;
            if (kanal == RADIO)
                targets = channel != installationChannel ? new Node[0] : nodes.Where(n => n.OnRadio && (n.Serial == serial || serial == uint.MaxValue));
            else if (kanal == INDUCTIVE)
                targets = placed != null && (serial == 0 || serial == placed.Serial) ? new[] { placed } : new Node[0];
            else
                return;

            foreach (Node node in targets.ToArray())
            {
                byte[] answer = Answer(node, m);
                if (answer != null)
                    SendFrame(kanal, answer);
            }
        }

        private byte[] Answer(Node node, byte[] m)
        {
            byte[] serial = BitConverter.GetBytes(node.Serial);
            switch (m[0])
            {
                case ecINF:
                    byte[] info = new byte[22];
                    info[0] = eINF;
                    serial.CopyTo(info, 1);
                    info[5] = node.FirmwareLow;
                    info[6] = node.FirmwareHigh;
                    info[7] = (byte)ReadNV(node, NV_REPEATERNUMBER);
                    return info;

                case ecNVR:
                case ecNVW:
                    // The top bit of the address is a flag; the word's address is the rest.
                    byte address = (byte)(m[5] & 0x7F);
                    ushort value = BitConverter.ToUInt16(m, 6);
                    if (m[0] == ecNVW && !node.Locked)
                        WriteNV(node, address, value);
                    else if (m[0] == ecNVR)
                        value = ReadNV(node, address);
                    if (m[8] == 0)
                        return null;
                    return new byte[] { eNV }.Concat(serial).Concat(new byte[] { m[5] }).Concat(BitConverter.GetBytes(value)).ToArray();

                case ecADR:
                case ecADW:
                    if (node.Kind != "receiver")
                        return null;
                    int register = BitConverter.ToUInt16(m, 5);
                    List<byte> answer = new byte[] { eADR }.Concat(serial).Concat(m.Skip(5).Take(3)).ToList();
                    for (int i = 0; i < m[7]; i++)
                    {
                        ushort word;
                        if (m[0] == ecADW)
                        {
                            word = BitConverter.ToUInt16(m, 8 + 2 * i);
                            node.Registers[register + i] = word;
                            Console.WriteLine(node + ": register " + (register + i) + " = " + word);
                        }
                        else
                            node.Registers.TryGetValue(register + i, out word);
                        answer.AddRange(BitConverter.GetBytes(word));
                    }
                    return answer.ToArray();
            }
            return null;
        }

        private static ushort ReadNV(Node node, byte address)
        {
            DateTime clock = node.Clock;
            if (address == NV_MINUTES)
                return (ushort)(clock.Hour * 60 + clock.Minute);
            if (address == NV_DATE)
                return (ushort)((clock.Year - 2000) * 512 + clock.Month * 32 + clock.Day);
            ushort word;
            node.NV.TryGetValue(address, out word);
            return word;
        }

        private static void WriteNV(Node node, byte address, ushort value)
        {
            if (address != NV_DATE && address != NV_DAY_HOUR && address != NV_YEAR_MONTH)
            {
                node.NV[address] = value;
                Console.WriteLine(node + ": NV " + address + " = " + value);
                return;
            }

            DateTime clock = node.Clock;
            int[] f = { clock.Year, clock.Month, clock.Day, clock.Hour, clock.Minute, clock.Second };
            int high = FromBcd(value >> 8), low = FromBcd(value & 0xFF);
            if (address == NV_DATE) { f[4] = high; f[5] = low; }
            if (address == NV_DAY_HOUR) { f[2] = high; f[3] = low; }
            if (address == NV_YEAR_MONTH) { f[0] = 2000 + high; f[1] = low; }
            try
            {
                f[2] = Math.Min(f[2], DateTime.DaysInMonth(f[0], f[1]));
                node.ClockOffset = new DateTime(f[0], f[1], f[2], f[3], f[4], f[5]) - DateTime.UtcNow;
                Console.WriteLine(node + ": clock " + node.Clock.ToString("yyyy-MM-dd HH:mm:ss"));
            }
            catch (ArgumentOutOfRangeException)
            {
                Console.WriteLine(node + ": clock word " + address + " = 0x" + value.ToString("X4") + " refused");
            }
        }

        private static int FromBcd(int b)
        {
            return (b >> 4) * 10 + (b & 0x0F);
        }

        private void SendFrame(byte kanal, byte[] message)
        {
            List<byte> frame = new List<byte> { STX, STX };
            foreach (byte b in new[] { kanal }.Concat(message))
            {
                if (b == DLE)
                    frame.Add(DLE);
                frame.Add(b);
            }
            frame.Add(DLE);
            frame.Add(ETX);
            Send(frame.ToArray());
        }

        private void Send(byte[] bytes)
        {
            lock (sendLock)
                port.Write(bytes, 0, bytes.Length);
        }
    }
}
