// Stand-in for the three servers the client talks to, which can't be had here, on one HTTP port
// of this machine:
//   /release/{client}/latest   release server: name of the newest package of a product in the
//   /release/{client}/{name}   packages folder (PRODUCT_yyyy-MM-dd.zip), and the package itself
//   /live/version              release-live server: the published version of the program
//   /live/alive?version=       release-live server: records that a program started
//   /interface.php             update logging interface: act=test, start or finished, each
//                              checked against its user and password; start and finished are
//                              recorded
// Start it with
//   dotnet run --project stubs/ServerStandIn -- --port 8080 --packages DIR --version 1.0.0.0 --user U --password P
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace ServerStandIn
{
    public sealed class Server : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _packages, _user, _password;

        public string Version { get; set; }
        public List<string> AlivePings { get; } = new List<string>();
        public List<Dictionary<string, string>> Logs { get; } = new List<Dictionary<string, string>>();

        public Server(string packages, string version, string user, string password)
        {
            _packages = packages;
            Version = version;
            _user = user;
            _password = password;
        }

        public void Start(int port)
        {
            _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            _listener.Start();
            new Thread(() =>
            {
                while (_listener.IsListening)
                {
                    try
                    {
                        Handle(_listener.GetContext());
                    }
                    catch (Exception ex) when (ex is HttpListenerException || ex is ObjectDisposedException || ex is InvalidOperationException)
                    {
                    }
                }
            }) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private void Handle(HttpListenerContext context)
        {
            string[] path = context.Request.Url.AbsolutePath.Trim('/').Split('/');
            string answer = null;
            byte[] file = null;
            if (path.Length == 3 && path[0] == "release")
            {
                Regex package = new Regex("^" + Regex.Escape(path[1].ToUpperInvariant()) + @"_\d{4}-\d{2}-\d{2}\.zip$");
                string[] names = Directory.GetFiles(_packages).Select(Path.GetFileName).Where(name => package.IsMatch(name)).OrderBy(name => name).ToArray();
                if (path[2] == "latest")
                {
                    answer = names.LastOrDefault();
                }
                else if (names.Contains(path[2]))
                {
                    file = File.ReadAllBytes(Path.Combine(_packages, path[2]));
                }
            }
            else if (path.Length == 2 && path[0] == "live" && path[1] == "version")
            {
                answer = Version;
            }
            else if (path.Length == 2 && path[0] == "live" && path[1] == "alive")
            {
                lock (AlivePings)
                {
                    AlivePings.Add(context.Request.QueryString["version"]);
                }
                Console.WriteLine("alive " + context.Request.QueryString["version"]);
                answer = "alive=true";
            }
            else if (path.Length == 1 && path[0] == "interface.php" && context.Request.HttpMethod == "POST")
            {
                answer = Log(new StreamReader(context.Request.InputStream).ReadToEnd());
            }

            if (answer != null)
            {
                file = Encoding.UTF8.GetBytes(answer);
            }
            context.Response.StatusCode = file == null ? 404 : 200;
            context.Response.OutputStream.Write(file ?? new byte[0]);
            context.Response.Close();
        }

        private string Log(string form)
        {
            Dictionary<string, string> fields = form.Split('&').Select(pair => pair.Split('=', 2)).ToDictionary(pair => pair[0], pair => pair.Length > 1 ? WebUtility.UrlDecode(pair[1]) : string.Empty);
            string act = fields.GetValueOrDefault("act", string.Empty);
            bool account = fields.GetValueOrDefault("usr") == _user && fields.GetValueOrDefault("pwd") == _password;
            if (account && (act == "start" || act == "finished"))
            {
                lock (Logs)
                {
                    Logs.Add(fields);
                }
                Console.WriteLine("log " + form);
            }
            return act + "=" + (account ? "true" : "false");
        }
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            Dictionary<string, string> options = new Dictionary<string, string>();
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                options[args[i].TrimStart('-')] = args[i + 1];
            }
            Server server = new Server(options.GetValueOrDefault("packages", "."), options.GetValueOrDefault("version", "1.0.0.0"), options.GetValueOrDefault("user", "devicedownload"), options.GetValueOrDefault("password", ""));
            server.Start(int.Parse(options.GetValueOrDefault("port", "8080")));
            Console.WriteLine("Server stand-in on http://127.0.0.1:" + options.GetValueOrDefault("port", "8080") + "/");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
