// Stand-in for a receiver's bootloader on its serial cable (TTRDownload's TTRE download); not the
// device's firmware. On "res1", in any state, it prompts for the program, then checks each line
// as an Intel-HEX record, acknowledges it with 0x06 and keeps it; at the end-of-file record it
// reports the image as received, or as corrupted when a record was bad.
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Text;
using System.Threading;

namespace Stubs
{
    class Bootloader
    {
        private readonly SerialPort port;

        public Bootloader(string portName)
        {
            port = new SerialPort(portName, 38400);
        }

        public void Run()
        {
            port.Open();
            Console.WriteLine("bootloader on " + port.PortName);
            bool programming = false, corrupted = false;
            List<string> image = new List<string>();
            StringBuilder line = new StringBuilder();

            while (true)
            {
                char c = (char)port.ReadChar();
                if (c == '\n')
                    continue;
                if (c != '\r')
                {
                    line.Append(c);
                    continue;
                }

                string text = line.ToString();
                line.Clear();
                if (text == "res1")
                {
                    Console.WriteLine("reset");
                    port.Write("TTR bootloader\r\nWaiting for program...\r\n");
                    programming = true;
                    corrupted = false;
                    image.Clear();
                    continue;
                }
                if (!programming)
                    continue;

                byte type;
                if (!HexRecord.Check(text, out type))
                    corrupted = true;
                image.Add(text);
                port.Write(new byte[] { 6 }, 0, 1);

                if (type == HexRecord.EndOfFile)
                {
                    // The report follows the last acknowledgment a little later, as a device that
                    // checks its image would send it.
                    Thread.Sleep(300);
                    string result = corrupted ? "Image corrupted" : "Image received";
                    Console.WriteLine(result + ": " + image.Count + " records");
                    port.Write(result + " (" + image.Count + " records)\r\n");
                    programming = false;
                }
            }
        }
    }
}
