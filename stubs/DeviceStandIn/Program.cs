// Starts the device stand-in (DeviceStandIn.cs) from the command line, for example
//   dotnet run --project stubs/DeviceStandIn -- --port 7 --type BRADEDEX_M3 --pnp VID_0403+PID_6001 --history 3
// and keeps it answering until the process is stopped.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

namespace DeviceStandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Dictionary<string, string> options = new Dictionary<string, string>();
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                options[args[i].TrimStart('-')] = args[i + 1];
            }
            string Option(string name, string fallback) => options.TryGetValue(name, out string value) ? value : fallback;

            Device device = new Device(int.Parse(Option("port", "7")), Option("type", "BRADEDEX_M3"), Option("pnp", "VID_0403+PID_6001"))
            {
                Serialnumber = uint.Parse(Option("serial", "123456")),
                Country = Option("country", "DE"),
                Version = Option("version", "3.05"),
                HardwareVersion = byte.Parse(Option("hardware", "2")),
                Configuration = Option("config", "A1"),
                Name = Option("name", "BRADEDEX"),
                HistoryEntries = int.Parse(Option("history", "0")),
                RefuseChunk = int.Parse(Option("refuse-chunk", "-1"))
            };
            device.Start();
            // Stopping the process removes the port's link and announcement.
            using PosixSignalRegistration interrupt = PosixSignalRegistration.Create(PosixSignal.SIGINT, context => device.Dispose());
            using PosixSignalRegistration terminate = PosixSignalRegistration.Create(PosixSignal.SIGTERM, context => device.Dispose());
            Console.WriteLine("Device stand-in " + Option("type", "BRADEDEX_M3") + " on COM" + Option("port", "7"));
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
