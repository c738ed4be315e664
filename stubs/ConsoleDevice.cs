// Stand-in for the console device behind Class_Telnet; not the device's software. It listens on
// 127.0.0.1 port 23, asks for the user and the password that it was started with, passes over the
// negotiation bytes 255 252 45, and then answers each command line with a line that carries the
// command back.
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Stubs
{
    class ConsoleDevice
    {
        private readonly string user, password;

        public ConsoleDevice(string user, string password)
        {
            this.user = user;
            this.password = password;
        }

        public void Run()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 23);
            listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            listener.Start();
            Console.WriteLine("console on 127.0.0.1:23");
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Session(client)) { IsBackground = true }.Start();
            }
        }

        private void Session(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                try
                {
                    Write(stream, "Login: ");
                    string givenUser = ReadLine(stream);
                    Write(stream, "Password: ");
                    string givenPassword = ReadLine(stream);
                    if (givenUser != user || givenPassword != password)
                    {
                        Console.WriteLine("login refused: " + givenUser);
                        return;
                    }
                    Console.WriteLine("logged in: " + givenUser);
                    Write(stream, "Logged in successfully\r\n");

                    string command;
                    while ((command = ReadLine(stream)) != null)
                    {
                        Console.WriteLine("command: " + command);
                        Write(stream, "OK " + command + "\r\n");
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("session ended: " + ex.Message);
                }
            }
        }

        private static void Write(NetworkStream stream, string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// One line up to CR LF, without the negotiation sequences (255 and two bytes); null at
        /// the end of the stream.
        /// </summary>
        private static string ReadLine(NetworkStream stream)
        {
            StringBuilder line = new StringBuilder();
            int b;
            while ((b = stream.ReadByte()) >= 0)
            {
                if (b == 255)
                {
                    stream.ReadByte();
                    stream.ReadByte();
                }
                else if (b == '\n')
                    return line.ToString().TrimEnd('\r');
                else
                    line.Append((char)b);
            }
            return null;
        }
    }
}
