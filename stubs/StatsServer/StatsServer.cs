// Small working replacement for the game's stats web server, our own code. It listens on 127.0.0.1 for the
// GET requests that Logger sends to /game-db/submit.php: `s=new` (with v and p) is answered with a fresh user
// id as the body; every other message (u, l, s, v and an optional a) is recorded. Each request is appended to
// the log file as one line, printed to stdout where asked, and kept in Messages for a run in the same process.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace StatsServer {
    // One request that the server took: a new user (NewUser, with the id it was given in User) or a message.
    public class StatsMessage {
        public bool NewUser;
        public string User;
        public int Level;
        public int State;
        public int Version;
        public string Platform;
        public string Solution;

        public override string ToString () {
            if(NewUser) {
                return string.Format("new u={0} v={1} p={2}", User, Version, Platform);
            }
            return string.Format("u={0} l={1} s={2} v={3}", User, Level, State, Version) + (Solution != null ? " a=" + Solution : "");
        }
    }

    public class Server {
        public const string Path = "/game-db/submit.php";

        readonly List<StatsMessage> messages = new List<StatsMessage>();
        TcpListener listener;
        Thread thread;
        string logPath;
        bool echo;

        public int Port { get; private set; }

        public StatsMessage[] Messages { get { lock(messages) { return messages.ToArray(); } } }

        // Port 0 takes a free port; Port tells which.
        public void Start (int port, string logPath, bool echo = true) {
            this.logPath = logPath;
            this.echo = echo;
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint) listener.LocalEndpoint).Port;
            thread = new Thread(Serve) { IsBackground = true, Name = "stats server" };
            thread.Start();
        }

        public void Stop () {
            listener.Stop();
            thread.Join();
        }

        void Serve () {
            while(true) {
                TcpClient client;
                try {
                    client = listener.AcceptTcpClient();
                }
                catch(SocketException) {
                    return;
                }
                catch(ObjectDisposedException) {
                    return;
                }
                catch(InvalidOperationException) {
                    return;
                }
                using(client) {
                    try {
                        Handle(client.GetStream());
                    }
                    catch(IOException) {
                    }
                }
            }
        }

        void Handle (NetworkStream stream) {
            StreamReader reader = new StreamReader(stream, Encoding.ASCII);
            string[] request = (reader.ReadLine() ?? "").Split(' ');
            while(!string.IsNullOrEmpty(reader.ReadLine())) {
            }
            int status;
            string body;
            if(request.Length != 3 || request[0] != "GET") {
                status = 400;
                body = "bad request";
            }
            else {
                string target = request[1];
                int q = target.IndexOf('?');
                if((q < 0 ? target : target.Substring(0, q)) != Path) {
                    status = 404;
                    body = "not found";
                }
                else {
                    StatsMessage message = Parse(q < 0 ? "" : target.Substring(q + 1));
                    if(message == null) {
                        status = 400;
                        body = "bad request";
                    }
                    else {
                        Record(message);
                        status = 200;
                        body = message.NewUser ? message.User : "ok";
                    }
                }
            }
            byte[] content = Encoding.UTF8.GetBytes(body);
            string head = string.Format("HTTP/1.1 {0} {1}\r\nContent-Type: text/plain; charset=utf-8\r\nContent-Length: {2}\r\nConnection: close\r\n\r\n",
                status, status == 200 ? "OK" : status == 404 ? "Not Found" : "Bad Request", content.Length);
            byte[] headBytes = Encoding.ASCII.GetBytes(head);
            stream.Write(headBytes, 0, headBytes.Length);
            stream.Write(content, 0, content.Length);
        }

        // The query's message, or null where it is malformed.
        static StatsMessage Parse (string query) {
            Dictionary<string, string> values = new Dictionary<string, string>();
            foreach(string pair in query.Split('&', StringSplitOptions.RemoveEmptyEntries)) {
                int eq = pair.IndexOf('=');
                if(eq < 0) {
                    return null;
                }
                values[Unescape(pair.Substring(0, eq))] = Unescape(pair.Substring(eq + 1));
            }
            StatsMessage message = new StatsMessage();
            if(!values.TryGetValue("s", out string s) || !Int("v", values, out message.Version)) {
                return null;
            }
            if(s == "new") {
                if(!values.TryGetValue("p", out message.Platform)) {
                    return null;
                }
                message.NewUser = true;
                message.User = Guid.NewGuid().ToString("N").Substring(0, 16);
                return message;
            }
            if(!int.TryParse(s, out message.State) || !Int("l", values, out message.Level)
                || !values.TryGetValue("u", out message.User) || message.User == "") {
                return null;
            }
            values.TryGetValue("a", out message.Solution);
            return message;
        }

        static bool Int (string key, Dictionary<string, string> values, out int value) {
            value = 0;
            return values.TryGetValue(key, out string text) && int.TryParse(text, out value);
        }

        static string Unescape (string s) { return Uri.UnescapeDataString(s.Replace('+', ' ')); }

        void Record (StatsMessage message) {
            string line = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ") + " " + message;
            lock(messages) {
                messages.Add(message);
                if(logPath != null) {
                    File.AppendAllText(logPath, line + "\n");
                }
                if(echo) {
                    Console.WriteLine(line);
                }
            }
        }
    }
}
