using Client.Business;
using Client.Properties;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Client.Tests
{
    /// <summary>
    /// Before any test: the program's data folder moves to a new temporary folder, the server
    /// stand-in starts on a free port of this machine, and the settings point the program at it.
    /// </summary>
    internal static class StandIns
    {
        public const string User = "fancier", Password = "se&cr+et%";

        public static string Packages;
        public static string BaseAddress;
        public static ServerStandIn.Server Server;

        [ModuleInitializer]
        internal static void Start()
        {
            string root = Directory.CreateTempSubdirectory("bradedex-tests").FullName;
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(root, "data"));
            Packages = Directory.CreateDirectory(Path.Combine(root, "packages")).FullName;

            int port = FreePort();
            BaseAddress = "http://127.0.0.1:" + port + "/";
            Server = new ServerStandIn.Server(Packages, Helper.GetAppVersion(true), User, Password);
            Server.Start(port);
            Settings.Default["DownloadServer"] = BaseAddress + "release/";
            Settings.Default["ReleaseBradedexLive"] = BaseAddress + "live/";
            Settings.Default["LoggingInterface"] = BaseAddress + "interface.php";
            Settings.Default["LoggingUser"] = User;
            Settings.Default["LoggingPassword"] = Password;
        }

        /// <summary>
        /// A port of this machine on which nothing listens.
        /// </summary>
        public static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
