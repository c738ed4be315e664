// Stand-ins for the devices that the two programs talk to; not part of either program.
//   Stubs.exe configurator <serial port> <data file>   the configurator and the installation behind it
//   Stubs.exe bootloader <serial port>                  a receiver's bootloader on its serial cable
//   Stubs.exe console <user> <password>                 the console device behind Class_Telnet, on 127.0.0.1:23
using System;

namespace Stubs
{
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length == 3 && args[0] == "configurator")
                new Configurator(args[1], args[2]).Run();
            else if (args.Length == 2 && args[0] == "bootloader")
                new Bootloader(args[1]).Run();
            else if (args.Length == 3 && args[0] == "console")
                new ConsoleDevice(args[1], args[2]).Run();
            else
            {
                Console.Error.WriteLine("usage: Stubs.exe configurator <port> <data file> | bootloader <port> | console <user> <password>");
                return 2;
            }
            return 0;
        }
    }
}
